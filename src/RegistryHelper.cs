/*
 * Reads and removes the installer's registry entries and checks for prerequisites. Version and
 * install location come from a 64-bit HKLM key, while DeleteReg removes the same-named subtree
 * under HKCU. The TAP-Windows checks test for that product's key and scan the machine's Uninstall
 * entries for its uninstall command and version. The VC++ check compares the runtime's recorded
 * version with a minimum. Every method except HasInstalledVCRedist15to19x64 catches exceptions and
 * returns an empty, false or default result.
 */
using Microsoft.Win32;
using System;

namespace SetupLib
{
    internal static class RegistryHelper
    {
        private const string InstallLocationKey = "InstallLocation";
        private const string VersionKey = "Version";

        public static string GetLastVersionByReadingRegistry()
        {
            return GetRegValue(VersionKey);
        }

        public static string GetLastInstallationByReadingRegistry()
        {
            return GetRegValue(InstallLocationKey);
        }

        /// <summary>
        /// A missing key or value gives null, but an exception gives "", so callers can receive
        /// either empty result.
        /// </summary>
        private static string GetRegValue(string key)
        {
            try
            {
                // Registry64 reads the 64-bit view even from a 32-bit process, so the lookup is
                // not redirected under WOW6432Node.
                using (var rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var regKey = rk?.OpenSubKey("SOFTWARE\\Drateto Labs\\UI", false))
                {
                    return regKey?.GetValue(key)?.ToString();
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        public static void DeleteReg()
        {
            try
            {
                var rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                var regKey = rk.OpenSubKey("SOFTWARE\\Drateto Labs\\UI", false);
                if (regKey == null)
                {
                    return;
                }

                // Passing false means a subtree that is already gone does not throw.
                rk.DeleteSubKeyTree("SOFTWARE\\Drateto Labs\\UI", false);
                regKey.Close();
                rk.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 是否安装有TUN-TAP适配器
        /// </summary>
        public static bool HasInstalledTapWindows()
        {
            try
            {
                using (var rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    // Only the key's existence is tested; none of its values are read.
                    var regKey = rk.OpenSubKey("SOFTWARE\\TAP-Windows", false);
                    if (regKey == null)
                    {
                        return false;
                    }

                    regKey.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取当前TUN-TAP适配器
        /// </summary>
        /// <returns>TapWindow</returns>
        public static TapWindow GetCurrentTapWindows()
        {
            // Returned as-is when nothing matches or reading fails, with both properties null, so
            // callers must check for null.
            TapWindow tapWindows = new TapWindow();
            try
            {
                using (var rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var regKey = rk.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", false))
                {
                    if (regKey == null)
                    {
                        return tapWindows;
                    }

                    // The first matching entry ends the scan, in the order GetSubKeyNames returns
                    // them.
                    foreach (var subKeyName in regKey.GetSubKeyNames())
                    {
                        if (string.IsNullOrEmpty(subKeyName) )
                            continue;
                        // Key names ignore case, and Mono's registry gives them in lower case.
                        if(subKeyName.IndexOf("TAP-Windows", StringComparison.OrdinalIgnoreCase) < 0)
                            continue;
                        using (RegistryKey subKey = regKey.OpenSubKey(subKeyName))
                        {
                            if (subKey == null)
                                continue;
                            try
                            {
                                // The "" defaults turn missing values into empty strings, so
                                // ToString does not throw here.
                                string displayName = subKey.GetValue("DisplayName", "").ToString();
                                string displayVersion = subKey.GetValue("DisplayVersion", "").ToString();
                                // Unlike the case-insensitive name filter, this test is
                                // case-sensitive: DisplayName must contain "TAP-Windows" exactly.
                                if (displayName == null || !displayName.Contains("TAP-Windows"))
                                    continue;
                                tapWindows.uninstallString =
                                    subKey.GetValue("UninstallString", "").ToString();
                                // new Version throws for an empty or malformed DisplayVersion;
                                // "9.24.2" parses, while "" throws. The inner catch swallows that
                                // and the scan continues, with uninstallString already set but
                                // version still null.
                                tapWindows.version = new Version(displayVersion);
                                subKey.Close();
                                break;
                            }
                            catch
                            {
                            }
                        }
                    }
                    regKey.Close();
                }
                return tapWindows;
            }
            catch (Exception)
            {
                return tapWindows;
            }
        }

        /// <summary>
        /// 是否安装有 VC++ 2015-2019 x64 运行库 v14.29.30040
        /// </summary>
        public static bool HasInstalledVCRedist15to19x64()
        {
            using RegistryKey subkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\DevDiv\\VC\\Servicing\\14.0\\RuntimeMinimum");
            // A missing RuntimeMinimum key counts as not installed.
            if (subkey == null)
            {
                return false;
            }
            else
            {
                // Compared part by part: 14.30.0 passes, while 14.29.30037 fails because 30037 <
                // 30040. A missing value counts as "0.0".
                System.Version version = new Version(subkey.GetValue(VersionKey, "0.0").ToString());
                // https://learn.microsoft.com/en-us/cpp/windows/latest-supported-vc-redist?view=msvc-170
                // x64:   https://aka.ms/vs/17/release/vc_redist.x64.exe
                // x86:   https://aka.ms/vs/17/release/vc_redist.x86.exe
                return version >= new System.Version("14.29.30040");
            }
        }

        /// <summary>
        /// Result of GetCurrentTapWindows; both properties stay null until a matching entry is
        /// read.
        /// </summary>
        public class TapWindow
        {
            public string uninstallString { get; set; }
            public Version version { get; set; }
        }

    }
}
