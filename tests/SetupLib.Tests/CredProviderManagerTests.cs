using BurnHost;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using System.IO;
using Xunit;

namespace SetupLib.Tests
{
    public class CredProviderManagerTests
    {
        /// <summary>
        /// One GUID ends the provider, filter and CLSID keys alike, so the three paths below change
        /// together.
        /// </summary>
        private const string Guid = "{50AA5BFC-1BBF-48BF-B548-8F6EAB969C5D}";
        private const string ProviderKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\Credential Providers\" + Guid;
        private const string FilterKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\Credential Provider Filters\" + Guid;
        private const string ClsidKey = @"CLSID\" + Guid;

        /// <summary>
        /// The setup as Burn's host makes it, through the factory and the shipped config (the
        /// tests' own), with the stand-in engine.
        /// </summary>
        private static CredProviderManager CreateManager()
        {
            var command = Program.CreateCommand(Display.Full, "");
            // The factory takes the command by reference, and the result is cast because
            // CredProviderManager takes a BootstrapperApplication.
            var setup = new BootstrapperApplicationFactory().Create(new StandInEngine(PackageState.Absent), ref command);
            return new CredProviderManager((BootstrapperApplication)setup);
        }

        [Fact]
        public void RegisterThenUninstallWritesAndRemovesTheProviderKeys()
        {
            var manager = CreateManager();
            manager.Register();
            try
            {
                Assert.True(manager.Registered());
                Assert.True(manager.Enabled());
                Assert.NotNull(Registry.LocalMachine.OpenSubKey(FilterKey));
                // The COM server key must name the Apartment threading model.
                Assert.Equal("Apartment", Registry.ClassesRoot.OpenSubKey(ClsidKey + @"\InprocServer32").GetValue("ThreadingModel"));
            }
            finally
            {
                // Uninstall sits in finally so that a failed assertion still removes the keys
                // written to the machine.
                manager.Uninstall();
            }

            // After Uninstall the provider, filter and CLSID keys must all be gone, not only
            // Registered false.
            Assert.False(manager.Registered());
            Assert.Null(Registry.LocalMachine.OpenSubKey(ProviderKey));
            Assert.Null(Registry.LocalMachine.OpenSubKey(FilterKey));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(ClsidKey));
        }

        [Fact]
        public void DisableAndEnableToggleTheProvider()
        {
            var manager = CreateManager();
            // Before Register the provider reads as disabled, which holds only on a machine where
            // it is not registered yet.
            Assert.False(manager.Enabled());
            manager.Register();
            try
            {
                // Disable and Enable must each flip Enabled while the provider stays registered.
                manager.Disable();
                Assert.False(manager.Enabled());
                manager.Enable();
                Assert.True(manager.Enabled());
            }
            finally
            {
                manager.Uninstall();
            }
        }

        [Fact]
        public void InstallCopiesTheDllFromSetupLibsFolder()
        {
            // Under Mono the Windows folder is "", so the provider path is System32 under the
            // working folder.
            var provider = Path.Combine("System32", "UISSOCredentialProvider.dll");
            // Install takes the DLL from the folder of the assembly that holds
            // CredProviderManager.
            var dll = Path.Combine(Path.GetDirectoryName(typeof(CredProviderManager).Assembly.Location), "UISSOCredentialProvider.dll");
            Directory.CreateDirectory("System32");
            try
            {
                var manager = CreateManager();
                manager.Install();
                // With no DLL there, Install copies nothing and does not throw.
                Assert.False(File.Exists(provider));

                File.WriteAllText(dll, "provider");
                manager.Install();
                // Once the DLL exists, the next Install copies its content into System32.
                Assert.Equal("provider", File.ReadAllText(provider));

                manager.Uninstall();
                Assert.False(File.Exists(provider));
            }
            finally
            {
                // The fake DLL and the System32 folder are removed even when an assertion fails.
                File.Delete(dll);
                Directory.Delete("System32", true);
            }
        }
    }
}
