/*
 * Describes a remote-app tile titled "RTPC" that opens the MRTD detail view when clicked. The
 * constructor fetches the MRTDViewModel from the IoC container, and ButtonClick passes it to
 * MainViewModel.OpenRemoteDetail.
 */
using System;
using System.ComponentModel;
using System.Linq;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels;
using Caliburn.Micro;
using System.Windows.Media.Imaging;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models
{
    public class RemoteFunction : INotifyPropertyChanged
    {
        /// <summary>
        /// Resolved once in the constructor, so the container must be set up before any
        /// RemoteFunction is created.
        /// </summary>
        public MRTDViewModel mrtdModel;
        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; internal set; }
        public BitmapImage IconPath { get; internal set; }
        public string[] Tips { get; set; }

        public RemoteFunction()
        {
            Title = "RTPC";
            Tips = GetTips("RTPC");
            mrtdModel = IoC.Get<MRTDViewModel>();
        }

        public string[] GetTips(string rawtips)
        {
            // Splits on semicolons and drops blank entries, then keeps at most the first two:
            // "a;;b;c" gives ["a","b"], and "RTPC" gives ["RTPC"].
            var tips = rawtips.Split(';').ToList().Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            if (tips.Count <= 1)
                return tips.ToArray();
            else
                return tips.GetRange(0, 2).ToArray();
        }

        public void OpenDetail()
        {
            // The call is skipped if the container returns a null MainViewModel.
            IoC.Get<MainViewModel>()?.OpenRemoteDetail(mrtdModel);
        }

        public void ButtonClick()
        {
            this.OpenDetail();
        }

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
