/*
 * Wrappers around Process.Start that swallow launch failures, plus a fire-and-forget variant and a
 * check for whether any process with a given name is running. Callers get no signal when a launch
 * fails. StartAsync returns before the launch is even attempted.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;

namespace SetupLib.Tools
{
    internal static class Processor
    {
        enum LaunchType
        {
            File = 0,
            URL = 1
        }

        /// <summary>
        /// 运行可执行文件
        /// </summary>
        /// <param name="parameter"></param>
        public static void Start( String parameter)
        {
            try
            {
                Process.Start(parameter);
            }
            catch { }
        }

        /// <summary>
        /// 异步运行可执行文件
        /// </summary>
        /// <param name="parameter"></param>
        public static void StartAsync(String parameter)
        {
            // The Task is not returned, so callers cannot wait on it; Start already swallows any
            // exception.
            Task.Run(() =>
            {
                Start(parameter);
            });
        }

        /// <summary>
        /// 根据传入的进程启动信息管理组件启动进程
        /// </summary>
        /// <param name="processStartInfo"></param>
        public static void Start(ProcessStartInfo processStartInfo)
        {
            try
            {
                Process.Start(processStartInfo);
            }
            catch { }
        }

        /// <summary>
        /// 判断程序是否正在运行
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static bool IsUidRunning(string appName)
        {
            // The name excludes ".exe"; "Identity" matches Identity.exe. The result is true when
            // at least one process matches.
            Process[] processes = Process.GetProcessesByName(appName);
            if (processes != null)
                return processes.Length != 0;
            return false;
        }

    }
}
