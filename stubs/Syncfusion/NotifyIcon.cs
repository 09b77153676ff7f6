// Stand-in for Syncfusion's WPF tray NotifyIcon (paid, not used here): an element placed in a window that shows
// a Windows Forms NotifyIcon in the tray while it is loaded.
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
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
    /// Text is the tray tooltip, Icon the tray image (the program's own icon when unset). A left click raises Click,
    /// a double click DoubleClick, a right click opens the ContextMenu at the mouse.
    /// </summary>
    public class NotifyIcon : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string),
            typeof(NotifyIcon), new PropertyMetadata("", (d, e) => ((NotifyIcon)d).trayIcon.Text = (string)e.NewValue));

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register(nameof(Icon), typeof(ImageSource),
            typeof(NotifyIcon), new PropertyMetadata(null, (d, e) => ((NotifyIcon)d).trayIcon.Icon = ToIcon((ImageSource)e.NewValue)));

        private readonly Forms.NotifyIcon trayIcon = new();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        public NotifyIcon()
        {
            trayIcon.Icon = DrawingIcon.ExtractAssociatedIcon(Environment.ProcessPath);
            trayIcon.MouseClick += (s, e) =>
            {
                if (e.Button == Forms.MouseButtons.Left)
                    Click?.Invoke(this, EventArgs.Empty);
                else if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
                {
                    ContextMenu.DataContext = DataContext;
                    ContextMenu.Placement = PlacementMode.MousePoint;
                    ContextMenu.IsOpen = true;
                    // The menu closes on a click elsewhere only while its window is in the foreground.
                    if (PresentationSource.FromVisual(ContextMenu) is HwndSource menuWindow)
                        SetForegroundWindow(menuWindow.Handle);
                }
            };
            trayIcon.MouseDoubleClick += (s, e) => DoubleClick?.Invoke(this, EventArgs.Empty);
            Loaded += (s, e) => trayIcon.Visible = true;
            Unloaded += (s, e) => trayIcon.Visible = false;
            Dispatcher.ShutdownStarted += (s, e) => trayIcon.Dispose();
        }

        public event EventHandler Click;

        public event EventHandler DoubleClick;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public void ShowBalloonTip(int timeout, string title, string text, BalloonTipIcon icon) =>
            trayIcon.ShowBalloonTip(timeout, title, text, (Forms.ToolTipIcon)icon);

        private static DrawingIcon ToIcon(ImageSource source)
        {
            if (source is not BitmapSource bitmap)
                return DrawingIcon.ExtractAssociatedIcon(Environment.ProcessPath);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = new MemoryStream();
            encoder.Save(stream);
            using var image = new Bitmap(stream);
            return DrawingIcon.FromHandle(image.GetHicon());
        }
    }
}
