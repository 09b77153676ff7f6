/*
 * Lets the user view and edit the HMS service address and port, stored as JSON in
 * Config\HMSService.config under the user's Documents folder. The constructor loads that file into
 * the string-bound Address and Port properties, or writes a file of defaults when none exists.
 * Save reads the file again so AppKey and AppSecret stay as stored. It then overwrites IP and Port
 * from the view, writes the file back and shows a confirmation owned by the main window.
 */
using Caliburn.Micro;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Properties;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    /// <summary>
    /// JSON shape of the config file. The initializers are the defaults written on first run, and
    /// are also the base Save uses when no file exists yet.
    /// </summary>
    public class HMSServiceConfig
    {
        public string IP { get; set; } = "hms-server.example";
        public int Port { get; set; } = 31001;
        public string AppKey { get; set; } = "YOUR_APP_KEY";
        public string AppSecret { get; set; } = "YOUR_APP_SECRET";
        public HMSServiceConfig()
        {
        }
    }

    public class HMSConfigViewModel : Screen
    {
        string _address;
        /// <summary>
        /// The port is kept as text so the view can bind any input; Save is the only place it is
        /// turned into an int.
        /// </summary>
        string _port;
        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                NotifyOfPropertyChange(nameof(Address));
            }
        }
        public string Port
        {
            get => _port;
            set
            {
                _port = value;
                NotifyOfPropertyChange(nameof(Port));
            }
        }

        public HMSConfigViewModel()
        {
            LoadConfig();
        }

        private void LoadConfig()
        {
            string configDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Config");
            string configFile = Path.Combine(configDir, "HMSService.config");
            // A file whose JSON deserializes to null leaves Address and Port unset. Malformed JSON
            // makes JsonConvert throw, and nothing here catches it, so the exception leaves the
            // constructor.
            if (File.Exists(configFile))
            {
                var data = File.ReadAllText(configFile);
                var config = JsonConvert.DeserializeObject<HMSServiceConfig>(data);
                if (config is not null)
                {
                    Address = config.IP;
                    Port = config.Port.ToString();
                }
            }
            else
            {
                // First run: the view shows the defaults and the same defaults are written out, so
                // later loads and saves find a file.
                HMSServiceConfig hms = new HMSServiceConfig();
                Address = hms.IP;
                Port = hms.Port.ToString();
                var data = JsonConvert.SerializeObject(hms);
                // The Config folder may not exist under Documents; File.WriteAllText would fail
                // without it.
                if (!Directory.Exists(Path.GetDirectoryName(configFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(configFile));

                }
                File.WriteAllText(configFile, data);
                File.WriteAllText(configFile, data);
            }
        }

        public void Save()
        {
            string configDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Config");
            string configFile = Path.Combine(configDir, "HMSService.config");

            HMSServiceConfig config = new HMSServiceConfig();
            // The stored AppKey and AppSecret are kept; only IP and Port change.
            if (File.Exists(configFile))
            {
                // The ?? keeps the default object when the file holds null, so the properties
                // below are never set on null.
                config = JsonConvert.DeserializeObject<HMSServiceConfig>(File.ReadAllText(configFile)) ?? config;
            }
            if (!string.IsNullOrEmpty(Address) && !string.IsNullOrEmpty(Port))
            {
                config.IP = Address;
                if (int.TryParse(Port, out var port))
                {
                    config.Port = port;
                }
            }
            var data = JsonConvert.SerializeObject(config);
            if (!Directory.Exists(Path.GetDirectoryName(configFile)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(configFile));

            }
            File.WriteAllText(configFile, data);
            // The main window is fetched from IoC so the message box has an owner.
            var win = IoC.Get<MainViewModel>().GetView() as Window;
            NewMessageBox.Show(win, Resources.SaveSuccessText, Resources.SaveText);
            // Shows what was actually stored, so Port "abc" reappears as the stored port.
            Address = config.IP;
            Port = config.Port.ToString();
        }
    }
}
