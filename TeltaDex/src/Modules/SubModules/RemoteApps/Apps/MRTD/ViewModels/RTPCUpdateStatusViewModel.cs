/*
 * Shows progress for an RTPC update that MRTDActuator runs. The constructor fills six steps,
 * stores the package path and app list, and starts StartUpdate without awaiting it; the actuator
 * receives this view model and the cancellation source. CanCloseAsync refuses to close while
 * CanCancel is false. Otherwise it cancels the shared token, disconnects scpClient in the
 * background and defers to the base close check.
 */
using Caliburn.Micro;
using Renci.SshNet;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TeltaDex.Models;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Properties;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    /// <summary>
    /// Progress view for an update. MRTDActuator.StartUpdate runs the update and receives this
    /// view model and the cancellation source.
    /// </summary>
    [Export]
    public class RTPCUpdateStatusViewModel : Screen
    {
        private int _selectStepIndex;
        private double _selectStepIndex1 = 0.5;
        private string _message;
        private ObservableCollection<StepItem> _stepItems = new ObservableCollection<StepItem>();
        /// <summary>
        /// One source serves the whole update. Once a close attempt cancels it, it is never reset,
        /// so the token stays cancelled.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private string _rtpcupdatefile;
        private List<string> _updateApps;

        public MRTDActuator MRTDActuator { get; set; }
        /// <summary>
        /// Set from outside; CanCloseAsync disconnects it if it is still connected.
        /// </summary>
        public ScpClient scpClient { get; set; }
        /// <summary>
        /// Starts true, and while it is false, CanCloseAsync refuses to close. A failed StartUpdate
        /// sets it back to true so the dialog can be closed.
        /// </summary>
        public bool CanCancel { get; set; } = true;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyOfPropertyChange("Message");
            }
        }

        public int SelectStepIndex
        {
            get { return _selectStepIndex; }
            set
            {
                _selectStepIndex = value;
                NotifyOfPropertyChange("SelectStepIndex");
            }
        }

        public double SelectStepIndex1
        {
            get { return _selectStepIndex1; }
            set
            {
                _selectStepIndex1 = value;
                NotifyOfPropertyChange("SelectStepIndex1");
            }
        }
        public ObservableCollection<StepItem> StepViewItems
        {
            get { return _stepItems; }
            set
            {
                _stepItems = value;
                NotifyOfPropertyChange("StepViewItems");
            }
        }


        public RTPCUpdateStatusViewModel(MRTDActuator actuator, string rtpcupdatefile = null, List<string> updateApps = null)
        {
            MRTDActuator = actuator;
            // The steps, path and app list are set before StartUpdate runs, since StartUpdate
            // passes the stored fields to the actuator.
            InitList();
            _rtpcupdatefile = rtpcupdatefile;
            _updateApps = updateApps;
            // Not awaited, so the constructor returns while the update is in progress.
            StartUpdate(rtpcupdatefile, updateApps);
        }

        private async Task StartUpdate(string rtpcupdatefile = null, List<string> updateApps = null)
        {

            try
            {
                await MRTDActuator.StartUpdate(this, _cancellationTokenSource, _rtpcupdatefile, _updateApps);
            }
            catch (System.Exception)
            {
                // Any exception from the actuator is absorbed here. Only CanCancel changes; no
                // message or step is set.
                CanCancel = true;
            }
        }

        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            if (!CanCancel)
            {
                NewMessageBox.Show(Resources.CannotClose, "", MessageBoxButton.OK, MessageBoxImage.Information, 180d, 360d);
                return Task.FromResult(false);
            }
            // Cancellation happens before the base answer, so every close attempt that passes the
            // CanCancel check cancels the update.
            _cancellationTokenSource?.Cancel();
            // Disconnecting runs on a worker thread and is not awaited, so closing does not wait
            // for it; errors from Disconnect are ignored.
            Task.Run(() =>
            {
                try
                {
                    if (scpClient != null && scpClient.IsConnected)
                    {
                        scpClient.Disconnect();
                    }
                }
                catch (System.Exception)
                { }
            });
            return base.CanCloseAsync(_cancellationTokenSource.Token);
        }

        private void InitList()
        {
            // Clears Message and appends six steps in fixed order: download, install, RTPC
            // restart, check, adaptation and done.
            Message = "";
            var step = new StepItem()
            {
                ModelText = AppResources.Downloading
            };
            var step2 = new StepItem()
            {
                ModelText = AppResources.InstallingText
            };
            var step3 = new StepItem()
            {
                ModelText = AppResources.RestartRTPCText
            };
            var step4 = new StepItem()
            {
                ModelText = AppResources.Checking
            };
            var step5 = new StepItem()
            {
                ModelText = AppResources.AdaptingText
            };
            var step6 = new StepItem()
            {
                ModelText = AppResources.InstallDone
            };
            StepViewItems.Add(step);
            StepViewItems.Add(step2);
            StepViewItems.Add(step3);
            StepViewItems.Add(step4);
            StepViewItems.Add(step5);
            StepViewItems.Add(step6);
        }
    }
}
