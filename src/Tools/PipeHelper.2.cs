/*
 * Sends the kill-process request to the service's named pipe and builds the keys string that each
 * pipe message carries. The keys are the current app domain's name, protected with machine-scope
 * DPAPI. The entropy is the constant key text plus 12 fresh random bytes, and those random bytes
 * are embedded around the ciphertext in the hex output.
 */
using System;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;

namespace SetupLib.Tools
{
    static class PipeHelper
    {
        public const string PipeName = "uidService";
        const int UID = 1;

        /// <summary>
        /// Gives up silently if the pipe does not connect within one second. Any other exception is
        /// swallowed too, and no reply is awaited.
        /// </summary>
        public static void KillProcess(string processName)
        {
            try
            {
                SetupInstaller.Log("connecting pipe");
                var client = new Pipes.PipeClient(PipeName);
                if (!client.Connect(1000))
                {
                    return;
                }

                SetupInstaller.Log("connect pipe success");

                Pipes.KillProcessRequestMessage msg = new Pipes.KillProcessRequestMessage()
                {
                    Delay = 0,
                    ProcessName = processName
                };

                client.SendMessage(msg);
                SetupInstaller.Log("send kill process message success");

                client.Close();
            }
            catch
            {
            }
        }

        


        /// <summary>
        /// 生成 Keys
        /// </summary>
        public static string GeneratedPipeKeys()
        {
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(AppDomain.CurrentDomain.FriendlyName);
                byte[] aKeys = Encoding.UTF8.GetBytes(GetInstallerPipeKeys());
                byte[] randomData = new byte[12];
                using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    rng.GetBytes(randomData);
                }
                byte[] cKeys = new byte[aKeys.Length + 12];
                System.Array.Copy(aKeys, cKeys, aKeys.Length);
                System.Array.Copy(randomData, 0, cKeys, aKeys.Length, 12);
                // LocalMachine scope lets any account on this machine unprotect the data, given
                // the same entropy.
                byte[] encryptedData = System.Security.Cryptography.ProtectedData.Protect(data, cKeys, System.Security.Cryptography.DataProtectionScope.LocalMachine);
                byte[] send = new byte[encryptedData.Length + 12];
                // Layout: random bytes 0-4, then the ciphertext, then random bytes 5-11. Example:
                // 200 bytes of ciphertext give 212 bytes and 424 hex characters.
                System.Array.Copy(randomData, send, 5);
                System.Array.Copy(encryptedData, 0, send, 5, encryptedData.Length);
                System.Array.Copy(randomData, 5, send, encryptedData.Length + 5, 7);
                // BitConverter gives pairs such as "0A-FF"; removing the dashes leaves "0AFF".
                return BitConverter.ToString(send).Replace("-", string.Empty);
            }
            catch (Exception)
            {
            }

            return "";
        }

        public static string GetInstallerPipeKeys()
        {
            // Splitting into characters and joining them back returns the constant text unchanged.
            char[] chrs = "<PIPE_KEY_PLACEHOLDER>".ToCharArray();
            return string.Join("", chrs);
        }
    }
}
