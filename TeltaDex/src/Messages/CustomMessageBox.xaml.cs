/*
 * Modal WPF dialog that shows one message with an OK button. The static Show overloads build the
 * window, optionally with an owner, and block in ShowDialog until the user closes it. OK sets
 * DialogResult to true and closes; the Show helpers ignore the result.
 */
using System.Windows;
using TeltaDex.Properties;

namespace TeltaDex.Messages
{
    /// <summary>
    /// CustomMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        public CustomMessageBox(string message)
        {
            InitializeComponent();
            this.MessageTextBlock.Text = message;
        }
        public CustomMessageBox(Window owner, string message)
        {
            InitializeComponent();
            // An owned window stays above its owner and is tied to it.
            this.Owner = owner;
            this.MessageTextBlock.Text = message;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        public static void Show(string message)
        {
            CustomMessageBox messageBox = new CustomMessageBox(message);
            messageBox.ShowDialog();
        }

        public static void Show(Window owner, string message)
        {
            CustomMessageBox messageBox = new CustomMessageBox(owner, message);
            messageBox.ShowDialog();
        }
    }
}
