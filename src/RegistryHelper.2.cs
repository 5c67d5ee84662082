/*
 * Reads the product's version and install location from the 64-bit local machine registry view. It
 * deletes the product key from the current user hive and checks the Visual C++ runtime version
 * recorded in the registry.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using System.Runtime.Versioning;

namespace SetupLib
{
    static class RegistryHelper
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
        /// Returns null when the key or value is missing and an empty string when reading throws,
        /// so callers can see two different empty results.
        /// </summary>
        private static string GetRegValue(string key)
        {
            try
            {
                using (RegistryKey local = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey regkey = local?.OpenSubKey(Product.ProductInfo.RegisterSoftwarePath, false))
                {
                    object val = regkey?.GetValue(key);
                    return val?.ToString();
                }
            }
            catch (Exception)
            {
            }

            return "";
        }


        /// <summary>
        /// Stops quietly if the key is missing; any exception is swallowed, so the call never fails
        /// outward.
        /// </summary>
        public static void DeleteReg()
        {
            try
            {
                RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                RegistryKey regkey = root.OpenSubKey(Product.ProductInfo.RegisterSoftwarePath, false);
                if (regkey == null)
                {
                    return;
                }

                root.DeleteSubKeyTree(Product.ProductInfo.RegisterSoftwarePath, false);
                regkey.Close();
                root.Close();
            }
            catch { }
        }

        public static bool HasInstalledVCRedist15to19x64()
        {
            using RegistryKey regkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\DevDiv\\VC\\Servicing\\14.0\\RuntimeMinimum", false);
            if (regkey == null)
            {
                return false;
            }

            // A missing value reads as "0.0". Example: "14.36.32532" is at least 14.29.30040 and
            // returns true, while "14.28.29914" returns false. A value that Version cannot parse
            // throws out of this method.
            return new Version(regkey.GetValue(VersionKey, "0.0").ToString()) >= new Version("14.29.30040");
        }
    }
}
