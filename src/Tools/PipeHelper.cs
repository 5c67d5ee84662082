/*
 * Sends installer requests to the service behind the local pipe named PipeName, opening a fresh
 * PipeClient for each request and closing it afterwards. The uninstall, rollback and kill requests
 * ignore the reply. UpdateSsoPlugin waits one second, sends the registry's install location with
 * the installer path, and returns the Result of an UpdateSSOPluginResponse reply.
 * GeneratedPipeKeys builds the Keys value that PipeClient attaches to every message.
 */
using SetupLib.Pipes;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace SetupLib.Tools
{
    internal static class PipeHelper
    {
        #region fields

        private const string PipeName = "uipipe";
        private const int UI = 1;

        #endregion

        #region methods

        public static void UninstallRollbackSsoPlugin()
        {
            PipeClient pipeClient = new PipeClient(PipeName);
            if (!pipeClient.Connect(1000))
            {
                // A failed connect within 1000 ms is silent, and no message is sent.
                return;
            }

            try
            {
                pipeClient.SendMessage(new EmptyMessage(MessageType.UninstallRollback));
            }
            finally
            {
                pipeClient.Close();
            }
        }

        public static bool UninstallSsoPlugin()
        {
            PipeClient pipeClient = new PipeClient(PipeName);
            if (!pipeClient.Connect(1500))
            {
                // False means only that the connection failed. True does not report the service's
                // outcome, because the reply is discarded. A send failure still propagates after
                // Close.
                return false;
            }

            try
            {
                pipeClient.SendMessage(new EmptyMessage(MessageType.Uninstall));
            }
            finally
            {
                pipeClient.Close();
            }
            return true;
        }

        public static async Task<bool> UpdateSsoPlugin(string installerFile)
        {
            await Task.Delay(1000);
            PipeClient pipeClient = new PipeClient(PipeName);
            if (!pipeClient.Connect())
            {
                return false;
            }

            string installationLocation = RegistryHelper.GetLastInstallationByReadingRegistry();
            var messageBase = new UpdateSSOPluginRequestMessage
            {
                InstallationFolder = installationLocation,
                Installer = installerFile
            };
            IDictionary<string, object> receiveMsg;
            try
            {
                receiveMsg = pipeClient.SendMessage(messageBase);
            }
            finally
            {
                pipeClient.Close();
            }
            // Throws KeyNotFoundException if the reply lacks MsgType; any reply of another type
            // gives false.
            var msgType = (MessageType)Enum.ToObject(typeof(MessageType), receiveMsg["MsgType"]);
            if (msgType != MessageType.UpdateSSOPluginResponse)
            {
                return false;
            }
            // The reply must also hold InstallationFolder, Result and Message, or this constructor
            // throws.
            var responseMsg = new UpdateSSOPluginResponseMessage(receiveMsg);
            return responseMsg.Result;
        }

        public static void KillProcess(string processName)
        {
            try
            {
                PipeClient pipeClient = new PipeClient(PipeName);
                if (!pipeClient.Connect(1000))
                {
                    return;
                }

                var messageBase = new KillProcessRequestMessage
                {
                    Delay = 0,
                    ProcessName = processName
                };
                pipeClient.SendMessage(messageBase);
                pipeClient.Close();
            }
            catch
            {
            }
        }

        public static string GeneratedPipeKeys()
        {
            try
            {
                // The DPAPI-protected payload is this app domain's friendly name.
                byte[] data = Encoding.UTF8.GetBytes(AppDomain.CurrentDomain.FriendlyName);
                byte[] installerKeys = Encoding.UTF8.GetBytes(GetInstallerPipeKeys());
                byte[] randomData = new byte[12];
                using (var rng = new RNGCryptoServiceProvider())
                {
                    rng.GetBytes(randomData);
                }
                // The entropy is the key's UTF-8 bytes followed by the 12 random bytes, so an
                // n-byte key gives n + 12 bytes.
                byte[] entropy = new byte[installerKeys.Length + 12];
                Array.Copy(installerKeys, entropy, installerKeys.Length);
                Array.Copy(randomData, 0, entropy, installerKeys.Length, 12);
                // LocalMachine scope lets any process on the same machine unprotect the data,
                // provided it has the same entropy.
                byte[] encryptedData = ProtectedData.Protect(data, entropy, DataProtectionScope.LocalMachine);
                byte[] keys = new byte[encryptedData.Length + 12];
                // Layout: random bytes 0–4, then the ciphertext, then random bytes 5–11. A
                // 200-byte ciphertext gives 212 bytes, ciphertext at offsets 5–204 and the tail at
                // 205–211, so the random part can be rebuilt from the first five and last seven
                // bytes.
                Array.Copy(randomData, keys, 5);
                Array.Copy(encryptedData, 0, keys, 5, encryptedData.Length);
                Array.Copy(randomData, 5, keys, encryptedData.Length + 5, 7);
                // Uppercase hex, two characters per byte: 212 bytes become 424 characters.
                return BitConverter.ToString(keys).Replace("-", string.Empty);
            }
            catch (Exception)
            {
            }
            // Any failure gives "", and SendMessage still sends the message with that value.
            return "";
        }

        private static string GetInstallerPipeKeys()
        {
            return "INSTALLER-PIPE-KEY-PLACEHOLDER";
        }

        #endregion
    }
}
