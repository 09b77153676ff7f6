/*
 * Code-behind for a detail control: a hyperlink click is passed to the bound AppDetailViewModel's
 * offline download, and a helper scrolls a ScrollViewer sideways at a set speed for a set time.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TeltaDex.Modules.MainWindow.ViewModels;

namespace TeltaDex.Modules.MainWindow.Views;


/// <summary>
///     AppDetailView.xaml 的交互逻辑
/// </summary>
public partial class AppDetailView : UserControl
{
    private const double ItemWidth = 426;

    public AppDetailView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Speed is offset units per second and animationTime is seconds, so speed 852 over 0.5 s ends
    /// 426 right of the start; a negative speed scrolls left.
    /// </summary>
    private void Animate(ScrollViewer target, double speed, double animationTime)
    {
        var remain = Math.Abs(speed * animationTime);
        var startOffset = target.HorizontalOffset;
        var targetOffset = target.HorizontalOffset + speed * animationTime;
        // 时间追踪定时器，动画时间作为终止条件
        var stopwatch = new Stopwatch();
        stopwatch.Start();
        // It is set to null before the lambda is assigned so the handler can remove itself.
        EventHandler onRendering = null;
        onRendering = (sender, e) =>
        {
            var elapsedTime = stopwatch.Elapsed.TotalSeconds;
            if (elapsedTime >= animationTime)
            {
                CompositionTarget.Rendering -= onRendering;
                stopwatch.Stop();
            }

            // Once the full distance is covered, the offset is held at the target so the last
            // frame lands there exactly.
            if (remain > Math.Abs(elapsedTime * speed))
            {
                target.ScrollToHorizontalOffset(startOffset + elapsedTime * speed);
            }
            else
            {
                target.ScrollToHorizontalOffset(targetOffset);
            }
        };
        CompositionTarget.Rendering += onRendering;
    }

    private void Hyperlink_Click(object sender, RoutedEventArgs e)
    {
        // With any other DataContext the click does nothing.
        if (DataContext is AppDetailViewModel vm)
        {
            vm.OfflineDownload();
        }
    }
}
