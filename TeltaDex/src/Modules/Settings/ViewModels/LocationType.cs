using Caliburn.Micro;
using System.Windows;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Modules.MainWindow.ViewModels;
using TeltaDex.Messages;
using TeltaDex.Helpers;
using TeltaDex.Models;
using Microsoft.Win32;
using System.Windows.Forms;
using MessageBox = System.Windows.Forms.MessageBox;
using Application = System.Windows.Application;
using Screen = Caliburn.Micro.Screen;
using TeltaDex.Modules.MainWindow.Helper;
using TeltaDex.Modules.MainWindow.Interface;
using System.Windows.Threading;
using TeltaDex.Properties;

namespace TeltaDex.Modules.Settings.ViewModels
{
    /// <summary>
    /// 软件语言类型
    /// </summary>
    public enum LocationType
    {
        /// <summary>
        /// 中国
        /// </summary>
        China,
        /// <summary>
        /// 国际
        /// </summary>
        International
    }
}
