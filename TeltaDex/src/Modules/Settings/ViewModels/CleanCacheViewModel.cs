/*
 * A Caliburn.Micro screen runs a fixed cache cleanup and shows its progress as an index into five
 * step labels. StartCleanUp resets the state through InitView. It then runs a status check and two
 * folder deletions, each on a pool thread after a one-second pause, and advances SelectStepIndex
 * before each one. Any exception ends the sequence and puts its message into ErrorMessage.
 * IsCleaning is restored in every case.
 */
using Caliburn.Micro;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TeltaDex.Managers;
using TeltaDex.Models;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Properties;

namespace TeltaDex.Modules.Settings.ViewModels;
public class CleanCacheViewModel : Screen
{
    private ObservableCollection<StepItem> _stepItems = null;
    private int _selectStepIndex = 0;
    public ObservableCollection<StepItem> StepViewItems
    {
        get => _stepItems;
        set
        {
            _stepItems = value;
            NotifyOfPropertyChange(nameof(StepViewItems));
        }
    }
    /// <summary>
    /// Index into StepViewItems, where 0 is start, 1 is the status check, 2 is the MRT cache, 3 is
    /// the app cache and 4 is done. StartCleanUp finishes by setting 5, which equals the item
    /// count.
    /// </summary>
    public int SelectStepIndex
    {
        get => _selectStepIndex;
        set
        {
            _selectStepIndex = value;
            NotifyOfPropertyChange(nameof(SelectStepIndex));
        }
    }
    /// <summary>
    /// True while no cleanup runs. InitView clears it and the finally in StartCleanUp sets it
    /// back.
    /// </summary>
    private bool _isCleaning = true;
    private string _errorMessage = "";
    public bool IsCleaning { get=>_isCleaning;
        set
        {
            _isCleaning = value;
            NotifyOfPropertyChange(nameof(IsCleaning));
        } }
    public string ErrorMessage
    {
        get => _errorMessage;
        set
        {
            _errorMessage = value;
            NotifyOfPropertyChange(nameof(ErrorMessage));
        }
    }
    public CleanCacheViewModel()
    {
        StepViewItems = new ObservableCollection<StepItem>();
        PopulateData();
    }
    /// <summary>
    /// The order of the Add calls fixes the step indices that StartCleanUp sets, so reordering them
    /// would mislabel the progress.
    /// </summary>
    private void PopulateData()
    {
        StepItem stepItem1 = new StepItem
        {
            ModelText = SettingResources.StartClearText
        };
        StepItem stepItem2 = new StepItem
        {
            ModelText = SettingResources.CheckStatusText
        };
        StepItem stepItem3 = new StepItem
        {
            ModelText = SettingResources.CleanMRTCacheText
        };
        StepItem stepItem4 = new StepItem
        {
            ModelText = SettingResources.CleanApplicationCacheText
        };
        StepItem stepItem5 = new StepItem
        {
            ModelText = SettingResources.CleanDone
        };
        StepViewItems.Add(stepItem1);
        StepViewItems.Add(stepItem2);
        StepViewItems.Add(stepItem3);
        StepViewItems.Add(stepItem4);
        StepViewItems.Add(stepItem5);
    }  
    /// <summary>
    /// This is async void, so nothing outside can await it or observe its errors, and every
    /// exception has to be caught here. When it is started from the UI thread, each await resumes
    /// there, so the property changes are raised on that thread.
    /// </summary>
    public async void StartCleanUp()
    {
        try
        {
            InitView();
            SelectStepIndex = 1;
            await Task.Run(() =>
            {
                Thread.Sleep(1000);
                StatusCheck();
            });
            SelectStepIndex = 2;
            await Task.Run(() =>
            {
                Thread.Sleep(1000);
                RTPCCacheClean();
            });
            SelectStepIndex = 3;
            await Task.Run(() =>
            {
                Thread.Sleep(1000);
                APPCacheClean();
            });
            // The jump goes from 3 straight to 5, so index 4 (done) is never set on its own.
            SelectStepIndex = 5;
        }catch(Exception ex)
        {
            // For a status failure, ex.Message is the localized busy text. For a deletion failure
            // it is CleanErrorText, and the IO error is held only as the inner exception.
            ErrorMessage = SettingResources.ErrorText+ex.Message;
        }
        finally { IsCleaning = true; }

    }

    /// <summary>
    /// Setting IsCleaning to false marks a run in progress. Only the finally block in StartCleanUp
    /// sets it back.
    /// </summary>
    public void InitView()
    {
        IsCleaning = false;
        SelectStepIndex = 0;
        ErrorMessage = "";
    }
    /// <summary>
    /// The same message variable is passed to both checks. Because a failing check throws at once,
    /// the RTPC check runs only after the app check has passed.
    /// </summary>
    private void StatusCheck()
    {
        string message = "";
        if (!UpdateHelper.AppUpdateCheck(ref message))
        {
            throw new Exception(message);
        }
        if (!UpdateHelper.RTPCUpdateCheck(ref message))
        {
            throw new Exception(message);
        }
    }
    private void RTPCCacheClean()
    {
        try
        {
            // The MRTD folder under the temp directory is removed with everything in it. If it is
            // missing, the step does nothing.
            string path=Path.Combine(TeltaDexTempHelper.GetTeltaDexTemp(), "MRTD");
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

        }catch(Exception ex)
        {
            throw new Exception(SettingResources.CleanErrorText, ex);
        }
    }
    private void APPCacheClean()
    {
        try
        {
            // Each app's downloaded packages sit in its own folder under the temp directory; the
            // MRTD folder and the download checkpoints are left to their own steps.
            foreach (var dir in Directory.GetDirectories(TeltaDexTempHelper.GetTeltaDexTemp()))
            {
                string name = Path.GetFileName(dir);
                // Plain string equality is case-sensitive, so a folder named "mrtd" or
                // "checkpoints" would be deleted.
                if (name != "MRTD" && name != "Checkpoints")
                {
                    Directory.Delete(dir, true);
                }
            }
        }
        catch (Exception ex)
        {
            throw new Exception(SettingResources.CleanErrorText, ex);
        }
    }

    /// <summary>
    /// The close task is not awaited, so this returns before the screen has finished closing.
    /// </summary>
    public void Close()
    {
       TryCloseAsync(null);
    }
}
