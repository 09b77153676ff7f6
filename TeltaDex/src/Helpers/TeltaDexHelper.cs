/*
 * Reads and writes the application settings as JSON at a fixed path under Program Files.
 * GetAppSetting creates the folder if it is absent, then either deserializes the existing file or
 * writes a default AppSetting and returns it. SaveAppSetting overwrites the file with the
 * serialized settings.
 */
using TeltaDex.Managers.Interfaces;
using Newtonsoft.Json;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using TeltaDex.Modules.MainWindow.ViewModels;
using Caliburn.Micro;
using TeltaDex.Models;

namespace TeltaDex.Helpers
{
    public static class TeltaDexHelper
    {
        private static string settingFilePath = @"C:\Program Files\Teltadex\Teltadexsettings.json";
        private static string settingFolder = @"C:\Program Files\Teltadex";

        public static AppSetting GetAppSetting()
        {
            if (!Directory.Exists(settingFolder))
            {
                Directory.CreateDirectory(settingFolder);
            }

            if (File.Exists(settingFilePath))
            {
                string readContents;
                using (StreamReader streamReader = new StreamReader(settingFilePath, Encoding.UTF8))
                {
                    readContents = streamReader.ReadToEnd();
                }
                return JsonConvert.DeserializeObject<AppSetting>(readContents);
            }
            else
            {
                AppSetting appSetting = new AppSetting();
                var data = JsonConvert.SerializeObject(appSetting);
                // Writing the defaults on the first call means later reads find the file.
                File.WriteAllText(settingFilePath, data);
                return appSetting;
            }
        }

        public static void SaveAppSetting(AppSetting appSetting)
        {
            string appSettingstring = JsonConvert.SerializeObject(appSetting);
            // Replaces the whole file and relies on the folder already existing, which
            // GetAppSetting ensures.
            File.WriteAllText(settingFilePath, appSettingstring);
        }

    }
}
