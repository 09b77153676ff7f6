/*
 * A dialog screen downloads and installs compilers through the CompilersHelper held by
 * MainViewModel. InsatallCompilers awaits the download, passing this view model and a cancellation
 * token, and then awaits the install. CanCloseAsync cancels a running download and asks the user
 * what to do. A yes hands the download to a background task if local files are missing. A no
 * restarts the download with a new token source.
 */
using Caliburn.Micro;
using NLog;
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaDex.Managers;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Properties;

namespace TeltaDex.Modules.SubModules.Apps.ViewModels;
public class CompilerDetailViewModel : Screen
{
    private CompilersHelper _compilersHelper = null;
    private string _appPath = "";
    private string _tipmessage = "";
    private int _installProgress=0;
    private bool _isDownloading=false;
    private bool _isInstalling = false;
    /// <summary>
    /// Each resource lookup falls back to an empty string so the bound text is never null.
    /// </summary>
    private string _installButtonText = AppResources.InstallText??"";
    private bool _canInstall=true;
    public string TipMessage { get=>_tipmessage; set
        {
            _tipmessage = value;
            NotifyOfPropertyChange(nameof(TipMessage));
        } }
    public bool IsDownloading
    {
        get=>_isDownloading;set
        {
            _isDownloading = value;
            NotifyOfPropertyChange(nameof(IsDownloading));
        }
    }
    public string InstallButtonText { get => _installButtonText;
        set{
            _installButtonText = value;
            NotifyOfPropertyChange(nameof(InstallButtonText));
        } }
    public int InstallProgress
    {
        get => _installProgress; set
        {
            _installProgress=value;
            NotifyOfPropertyChange(nameof(InstallProgress));
        } }
    public bool CanInstall
    {
        get => _canInstall; set
        {
            _canInstall = value;
            NotifyOfPropertyChange(nameof(CanInstall));
        } }

    /// <summary>
    /// Replaced after each cancellation, because a cancelled source cannot be reset. The next
    /// download therefore needs a fresh token.
    /// </summary>
    private CancellationTokenSource _tokenSource;
    /// <summary>
    /// CanCloseAsync reads this to decide whether to ask before closing during the install phase.
    /// </summary>
    public bool IsInstalling { get => _isInstalling; set
        {
            _isInstalling = value;
        } }
    public CompilerDetailViewModel(string appPath)
    {
        _appPath = appPath;
        _compilersHelper = IoC.Get<MainViewModel>().CompilersHelper;
        _tokenSource = new CancellationTokenSource();
        TipMessage = AppResources.CannotfindCompilerTip??"";
    }
    /// <summary>
    /// This is async void, so callers cannot await it. A download exception shows its message and
    /// stops. A false download result skips the install and leaves TipMessage as it was.
    /// </summary>
    public async void InsatallCompilers()
    {

        bool download = false;
        try
        {
            // The token passed here comes from the current _tokenSource, which CanCloseAsync
            // cancels when the dialog is closed during a download.
            download = await _compilersHelper.DownloadCompilers(this,_tokenSource.Token);
        }catch(Exception ex)
        {
            TipMessage = ex.Message;
            return;
        }
        if (download)
        {
            TipMessage = AppResources.InstallingText??"";
            IsInstalling = true;
            var install = await _compilersHelper.InstallCompilers();
            IsInstalling = false;
            if (install)
            {
                TipMessage = AppResources.InstallDone??"";
                // IsInstalling is already false here, so closing does not hit the install
                // confirmation in CanCloseAsync.
                TryCloseAsync(true);
            }
            else
            {
                TipMessage = AppResources.InstallCompilersError ?? "";
            }
            CanInstall = true;
        }

    }
    /// <summary>
    /// There are three cases. During a download it cancels first and then asks. During an install
    /// it only asks. Otherwise it closes at once.
    /// </summary>
    public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
    {
        if (_tokenSource != null)
        {
            if (IsDownloading)
            {
                // The cancel happens before the prompt, so the download is already stopped while
                // the user decides.
                _tokenSource.Cancel();
                var result = NewMessageBox.Show(AppResources.DownloadInterruptText ?? "", Properties.Resources.Warning ?? "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
                if (result)
                {
                    if (!_compilersHelper.CompilersCheckLocalFile())
                    {
                        // The background download is started but not awaited, so the dialog closes
                        // while it runs.
                        Task.Run(() => _compilersHelper.BackgroundDownloadCompilers());
                    }
                    return Task.FromResult(true);
                }
                else
                {
                    // The old source is cancelled, so a new one is needed before InsatallCompilers
                    // starts the download again. Close is refused while it runs.
                    _tokenSource = new CancellationTokenSource();
                    TipMessage = AppResources.GetingDownloadResources ?? "";
                    InsatallCompilers();
                    return Task.FromResult(false);

                }
            }
            else if (IsInstalling)
            {
                var result = NewMessageBox.Show(AppResources.DownloadInterruptText ?? "", Properties.Resources.Warning ?? "", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Warning);
                if (result)
                {
                    return Task.FromResult(true);
                }
                return Task.FromResult(false);

            }
            else
            {
                return Task.FromResult(true);
            }
        }
        // This is reached only when _tokenSource is null. The constructor always sets it.
        return base.CanCloseAsync(cancellationToken);
    }
}
