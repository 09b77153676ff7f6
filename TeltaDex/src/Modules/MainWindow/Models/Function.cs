/*
 * Represents one software entry in the main window, built from a SoftwareInfo record. It decodes
 * the logo, picks a display title, keeps at most two tips and creates the AppDetailViewModel it
 * holds. Setting HaveNewVersion or Installed copies the value into that view model, and Installed
 * also refreshes version data from its Actuator, before PropertyChanged is raised. ButtonClick
 * either launches the installed app or opens the detail page through the MainViewModel taken from
 * the IoC container.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media.Imaging;
using Caliburn.Micro;
using QUAREFEN.Common.Tool.WebAPI;
using NLog;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.ViewModels;

namespace TeltaDex.Modules.MainWindow.Models;

public class Function : INotifyPropertyChanged
{
    private bool _haveNewVersion;
    private bool _installed;
    /// <summary>
    /// Assigned only by the SoftwareInfo constructor. The property setters dereference it, so it
    /// must be set before HaveNewVersion or Installed is assigned.
    /// </summary>
    public AppDetailViewModel appDetailViewModel;

    public string Title { get; internal set; }

    public BitmapImage IconPath { get; internal set; }

    public string[] Tips { get; set; }

    public bool HaveNewVersion
    {
        get => _haveNewVersion;
        set
        {
            _haveNewVersion = value;
            // Both detail-view flags follow the same value, so a new version also makes the update
            // action available.
            appDetailViewModel.HaveNewVersion = value;
            appDetailViewModel.CanUpdate = value;
            RaisePropertyChanged("HaveNewVersion");
        }
    }

    public bool Installed
    {
        get => _installed;
        set
        {
            _installed = value;
            appDetailViewModel.Installed = value;
            // The update log is read only for an installed app, while the version text is read
            // again in either case.
            if (Installed)
            {
                var actuator = appDetailViewModel.Actuator;
                appDetailViewModel.Info = actuator.GetVersion();
                appDetailViewModel.UpdateLog = actuator.GetUpdateLog();
            }

            appDetailViewModel.Info = appDetailViewModel.Actuator.GetVersion();

            // The MRTD version is queried only for apps whose detail view is flagged as needing
            // it.
            if (appDetailViewModel.NeedMRTD)
                appDetailViewModel.MrtdInfo = appDetailViewModel.Actuator.GetMrtdVersion();

            RaisePropertyChanged("Installed");
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public Function()
    {
    }

    public Function(SoftwareInfo softwareInfo)
    {
        IconPath = Base64ImageManager.Base64StringToBitmap(softwareInfo.logo);
        // One package name is shown under a shorter title, and every other name is used as it is.
        if (softwareInfo.name == "VcarEERecorder")
            Title = "VCarER";
        else
            Title = softwareInfo.name;
        Tips = GetTips(softwareInfo.desc);
        appDetailViewModel = new AppDetailViewModel(this, softwareInfo);
        // Install modes "offline" and "both" enable offline install, and any other value leaves
        // the flag as it was.
        if (softwareInfo.installMode == "offline" || softwareInfo.installMode == "both")
            appDetailViewModel.OfflineInstall = true;
    }

    /// <summary>
    /// Splits on ';', drops blank entries and keeps the first two. For example, "a;;b;c" gives
    /// ["a","b"] and "a;" gives ["a"]. A null input throws.
    /// </summary>
    public string[] GetTips(string rawtips)
    {
        var tips = rawtips.Split(';').ToList().Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
        if (tips.Count == 0)
            return tips.ToArray();

        if (tips.Count == 1)
            return tips.ToArray();

        return tips.GetRange(0, 2).ToArray();
    }

    public void OpenDetail()
    {
        var mainViewModel = IoC.Get<MainViewModel>();
        // The null check skips opening when no MainViewModel is returned.
        if (mainViewModel != null)
            mainViewModel.OpenDetail(appDetailViewModel);
    }

    public void ButtonClick()
    {
        if (Installed)
            appDetailViewModel.OpenApp();
        else
            OpenDetail();
    }

    public void RaisePropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
}
