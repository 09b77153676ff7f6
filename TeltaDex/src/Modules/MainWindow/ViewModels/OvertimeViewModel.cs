/*
 * Shows a countdown that retries automatically. The constructor starts a one-second
 * DispatcherTimer; each tick lowers Countdown until it reaches zero, and the tick after that calls
 * Retry. Retry and Cancel run their optional callbacks, stop the timer and close the screen, with
 * true or null as the dialog result. Closing the screen in any other way also stops the timer, so
 * no retry follows.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    [Export]
    public class OvertimeViewModel : Screen
    {
        public System.Action RetryAction { get; set; }
        public System.Action CancelAction { get; set; }
        /// <summary>
        /// 倒计时
        /// </summary>
        private int countdown = 5;
        /// <summary>
        /// 定时器
        /// </summary>
        DispatcherTimer timer;

        public int Countdown
        {
            get { return countdown; }
            set
            {
                countdown = value;
                NotifyOfPropertyChange(() => Countdown);
            }
        }

        /// <summary>
        /// The timer starts here, before the screen is shown, on the dispatcher of the constructing
        /// thread. With the default of 5, the ticks show 4 down to 0 over five seconds, and the
        /// sixth tick, about six seconds in, retries.
        /// </summary>
        public OvertimeViewModel(System.Action retryAction, System.Action cancelAction, int countDown = 5)
        {
            this.Countdown = countDown;
            this.RetryAction = retryAction;
            this.CancelAction = cancelAction;
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            //设置定时器的触发事件
            timer.Tick += Timer_Tick;
            //开启定时器
            timer.Start();
        }

        /// <summary>
        /// 定时器的操作事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            //当时间=0关闭定时器
            if (Countdown > 0)
            {
                Countdown--;
            }
            else
            {
                timer.Stop();
                Retry();
            }
        }

        /// <summary>
        /// Closing the window by its frame stops the countdown too, so no retry follows.
        /// </summary>
        protected override Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            if (close)
            {
                timer.Stop();
            }
            return base.OnDeactivateAsync(close, cancellationToken);
        }

        /// <summary>
        /// The callback runs first; if it throws, the timer stop and the close below are skipped.
        /// </summary>
        public bool Retry()
        {
            if (RetryAction != null)
            {
                RetryAction.Invoke();
            }

            timer.Stop();
            this.TryCloseAsync(true);

            return true;
        }

        /// <summary>
        /// Returns false and closes with a null dialog result, where Retry returns true and closes
        /// with true.
        /// </summary>
        public bool Cancel()
        {
            if (CancelAction != null)
            {
                CancelAction.Invoke();
            }
            timer.Stop();
            this.TryCloseAsync(null);

            return false;
        }
    }
}
