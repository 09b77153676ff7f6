/*
 * Code-behind for the settings view. It fills the location combo box with localized LocationType
 * entries and forwards each app's cancel and redownload buttons to the MainSettingViewModel from
 * IoC. It also switches the saved UI language between English and Simplified Chinese.
 */
using Caliburn.Micro;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TeltaDex.Helpers;
using TeltaDex.Managers;
using TeltaDex.Models;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.Settings.ViewModels;

namespace TeltaDex.Modules.Settings.Views
{
    /// <summary>
    /// MainSettingView.xaml 的交互逻辑
    /// </summary>
    public partial class MainSettingView : UserControl
    {
        public MainSettingView()
        {
            InitializeComponent();
            // Each entry is an anonymous object that pairs the enum value with its display text.
            // The two path settings below make SelectedValue the LocationType itself while the
            // list shows Display.
            var locationtype = Enum.GetValues(typeof(LocationType)).Cast<LocationType>()
                              .Select(e => new
                              {
                                  Value = e,
                                  Display = EnumHelper.GetEnumDescription(e)
                              }).ToList();
            locationcomboBox.ItemsSource = locationtype;
            locationcomboBox.DisplayMemberPath = "Display";
            locationcomboBox.SelectedValuePath = "Value";
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries the app identifier. A null or non-string tag does nothing.
            var tag = ((Button)sender).Tag as string;
            if (tag != null)
            {
                IoC.Get<MainSettingViewModel>().CancelAppBackUpdate(tag);
            }
        }
        private void Redownload_Click(object sender, RoutedEventArgs e)
        {
            var tag = ((Button)sender).Tag as string;
            if (tag != null)
            {
                IoC.Get<MainSettingViewModel>().ReDownloadBackApp(tag);
            }
        }

        private void LanguageBtn_Click(object sender, RoutedEventArgs e)
        {
            // The choice follows the running UI culture, not the saved setting. English switches
            // to zh-Hans, and any other language switches to en-US. The change is only saved,
            // which is why the tip asks for a restart.
            CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
            var appSetting = TeltaDexHelper.GetAppSetting();
            if (cultureInfo.TwoLetterISOLanguageName == "en")
            {
                appSetting.Language = "zh-Hans";
            }
            else
            {
                appSetting.Language = "en-US";
            }
            TeltaDexHelper.SaveAppSetting(appSetting);
            NewMessageBox.Show(Properties.SettingResources.LanguageRestartTip, "", MessageBoxButton.OK, MessageBoxImage.Information);   
        }
    }
}
