/*
 * Fetches the MRTD versions available to the logged-in user once the view has loaded. OnViewLoaded
 * awaits CheckRTPCUpdateInfo, which asks WebPlatformHelper.TryGetVersions for MRTD versions with
 * the main window's stored login. It publishes the result in RTPCVersions. Without a login, it
 * shows a prompt and closes.
 */
using Caliburn.Micro;
using QUAREFEN.Common.Tool.WebAPI;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TeltaDex.Helpers;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Properties;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    public class RTPCUpdateSummaryViewModel : Screen
    {
        public RTPCUpdateSummaryViewModel()
        {
            
        }

        protected async override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            await CheckRTPCUpdateInfo();
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        private string _busyMessage;
        public string BusyMessage
        {
            get { return _busyMessage; }
            set
            {
                _busyMessage = value;
                NotifyOfPropertyChange(() => BusyMessage);
            }
        }

        /// <summary>
        /// Stays null until a fetch returns a non-null list; a null result leaves the previous
        /// value in place.
        /// </summary>
        private List<SoftwareVersion> _rtpcVersions;
        public List<SoftwareVersion> RTPCVersions
        {
            get { return _rtpcVersions; }
            set
            {
                _rtpcVersions = value;
                NotifyOfPropertyChange("RTPCVersions");
            }
        }

        public async Task CheckRTPCUpdateInfo()
        {
            IsBusy = true;
            BusyMessage = AppResources.Retrievinginformation;
            // Sleeps 200 ms on the calling thread before any await happens.
            Thread.Sleep(200);
            // The login state and credentials come from the MainViewModel resolved through the IoC
            // container.
            if (IoC.Get<MainViewModel>().IsLogin)
            {
                var user = IoC.Get<MainViewModel>().LoginedUser;
                List<SoftwareVersion> vers = await WebPlatformHelper.TryGetVersions(user.LoginUserName, user.LoginPassword, "MRTD");
                if (vers != null)
                {
                    RTPCVersions = vers;
                    base.NotifyOfPropertyChange(() => RTPCVersions);
                }
            }
            else
            {
                // Without a login, the dialog shows a prompt and closes; the busy state is still
                // cleared below.
                NewMessageBox.Show(Resources.LoginRequired, "", MessageBoxButton.OK, MessageBoxImage.Information, 180d, 360d);
                CanCloseAsync();
                TryCloseAsync();
            }
            BusyMessage = "";
            IsBusy = false;
        }
    }
}
