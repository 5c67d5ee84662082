/*
 * Deletion helpers used for cleanup. Each checks existence first and swallows any exception from
 * the delete, so a locked or protected item is left in place without an error. The AppData helpers
 * remove a UI folder, or only its Log subfolder, under a given base path. DeleteServiceLog removes
 * named service files, a Res folder and then the install folder itself.
 */
using System.IO;

namespace SetupLib.Tools
{
    /// <summary>
    /// 文件操作
    /// </summary>
    internal static class FileHelper
    {

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="path">文件路径</param>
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
            catch
            {
            }
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="path">文件夹路径</param>
        public static void DeleteDir(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            try
            {
                // The recursive delete removes all contents, but a failure partway leaves whatever
                // was not yet deleted.
                Directory.Delete(path, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 删除缓存文件夹
        /// </summary>
        public static void DeleteUidAppDataFolder(string appDataPath)
        {
            if (string.IsNullOrWhiteSpace(appDataPath))
            {
                return;
            }
            // RemoveOldLogFile deletes only the Log subfolder of the folder removed here.
            DeleteDir(Path.Combine(appDataPath, "UI"));
        }

        /// <summary>
        /// 删除Log文件夹
        /// </summary>
        public static void RemoveOldLogFile(string appDataPath)
        {
            if (string.IsNullOrWhiteSpace(appDataPath))
            {
                return;
            }
            DeleteDir(Path.Combine(appDataPath, "UI", "Log"));
        }

        /// <summary>
        /// 删除服务日志
        /// </summary>
        /// <param name="installLocation">安装路径</param>
        public static void DeleteServiceLog(string installLocation)
        {
            // Path.Combine throws ArgumentNullException for a null installLocation, and nothing in
            // this method catches it.
            DeleteFile(Path.Combine(installLocation, "UIService.log"));
            DeleteFile(Path.Combine(installLocation, "UIService.dat"));
            DeleteFile(Path.Combine(installLocation, "IdentityService.log"));
            DeleteFile(Path.Combine(installLocation, "IdentityService.dat"));
            DeleteDir(Path.Combine(installLocation, "Res"));
            // The final recursive delete covers everything left. The earlier steps still remove
            // those files and Res when one locked item makes this delete fail.
            DeleteDir(installLocation);
        }
    }
}
