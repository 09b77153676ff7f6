/*
 * Three guard checks each take a shared view model from the Caliburn.Micro IoC container and ask
 * whether some work is still running. When it is, the check writes a localized text into message
 * and returns false. Otherwise it returns true and leaves message as it was.
 * CleanCacheViewModel.StatusCheck calls the app check first and then the RTPC check, and turns the
 * first false into an exception.
 */
using Caliburn.Micro;
using System.Linq;
using System.Windows;
using TeltaDex.Models;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.Settings.ViewModels;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels;

namespace TeltaDex.Modules.Settings;
public static class UpdateHelper
{
    public static bool AppUpdateCheck(ref string message)
    {
        var myFunctions = IoC.Get<AppsViewModel>().MyFunctions;
        if (myFunctions.Any(x => x.appDetailViewModel.Downloading))
        {
            // Titles are padded with a space on each side, so downloads named A and B give " A  B
            // " for the format placeholder.
            var downloadFunction = myFunctions.Where(x => x.appDetailViewModel.Downloading).ToList();
            string appname = "";
            foreach (var function in downloadFunction)
            {
                appname += $" {function.Title} ";
            }
            // The caller sees this only through the false return, so callers must test the result
            // before using message.
            message = string.Format(Properties.SettingResources.AppUpdateingErrorText, appname);
            return false;
        }
        return true;
    }

    public static bool RTPCUpdateCheck(ref string message)
    {
        var mrtdViewModel = IoC.Get<MRTDViewModel>();
        if (mrtdViewModel.IsBusy)
        {
            message = Properties.SettingResources.RTPCUpdateingErrorText;
            return false;
        }
        return true;
    }
    public static bool TeltadexUpdateCheck(ref string message)
    {
        var mainSettingVM= IoC.Get<MainSettingViewModel>();
        if (mainSettingVM.IsDownloading)
        {
            message = Properties.SettingResources.TeltadexUpdagingErrorText;
            return false;
        }
        return true;
    }
}
