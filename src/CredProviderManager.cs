/*
 * Installs, registers, enables, disables, queries and removes a credential provider DLL for the
 * Windows logon screen. Install copies the DLL from this assembly's folder into System32. Register
 * writes the provider, filter and COM class keys that name it. Uninstall deletes the file and
 * those keys. The on/off state is a Disabled value on the provider key, so Enable and Disable do
 * nothing until Register has created that key. Only Install and Register catch exceptions and log
 * them to the bootstrapper engine; the other methods let them propagate.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;

namespace SetupLib
{
    public class CredProviderManager
    {
        private static readonly string PROVIDER_KEY_BASE = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\Credential Providers";
        private static readonly string CP_FILTER_KEY_BASE = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\Credential Provider Filters";
        private static readonly string CLSID_BASE = @"CLSID";
        private static readonly string ProviderGuid = @"50AA5BFC-1BBF-48BF-B548-8F6EAB969C5D";
        private static readonly string PROVIDER_KEY_BASE_6432 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Authentication\Credential Providers";
        private static readonly string CP_FILTER_KEY_BASE_6432 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Authentication\Credential Provider Filters";
        private static readonly string WINDIR = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
        private static readonly string DllName = @"UISSOCredentialProvider";
        /// <summary>
        /// Target path under the Windows folder, e.g.
        /// C:\Windows\System32\UISSOCredentialProvider.dll when Windows is in C:\Windows.
        /// </summary>
        private static string ProviderDllPath
        {
            get { return Path.Combine(WINDIR, @"System32", DllName + ".dll"); }
        }

        /// <summary>
        /// The doubled braces in the format produce literal braces, so the result is the base path
        /// followed by \{GUID}.
        /// </summary>
        private string ProviderKey
        {
            get { return string.Format(@"{0}\{{{1}}}", PROVIDER_KEY_BASE, ProviderGuid); }
        }

        private string ProviderFilterKey
        {
            get { return string.Format(@"{0}\{{{1}}}", CP_FILTER_KEY_BASE, ProviderGuid); }
        }

        private string Provider6432Key
        {
            get { return string.Format(@"{0}\{{{1}}}", PROVIDER_KEY_BASE_6432, ProviderGuid); }
        }

        private string ProviderFilter6432Key
        {
            get { return string.Format(@"{0}\{{{1}}}", CP_FILTER_KEY_BASE_6432, ProviderGuid); }
        }

        /// <summary>
        /// CLSID key under HKEY_CLASSES_ROOT for the same GUID; Clsid_InProc is its InprocServer32
        /// child, which COM reads to locate the server DLL.
        /// </summary>
        private string Clsid_Root = string.Format("{0}\\{{{1}}}", CLSID_BASE, ProviderGuid);
        private string Clsid_InProc = string.Format(@"{0}\{{{1}}}\{2}", CLSID_BASE, ProviderGuid, "InprocServer32");
        private BootstrapperApplication Bootstrapper;

        public CredProviderManager(BootstrapperApplication bootstrapper)
        {
            Bootstrapper = bootstrapper;
        }

        /// <summary>
        /// Verbose entries get a "UI - " prefix, so Bootstrapper must be non-null before any method
        /// that logs.
        /// </summary>
        private void Log(string msg)
        {
            Bootstrapper.Engine.Log(LogLevel.Verbose, "UI - " + msg);
        }

        public void Install()
        {
            // The source DLL is expected beside the running assembly; if it is absent, nothing is
            // copied and nothing is logged except the path.
            string dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Log("ui sso plugin path: " + dir);
            string dll = System.IO.Path.Combine(dir, DllName + ".dll");
            if (File.Exists(dll))
            {
                try
                {
                    // Overwrite is true, so a reinstall replaces an existing copy; a copy failure
                    // is logged and swallowed.
                    System.IO.File.Copy(dll, ProviderDllPath, true);
                }
                catch (Exception ex)
                {
                    Log("SSO Install: " + ex.Message);
                }
            }
        }

        public void Register()
        {
            try
            {
                // CreateSubKey opens a key that already exists, so a second Register call just
                // rewrites the same values.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProviderKey))
                {
                    key.SetValue("", DllName);
                }

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProviderFilterKey))
                {
                    key.SetValue("", DllName);
                }

                // Both default values hold the bare DLL name with no path, which pairs with
                // Install placing the file in System32.
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(Clsid_Root))
                {
                    key.SetValue("", DllName);
                }

                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(Clsid_InProc))
                {
                    key.SetValue("", DllName);
                    key.SetValue("ThreadingModel", "Apartment");
                }
            }
            catch (Exception ex)
            {
                // The first failure skips the remaining writes and is only logged, so keys written
                // before it stay in place.
                Log("SSO Register: " + ex.Message);
            }
        }

        public void Uninstall()
        {
            // The file deletion has no catch, so a locked DLL throws before any registry key is
            // removed.
            if (File.Exists(ProviderDllPath))
            {
                File.Delete(ProviderDllPath);
            }

            string providerKeyName = "{" + ProviderGuid + "}";

            DeleteRegistryKey(Registry.LocalMachine, PROVIDER_KEY_BASE, providerKeyName);

            DeleteRegistryKey(Registry.LocalMachine, CP_FILTER_KEY_BASE, providerKeyName);

            // InprocServer32 is deleted first because DeleteSubKey throws on a key that still has
            // subkeys; the false flag turns a missing key into a no-op.
            DeleteRegistryKey(Registry.ClassesRoot, CLSID_BASE, providerKeyName + @"\InprocServer32");

            DeleteRegistryKey(Registry.ClassesRoot, CLSID_BASE, providerKeyName);
        }

        public bool Registered()
        {
            bool registered = false;
            // Only the presence of the provider key is checked; the filter and CLSID keys are
            // ignored.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProviderKey))
            {
                if (key != null)
                {
                    registered = true;
                }
            }

            return registered;
        }

        public void Enable()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProviderKey, true))
            {
                if (key != null)
                {
                    key.SetValue("Disabled", 0);
                }
            }
        }

        public bool Enabled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProviderKey))
            {
                if (key == null)
                {
                    return false;
                }

                // A missing value means enabled; otherwise the value is cast to int, so 0 gives
                // true and 1, as written by Disable, gives false.
                object disable = key.GetValue("Disabled");

                if (disable == null)
                {
                    return true;
                }

                return (int)disable == 0;
            }
        }
        //禁用凭证提供程序磁贴
        public void Disable()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProviderKey, true))
            {
                if (key != null)
                {
                    key.SetValue("Disabled", 1);
                }
            }
        }

        /// <summary>
        /// Opens the parent key writable and removes one child path, which may contain backslashes
        /// as in the InprocServer32 case; a missing parent is skipped.
        /// </summary>
        private void DeleteRegistryKey(RegistryKey baseKey, string parentSubKey, string childSubKey)
        {
            using (RegistryKey key = baseKey.OpenSubKey(parentSubKey, true))
            {
                if (key != null)
                {
                    key.DeleteSubKey(childSubKey, false);
                }
            }
        }
    }
}
