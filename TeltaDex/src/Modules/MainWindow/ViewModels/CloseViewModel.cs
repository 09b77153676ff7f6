/*
 * View model for a close dialog with two exits, both resolving MainViewModel from IoC at call
 * time: Confirm hides the main window, closes the dialog and sets IsTaskbar, while Cancel
 * publishes an ExitMessage and then calls Exit.
 */
using Caliburn.Micro;
using System.ComponentModel.Composition;
using System.Windows;
using TeltaDex.Messages;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    /// <summary>
    /// 关闭ViewModel
    /// </summary>
    [Export]
    public class CloseViewModel : Screen
    {
        /// <summary>
        /// 消息聚合器
        /// </summary>
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// 关闭ViewModel构造函数
        /// </summary>
        public CloseViewModel()
        {
            // Resolved from the IoC container, which must already be configured when this view
            // model is built.
            _eventAggregator = IoC.Get<IEventAggregator>();
            DisplayName = "";
        }

        /// <summary>
        /// 确定
        /// </summary>
        public void Confirm()
        {
            MainViewModel mainViewModel = IoC.Get<MainViewModel>();
            // With no main window, only the dialog closes.
            App.Current.MainWindow?.Hide();
            // Not awaited, so IsTaskbar is set without waiting for the close to finish.
            TryCloseAsync(true);
            mainViewModel.IsTaskbar = true;
        }

        /// <summary>
        /// 取消
        /// </summary>
        public async void Cancel()
        {
            // Exit runs only after the publish task completes.
            await _eventAggregator.PublishOnBackgroundThreadAsync(new ExitMessage());
            IoC.Get<MainViewModel>().Exit();
        }
    }
}
