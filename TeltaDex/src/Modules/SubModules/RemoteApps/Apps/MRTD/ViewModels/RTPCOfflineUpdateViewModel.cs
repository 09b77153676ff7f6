/*
 * Lets the user pick a local offline update package and checks its layout before accepting it.
 * GetLocalMRTDFilePath opens a file dialog and checks the extension and the archive contents. It
 * stores the path in LocalMRTDfilePath only when every check passes. StartUpdate then requires
 * that path and closes the dialog with true.
 */
using Caliburn.Micro;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using TeltaDex.Models;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Properties;
using Screen = Caliburn.Micro.Screen;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    public class RTPCOfflineUpdateViewModel : Screen
    {
        private string _localMRTDfilePath = "";
        public string LocalMRTDfilePath
        {
            get { return _localMRTDfilePath; }
            set
            {
                _localMRTDfilePath = value;
                NotifyOfPropertyChange(() => LocalMRTDfilePath);
            }
        }
        public void GetLocalMRTDFilePath()
        {
            var dialog = new OpenFileDialog() //调用打开文件方法
            {
                Multiselect = false,//该值确定是否可以选择多个文件
                Title = Resources.SelectUpdateFile,
                InitialDirectory = @"D:\",//默认的路径
                ShowHelp = false
            };

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    bool result = true;
                    string path = dialog.FileName;
                    string ext = Path.GetExtension(Path.GetFileName(path));
                    // The comparison is exact and case-sensitive, so only a lowercase .zip
                    // extension passes.
                    if (ext != ".zip")
                    {
                        result = false;
                        NewMessageBox.Show(Resources.NotUpdateFile);
                    }
                    else
                    {
                        using (ZipArchive archive = ZipFile.OpenRead(path))
                        {
                            // Only the first directory name the query yields is compared with
                            // mrtd. For an entry mrtd/mrtd_w64.zip, GetDirectoryName gives mrtd. A
                            // deeper entry such as mrtd/sub/x gives a nested path, which does not
                            // match.
                            string folderName = (from e in archive.Entries
                                               select Path.GetDirectoryName(e.FullName)).Distinct().FirstOrDefault();
                            if (folderName != null && folderName == "mrtd")
                            {
                                // Matching uses Contains on the entry name, so any name that
                                // includes the text qualifies. The two file checks run
                                // independently, so a package missing both files shows the message
                                // twice.
                                var rtpcUpdateFile = (from p in archive.Entries
                                                      where p.Name.Contains("mrtd_w64.zip")
                                                      select p).FirstOrDefault();
                                if (rtpcUpdateFile == null)
                                {
                                    result = false;
                                    NewMessageBox.Show(Resources.LoseUpdateFile);
                                }
                                var rtpcInstallFile = (from p in archive.Entries
                                                       where p.Name.Contains("mrtd-install")
                                                       select p).FirstOrDefault();
                                if (rtpcInstallFile == null)
                                {
                                    result = false;
                                    NewMessageBox.Show(Resources.LoseUpdateFile);
                                }
                            }
                            else
                            {
                                result = false;
                                NewMessageBox.Show(Resources.LoseUpdateFile);
                            }
                        }
                    }
                    // Any failed check leaves the previous LocalMRTDfilePath unchanged.
                    if (result)
                    {
                        LocalMRTDfilePath = dialog.FileName;
                    }
                }
                catch (Exception ex)
                {
                    // An unreadable or corrupt archive ends here; its error message is shown and
                    // the path stays as it was.
                    NewMessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Requires a path accepted by GetLocalMRTDFilePath; an empty one shows a prompt and keeps
        /// the dialog open.
        /// </summary>
        public void StartUpdate()
        {
            if (string.IsNullOrEmpty(LocalMRTDfilePath))
            {
                NewMessageBox.Show(Resources.SelectUpdateFile);
                return;
            }
            this.TryCloseAsync(true);
        }
    }
}
