/*
 * Tests RegistryHelper's reads of the product, TAP-Windows and Visual C++ runtime entries, and its
 * removal of the user key. Each test writes those keys on the real registry and deletes them in a
 * finally block. The tests assume a machine where none of these entries exist yet, since several
 * first assert their absence.
 */
using Microsoft.Win32;
using System;
using Xunit;

namespace SetupLib.Tests
{
    public class RegistryHelperTests
    {
        private const string ProductKey = @"SOFTWARE\Drateto Labs\UI";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string VCRedistKey = @"SOFTWARE\Microsoft\DevDiv\VC\Servicing\14.0\RuntimeMinimum";

        /// <summary>
        /// The 64-bit view is opened each time it is read, so the keys land where 64-bit readers
        /// look.
        /// </summary>
        private static RegistryKey Machine => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        [Fact]
        public void LastVersionAndFolderAreReadFromTheMachineKey()
        {
            using (var key = Machine.CreateSubKey(ProductKey))
            {
                key.SetValue("Version", "0.59.3.68");
                key.SetValue("InstallLocation", @"C:\Program Files\Drateto Labs\UI\");
            }
            try
            {
                // Both values come from the product key under the 64-bit machine view.
                Assert.Equal("0.59.3.68", RegistryHelper.GetLastVersionByReadingRegistry());
                Assert.Equal(@"C:\Program Files\Drateto Labs\UI\", RegistryHelper.GetLastInstallationByReadingRegistry());
            }
            finally
            {
                // Passing false keeps the delete quiet when the tree is already gone.
                Machine.DeleteSubKeyTree(@"SOFTWARE\Drateto Labs", false);
            }

            // With the key removed, both reads give null rather than throwing.
            Assert.Null(RegistryHelper.GetLastVersionByReadingRegistry());
            Assert.Null(RegistryHelper.GetLastInstallationByReadingRegistry());
        }

        [Fact]
        public void CurrentTapWindowsIsTheEntryNamedForItWhoseVersionParses()
        {
            Assert.False(RegistryHelper.HasInstalledTapWindows());
            // With no entries, the version part of the returned tuple is null.
            Assert.Null(RegistryHelper.GetCurrentTapWindows().version);

            // The TAP-Windows key is created empty, alongside the uninstall entries.
            Machine.CreateSubKey(@"SOFTWARE\TAP-Windows").Close();
            using (var uninstall = Machine.CreateSubKey(UninstallKey))
            {
                // A is skipped for its DisplayName and B because "9.21.x" is no valid Version, so
                // C is the only entry that can be chosen.
                SetEntry(uninstall, "TAP-Windows A", "Another driver", "9.9.9", "other.exe");
                SetEntry(uninstall, "TAP-Windows B", "TAP-Windows 9.21.2", "9.21.x", "broken.exe");
                SetEntry(uninstall, "TAP-Windows C", "TAP-Windows 9.21.2", "9.21.2", @"C:\Program Files\TAP-Windows\Uninstall.exe");
            }
            try
            {
                Assert.True(RegistryHelper.HasInstalledTapWindows());
                var tapWindows = RegistryHelper.GetCurrentTapWindows();
                Assert.Equal(new Version("9.21.2"), tapWindows.version);
                Assert.Equal(@"C:\Program Files\TAP-Windows\Uninstall.exe", tapWindows.uninstallString);
            }
            finally
            {
                Machine.DeleteSubKeyTree(@"SOFTWARE\TAP-Windows", false);
                // The key is opened writable because the entries are deleted one by one, leaving
                // the shared Uninstall key in place.
                using (var uninstall = Machine.OpenSubKey(UninstallKey, true))
                {
                    foreach (var name in new[] { "TAP-Windows A", "TAP-Windows B", "TAP-Windows C" })
                    {
                        uninstall.DeleteSubKeyTree(name, false);
                    }
                }
            }
        }

        private static void SetEntry(RegistryKey uninstall, string name, string displayName, string displayVersion, string uninstallString)
        {
            using (var entry = uninstall.CreateSubKey(name))
            {
                entry.SetValue("DisplayName", displayName);
                entry.SetValue("DisplayVersion", displayVersion);
                entry.SetValue("UninstallString", uninstallString);
            }
        }

        [Fact]
        public void VCRedistCountsFrom14_29_30040()
        {
            Assert.False(RegistryHelper.HasInstalledVCRedist15to19x64());
            try
            {
                // This writes through Registry.LocalMachine, not the 64-bit Machine view used
                // above.
                using (var key = Registry.LocalMachine.CreateSubKey(VCRedistKey))
                {
                    // 14.29.30039 is one below the bound and must fail, while 14.29.30040 must
                    // pass, so the bound is inclusive.
                    key.SetValue("Version", "14.29.30039");
                    Assert.False(RegistryHelper.HasInstalledVCRedist15to19x64());
                    key.SetValue("Version", "14.29.30040");
                    Assert.True(RegistryHelper.HasInstalledVCRedist15to19x64());
                }
            }
            finally
            {
                // The DevDiv tree is removed as a whole, not just the RuntimeMinimum key.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\DevDiv", false);
            }
        }

        [Fact]
        public void DeleteRegRemovesTheUserKey()
        {
            var user = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
            user.CreateSubKey(ProductKey).Close();

            // DeleteReg must remove the product key under the current user.
            RegistryHelper.DeleteReg();

            Assert.Null(user.OpenSubKey(ProductKey));
            // The parent key the test created is removed as well, in case it remains.
            user.DeleteSubKeyTree(@"SOFTWARE\Drateto Labs", false);
        }
    }
}
