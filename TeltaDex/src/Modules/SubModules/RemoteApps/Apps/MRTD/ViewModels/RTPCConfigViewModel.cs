/*
 * Dialog view model that loads an RTPC node's cluster configuration, lets the user pick a node
 * type, name and IP, and then closes with a result. The constructor starts GetRtpcHMSHost, which
 * reads the config on a worker thread and sets the type flags, HostName and HostIPAddress. Each
 * type flag setter runs UpdateHostIpAddress, which fills NodeType and, except for slave, copies
 * the parent view model's IP address. CheckResult becomes true only when loading succeeds, and
 * Confirm uses it to choose between validating the input and closing with a null result.
 */
using Caliburn.Micro;
using System;
using System.Threading.Tasks;
using System.Windows;
using TeltaDex.Interface;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.ViewModels;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    public class RTPCConfigViewModel : Screen, IBusyIndicatorWindow
    {
        private string _hostName;
        private bool _isBusy;
        private bool _isMasterHost;
        private bool _isSimple;
        private bool _isSlaveHost;
        private bool _isGateway;
        private string _hostIPAddress;
        public MRTDViewModel ViewModel { get; set; }
        public MRTDActuator MRTDActuator { get; set; }
        /// <summary>
        /// Set only by a successful GetRtpcHMSHost; while it is false, Confirm closes with null and
        /// skips validation.
        /// </summary>
        public bool CheckResult { get; set; }
        /// <summary>
        /// Written by UpdateHostIpAddress, then overwritten by GetRtpcHMSHost with the config's raw
        /// nodeType string.
        /// </summary>
        public string NodeType { get; set; }

        public string HostIPAddress
        {
            get
            {
                // While IsMasterHost is true, every read replaces the stored value with
                // ViewModel.IpAddress, so a master IP set from config or by the user is not what
                // gets returned.
                if (IsMasterHost)
                {
                    _hostIPAddress = ViewModel.IpAddress;
                }
                return _hostIPAddress;
            }
            set
            {
                _hostIPAddress = value;
                NotifyOfPropertyChange("HostIPAddress");
            }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }

        public bool IsMasterHost
        {
            get { return _isMasterHost; }
            set
            {
                _isMasterHost = value;
                // Each type setter runs UpdateHostIpAddress before notifying, so NodeType and
                // HostIPAddress are already updated when listeners react.
                UpdateHostIpAddress();
                NotifyOfPropertyChange(() => IsMasterHost);
            }
        }
        
        public bool IsSimple
        {
            get { return _isSimple; }
            set
            {
                _isSimple = value;
                UpdateHostIpAddress();
                NotifyOfPropertyChange(() => IsSimple);
            }
        }

        public bool IsGateway
        {
            get { return _isGateway; }
            set
            {
                _isGateway = value;
                UpdateHostIpAddress();
                NotifyOfPropertyChange(() => IsGateway);
            }
        }

        public bool IsSlaveHost
        {
            get { return _isSlaveHost; }
            set
            {
                _isSlaveHost = value;
                UpdateHostIpAddress();
                NotifyOfPropertyChange(() => IsSlaveHost);
            }
        }
        private string _busyMessage = "";
        public RTPCConfigViewModel(MRTDViewModel viewModel, MRTDActuator mrtdActuator)
        {
            // ViewModel must be assigned before GetRtpcHMSHost starts, because the type flag
            // setters it triggers read ViewModel.IpAddress.
            ViewModel = viewModel;
            MRTDActuator = mrtdActuator;
            // Not awaited, so the constructor returns while the config is still loading; IsBusy
            // stays true until loading ends.
            GetRtpcHMSHost();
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
        public string HostName
        {
            get { return _hostName; }
            set
            {
                _hostName = value;
                NotifyOfPropertyChange("HostName");
            }
        }

        /// <summary>
        /// Picks NodeType by fixed priority: master, gateway, slave, simple. Setting one flag does
        /// not clear the others, so with IsMasterHost and IsSlaveHost both true, NodeType is
        /// master. A slave keeps its own HostIPAddress, while the other types take
        /// ViewModel.IpAddress. With no flag set, nothing changes.
        /// </summary>
        private void UpdateHostIpAddress()
        {
            if (IsMasterHost)
            {
                NodeType = "master";
                HostIPAddress = ViewModel.IpAddress;
            }
            else if (IsGateway)
            {
                NodeType = "gateway";
                HostIPAddress = ViewModel.IpAddress;
            }else if (IsSlaveHost)
            {
                NodeType = "slave";
            }
            else if (IsSimple)
            {
                NodeType = "simple";
                HostIPAddress = ViewModel.IpAddress;
            }
        }

        public async Task GetRtpcHMSHost()
        {
            IsBusy = true;
            BusyMessage = "正在获取RTPC配置信息....";
            try
            {
                await Task.Run(new Action(() =>
                {
                    var configInfo = MRTDActuator.GetOrCreateRTPCConfigInfo();
                    // A null or empty config field leaves the current value untouched. An unknown
                    // nodeType sets no flag but is still copied into NodeType.
                    if (!string.IsNullOrEmpty(configInfo.nodeType))
                    {
                        switch (configInfo.nodeType)
                        {
                            case "slave":
                                IsSlaveHost = true;
                                break;
                            case "master":
                                IsMasterHost = true;
                                break;
                            case "gateway":
                                IsGateway = true;
                                break;
                            case "simple":
                                IsSimple = true;
                                break;
                        }
                        // Assigned after the switch, so the config string wins over what
                        // UpdateHostIpAddress wrote.
                        NodeType = configInfo.nodeType;
                    }
                    if(!string.IsNullOrEmpty(configInfo.nodeName))
                    {
                        HostName = configInfo.nodeName;
                    }
                    if(!string.IsNullOrEmpty(configInfo.masterIP))
                    {
                        // Set after the type flags, so for gateway, simple and slave nodes the
                        // config's masterIP replaces any address UpdateHostIpAddress copied; for a
                        // master the getter still returns ViewModel.IpAddress.
                        HostIPAddress = configInfo.masterIP;
                    }
                    CheckResult = true;
                }));
            }
            catch (OperationCanceledException)
            {
                // A cancelled load closes the dialog with false.
                TryCloseAsync(false);
            }
            catch (Exception e)
            {
                // Other failures are logged and shown over the main window before the dialog
                // closes with false; CheckResult stays false.
                var log = IoC.Get<ILogManager>();
                log.SystemLogger.Error("获取集群配置信息:" + e.Message);
                MessageBox.Show(IoC.Get<MainViewModel>().GetView() as Window, "获取集群配置信息:" + e.Message);
                TryCloseAsync(false);
            }
            finally
            {
                // Runs on every path, so the busy state is cleared even after a failure.
                IsBusy = false;
            }
        }
        /// <summary>
        /// Checks run in order: node name, then a chosen node type, then an IP address for slaves
        /// only. The first failure shows a message and keeps the dialog open. Example: a slave
        /// named n1 with a blank IP gets the IP message.
        /// </summary>
        public async void Confirm()
        {  
            if (CheckResult)
            {
                var window = IoC.Get<MainViewModel>().GetView() as Window;
                if (string.IsNullOrWhiteSpace(HostName))
                {
                    MessageBox.Show(window, "节点名称不能为空");
                    return;
                }
                if (IsMasterHost || IsGateway || IsSlaveHost || IsSimple)
                {
                    if (IsSlaveHost)
                    {
                        if (string.IsNullOrWhiteSpace(HostIPAddress))
                        {
                            MessageBox.Show(window, "IP地址不能为空");
                            return;
                        }
                    }
                    TryCloseAsync(true);
                }
                else
                {
                    MessageBox.Show(window, "请选择节点类型");
                    return;
                }
            }
            else
            {
                // Loading never succeeded, so the dialog closes with a null result instead of true
                // or false.
                TryCloseAsync(null);
            }
        }
    }
}
