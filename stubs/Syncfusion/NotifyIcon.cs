// Stand-in for Syncfusion's WPF tray NotifyIcon (paid, not used here): an element placed in a window that shows
// a Windows Forms NotifyIcon in the tray while it is loaded.
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using DrawingIcon = System.Drawing.Icon;
using Forms = System.Windows.Forms;

namespace Syncfusion.Windows.Tools.Controls
{
    public enum BalloonTipIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// Shows the program's own icon in the tray; a right click opens the ContextMenu at the mouse.
    /// </summary>
    public class NotifyIcon : FrameworkElement
    {
        private readonly Forms.NotifyIcon trayIcon = new();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public NotifyIcon()
        {
            trayIcon.Icon = DrawingIcon.ExtractAssociatedIcon(Environment.ProcessPath);
            trayIcon.MouseClick += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.DataContext = DataContext;
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                    // The menu closes on a click elsewhere only while its window is in the foreground.
                    if (PresentationSource.FromVisual(ContextMenu) is HwndSource menuWindow)
                        SetForegroundWindow(menuWindow.Handle);
                }
            };
            Loaded += (s, e) => trayIcon.Visible = true;
            Unloaded += (s, e) => trayIcon.Visible = false;
            Dispatcher.ShutdownStarted += (s, e) => trayIcon.Dispose();
        }

        public void ShowBalloonTip(int timeout, string title, string text, BalloonTipIcon icon) =>
            trayIcon.ShowBalloonTip(timeout, title, text, (Forms.ToolTipIcon)icon);
    }
}
