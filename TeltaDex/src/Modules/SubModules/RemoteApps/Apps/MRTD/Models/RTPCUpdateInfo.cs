/*
 * Stores one update step's title, result, image path and message for display, and only setting
 * Message raises PropertyChanged, so a bound view refreshes the message but not the other
 * properties after they change.
 */
using System.ComponentModel;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Models
{
    public class RTPCUpdateInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Title { get; set; }

        /// <summary>
        /// Nullable, so a step can have no result yet as well as true or false.
        /// </summary>
        public bool? StepResult { get; set; }

        public string ImgSource { get; set; }

        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                this.RaisePropertyChanged("Message");
            }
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
