using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TeltaDex.Modules.MainWindow.Controls
{
    /// <summary>
    /// Fixed-size, topmost dialog centered on its owner. ShowDialog(owner) dims the owner while it
    /// is open, and closing the dialog gives the owner its content back.
    /// </summary>
    public class DialogWindowBase : Window
    {
        public DialogWindowBase()
        {
            Closed += DialogWindowBase_Closed;
            WindowStartupLocation = WindowStartupLocation.CenterOwner; //对话框位置显示在宿主窗口中心
            ResizeMode = ResizeMode.NoResize; //对话框大小固定
            Topmost = true;
        }

        private void DialogWindowBase_Closed(object sender, System.EventArgs e)
        {
            if (Owner?.Content is Grid bg && bg.Children.Count == 2)
            {
                var content = bg.Children[0];
                bg.Children.Clear();
                Owner.Content = content;
            }
        }

        /// <summary>
        /// 显示对话框(针对WPF,添加灰度背景) 
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public new bool? ShowDialog(Window owner)
        {
            //给MainWindow添加一个暗灰色背景，表示此界面已失效 
            var mask = new Grid
            {
                Background = new SolidColorBrush(Color.FromArgb(128, 0, 0, 0))
            };
            //主窗体
            var content = owner.Content as UIElement;
            // Detached first because a UIElement can have only one logical parent, so adding it to
            // the new Grid would otherwise throw.
            owner.Content = null;
            var bg = new Grid();
            bg.Children.Add(content);
            // Added after the content so it draws on top. Alpha 128 of 255 gives roughly
            // half-transparent black.
            bg.Children.Add(mask);
            owner.Content = bg;
            //设置对话框的父窗口为主窗口 
            Owner = owner;
            return ShowDialog();
        }
    }
}
