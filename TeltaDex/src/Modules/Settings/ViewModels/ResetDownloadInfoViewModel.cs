/*
 * Drives a four-step reset of download state shown as a step indicator. StartReset runs an
 * update-status check and then the cleanup on worker threads, advancing SelectStepIndex before
 * each stage. The cleanup deletes the download record file and the checkpoint directory, then
 * clears the download record held by each entry in the apps view model. Any failure stops the
 * sequence and is shown through ErrorMessage, and CanResetting is turned back on whether or not
 * the run succeeded.
 */
using Caliburn.Micro;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Models;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Properties;

namespace TeltaDex.Modules.Settings.ViewModels
{
    public class ResetDownloadInfoViewModel: Screen
    {
        private ObservableCollection<StepItem> _stepItems;
        private int _selectStepIndex;
        public ObservableCollection<StepItem> StepViewItems
        {
            get
            {
                return _stepItems;
            }
            set
            {
                _stepItems = value;
                NotifyOfPropertyChange(() => StepViewItems);
            }
        }
        public int SelectStepIndex
        {
            get
            {
                return _selectStepIndex;
            }
            set
            {
                _selectStepIndex = value;
                NotifyOfPropertyChange(() => SelectStepIndex);
            }
        }
        private bool _canResetting = true;
        public bool CanResetting
        {
            get
            {
                return _canResetting;
            }
            set
            {
                _canResetting = value;
                NotifyOfPropertyChange(() => CanResetting);
            }
        }
        private string  _errorMessage ="";
        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                NotifyOfPropertyChange(() => ErrorMessage);
            }
        }
        public ResetDownloadInfoViewModel()
        {
            StepViewItems= new ObservableCollection<StepItem>();
            PopulateData();
        }
        /// <summary>
        /// Four step labels, added in the order the reset moves through them.
        /// </summary>
        private void PopulateData()
        {
            StepItem item1 = new StepItem { ModelText = SettingResources.StartText };
            StepItem item2 = new StepItem { ModelText = SettingResources.CheckStatusText };
            StepItem item3 = new StepItem { ModelText = SettingResources.RepairingText };
            StepItem item4 = new StepItem { ModelText = SettingResources.DoneText };
            StepViewItems.Add(item1);
            StepViewItems.Add(item2);
            StepViewItems.Add(item3);
            StepViewItems.Add(item4);
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; every exception from either stage is
        /// caught here.
        /// </summary>
        public async void StartReset()
        {
            try
            {
                InitView();
                SelectStepIndex = 1;
                await Task.Run(()=> {
                    // Waits one second on the worker thread before the stage runs; the cleanup
                    // stage below does the same.
                    Thread.Sleep(1000);
                    StatusCheck();
                });
                SelectStepIndex = 2;
                await   Task.Run(() => {
                    Thread.Sleep(1000);
                    ResetDownloadInfo();
                });
                // Set only when both stages finish. After a failure the index stays at the stage
                // that threw, 1 or 2.
                SelectStepIndex = 100;
            }
            catch (Exception e)
            {
                // For a cleanup failure the message is CleanErrorText, because ResetDownloadInfo
                // wraps the underlying exception.
                ErrorMessage = SettingResources.ErrorText + e.Message;
            }
            finally
            {
                CanResetting = true;
            }
           
        }
        /// <summary>
        /// Files are deleted before the in-memory records are cleared, so a failed delete leaves
        /// every DownloadRecorderInfo in place. Directory.Delete with true removes the checkpoint
        /// directory together with all its contents.
        /// </summary>
        private void ResetDownloadInfo()
        {
            string downloadRecordFilePath = TeltaDexTempHelper.GetTeltaDexDownloadRecordFilePath();
            string checkDir = TeltaDexTempHelper.GetTeltaDexCheckpointDir();
            try
            {
                if (File.Exists(downloadRecordFilePath))
                {
                    File.Delete(downloadRecordFilePath);
                }

                if (Directory.Exists(checkDir))
                {
                    Directory.Delete(checkDir,true);
                }

                AppsViewModel appsViewModel = IoC.Get<AppsViewModel>();

                foreach (var fun in appsViewModel.MyFunctions)
                {
                    fun.appDetailViewModel.DownloadRecorderInfo = null;
                }
            }
            catch (Exception e)
            {
                // Any failure, whether from deleting files or from clearing the apps' records, is
                // rethrown with CleanErrorText as its message and the original as the inner
                // exception.
                throw new Exception(SettingResources.CleanErrorText, e);
            }
        }

        public void InitView()
        {
            // Turns the reset action off until the finally block in StartReset turns it back on.
            CanResetting = false;
            SelectStepIndex = 0;
            ErrorMessage = "";
        }

        /// <summary>
        /// The checks run in order and stop at the first that returns false. The message it wrote
        /// into errMes by ref becomes the exception text, and later checks are not run.
        /// </summary>
        private void StatusCheck()
        {
            string errMes = "";
            if (!UpdateHelper.AppUpdateCheck(ref errMes))
            {
                throw new Exception(errMes);
            }
            if (!UpdateHelper.RTPCUpdateCheck(ref errMes))
            {
                throw new Exception(errMes);
            }

            if (!UpdateHelper.TeltadexUpdateCheck(ref errMes))
            {
                throw new Exception(errMes);
            }
        }
        public void Close()
        {
            // TryCloseAsync is started but not awaited, so Close returns before the screen has
            // closed.
            TryCloseAsync();
        }
    }
}
