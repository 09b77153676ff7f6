/*
 * Shows a three-step dialog that applies a new node configuration on the remote host. The
 * constructor adds the steps and starts ExecuteData, which waits one second on a worker task and
 * then calls Actuator.UpdateRTPCConfigInfo with the info and this view model on another worker
 * task. The boolean result chooses the success or failure message.
 */
using System;
using System.Threading.Tasks;
using TeltaDex.Models;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    public class RTPCConfigStatusViewModel : RTPCBaseStatusViewModel
    {
        public RTPCConfigInfo Info { get; set; }
        public MRTDActuator Actuator { get; set; }
        public RTPCConfigStatusViewModel(RTPCConfigInfo configInfo, MRTDActuator mrtdActuator)
        {
            Info = configInfo;
            Actuator = mrtdActuator;
            InitData();
            // ExecuteData is async void, so the constructor returns at its first await. Exceptions
            // are caught inside it.
            ExecuteData();
        }
        public override void InitData()
        {
            this.Message = "";
            // The step texts are, in order, modify configuration, restart DRTD, and restart
            // complete.
            var modifyConfigItem = new StepItem { ModelText = "修改配置" };
            var restartDrtdItem = new StepItem { ModelText = "重启DRTD" };

            var restartDoneItem = new StepItem { ModelText = "重启完成" };

            this.StepViewItems.Add(modifyConfigItem);
            this.StepViewItems.Add(restartDrtdItem);
            this.StepViewItems.Add(restartDoneItem);
            this.SelectStepIndex = 0;
        }
        public async override void ExecuteData()
        {
            try
            {
                
                this.Message = "保存配置...";
                await Task.Run(() =>
                {
                    // The "saving configuration" step is only a fixed one-second pause. The actual
                    // change happens in the actuator call below.
                    System.Threading.Thread.Sleep(1000);
                });

                this.SelectStepIndex = 1;
                this.Message = "正在重启DRTD服务...";

                bool res = false;
                await Task.Run(() => {
                    // This view model is passed in alongside the info, and the awaited result is
                    // read only after the task finishes.
                    res = this.Actuator.UpdateRTPCConfigInfo(this.Info, this);
                });
                if (res)
                {
                    // Step 2 is reached only on success. On failure the index stays at 1 until the
                    // line below.
                    this.SelectStepIndex = 2;
                    this.Message = "重启完成，修改配置成功";
                }
                else
                {
                    this.Message = "重启DRTD失败";
                }
                // Set in both outcomes, past the three steps, after the final message.
                this.SelectStepIndex = 100;

            }
            catch (Exception ex)
            {
                // An exception leaves SelectStepIndex wherever it was and shows only the exception
                // text.
                this.Message = ex.Message;
            }


        }
    }
}
