/*
 * Drives a custom message box. Callers set Title, Message, MessageType, MessageBoxButton and an
 * optional Owner, then call ShowDialog, which builds a NewMessageView bound to this instance and
 * blocks until it closes. The view's buttons call CancelAsync, ConfirmAsync, YesAsync or NoAsync,
 * which close the stored view and record the answer in ViewResult. ShowDialog returns that value.
 * The image path is derived from MessageType, and the size defaults to 230 by 360. The NonShared
 * policy gives each import its own instance.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using Caliburn.Micro;
using TeltaDex.Modules.MainWindow.Views;

namespace TeltaDex.Modules.MainWindow.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NewMessageViewModel : Screen
    {
        private readonly IWindowManager _windowManager;
        private Double _height = 230.0;
        private Double _width = 360.0;
        private string _title = "";
        private string _message = "";

        public bool ViewResult { get; set; }

        /// <summary>
        /// Set by ShowDialog. The four answer methods close it, so they only work after ShowDialog
        /// has run.
        /// </summary>
        public NewMessageView _view { get; set; }

        //MessageBox类型
        private MessageBoxImage _messageType = MessageBoxImage.Information;


        #region 属性
        /// <summary>
        /// MessageBox类型
        /// </summary>
        public MessageBoxImage MessageType
        {
            get { return _messageType; }
            set
            {
                _messageType = value;
                NotifyOfPropertyChange(() => MessageType);
            }
        }

        /// <summary>
        /// MessageBox按钮
        /// </summary>
        public MessageBoxButton MessageBoxButton
        {
            get { return _messageBoxButton; }
            set
            {
                _messageBoxButton = value;
                NotifyOfPropertyChange(() => MessageBoxButton);
            }
        }



        private MessageBoxButton _messageBoxButton = MessageBoxButton.OKCancel;

        /// <summary>
        /// MessageBox拥有者窗口
        /// </summary>
        public Window Owner
        {
            get { return _owner; }
            set
            {
                _owner = value;
                NotifyOfPropertyChange(() => Owner);
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                NotifyOfPropertyChange(() => Text);
            }
        }

        /// <summary>
        /// MessageBox标题
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyOfPropertyChange(() => Title);
            }
        }

        private string _text;
        private string _imgSourcePath;
        private Window _owner;


        /// <summary>
        /// MessageBox图片来源
        /// </summary>
        public string ImgSourcePath
        {
            // Recomputed from MessageType on every read, which overwrites any value given to the
            // setter. Warning maps to WarnDelete.png, and every other type, Question and Error
            // included, maps to WarnTip.png.
            get
            {
                switch (_messageType)
                {
                    //warnning
                    case MessageBoxImage.Warning:
                        _imgSourcePath = System.IO.Path.Combine("Message", "WarnDelete.png");
                        break;
                    //question
                    case MessageBoxImage.Question:
                        _imgSourcePath = System.IO.Path.Combine("Message", "WarnTip.png");
                        break;
                    //error
                    case MessageBoxImage.Error:
                        _imgSourcePath = System.IO.Path.Combine("Message", "WarnTip.png");
                        break;
                    default:
                        _imgSourcePath = System.IO.Path.Combine("Message", "WarnTip.png");
                        break;
                }
                return _imgSourcePath;
            }
            set
            {
                _imgSourcePath = value;
                NotifyOfPropertyChange(() => ImgSourcePath);
            }
        }

        /// <summary>
        /// MessageBox内容
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        /// <summary>
        /// MessageBox高度
        /// </summary>
        public double Height
        {
            // Defaults to 230, paired with a default width of 360.
            get { return _height; }
            set
            {
                _height = value;
                NotifyOfPropertyChange(() => Height);
            }
        }

        /// <summary>
        /// MessageBox宽度
        /// </summary>
        public double Width
        {
            get { return _width; }
            set
            {
                _width = value;
                NotifyOfPropertyChange(() => Width);
            }
        }
        #endregion
        #region 构造方法

        public NewMessageViewModel()
        {
            _windowManager = IoC.Get<IWindowManager>();
        }

        #endregion
        #region 公共方法

        /// <summary>
        /// Answer handlers: OK and Yes give true, Cancel and No give false. ViewResult is set after
        /// Close, yet ShowDialog still sees it, because the modal loop ends only once this handler
        /// returns.
        /// </summary>
        public bool CancelAsync()
        {
            _view.Close();
            ViewResult = false;
            return ViewResult;
        }

        public bool ConfirmAsync()
        {
            _view.Close();
            ViewResult = true;
            return ViewResult;
        }

        public bool YesAsync()
        {
            _view.Close();
            ViewResult = true;
            return ViewResult;
        }

        public bool NoAsync()
        {
            _view.Close();
            ViewResult = false;
            return ViewResult;
        }

        public bool ShowDialog()
        {
            // A new view is built on every call and bound to this same instance, so the last one
            // shown is the one the answer methods close.
            NewMessageView newMessageView = new NewMessageView(this);

            _view = newMessageView;

            // Without an explicit Owner the main window is used so the box centres over it. If
            // neither exists, or the box is itself the first window (and so the main window), the
            // window keeps its default startup location.
            var owner = Owner ?? Application.Current?.MainWindow;
            if (owner != null && owner != newMessageView)
            {
                newMessageView.Owner = owner;
                newMessageView.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // Toggling Topmost brings the new window to the front once without leaving it above
            // other windows.
            newMessageView.Topmost = true;
            newMessageView.Activate();
            newMessageView.Topmost = false;

            // Closing the window without a button returns false, also on a second showing.
            ViewResult = false;
            newMessageView.ShowDialog();
            return ViewResult;
        }



        #endregion
        public virtual void OnClosed()
        {

        }


    }
}
