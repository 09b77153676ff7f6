/*
 * Sets up a WPF application's culture and single-instance startup. The constructor registers a
 * Syncfusion license, then takes the language from saved app settings, or from the OS UI culture
 * when none is saved. It applies that culture to the current thread, saves the normalized
 * two-letter code back and exposes it through the static Language property. OnStartup then ends
 * the program if another process with the same name and more than one thread is running, and
 * otherwise continues normal startup. A private helper checks certain named processes for fully
 * elevated tokens.
 */
using QUAREFEN.Common.Tool;
using QUAREFEN.Common.Tool.Helpers;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using TeltaDex.Helpers;
using TeltaDex.Models;
using TeltaDex.Modules.MainWindow.Helper;

namespace TeltaDex
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        const int SW_SHOWNORMAL = 1;

        [DllImport("User32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        public EventWaitHandle ProgramStarted
        { get; set; }

        public static string Language { get; set; }
        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            try
            {
                var appsetting = TeltaDexHelper.GetAppSetting();
                if (appsetting == null || string.IsNullOrEmpty(appsetting.Language))
                {
                    // GetAppSetting can return null, so a fresh AppSetting is created to hold the
                    // detected language before it is saved.
                    appsetting ??= new AppSetting();
                    var currentCulture = CultureInfo.CurrentUICulture;
                    Thread.CurrentThread.CurrentCulture = currentCulture;
                    Thread.CurrentThread.CurrentUICulture = currentCulture;
                    // For an OS culture of en-US this stores "en", so later runs take the else
                    // branch.
                    appsetting.Language = currentCulture.TwoLetterISOLanguageName;
                    TeltaDexHelper.SaveAppSetting(appsetting);
                }
                else
                {
                    CultureInfo culture = null;
                    // A bare "zh" is resolved to Simplified Chinese. Its TwoLetterISOLanguageName
                    // is still "zh", so the saved value does not change.
                    if (appsetting.Language == "zh")
                    {
                        culture = new CultureInfo("zh-Hans");
                    }
                    else
                    {
                        // A name that is not a known culture throws CultureNotFoundException. The
                        // catch then falls back to the OS culture and leaves Language unset.
                        culture = new CultureInfo(appsetting.Language);
                    }
                    Thread.CurrentThread.CurrentCulture = culture;
                    Thread.CurrentThread.CurrentUICulture = culture;
                    appsetting.Language = culture.TwoLetterISOLanguageName;
                    TeltaDexHelper.SaveAppSetting(appsetting);
                }
                // Reached only when no step above threw, so Language stays null after a failure.
                Language = appsetting.Language;
            }
            catch (Exception)
            {
                var culture = CultureInfo.CurrentUICulture;
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                var CurrentProcessId = Process.GetCurrentProcess().Id;
                // Matches other processes by this executable's name and skips the current process.
                // Processes with only one thread are ignored.
                if (Process.GetProcessesByName("TeltaDex").Where(x => x.Id != CurrentProcessId).Any(x => x.Threads.Count > 1))
                {
                    NewMessageBox.Show(TeltaDex.Properties.Resources.AlreadyStartedText, TeltaDex.Properties.Resources.TipsText, MessageBoxButton.OK, MessageBoxImage.Error, 180, 360);
                    Current.Shutdown();
                    // Environment.Exit ends the process at once, so the subscription below runs
                    // only on the normal startup path.
                    Environment.Exit(-1);
                }
                else
                {
                    base.OnStartup(e);
                }
                TeltaDex.Properties.AppSettings.Default.SettingsSaving += Default_SettingsSaving;
            }
            catch (Exception)
            {
                // Any exception during the instance check or base startup ends the app with exit
                // code -1.
                Application.Current.Shutdown();
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// Goes through every PID found for the listed names and opens each token for query. It
        /// returns true at the first token whose elevation type is Full; the inner break and the
        /// outer isReboot check together stop both loops.
        /// </summary>
        private static bool CheckRebootHistory()
        {
            const int TOKEN_QUERY = 0x0008;
            bool isReboot = false;
            List<string> processNames = new() { "VCarEE","HIL-EEPM", "VCarEA", "VCarEM" };
            Dictionary<string, List<int>> processIDs = GetProcessIDs(processNames);
            foreach (var item in processIDs)
            {
                foreach (var processid in item.Value)
                {
                    IntPtr tokenHandle = IntPtr.Zero;
                    // GetProcessById throws ArgumentException if the process has exited since it
                    // was listed, and nothing here catches it.
                    if (NativeMethods.OpenProcessToken(Process.GetProcessById(processid).Handle, TOKEN_QUERY, out tokenHandle))
                    {
                        TokenElevationType elevationResult = new TokenElevationType();
                        // The buffer size is that of an int, matching the enum value that
                        // GetTokenInformation writes.
                        int elevationResultSize = Marshal.SizeOf((int)elevationResult);
                        int returnedSize = 0;

                        if (!NativeMethods.GetTokenInformation(tokenHandle, TokenInformationClass.TokenElevationType, out elevationResult, elevationResultSize, out returnedSize))
                        {
                            // The token handle is closed on both the failure branch and the
                            // success branch.
                            NativeMethods.CloseHandle(tokenHandle);
                        }
                        else
                        {
                            NativeMethods.CloseHandle(tokenHandle);
                            if (elevationResult == TokenElevationType.Full)
                            {
                                isReboot = true;
                                break;
                            }
                        }
                    }
                }
                if (isReboot)
                {
                    break;
                }
            }
            return isReboot;
        }

        /// <summary>
        /// Returns one entry per name, with a possibly empty PID list. A name repeated in the input
        /// makes Dictionary.Add throw.
        /// </summary>
        private static Dictionary<string, List<int>> GetProcessIDs(List<string> processNames)
        {
            Dictionary<string, List<int>> processIDs = new();
            foreach (var item in processNames)
            {
                List<int> pids = Process.GetProcessesByName(item).Where(p => p.Threads.Count > 1).Select(p => p.Id).ToList();
                processIDs.Add(item, pids);
            }
            return processIDs;
        }

        /// <summary>
        /// The handler does nothing with the event, so settings saves go ahead without being
        /// cancelled.
        /// </summary>
        private void Default_SettingsSaving(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
