/*
 * Caliburn.Micro screen behind the login view. The constructor picks a culture-specific image,
 * restores the remember and auto-login flags and, if remember is on, the stored credentials from
 * AppSettings. OnViewLoaded pushes the password into the PasswordBox and may start TryLogin at
 * once. TryLogin calls LoginController on a worker thread. On status "200" with statusCode 0 it
 * records the user on MainViewModel, rebuilds its UserFunctions from the returned software list,
 * writes per-software JSON files, starts background checks and closes; other statusCode values
 * show a localized message. State is shared through the IoC-resolved MainViewModel and
 * HomeViewModel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using QUAREFEN.Common.Tool.WebAPI;
using QUAREFEN.Common.Tool.Implementations;
using TeltaDex.Managers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Models;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.Models;
using TeltaDex.Modules.Login.Views;
using System.Windows.Controls;
using System.Threading;
using TeltaDex.Messages;
using MessageBox = System.Windows.MessageBox;
using System.IO;
using System.Globalization;
using Newtonsoft.Json;
using User = TeltaDex.Modules.MainWindow.Models.User;

namespace TeltaDex.Modules.Login.ViewModels
{
    /// <summary>
    /// Exported for MEF; construction needs MainViewModel to be resolvable through IoC already,
    /// because the constructor reads its LoginController.
    /// </summary>
    [Export]
    public class LoginViewModel : Screen
    {
        #region Field
        private string _username;
        private string _password;
        /// <summary>
        /// Both flags are nullable to match CheckBox.IsChecked and start as false until the
        /// constructor loads the saved values.
        /// </summary>
        private bool? _isRemember = false;
        private bool? _isAutoLogin = false;
        private bool _isBusy;
        /// <summary>
        /// Created anew by each TryLogin and cancelled by CanCloseAsync; null until the first login
        /// attempt.
        /// </summary>
        CancellationTokenSource tokenSource;
        private readonly LoginController _loginController;
        /// <summary>
        /// Last response from LoginController.Login, written on the worker thread.
        /// </summary>
        private LoginStatus _loginStatus;
        #endregion Field
        #region Properties
        /// <summary>
        /// True for the whole of a TryLogin run; reset in its finally block.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                NotifyOfPropertyChange(() => IsBusy);
            }
        }
        public string UserName
        {
            get { return _username; }
            set
            {
                _username = value;
                NotifyOfPropertyChange(() => UserName);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                NotifyOfPropertyChange(() => Password);
            }
        }
        public bool? IsRemember
        {
            get => _isRemember;
            set
            {
                _isRemember = value;
                NotifyOfPropertyChange(() => IsRemember);
            }
        }
        public bool? IsAutoLogin
        {
            get => _isAutoLogin;
            set
            {
                _isAutoLogin = value;
                NotifyOfPropertyChange(() => IsAutoLogin);
            }
        }

        /// <summary>
        /// Set once in the constructor without change notification, so bindings only ever see its
        /// initial value.
        /// </summary>
        public string ImagePath { get; set; }
        #endregion

        #region Constructor
        public LoginViewModel()
        {
            // Example: UI culture zh-CN gives "zh" and the Chinese image; en-US or any other
            // language gets the en_ image.
            if (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh")
            {
                ImagePath = "/Resources/Images/Login/loginImage.png";
            }
            else
            {
                ImagePath = "/Resources/Images/Login/en_loginImage.png";
            }
            IsRemember = Properties.AppSettings.Default.IsRemember;
            IsAutoLogin = Properties.AppSettings.Default.IsAutoLogin;
            // Credentials are restored only when remember is on; IsAutoLogin is restored either
            // way.
            if (IsRemember == true)
            {
                UserName = Properties.AppSettings.Default.UserName;
                Password = Properties.AppSettings.Default.UserPassword;
            }
            // The LoginController taken here is reused for every login attempt of this screen.
            _loginController = IoC.Get<MainViewModel>().LoginController;
        }
        #endregion

        #region Public
        /// <summary>
        /// PasswordBox.Password is not a dependency property and cannot be bound, so the restored
        /// password is copied into the control by hand.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            (view as LoginView).PwBox.Password = Password;
            // Auto-login starts as soon as the view appears, using the restored UserName and
            // Password.
            if (IsAutoLogin != null && IsAutoLogin == true)
            {
                TryLogin();

            }
        }
        /// <summary>
        /// 用户密码改变事件
        /// </summary>
        /// <param name="sender"></param>
        public void PasswordChanged(object sender)
        {
            // Called from the view with the PasswordBox as sender; any other sender is ignored.
            var pwbox = sender as PasswordBox;
            if (pwbox != null)
                Password = pwbox.Password;
        }
        /// <summary>
        /// 记住用户密码改变事件
        /// </summary>
        /// <param name="sender"></param>
        public void IsRememberChanged(object sender)
        {
            var checkBox = sender as CheckBox;
            // A null IsChecked is ignored, so the bool cast on the save line never meets null.
            if (checkBox != null && checkBox.IsChecked != null)
            {
                IsRemember = checkBox.IsChecked;
                // Unticking remember also clears IsAutoLogin in memory; only IsRemember is written
                // to the settings in this handler.
                if (IsRemember == false)
                    IsAutoLogin = false;
                Properties.AppSettings.Default.IsRemember = (bool)IsRemember;
                Properties.AppSettings.Default.Save();
            }
        }
        /// <summary>
        /// 自动登录改变事件
        /// </summary>
        /// <param name="sender"></param>
        public void IsAutoLoginChanged(object sender)
        {
            var checkBox = sender as CheckBox;
            if (checkBox != null && checkBox.IsChecked != null)
            {
                IsAutoLogin = checkBox.IsChecked;
                // The choice is persisted immediately, so it applies to the next start without a
                // login.
                Properties.AppSettings.Default.IsAutoLogin = (bool)IsAutoLogin;
                Properties.AppSettings.Default.Save();
            }
        }
        /// <summary>
        /// 登录
        /// </summary>
        public async void TryLogin()
        {
            // Credentials are stored before the attempt, so they are saved even if this login then
            // fails.
            if (IsRemember == true)
                SaveUserInfo();
            IsBusy = true;
            try
            {
                // A fresh source replaces any earlier one; CanCloseAsync cancels only the latest.
                tokenSource = new CancellationTokenSource();
                // Login and list rebuilding run on a thread-pool thread; an exception thrown
                // directly in this lambda comes back through await into the catch below.
                await Task.Run(() =>
                {
                    // Blocking call; the token is checked only after it returns, so closing the
                    // window during the call does not interrupt it but does skip processing the
                    // result.
                    _loginStatus = _loginController.Login(UserName, Password, 10000);
                    // Any status other than "200", or a null response, ends the task with no
                    // message.
                    if (!tokenSource.IsCancellationRequested && _loginStatus != null && _loginStatus.status == "200")
                    {
                        // int.Parse throws on a non-numeric statusCode; that exception reaches the
                        // catch block.
                        if(int.Parse(_loginStatus.data.statusCode) == 0)
                        {
                            // Stores the server's display name together with the credentials the
                            // user typed.
                            IoC.Get<MainViewModel>().LoginedUser = new User()
                            {
                                Name = _loginStatus.data.user.username,
                                LoginUserName = UserName,
                                LoginPassword = Password
                            };
                            IoC.Get<MainViewModel>().IsLogin = true;
                            var functions = IoC.Get<MainViewModel>().UserFunctions;
                            var softwares = _loginStatus.data.user.softwares;
                            // The "MRTD" entry is removed from the response list before the loop,
                            // so it never gets a Function of its own.
                            var needMRTD = softwares.FirstOrDefault(x => x.name == "MRTD");
                            if (needMRTD != null)
                                softwares.Remove(needMRTD);
                            foreach (var softwaresItem in softwares)
                            {
                                // MrtdDeps is re-read on every pass; when it is null, NeedMRTD is
                                // never set.
                                var mrtdDependencyInfos = IoC.Get<MainViewModel>().MrtdDeps;
                                // VcarEERecorder is matched against an existing function titled
                                // "VCarER" rather than against its own name.
                                if (softwaresItem.name == "VcarEERecorder")
                                {
                                    if (!functions.Any(x => x.Title == "VCarER"))
                                    {
                                        // A software not yet listed is appended at the end with
                                        // Installed left at its default.
                                        var function = new Function(softwaresItem);
                                        // A case-insensitive match between an MrtdDeps AppName and
                                        // the software name marks the function as needing MRTD.
                                        if (mrtdDependencyInfos != null && mrtdDependencyInfos.Any(p => p.AppName.ToLower() == softwaresItem.name.ToLower()))
                                        {
                                            function.appDetailViewModel.NeedMRTD = true;
                                        }
                                        functions.Add(function);
                                    }
                                    else
                                    {
                                        // An existing entry is replaced by a fresh Function marked
                                        // Installed and moved to the front, e.g. [A, VCarER, B]
                                        // becomes [new, A, B].
                                        var mrtdSoftware = functions.Where(x => x.Title == "VCarER").FirstOrDefault();
                                        functions.Remove(mrtdSoftware);
                                        var function = new Function(softwaresItem);
                                        if (mrtdDependencyInfos != null && mrtdDependencyInfos.Any(p => p.AppName.ToLower() == softwaresItem.name.ToLower()))
                                        {
                                            function.appDetailViewModel.NeedMRTD = true;
                                        }
                                        function.Installed = true;
                                        functions.Insert(0, function);
                                    }
                                }
                                else
                                {
                                    // Every other software follows the same add-or-replace rule,
                                    // matched by Title equal to its name.
                                    if (!functions.Any(x => x.Title == softwaresItem.name))
                                    {
                                        var function = new Function(softwaresItem);
                                        if (mrtdDependencyInfos != null && mrtdDependencyInfos.Any(p => p.AppName.ToLower() == softwaresItem.name.ToLower()))
                                        {
                                            function.appDetailViewModel.NeedMRTD = true;
                                        }
                                        functions.Add(function);
                                    }
                                    else
                                    {
                                        // Example: with [A, X, B] and software X, the list becomes
                                        // [new X, A, B] and the new entry is marked Installed.
                                        var function = functions.Where(x => x.Title == softwaresItem.name).FirstOrDefault();
                                        functions.Remove(function);
                                        var newFunction = new Function(softwaresItem);
                                        if (mrtdDependencyInfos != null && mrtdDependencyInfos.Any(p => p.AppName.ToLower() == softwaresItem.name.ToLower()))
                                        {
                                            newFunction.appDetailViewModel.NeedMRTD = true;
                                        }
                                        newFunction.Installed = true;
                                        functions.Insert(0, newFunction);
                                    }
                                }
                                // Fire-and-forget write of the software info as JSON to
                                // Resources\AppDetails\<name>\<name>.json under the current
                                // directory; exceptions in it do not reach the catch below.
                                Task.Run(() =>
                                {
                                    string appDetailsFolder = Path.Combine(Environment.CurrentDirectory, "Resources", "AppDetails");
                                    string appDetailPath = Path.Combine(appDetailsFolder, softwaresItem.name ?? "", softwaresItem.name + ".json");
                                    // Skips names whose resolved path leaves AppDetails; e.g. a
                                    // name "..\x" resolves to Resources\x.json and is skipped.
                                    if (!IsInsideFolder(appDetailsFolder, appDetailPath))
                                    {
                                        return;
                                    }
                                    // An existing file is overwritten with the latest JSON.
                                    if (File.Exists(appDetailPath))
                                    {
                                        string json = JsonConvert.SerializeObject(softwaresItem);
                                        File.WriteAllText(appDetailPath, json);
                                        return;
                                    }
                                    string content = JsonConvert.SerializeObject(softwaresItem);
                                    var fileInfo = new FileInfo(appDetailPath);
                                    // Creates the missing folder chain; appending to the new file
                                    // then amounts to writing it.
                                    fileInfo.Directory.Create();
                                    File.AppendAllText(appDetailPath, content);
                                });
                            }
                            // Tested after the MRTD removal; VCarEM or VCarDAS2 in the list starts
                            // CheckEMCompilers in the background.
                            if (softwares.Any(x => x.name == "VCarEM" || x.name == "VCarDAS2"))
                            {
                                Task.Run(() =>
                                {
                                    IoC.Get<MainViewModel>().CheckEMCompilers();
                                });
                            }
                            IoC.Get<MainViewModel>().UserFunctions = functions;
                            // Favourites are remapped on the UI thread to the new Function objects
                            // by Title; a favourite whose title is no longer in functions becomes
                            // null in the list passed on.
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                var userFavouriteFunctions = IoC.Get<HomeViewModel>().FavouriteFunctions;
                                for (int i = 0; i < userFavouriteFunctions.Count; i++)
                                {
                                    var fun=functions.Where(p => p.Title == userFavouriteFunctions[i].Title).FirstOrDefault();
                                    userFavouriteFunctions[i] = fun;
                                }
                                IoC.Get<MainViewModel>().UpdateFavouriteFunctions(userFavouriteFunctions);
                            });
                            Task.Run(() =>
                            {
                                IoC.Get<MainViewModel>().StartCheckFunctions();
                            });
                            // The screen closes while the background tasks started above may still
                            // be running.
                            CloseLogin();
                        }
                        else
                        {
                            // Codes 1 to 5 map to localized messages; any other non-zero code ends
                            // the attempt silently.
                            int errorCode = int.Parse(_loginStatus.data.statusCode);
                            // The view serves as the owner of the dialog, which is shown on the UI
                            // thread.
                            var owner = GetView() as Window;
                            Execute.OnUIThread(() =>
                            {
                                switch (errorCode)
                                {

                                    case 1:
                                        CustomMessageBox.Show(owner, Properties.Resources.UserpasswordNullText);
                                        break;
                                    case 2:
                                        CustomMessageBox.Show(owner, Properties.Resources.UsernotexistText);
                                        break;
                                    case 3:
                                        CustomMessageBox.Show(owner, Properties.Resources.UsernotreviewedText);
                                        break;
                                    case 4:
                                        CustomMessageBox.Show(owner, Properties.Resources.AccountInvalidText);
                                        break;
                                    case 5:
                                        CustomMessageBox.Show(owner, Properties.Resources.PasswordInvalidText);
                                        break;
                                    default:
                                        break;
                                }
                            });
                        }
                    }
                }, tokenSource.Token);
            }
            catch (Exception ex)
            {

                // Errors from the awaited login task are shown to the user and written to both the
                // app logger and the system logger.
                TeltaDex.Modules.MainWindow.Helper.NewMessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Information, 180d, 360d);
                var logger = IoC.Get<ILogManager>().Logger;
                IoC.Get<ILogManager>().SystemLogger.Error("登录失败:" + ex.Message);
                logger.Error("登录失败:" + ex.Message);
            }
            finally
            {
                // Runs on success, failure and exception alike, so the busy state always clears.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Cancels the current attempt, if any, before the normal close check; the worker sees this
        /// only after Login returns.
        /// </summary>
        public override Task<bool> CanCloseAsync(CancellationToken cancellationToken = default)
        {
            if (tokenSource != null)
            {
                tokenSource.Cancel();
            }
            return base.CanCloseAsync(cancellationToken);
        }

        public bool CanLoginExecute()
        {
            // No conditions apply; login can always be started.
            return true;
        }
        /// <summary>
        /// 关闭登录界面
        /// </summary>
        public void CloseLogin()
        {
            // The returned task is not awaited, so this returns before the close finishes.
            TryCloseAsync();
        }
        /// <summary>
        /// 保存用户名和密码
        /// </summary>
        private void SaveUserInfo()
        {
            // Both values go to the user settings and are saved at once.
            Properties.AppSettings.Default.UserName = UserName;
            Properties.AppSettings.Default.UserPassword = Password;
            Properties.AppSettings.Default.Save();
        }

        /// <summary>
        /// Ensures Resources\Images\AppInfo\&lt;name&gt; exists under the application base
        /// directory and skips names that resolve outside that folder.
        /// </summary>
        private void CreateAppResources(SoftwareInfo softwareInfo)
        {
            string appInfoFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "Images", "AppInfo");
            string appImageDirectory = Path.Combine(appInfoFolder, softwareInfo.name);
            if (!IsInsideFolder(appInfoFolder, appImageDirectory))
            {
                return;
            }
            if (!Directory.Exists(appImageDirectory))
            {
                Directory.CreateDirectory(appImageDirectory);


            }
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            // Normalizes the base and adds one trailing separator, so a sibling such as
            // AppDetails2 does not count as inside AppDetails.
            string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case, e.g. ...\appdetails\X\X.json counts as inside
            // ...\AppDetails.
            return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
