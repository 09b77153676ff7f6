/*
 * Home screen view model with an observable collection of favourite functions and a background
 * image path chosen once, at construction, from the UI language.
 */
using Caliburn.Micro;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using TeltaDex.Modules.MainWindow.Models;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    /// <summary>
    /// 首页
    /// </summary>
    [Export(typeof(HomeViewModel))]
    public class HomeViewModel : Screen
    {
        /// <summary>
        /// 收藏功能
        /// </summary>
        public ObservableCollection<Function> FavouriteFunctions { get; set; } = new ObservableCollection<Function>();

        /// <summary>
        /// 显示的背景
        /// </summary>
        private string backgroundImgPath;

        /// <summary>
        /// 首页构造函数
        /// </summary>
        public HomeViewModel()
        {
            // The culture is read only here, so a later language change keeps the old image; for
            // example zh-CN gives "zh", while en-US goes to the else branch.
            if (System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh")
            {
                backgroundImgPath = @"MainView\f-bg.png";
            }
            else
            {
                // Every culture other than Chinese gets the English background.
                backgroundImgPath = @"MainView\en_f-bg.png";
            }
        }

        /// <summary>
        /// 显示的背景
        /// </summary>
        public string BackgroundImgPath { get=>backgroundImgPath; set=>backgroundImgPath=value; }
    }
}
