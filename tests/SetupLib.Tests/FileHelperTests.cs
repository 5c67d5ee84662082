/*
 * Tests FileHelper's clean-up of app-data and install folders on real folders. Each test gets its
 * own temporary folder, deleted with all its content in Dispose. One test checks that a blank path
 * leaves the working folder's UI folder untouched.
 */
using SetupLib.Tools;
using System;
using System.IO;
using Xunit;

namespace SetupLib.Tests
{
    public class FileHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh folder named with a
        /// new GUID.
        /// </summary>
        private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FileHelperTests-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AppDataCleanupRemovesTheLogFolderThenTheAppFolder()
        {
            Directory.CreateDirectory(Path.Combine(folder, "UI", "Log"));

            // RemoveOldLogFile deletes UI\Log under the given folder but keeps UI itself.
            FileHelper.RemoveOldLogFile(folder);
            Assert.False(Directory.Exists(Path.Combine(folder, "UI", "Log")));
            Assert.True(Directory.Exists(Path.Combine(folder, "UI")));

            // DeleteUidAppDataFolder then removes UI as a whole.
            FileHelper.DeleteUidAppDataFolder(folder);
            Assert.False(Directory.Exists(Path.Combine(folder, "UI")));
        }

        [Fact]
        public void ABlankAppDataPathLeavesTheWorkingFolderAlone()
        {
            // Path.Combine("", "UI") would name the working folder's UI.
            var working = Directory.CreateDirectory(Path.Combine("UI", "Log")).FullName;
            try
            {
                // A whitespace path and an empty one must both be ignored.
                FileHelper.RemoveOldLogFile(" ");
                FileHelper.DeleteUidAppDataFolder("");
                Assert.True(Directory.Exists(working));
            }
            finally
            {
                Directory.Delete("UI", true);
            }
        }

        [Fact]
        public void DeleteServiceLogRemovesTheInstallFolder()
        {
            var install = Directory.CreateDirectory(Path.Combine(folder, "install")).FullName;
            Directory.CreateDirectory(Path.Combine(install, "Res"));
            File.WriteAllText(Path.Combine(install, "Res", "strings.json"), "{}");
            File.WriteAllText(Path.Combine(install, "UIService.log"), "log");
            File.WriteAllText(Path.Combine(install, "IdentityService.dat"), "dat");

            // The whole install folder goes, subfolders and files of any name included.
            FileHelper.DeleteServiceLog(install);

            Assert.False(Directory.Exists(install));
        }
    }
}
