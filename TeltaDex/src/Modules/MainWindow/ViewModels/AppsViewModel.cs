/*
 * Holds the user's functions in an observable collection for the apps list; it is exported for MEF
 * composition. The collection starts empty, and replacing it raises no change notification.
 */
using Caliburn.Micro;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using TeltaDex.Modules.MainWindow.Models;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    [Export]
    public class AppsViewModel : Screen
    {
        private ObservableCollection<Function> _myFunctions = new ObservableCollection<Function>();

        public ObservableCollection<Function> MyFunctions
        {
            get { return _myFunctions; }
            set { _myFunctions = value; }
        }

        public AppsViewModel()
        {

        }
        
    }
}
