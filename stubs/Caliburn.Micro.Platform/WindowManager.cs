// Stand-in for Caliburn.Micro's WPF platform package (not served here): shows a view model in a window or a
// modal dialog, activating it while shown, asking its close guard and deactivating it when the window closes.
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);

        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    /// <summary>The window made around a view that is not a window itself.</summary>
    internal sealed class GeneratedWindow : Window
    {
    }

    public class WindowManager : IWindowManager
    {
        private static readonly DependencyProperty IsDialogProperty =
            DependencyProperty.RegisterAttached("IsDialog", typeof(bool), typeof(WindowManager));

        internal static bool GetIsDialog(Window window) => (bool)window.GetValue(IsDialogProperty);

        public virtual async Task<bool?> ShowDialogAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, context, settings);
            await ScreenExtensions.TryActivateAsync(rootModel);
            return window.ShowDialog();
        }

        public virtual async Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, false, context, settings);
            await ScreenExtensions.TryActivateAsync(rootModel);
            window.Show();
        }

        /// <summary>
        /// Locates and binds the view (a non-window view is put in a window), titles the window with the model's
        /// DisplayName unless the view sets a title, sets the owner (the active window, else the main window) and centres
        /// on it unless the view places itself, then applies each setting as a property of the window.
        /// </summary>
        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, context);
            var window = view as Window ?? new GeneratedWindow { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            window.SetValue(IsDialogProperty, isDialog);
            ViewModelBinder.Bind(rootModel, window, context);
            if (rootModel is IHaveDisplayName && window.ReadLocalValue(Window.TitleProperty) == DependencyProperty.UnsetValue)
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Source = rootModel, Mode = BindingMode.OneWay });
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                ?? Application.Current?.MainWindow;
            var hasOwner = owner != null && owner != window && owner.IsVisible;
            if (hasOwner)
                window.Owner = owner;
            if (window.WindowStartupLocation == WindowStartupLocation.Manual)
                window.WindowStartupLocation = hasOwner ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            foreach (var setting in settings ?? new Dictionary<string, object>())
                window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);

            window.Closing += (s, e) =>
            {
                if (rootModel is IGuardClose guard)
                    e.Cancel = !guard.CanCloseAsync().Result;
            };
            window.Closed += async (s, e) => await ScreenExtensions.TryDeactivateAsync(rootModel, true);
            return window;
        }
    }
}
