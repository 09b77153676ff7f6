/*
 * Provides bindable step-dialog state with change notification. A subclass adds its steps in
 * InitData, then moves SelectStepIndex and Message forward as ExecuteData runs.
 */
using System.Collections.ObjectModel;
using Caliburn.Micro;
using TeltaDex.Models;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.ViewModels
{
    /// <summary>
    /// Base for the step-progress dialogs. StepViewItems lists the steps, SelectStepIndex marks the
    /// current step, and Message shows the status. Subclasses fill in InitData and ExecuteData.
    /// </summary>
    public class RTPCBaseStatusViewModel : Screen
    {
        /// <summary>
        /// Created at construction, so subclasses can Add to it directly. Adds rely on
        /// ObservableCollection's own notifications, and only replacing the collection goes through
        /// the setter.
        /// </summary>
        private ObservableCollection<StepItem> _stepItems = new ObservableCollection<StepItem>();
        public ObservableCollection<StepItem> StepViewItems
        {
            get
            {
                return this._stepItems;
            }
            set
            {
                this._stepItems = value;
                NotifyOfPropertyChange(nameof(StepViewItems));
            }
        }

        /// <summary>
        /// An index into StepViewItems. RTPCConfigStatusViewModel sets it to 100, past its last
        /// step, once it has finished.
        /// </summary>
        private int _selectStepIndex;
        public int SelectStepIndex
        {
            get
            {
                return this._selectStepIndex;
            }
            set
            {
                this._selectStepIndex = value;
                NotifyOfPropertyChange(nameof(SelectStepIndex));
            }
        }
        private string _message;
        public string Message
        {
            get
            {
                return this._message;
            }
            set
            {
                this._message = value;
                NotifyOfPropertyChange(nameof(Message));
            }
        }
        public RTPCBaseStatusViewModel()
        {

        }
        /// <summary>
        /// Does nothing here, and the base constructor calls neither virtual method, so each
        /// subclass must call InitData and ExecuteData itself.
        /// </summary>
        public virtual void ExecuteData()
        {

        }
        public virtual void InitData()
        {

        }
    }
}
