/*
 * Shows a modal message box by filling a NewMessageViewModel from the Caliburn.Micro IoC container
 * with the text, caption, buttons, icon and size, then choosing an owner window and returning the
 * view model's ShowDialog result. The first overload chooses the owner itself. The second takes
 * the owner from the caller.
 */
using System.Windows;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Modules.MainWindow.Views;
using Caliburn.Micro;
using System.Linq;

namespace TeltaDex.Modules.MainWindow.Helper
{
    public class NewMessageBox
    {
        public static bool Show(string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Asterisk, double height = 180d, double width = 360d)
        {
            NewMessageViewModel messageViewModel = IoC.Get<NewMessageViewModel>();
            messageViewModel.Message = messageBoxText;
            messageViewModel.Title = caption;
            messageViewModel.MessageBoxButton = button;
            messageViewModel.MessageType = icon;
            messageViewModel.Height = height;
            messageViewModel.Width = width;

            // The owner is chosen in order: first the window that is currently active, then the
            // application's main window, but only if it is a MainView. If neither applies, no
            // owner is assigned here.
            var activeWindow= Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);

            if (activeWindow != null)
            {
                messageViewModel.Owner = activeWindow;
            }
            else
            {
                if (Application.Current.MainWindow is MainView mainView)
                    messageViewModel.Owner = mainView;    //为自己的窗口结果模式对话框设置当前主窗口为其父窗口
            }
            return messageViewModel.ShowDialog();
        }

        /// <summary>
        /// Same setup as the overload above, but the owner passed in is used as is, with no
        /// active-window lookup.
        /// </summary>
        public static bool Show(Window owner, string messageBoxText, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.Asterisk, double height = 180d, double width = 360d)
        {
            NewMessageViewModel messageViewModel = IoC.Get<NewMessageViewModel>();
            messageViewModel.Message = messageBoxText;
            messageViewModel.Title = caption;
            messageViewModel.MessageBoxButton = button;
            messageViewModel.MessageType = icon;
            messageViewModel.Height = height;
            messageViewModel.Width = width;
            messageViewModel.Owner = owner;
            return messageViewModel.ShowDialog();
        }
    }
}
