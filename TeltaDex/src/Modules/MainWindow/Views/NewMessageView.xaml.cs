/*
 * Code-behind for a message window that receives its view model through the constructor, forwards
 * button clicks to the view model's async methods, and centers itself over the view model's Owner
 * window each time it is activated.
 */
using System;
using System.ComponentModel.Composition;
using TeltaDex.Modules.MainWindow.ViewModels;

namespace TeltaDex.Modules.MainWindow.Views
{
    /// <summary>
    /// NewMessageView.xaml 的交互逻辑
    /// </summary>
    [Export(typeof(NewMessageView))]
    public partial class NewMessageView
    {
        public NewMessageView(NewMessageViewModel model)
        {
            InitializeComponent();
            DataContext = model;
            // Positioning runs on every activation, so the window re-centers whenever it regains
            // focus.
            Activated += MessageView_Activated;
        }

        // The view is created by its view model, not bound by Caliburn, so the buttons call it here.
        private void ConfirmAsync_Click(object sender, System.Windows.RoutedEventArgs e) => (DataContext as NewMessageViewModel)?.ConfirmAsync();

        /// <summary>
        /// The call is not awaited, and any other DataContext type makes the click do nothing.
        /// </summary>
        private void YesAsync_Click(object sender, System.Windows.RoutedEventArgs e) => (DataContext as NewMessageViewModel)?.YesAsync();

        private void NoAsync_Click(object sender, System.Windows.RoutedEventArgs e) => (DataContext as NewMessageViewModel)?.NoAsync();

        private void CancelAsync_Click(object sender, System.Windows.RoutedEventArgs e) => (DataContext as NewMessageViewModel)?.CancelAsync();

        private void MessageView_Activated(object? sender, EventArgs e)
        {
            if (DataContext is NewMessageViewModel model)
            {
                if (model.Owner  != null)
                {
                    var main = model.Owner;
                    // For a maximized owner, Left and Top are not added; an owner of 1920x1080 and
                    // a 400x200 dialog give Left 760 and Top 440.
                    if (main.WindowState == System.Windows.WindowState.Maximized)
                    {
                        this.Left = (main.ActualWidth - ActualWidth) / 2;
                        this.Top = (main.ActualHeight - ActualHeight) / 2;
                        // A Left beyond the owner's width adds one width: 1920 + 760 = 2680.
                        if (main.Left > main.ActualWidth)
                        {
                            this.Left = main.ActualWidth + (main.ActualWidth - ActualWidth) / 2;

                        }
                        else if (main.Left < 0)
                        {
                            this.Left = -main.ActualWidth + (main.ActualWidth - ActualWidth) / 2;
                        }
                    }
                    else
                    {
                        // With an owner at 100,50 sized 800x600, the result is Left 300 and Top
                        // 250.
                        this.Left = main.Left + (main.ActualWidth - ActualWidth) / 2;
                        this.Top = main.Top + (main.ActualHeight - ActualHeight) / 2;
                    }
                }

            }
        }
    }
}
