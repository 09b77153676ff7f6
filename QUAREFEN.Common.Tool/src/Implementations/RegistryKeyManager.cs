/*
 * Keeps settings and a list of applications under HKEY_CURRENT_USER\Software\TeltaDex. Instance
 * creates one shared object under a lock and runs Init once, which creates the root key and its
 * Softwares subkey when absent and loads TeltaDexPath. Each application is a subkey of Softwares
 * named by AppCache.Name, holding four string values. The add, update, lookup, list and delete
 * methods each open and close the registry key themselves, so no handle is kept between calls. The
 * compiler path is read from a separate Compilers key.
 */
using QUAREFEN.Common.Tool.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace QUAREFEN.Common.Tool.Implementations
{
    public class RegistryKeyManager
    {
        /// <summary>
        /// Cached copy of the TeltaDexPath registry value, filled by Init and written through by
        /// the property setter.
        /// </summary>
        private string _teltaDexPath = string.Empty;

        public const string DefaultRegistryPath = @"Software\TeltaDex";
   
        public const string DefaultSubRegistryPath = @"Software\TeltaDex\Softwares";
        public const string DefaultSubRegistryName = @"Softwares";

        public const string DefaultCompilersPath= @"Software\TeltaDex\Compilers";

        public string TeltaDexPath
        {
            get
            {
                return _teltaDexPath;
            }
            set
            {
                // Setting the same path again skips the registry write; SetKey does nothing if the
                // root key is missing.
                if (_teltaDexPath != value)
                {
                    _teltaDexPath = value;
                    SetKey(DefaultRegistryPath, "TeltaDexPath", value);
                }
            }
        }

        private static RegistryKeyManager _instance;
        private static readonly object _lock = new object();

        public static RegistryKeyManager Instance
        {
            get
            {
                // The lock makes creation and Init happen once even when several threads read
                // Instance together.
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new RegistryKeyManager();
                        _instance.Init();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Protected, so instances come only from Instance or a subclass.
        /// </summary>
        protected RegistryKeyManager()
        {
        }
        protected void Init()
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(DefaultRegistryPath, true);
                if (key == null)
                {
                    // First run: create the root and Softwares keys and store TeltaDexPath, which
                    // is still empty at this point.
                    key =Registry.CurrentUser.CreateSubKey(DefaultRegistryPath,
                        RegistryKeyPermissionCheck.ReadWriteSubTree);
                    var softwareKey = key.CreateSubKey(DefaultSubRegistryName,
                       RegistryKeyPermissionCheck.ReadWriteSubTree);

                    softwareKey.Close();
                    softwareKey.Dispose();
                    key.SetValue("TeltaDexPath", TeltaDexPath, RegistryValueKind.String);
                }
                // Gives null rather than "" when the value exists but is not a string.
                _teltaDexPath = key.GetValue("TeltaDexPath", "") as string;

                key.Close();
                key.Dispose();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void AddAppInfo(AppCache app)
        {
            // If the Softwares key is missing, nothing is stored; Init creates it only together
            // with a new root key.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(DefaultSubRegistryPath, true);
            if (key != null)
            {
                // CreateSubKey opens an existing subkey, so adding the same name twice overwrites
                // its values instead of adding a second entry.
                RegistryKey subKey = key.CreateSubKey(app.Name, RegistryKeyPermissionCheck.ReadWriteSubTree);
                subKey.SetValue("Name", app.Name, RegistryValueKind.String);
                subKey.SetValue("StartupArgs", app.StartupArgs, RegistryValueKind.String);
                subKey.SetValue("StartupPath", app.StartupPath, RegistryValueKind.String);
                subKey.SetValue("StartupName", app.StartupName, RegistryValueKind.String);

                subKey.Close();
                subKey.Dispose();

                key.Close();
                key.Dispose();
            }
        }

        public void UpdateAppInfo(AppCache app)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(DefaultSubRegistryPath, true);
            if (key != null)
            {
                RegistryKey subKey = key.OpenSubKey(app.Name, true);
                if (subKey != null)
                {
                    subKey.SetValue("Name", app.Name, RegistryValueKind.String);
                    subKey.SetValue("StartupArgs", app.StartupArgs, RegistryValueKind.String);
                    subKey.SetValue("StartupPath", app.StartupPath, RegistryValueKind.String);
                    subKey.SetValue("StartupName", app.StartupName, RegistryValueKind.String);

                    subKey.Close();
                    subKey.Dispose();

                    key.Close();
                    key.Dispose();
                    return;
                }
                else
                {
                    // An unknown name is added instead; AddAppInfo opens its own handle, so this
                    // one is still closed here.
                    AddAppInfo(app);

                    key.Close();
                    key.Dispose();
                }

            }

        }
        public bool HasAppInfo(string name)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(DefaultSubRegistryPath, true);
            if (key != null)
            {
                RegistryKey subKey = key.OpenSubKey(name, true);
                var result = subKey != null;
                subKey?.Close();
                subKey?.Dispose();

                key.Close();
                key.Dispose();

                return result;
            }
            return false;
        }

        public AppCache GetAppInfo(string name)
        {
            AppCache app = new AppCache();
            RegistryKey key = Registry.CurrentUser.OpenSubKey(DefaultSubRegistryPath, true);
            if (key != null)
            {
                RegistryKey subKey = key.OpenSubKey(name, true);
                // Returns null for an unknown name, but a blank AppCache when the Softwares key
                // itself is missing.
                if (subKey == null) { key.Close(); key.Dispose(); return null; }

                // A missing value comes back as "", while a value that is not a string comes back
                // as null.
                app.Name = subKey.GetValue("Name", "") as string;
                app.StartupArgs = subKey.GetValue("StartupArgs", "") as string;
                app.StartupPath = subKey.GetValue("StartupPath", "") as string;
                app.StartupName = subKey.GetValue("StartupName", "") as string;

                subKey.Close();
                subKey.Dispose();

                key.Close();
                key.Dispose();
            }

            return app;
        }

        public List<AppCache> GetApps()
        {
            List<AppCache> apps = new List<AppCache>();
            RegistryKey key = Registry.CurrentUser.OpenSubKey(DefaultSubRegistryPath, true);
            if (key != null)
            {
                // Each name is read again through GetAppInfo, which reopens the Softwares key per
                // entry; the list is empty, not null, when there is no key or no subkey.
                string[] regKeyNames = key.GetSubKeyNames();
                if (regKeyNames != null)
                {
                    foreach (string regKeyName in regKeyNames)
                    {
                        AppCache app = GetAppInfo(regKeyName);
                        apps.Add(app);
                    }
                    return apps;
                }
                return apps;
            }
            return apps;
        }

        public void DeleteAppInfo(string name)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(DefaultSubRegistryPath, true);
            if (key != null)
            {
                // The single-argument DeleteSubKey throws when the named subkey does not exist.
                key.DeleteSubKey(name);

                key.Close();
                key.Dispose();
            }
        }


        private void SetKey(string path, string name, string value)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(path, true);
                if (key != null)
                {
                    key.SetValue(name, value, RegistryValueKind.String);

                    key.Close();
                    key.Dispose();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public string? GetCompilerPath()
        {
            string? path = null;
            RegistryKey key = Registry.CurrentUser.OpenSubKey(DefaultCompilersPath, true);
            if (key!=null) 
            {
                // Null is returned when the Compilers key is missing or CompilerPath is absent,
                // empty or not a string.
                string p= key.GetValue("CompilerPath", "") as string;
                if (!string.IsNullOrEmpty(p)) 
                {
                    path = p;
                }

                key.Close();
                key.Dispose();
            }
            return path;
        }
    }
}
