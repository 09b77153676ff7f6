// Stand-in for Caliburn.Micro's WPF platform package (not served here): the WPF platform provider that
// Caliburn.Micro.Core's Execute, ViewAware and Screen.TryCloseAsync go through.
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        public bool InDesignMode => DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public bool PropertyChangeNotificationsOnUIThread => true;

        public void BeginOnUIThread(Action action) => dispatcher.BeginInvoke(action);

        public Task OnUIThreadAsync(Func<Task> action) =>
            dispatcher.CheckAccess() ? action() : dispatcher.InvokeAsync(action).Task.Unwrap();

        public void OnUIThread(Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        /// <summary>A window the window manager made around a view stands for that view.</summary>
        public object GetFirstNonGeneratedView(object view) => view is GeneratedWindow window ? window.Content : view;

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
                return;
            if (element.IsLoaded)
            {
                handler(element);
                return;
            }
            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            if (view is not FrameworkElement element)
                return;
            EventHandler updated = null;
            updated = (s, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>Closes the window among the views; a modal one gets the dialog result.</summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult) =>
            cancellationToken =>
            {
                // Only a window is closed; Caliburn.Micro first asks a parent conductor to close
                // the model, and also closes views with an IsOpen property.
                var window = views.OfType<Window>().FirstOrDefault();
                if (window == null)
                    return Task.CompletedTask;
                if (dialogResult != null && WindowManager.GetIsDialog(window))
                    window.DialogResult = dialogResult;
                else
                    window.Close();
                return Task.CompletedTask;
            };
    }
}
