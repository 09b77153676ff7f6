/*
 * Code-behind for the login window. It forwards password-box and checkbox events to the
 * LoginViewModel set as the DataContext, and opens the registration, password-recovery and
 * hyperlink pages outside the application. Forwarding uses an "as" cast with a null-conditional
 * call, so the events are ignored when the DataContext is not a LoginViewModel.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Caliburn.Micro;
using TeltaDex.Helpers;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.Login.ViewModels;
using Window = System.Windows.Window;

namespace TeltaDex.Modules.Login.Views;

public partial class LoginView : Window
{
    public LoginView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The sender control itself is passed on, so the view model reads the password from the box
    /// rather than through a binding.
    /// </summary>
    private void PwBox_PasswordChanged(object sender, RoutedEventArgs e) => (DataContext as LoginViewModel)?.PasswordChanged(sender);

    private void IsRemember_Click(object sender, RoutedEventArgs e) => (DataContext as LoginViewModel)?.IsRememberChanged(sender);

    private void IsAutoLogin_Click(object sender, RoutedEventArgs e) => (DataContext as LoginViewModel)?.IsAutoLoginChanged(sender);

    /// <summary>
    /// Hands the link's absolute URI to explorer.exe. A failure is logged to the system logger and
    /// then rethrown, so the exception still leaves this handler.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo("explorer.exe", e.Uri.AbsoluteUri));
            e.Handled = true; // 标记事件已处理
        }
        catch (Exception ex)
        {
            // 处理异常
            IoC.Get<ILogManager>().SystemLogger.Error("跳转失败:" + ex.Message);
            throw;
        }
    }

    /// <summary>
    /// UseShellExecute lets the operating system choose the handler for the URL. Unlike the
    /// hyperlink handler, errors here are only logged and not rethrown.
    /// </summary>
    private void OpenSignUp_Click(object sender, RoutedEventArgs e)
    {
        var url = "https://www.portal.example/register";
        if (!string.IsNullOrEmpty(url))
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true // 在使用URL时需要设置为true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("无法打开URL: " + ex.Message);
            }
    }

    /// <summary>
    /// Same launch-and-log steps as the sign-up handler, aimed at the password-retrieval page.
    /// </summary>
    private void OpenFP_Click(object sender, RoutedEventArgs e)
    {
        TeltaDexHelper.GetAppSetting();
        var url = "https://www.portal.example/zh/login/retrievePassword";
        if (!string.IsNullOrEmpty(url))
            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true // 在使用URL时需要设置为true
                };
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                IoC.Get<ILogManager>().SystemLogger.Error("无法打开URL: " + ex.Message);
            }
    }
}
