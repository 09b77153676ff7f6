/*
 * Drives a dialog that lists MRTD versions from the web platform and installs the chosen one for a
 * single app. The constructor starts GetVersions on a worker thread. GetVersions fills
 * MRTDVersions on the UI dispatcher and preselects the first entry, or closes the dialog when the
 * query returns null. Update hands SelectedVersion to an MRTDActuator and runs UpdateSingleApp in
 * the background while IsBusy shows progress, then deletes the temp mrtd folder. Closing the
 * dialog during an update cancels the actuator's token source.
 */
using Caliburn.Micro;
using QUAREFEN.Common.Tool.WebAPI;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TeltaDex.Helpers;
using TeltaDex.Interface;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Properties;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    public class MRTDUpdateViewModel : Screen, IBusyIndicatorWindow
    {
        private ObservableCollection<SoftwareVersion> _mrtdVersions;
        private SoftwareVersion _selectedVersion;
        private bool _isBusy = false;
        private string _appName;
        private string _busyMessage = "";
        /// <summary>
        /// Non-null only while Update is running; CanCloseAsync uses null to know there is nothing
        /// to cancel.
        /// </summary>
        private CancellationTokenSource _updateCancelTokenSource;
        public MRTDUpdateViewModel(string appname)
        {
            MRTDVersions = new ObservableCollection<SoftwareVersion>();
            AppName = appname;
            // Keeps the constructor from waiting on the network. Collection changes inside
            // GetVersions are marshalled back to the UI thread.
            Task.Run(() =>
            {
                GetVersions();
            });
        }

        public string AppName
        {
            get; set;
        }
        public SoftwareVersion SelectedVersion
        {
            get => _selectedVersion;
            set
            {
                _selectedVersion = value;
                NotifyOfPropertyChange(() => SelectedVersion);
            }
        }
        public string BusyMessage
        {
            get => _busyMessage;
            set
            {
                _busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }
        public ObservableCollection<SoftwareVersion> MRTDVersions
        {
            get => _mrtdVersions;
            set
            {
                _mrtdVersions = value;
                NotifyOfPropertyChange(() => MRTDVersions);
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public async void GetVersions()
        {
            IsBusy = true;
            BusyMessage = AppResources.Retrievinginformation;
            // When no user is logged in, nothing is loaded and the busy state is simply cleared
            // below.
            if (IoC.Get<MainViewModel>().IsLogin)
            {
                var user = IoC.Get<MainViewModel>().LoginedUser;
                var versions = await WebPlatformHelper.TryGetVersions(user.LoginUserName, user.LoginPassword, "MRTD");
                if (versions != null)
                {
                    // The bound ObservableCollection must be changed on the UI thread, because
                    // this method starts from the constructor's Task.Run.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MRTDVersions.Clear();
                        versions.ForEach(d => MRTDVersions.Add(d));
                        if (MRTDVersions.Count > 0)
                        {
                            SelectedVersion = MRTDVersions[0];
                        }
                    });
                }
                else
                {
                    // A null result closes the dialog. An empty list instead keeps the dialog open
                    // with nothing selected.
                    TryCloseAsync();
                }
            }
            NotifyOfPropertyChange(() => MRTDVersions);
            BusyMessage = "";
            IsBusy = false;
        }

        public async void Update()
        {
            try
            {
                // The view model passes itself to the actuator. The actuator's token source is
                // captured before the work starts, so a close during the update can cancel it.
                MRTDActuator mrtdActuator = new MRTDActuator(SelectedVersion, this);
                _updateCancelTokenSource = mrtdActuator.UpdateCancellationTokenSource;
                IsBusy = true;
                BusyMessage = $"{RTPCResources.UpdateComponentsText}";
                // The token only stops the delegate from starting if it is already cancelled; that
                // case throws at this await and lands in the outer catch. Stopping a running
                // update depends on the actuator observing the token.
                await Task.Run(async () =>
                {
                    try
                    {
                        await mrtdActuator.UpdateSingleApp(AppName);
                        BusyMessage = $"{Resources.UpdateComponentsDone}";
                        // Keeps the done message visible for two seconds before the dialog closes.
                        Thread.Sleep(2000);
                        TryCloseAsync();
                    }
                    catch (Exception ex)
                    {
                        // Errors inside the background work are shown on the UI thread and logged,
                        // not rethrown. The outer catch sees only failures from creating the
                        // actuator or starting the task.
                        Execute.OnUIThread(() => NewMessageBox.Show(ex.Message));
                        IoC.Get<ILogManager>().SystemLogger.Error($"更新MRTD失败:{ex.Message}");
                    }
                }, _updateCancelTokenSource.Token);
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error($"更新MRTD失败:{ex.Message}");
            }
            finally
            {              
                // Runs after success, failure or cancellation. Clearing the token means a later
                // close does not cancel a finished update, and the temp mrtd folder is removed
                // either way.
                _updateCancelTokenSource = null;
                IsBusy = false;
                if (Directory.Exists(Path.Combine(Path.GetTempPath(), "mrtd")))
                {
                    MRTDActuator.DeleteFolder(Path.Combine(Path.GetTempPath(), "mrtd"));
                }
            }
        }

        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            // Requests cancellation of an in-flight update. The close itself proceeds under the
            // base rules without waiting for the update to stop.
            if (_updateCancelTokenSource is not null)
                _updateCancelTokenSource.Cancel();
            return base.CanCloseAsync(cancellationToken);
        }


    }
}
