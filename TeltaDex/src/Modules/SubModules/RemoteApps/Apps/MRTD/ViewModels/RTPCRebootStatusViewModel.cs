/*
 * Progress view for a manual RTPC reboot. The constructor builds a two-step list and starts
 * ExecuteData. ExecuteData hands this view model to MRTDActuator.RebootRTPCManual on a worker
 * thread and reports the outcome through Message and SelectStepIndex. Socket, SSH authentication,
 * SSH connection and SSH timeout failures each map to their own logged error and user message.
 */
using Caliburn.Micro;
using Renci.SshNet.Common;
using System;
using System.Threading;
using System.Threading.Tasks;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Models;
using TeltaDex.Properties;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    public class RTPCRebootStatusViewModel : RTPCBaseStatusViewModel
    {
        public MRTDActuator Actuator { get; set; }
        public RTPCRebootStatusViewModel(MRTDActuator actuator)
        {
            Actuator = actuator;
            // The steps must exist before ExecuteData starts, since the actuator receives this view
            // model while the reboot runs.
            InitData();
            ExecuteData();
        }

        public override void InitData()
        {
            // Clears Message and appends the reboot step and the done step; the steps are added to
            // any already present, not replaced.
            Message = "";
            var step = new StepItem()
            {
                ModelText = Resources.RebootRTPC
            };
            var step2 = new StepItem()
            {
                ModelText = Resources.RebootDone
            };
            StepViewItems.Add(step);
            StepViewItems.Add(step2);
        }

        /// <summary>
        /// Success sets SelectStepIndex to 100, and every failure path sets it to 1. Exceptions
        /// thrown inside Task.Run reach these catch blocks with their original types through await,
        /// so an SSH or socket exception from the actuator is handled by its own catch.
        /// </summary>
        public async override void ExecuteData()
        {
            try
            {
                Message = Resources.RestartingRTPC + "...";
                await Task.Run(() =>
                {
                    // Waits one second on the worker thread before the reboot starts, leaving the
                    // UI thread free.
                    Thread.Sleep(1000);
                    var res = Actuator.RebootRTPCManual(this);
                    if (!res)
                    {
                        // A false return becomes a plain Exception. It lands in the last catch,
                        // which shows RestartError as the message without logging it.
                        throw new Exception(Resources.RestartError);
                    }
                });
                SelectStepIndex = 100;
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                SelectStepIndex = 1;
                var log = IoC.Get<ILogManager>();
                log.SystemLogger.Error(Resources.RestartError + "，连接异常:" + ex.Message);
                // A timed-out socket is reported as a timeout; every other socket error is
                // reported as a connection error.
                if (ex.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut)
                {
                    Message = Resources.RestartError + "，" + Resources.OvertimeError;
                }
                else
                {
                    Message = Resources.RestartError + "，" + Resources.ConnectionError;
                }
            }
            catch (SshAuthenticationException ex)
            {
                SelectStepIndex = 1;
                var log = IoC.Get<ILogManager>();
                log.SystemLogger.Error(Resources.RestartError + "，登录验证失败:" + ex.Message);
                Message = Resources.RestartError + "，" + Resources.DeviceValidationError;
            }
            catch (SshConnectionException ex)
            {
                SelectStepIndex = 1;
                var log = IoC.Get<ILogManager>();
                log.SystemLogger.Error("重启RTPC失败，RTPC集群连接失败:" + ex.Message);
                Message = Resources.RestartError + "，" + Resources.ConnectionError;
            }
            catch (SshOperationTimeoutException ex)
            {
                SelectStepIndex = 1;
                var log = IoC.Get<ILogManager>();
                log.SystemLogger.Error("重启RTPC失败，RTPC集群连接超时:" + ex.Message);
                Message = Resources.RestartError + "，" + Resources.OvertimeError;
            }
            catch (Exception ex)
            {
                // Any exception type not matched above ends here; its own message is shown and
                // nothing is logged.
                SelectStepIndex = 1;
                Message = ex.Message;
            }
        }
    }
}
