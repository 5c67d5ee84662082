using System.IO;

namespace SetupLib.Tools
{
    /// <summary>
    /// Deletions are best effort. A missing path is a no-op and errors are swallowed, so callers
    /// never learn whether anything was removed.
    /// </summary>
    static class FileHelper
    {
        /// <summary>
        /// 删除文件
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }

            try
            {
                File.Delete(path);
            }
            catch { }
        }

        /// <summary>
        /// 删除文件夹及其子文件夹与文件
        /// </summary>
        public static void DeleteDir(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            try
            {
                Directory.Delete(path, true);
            }
            catch { }
        }

        /// <summary>
        /// 删除 Appdata/path/Identity 文件夹
        /// </summary>
        public static void DeleteUidAppDataFolder(string appDataPath)
        {
            if (string.IsNullOrWhiteSpace(appDataPath))
            {
                return;
            }

            // Deletes appData\BrariRia\BrariRia Identity Standard and everything in it. A null or
            // blank base path does nothing.
            DeleteDir(System.IO.Path.Combine(appDataPath, Product.ProductInfo.BraririaFolderName, Product.ProductInfo.ProductFolderName));
        }

        /// <summary>
        /// 删除 Appdata/path/Identity Standard 文件夹
        /// </summary>
        public static void DeleteOldUidAppDataFolder(string appDataPath)
        {
            if (string.IsNullOrWhiteSpace(appDataPath))
            {
                return;
            }

            // Deletes the BrariRia Identity Standard folder directly under the base path.
            DeleteDir(System.IO.Path.Combine(appDataPath,  Product.ProductInfo.ProductFolderName));
        }

        /// <summary>
        /// 删除 Appdata/path/Identity Standard/Log 文件夹
        /// </summary>
        public static void RemoveOldLogFile(string appDataPath)
        {
            if (string.IsNullOrWhiteSpace(appDataPath))
            {
                return;
            }

            // Its parent folder is removed by DeleteOldUidAppDataFolder, which covers this as
            // well.
            DeleteDir(System.IO.Path.Combine(appDataPath, Product.ProductInfo.ProductFolderName, "Log"));
        }

        /// <summary>
        /// 删除Service.log 文件
        /// </summary>
        public static void DeleteServiceLog(string installLocation)
        {
            if (string.IsNullOrWhiteSpace(installLocation))
            {
                return;
            }

            // Removing these first means they are gone even when the recursive delete of the whole
            // folder below stops on a file it cannot remove.
            DeleteFile(Path.Combine(installLocation, "Log", Product.LogInfo.ServiceLogName + ".log"));
            DeleteFile(Path.Combine(installLocation, "Log", Product.LogInfo.ServiceLogName + ".dat"));
            DeleteDir(Path.Combine(installLocation, "Res"));
            DeleteDir(installLocation);
        }
    }
}
