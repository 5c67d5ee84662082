/*
 * Starts processes or shell targets with errors swallowed, optionally on a thread-pool task, and
 * checks whether a process with a given name is running.
 */
using SetupLib.Mvvm;
using SetupLib.Tools;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace SetupLib.Tools
{
    static class Processor
    {
        private enum LaunchType
        {
            File = 0,
            URL = 1
        }


        public static void Start(string parameter)
        {
            try
            {
                Process.Start(parameter);
            }
            catch { }
        }

        /// <summary>
        /// Returns at once; the caller never learns whether the start succeeded.
        /// </summary>
        public static void StartAsync(string parameter)
        {
            Task.Run(() =>
            {
                Start(parameter);
            });
        }



        public static void Start(ProcessStartInfo processStartInfo)
        {
            try
            {
                Process.Start(processStartInfo);
            }
            catch { }
        }

        public static bool IsUidRunning(string appName)
        {
            // The name is matched without the .exe extension against processes on this machine;
            // any match returns true.
            Process[] processes = Process.GetProcessesByName(appName);

            if (processes == null)
            {
                return false;
            }

            return processes.Length != 0;
        }
    }
}
