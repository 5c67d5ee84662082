/*
 * Holds the fixed names the installer uses for the product, its service, registry key, install
 * folder, log files and service pipe. InstallPath is computed once, when the nested class is first
 * used.
 */
using System;
using System.IO;

namespace SetupLib
{
    class Product
    {
        public static class ProductInfo
        {
            /// <summary>
            /// Also the process name that the exit dialog passes to Processor.IsUidRunning and
            /// PipeHelper.KillProcess.
            /// </summary>
            public const string ProductName = "Identity";
            public const string ServiceName = "Identity Standard Service";
            public const string ServiceExeName = "IdentityService";
            public const string ServiceDisplayName = "Identity Standard Service";
            public const string Company = "Drateto Inc";
            public const string CopyRight = "Copyright © 2025 Drateto Inc. All rights reserved.";
            public const string BraririaFolderName = "BrariRia";
            public const string ProductFolderName = "BrariRia Identity Standard";
            /// <summary>
            /// Path under a registry hive; RegistryHelper reads it from the local machine 64-bit
            /// view and deletes it from the current user view.
            /// </summary>
            public const string RegisterSoftwarePath = "SOFTWARE\\BrariRia Identity Standard";
            public const string ExePackageName = "Identity.SetupBoot";

            /// <summary>
            /// Drops "(x86)" and trims the result, so "C:\Program Files (x86)" becomes
            /// "C:\Program Files" before the folder name is appended; other paths stay whole.
            /// </summary>
            public static string InstallPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace("(x86)", "").Trim(),
                ProductFolderName);
        }

        public static class LogInfo
        {
            public const string StdLogName = "UID";
            public const string WifiLogName = "wifi";
            public const string WebrtcLogName = "webrtc";
            public const string ServiceLogName = "Service";
            public const string SupportFileLogNamePrefix = "Identity_Windows_Log_";
        }

        public static class PipeInfo
        {
            /// <summary>
            /// Holds the same text as PipeHelper.PipeName, which is the constant the kill request
            /// uses.
            /// </summary>
            public const string ServicePipeName = "uidService";
        }
    }
}
