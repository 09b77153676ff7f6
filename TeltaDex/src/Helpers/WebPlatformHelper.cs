/*
 * Logs in to the web platform on a background thread and returns up to ten versions of the named
 * application, each tagged with that application's branch. Login failures and missing access are
 * shown to the user in message boxes marshaled onto the UI thread and owned by the main window.
 * The result is null unless the login succeeds and the application is found with at least one
 * version. The login controller comes from the main view model when the class is first used, so
 * that view model must already be in the container.
 */
using Caliburn.Micro;
using QUAREFEN.Common.Tool.Implementations;
using QUAREFEN.Common.Tool.WebAPI;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Shell;
using System.Windows.Threading;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Properties;

namespace TeltaDex.Helpers
{
    public static class WebPlatformHelper
    {
        /// <summary>
        /// Resolved once during type initialization and shared by every call.
        /// </summary>
        private static readonly LoginController _loginController = IoC.Get<MainViewModel>().LoginController;
        
        public static async Task<List<SoftwareVersion>> TryGetVersions(string UserName, string Password, string Appname)
        {
            List<SoftwareVersion> softwareVersions = null;

            // Fetched on the calling thread before the background work starts, then captured by
            // the message box callbacks.
            Window owner = IoC.Get<MainViewModel>().GetWindow();
            
            await Task.Run(() =>
            {
                // Blocking call, run inside Task.Run so the caller's thread is not held while it
                // waits.
                LoginStatus loginStatus = _loginController.Login(UserName, Password, 10000);
                if (loginStatus != null && loginStatus.status == "200" )
                {
                    // statusCode is a string, so int.Parse throws on non-numeric text, and that
                    // exception reaches the caller through the awaited task.
                    if (int.Parse(loginStatus.data.statusCode) == 0)
                    {
                        var softwares = loginStatus.data.user.softwares;
                        // The name must match Appname exactly, including case. If nothing matches,
                        // the no-access message is shown and the method returns null.
                        SoftwareInfo TargetSoftware = loginStatus.data.user.softwares.Where(x => x.name == Appname).FirstOrDefault();

                        if (TargetSoftware != null)
                        {
                            if (TargetSoftware.versions != null && TargetSoftware.versions.Count != 0)
                            {
                                // Reverses the login result's own list in place. With 12 versions
                                // v1 to v12, the order becomes v12 to v1, and the loop below keeps
                                // v12 down to v3.
                                TargetSoftware.versions.Reverse();
                                if (TargetSoftware.versions.Count >= 10)
                                {
                                    softwareVersions = new List<SoftwareVersion>();
                                    for (int i = 0; i < 10; i++)
                                    {
                                        softwareVersions.Add(TargetSoftware.versions[i]);
                                    }
                                }
                                else
                                {
                                    // With fewer than ten versions, the reversed list from the
                                    // login result is returned as it is, not a copy.
                                    softwareVersions = TargetSoftware.versions;
                                }
                                // Copies the software's branch onto each returned version. In the
                                // short case, this writes into the login result's objects.
                                softwareVersions.ForEach(so => so.branch = TargetSoftware.branch);
                            }
                        }
                        else
                        {
                            Execute.OnUIThread(() =>
                            {
                                NewMessageBox.Show(owner, String.Format(Resources.NoAccessText, Appname), "", MessageBoxButton.OK, MessageBoxImage.Information);
                            });
                        }
                    }
                    else
                    {
                        int errorcode = int.Parse(loginStatus.data.statusCode);
                        Execute.OnUIThread(() =>
                        {
                            // Codes 1 to 5 each show their own message. Any other nonzero code
                            // shows nothing and leaves the result null.
                            switch (errorcode)
                            {
                                case 1:
                                    NewMessageBox.Show(owner, Resources.UserpasswordNullText, "", MessageBoxButton.OK, MessageBoxImage.Information);
                                    break;
                                case 2:
                                    NewMessageBox.Show(owner, Resources.UsernotexistText, "", MessageBoxButton.OK, MessageBoxImage.Information);
                                    break;
                                case 3:
                                    NewMessageBox.Show(owner, Resources.UsernotreviewedText, "", MessageBoxButton.OK, MessageBoxImage.Information);
                                    break;
                                case 4:
                                    NewMessageBox.Show(owner, Resources.AccountInvalidText, "", MessageBoxButton.OK, MessageBoxImage.Information);
                                    break;
                                case 5:
                                    NewMessageBox.Show(owner, Resources.PasswordInvalidText, "", MessageBoxButton.OK, MessageBoxImage.Information);
                                    break;
                            }
                        });
                    }
                }
            });
            return softwareVersions;
        }
    }
}
