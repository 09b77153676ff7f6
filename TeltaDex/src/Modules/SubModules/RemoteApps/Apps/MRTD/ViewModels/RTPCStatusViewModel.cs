/*
 * Dialog that reads the RTPC's version and the MRTD and DRTD running states and lists them as
 * three rows. The constructor starts LoadStatusList without awaiting it. LoadStatusList runs
 * MRTDActuator.GetRTPCStatus on a worker thread, allows it five seconds, and on success appends
 * rows to StatusList. A timeout or any failure is logged and shown in a message box, and the
 * dialog closes.
 */
using Caliburn.Micro;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using TeltaDex.Interface;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models;
using TeltaDex.Properties;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    public class RTPCStatusViewModel : Screen, IBusyIndicatorWindow
    {
        private string _busyMessage = "";
        private bool _isBusy;
        private ObservableCollection<RTPCStatusInfo> _statusList = new ObservableCollection<RTPCStatusInfo>();

        public MRTDActuator MRTDActuator { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        public string BusyMessage
        {
            get { return _busyMessage; }
            set
            {
                _busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }

        public ObservableCollection<RTPCStatusInfo> StatusList
        {
            get { return _statusList; }
            set
            {
                _statusList = value;
                NotifyOfPropertyChange(() => StatusList);
            }
        }

        public RTPCStatusViewModel(MRTDActuator mrtdActuator)
        {
            MRTDActuator = mrtdActuator;
            LoadStatusList();
        }
        public async Task LoadStatusList()
        {
            IsBusy = true;
            RTPCStatus rtpcStatus = null;
            try
            {
                // The worker writes rtpcStatus through the closure; it is read only after WhenAny
                // reports that this task finished.
                var statusCheck = Task.Run(() =>
                {
                    try
                    {
                        rtpcStatus = MRTDActuator.GetRTPCStatus();
                    }
                    catch (Exception e)
                    {
                        Caliburn.Micro.IoC.Get<ILogManager>().SystemLogger.Error("RTPCStatusCheck失败:" + e.Message);
                        throw e;
                    }
                });
                // Whichever task finishes first wins, and on timeout the status read keeps running
                // in the background. A faulted status task also counts as finished; its exception
                // is not rethrown here because it is not awaited. rtpcStatus then stays null, so
                // the user sees RetrieveError rather than the original message.
                var completedTask = await Task.WhenAny(statusCheck, Task.Delay(TimeSpan.FromSeconds(5)));
                if (completedTask != statusCheck)
                {
                    throw new Exception(Resources.OvertimeError);
                }
                if (rtpcStatus != null)
                {
                    // Rows are appended, so each call adds three more. The version row leaves
                    // Result null; the two service rows carry their running flag in Result and a
                    // running or stopped text in Tip.
                    StatusList.Add(new RTPCStatusInfo() { Title = "RTPC", Message = AppResources.VersionText, Tip = rtpcStatus.RTPCVersion });
                    StatusList.Add(new RTPCStatusInfo() { Title = "MRTD", Message = Resources.StatusText, Tip = rtpcStatus.MRTDStatus ? Resources.RunningText : Resources.StopedText, Result = rtpcStatus.MRTDStatus });
                    StatusList.Add(new RTPCStatusInfo() { Title = "DRTD", Message = Resources.StatusText, Tip = rtpcStatus.DRTDStatus ? Resources.RunningText : Resources.StopedText, Result = rtpcStatus.DRTDStatus });
                }
                else
                {
                    throw new Exception(Resources.RetrieveError);
                }
            }
            catch (Exception ex)
            {
                Caliburn.Micro.IoC.Get<ILogManager>().SystemLogger.Error("RTPCStatusCheck失败:" + ex.Message);
                NewMessageBox.Show($"{ex.Message}", "", MessageBoxButton.OK, MessageBoxImage.Information, 180d, 360d);
                TryCloseAsync();
            }
            finally
            {
                // Runs on every path, so the busy state is cleared after success, timeout or
                // failure.
                IsBusy = false;
            }
        }

        public void Close()
        {
            TryCloseAsync();
        }
    }
}
