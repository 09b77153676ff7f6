/*
 * Holds one update entry's state for a bound view: name, branch, version and flags, plus a
 * download label, a cancel switch and an install progress value. Only DownloadLabel, CanCancel and
 * InstallProgress raise PropertyChanged. Each of them stores the new value before calling
 * RaisePropertyChanged with its own name, so a listener that reads the property during the event
 * sees the new value.
 */
using System.ComponentModel;

namespace TeltaDex.Modules.Settings.Models;

public class AppBackUpdateInfo : INotifyPropertyChanged
{
    private double _installProgress;


    /// <summary>
    /// Plain auto-properties like this one, through IsDownloading, raise no change notice, so a
    /// bound view keeps the value it first read.
    /// </summary>
    public string Name
    {
        get;
        set;
    }

    public string Branch { get; set; }

    public string Version { get; set; }

    public string VersionId { get; set; }



    public bool IsCancel { get; set; }
    public bool IsAutoCancel { get; set; }

    public bool IsDownloading { get; set; }

    private string _downloadLabel;



    public event PropertyChangedEventHandler? PropertyChanged;

    public string? DownloadLabel
    {
        get
        {
            return _downloadLabel;
        }

        set
        {
            this._downloadLabel = value;
            RaisePropertyChanged("DownloadLabel");
        }
    }

    /// <summary>
    /// Starts true, so a new entry allows cancelling until code sets it to false.
    /// </summary>
    private bool _canCancel = true;

    public bool CanCancel
    {
        get
        {
            return this._canCancel;
        }

        set
        {
            this._canCancel = value;
            RaisePropertyChanged("CanCancel");
        }
    }

    public double InstallProgress
    {
        get
        {
            return _installProgress;
        }

        set
        {
            _installProgress = value;
            RaisePropertyChanged("InstallProgress");
        }
    }

    /// <summary>
    /// This is public, so outside code can raise a notice for any name. The string must match a
    /// property name for a binding to refresh.
    /// </summary>
    public void RaisePropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
