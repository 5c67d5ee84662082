/*
 * Drives PipeHelper against a real PipeServer that runs on a background task over a fresh plugin
 * folder, so each request crosses the pipe as it does in setup. The constructor starts the server,
 * and Dispose stops it and deletes the temporary folders. Tests that stop the server early do so
 * to check that PipeHelper reports failure when nothing answers.
 */
using IdentityService;
using Microsoft.Win32;
using SetupLib.Tools;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

// The tests share the pipe "uipipe" and the machine's registry, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupLib.Tests
{
    public class PipeHelperTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "PipeHelperTests-" + Guid.NewGuid().ToString("N"));
        private readonly string pluginFolder;
        private readonly string installFolder;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly PipeServer service;
        private readonly Task serving;

        public PipeHelperTests()
        {
            pluginFolder = Directory.CreateDirectory(Path.Combine(folder, "plugins")).FullName;
            installFolder = Directory.CreateDirectory(Path.Combine(folder, "install")).FullName;
            service = new PipeServer(pluginFolder);
            // The server runs until the token is cancelled, and Task.Run keeps the constructor
            // from blocking on it.
            serving = Task.Run(() => service.Run(stop.Token));
        }

        public void Dispose()
        {
            StopService();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// This may run twice, in a test and again in Dispose: a second Cancel does nothing and
        /// Wait returns at once on the finished task.
        /// </summary>
        private void StopService()
        {
            stop.Cancel();
            serving.Wait();
        }

        [Fact]
        public async Task UpdateSsoPluginCopiesThePluginFromTheInstallationFolder()
        {
            // The InstallLocation under the 64-bit machine key tells the server where to find the
            // plugin to copy.
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).CreateSubKey(@"SOFTWARE\Drateto Labs\UI"))
            {
                key.SetValue("InstallLocation", installFolder);
            }
            try
            {
                // With no plugin in the install folder, the update reports false.
                Assert.False(await PipeHelper.UpdateSsoPlugin("UISetup.exe"));

                File.WriteAllText(Path.Combine(installFolder, PipeServer.PluginFile), "plugin");
                Assert.True(await PipeHelper.UpdateSsoPlugin("UISetup.exe"));
                Assert.Equal("plugin", File.ReadAllText(Path.Combine(pluginFolder, PipeServer.PluginFile)));

                StopService();
                // Once the server is stopped nothing answers the pipe, so the call must return
                // false.
                Assert.False(await PipeHelper.UpdateSsoPlugin("UISetup.exe"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Drateto Labs", false);
            }
        }

        [Fact]
        public void KillProcessEndsTheRunningProcess()
        {
            // A copy of sleep under a name of its own, so that no other process is ended.
            var program = Path.Combine(folder, "uidkilltest");
            // Copying /bin/sleep ties this test to a system that has it.
            File.Copy("/bin/sleep", program);
            var process = Process.Start(new ProcessStartInfo(program, "60") { UseShellExecute = false });
            // The test waits up to five seconds for the process to show up before asking to end
            // it.
            Assert.True(SpinWait.SpinUntil(() => Processor.IsUidRunning("uidkilltest"), 5000));

            PipeHelper.KillProcess("uidkilltest");

            Assert.True(process.WaitForExit(5000));
            Assert.False(Processor.IsUidRunning("uidkilltest"));
        }

        [Fact]
        public void UninstallSsoPluginRemovesThePluginAndTheRollbackPutsItBack()
        {
            var plugin = Path.Combine(pluginFolder, PipeServer.PluginFile);
            File.WriteAllText(plugin, "plugin");

            // Uninstall moves the plugin out of the folder, and the rollback restores the same
            // content.
            Assert.True(PipeHelper.UninstallSsoPlugin());
            Assert.False(File.Exists(plugin));

            PipeHelper.UninstallRollbackSsoPlugin();
            Assert.Equal("plugin", File.ReadAllText(plugin));

            StopService();
            Assert.False(PipeHelper.UninstallSsoPlugin());
        }

        [Fact]
        public void KeysOpenBackIntoTheSendersAppDomainName()
        {
            // Any request leaves its Keys field in the server's LastRequest, so this call only
            // serves to capture one.
            PipeHelper.UninstallRollbackSsoPlugin();

            var keys = (string)service.LastRequest["Keys"];
            // Keys is hex text, two characters per byte: 200 characters give 100 bytes.
            var bytes = Enumerable.Range(0, keys.Length / 2).Select(i => Convert.ToByte(keys.Substring(i * 2, 2), 16)).ToArray();
            // The installer key is private, so reflection reads it.
            var installerKey = (string)typeof(PipeHelper).GetMethod("GetInstallerPipeKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // The 12 random bytes stand 5 in front of the protected blob and 7 behind it.
            var entropy = Encoding.UTF8.GetBytes(installerKey).Concat(bytes.Take(5)).Concat(bytes.Skip(bytes.Length - 7)).ToArray();
            // With 100 bytes the blob is bytes 5 to 92, 88 bytes in all.
            var blob = bytes.Skip(5).Take(bytes.Length - 12).ToArray();

            // LocalMachine scope ties the blob to this machine, not to the user running the test.
            var name = ProtectedData.Unprotect(blob, entropy, DataProtectionScope.LocalMachine);
            // The plain text must be the sending AppDomain's friendly name in UTF-8.
            Assert.Equal(AppDomain.CurrentDomain.FriendlyName, Encoding.UTF8.GetString(name));
        }
    }
}
