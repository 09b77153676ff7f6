// Stand-in for Caliburn.Micro's WPF platform package (not served here): binds a view to its view model by
// the x:Name conventions the TeltaDex views are written against, and attaches the view to the model.
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        private static readonly DependencyProperty BoundModelProperty =
            DependencyProperty.RegisterAttached("BoundModel", typeof(object), typeof(ViewModelBinder));

        /// <summary>Sets the DataContext, applies the name conventions once per view and model, and attaches the view.</summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement outer)
                outer.DataContext = viewModel;
            if (PlatformProvider.Current.GetFirstNonGeneratedView(view) is FrameworkElement element
                && element.GetValue(BoundModelProperty) != viewModel)
            {
                element.DataContext = viewModel;
                element.SetValue(BoundModelProperty, viewModel);
                foreach (var named in NamedElements(element).ToList())
                    ApplyConvention(viewModel, named);
            }
            if (viewModel is IViewAware aware)
                aware.AttachView(view, context);
        }

        /// <summary>Named elements of the view's logical tree and context menus, not looking into nested UserControls.</summary>
        private static IEnumerable<FrameworkElement> NamedElements(FrameworkElement root)
        {
            var pending = new Queue<object>(LogicalTreeHelper.GetChildren(root).Cast<object>());
            if (root.ContextMenu != null)
                pending.Enqueue(root.ContextMenu);
            while (pending.Count > 0)
            {
                if (pending.Dequeue() is not DependencyObject item)
                    continue;
                var element = item as FrameworkElement;
                if (!string.IsNullOrEmpty(element?.Name))
                    yield return element;
                if (item is UserControl)
                    continue;
                foreach (var child in LogicalTreeHelper.GetChildren(item))
                    pending.Enqueue(child);
                if (element?.ContextMenu != null)
                    pending.Enqueue(element.ContextMenu);
            }
        }

        private static void ApplyConvention(object viewModel, FrameworkElement element)
        {
            var type = viewModel.GetType();
            var name = element.Name;
            // Only parameterless public methods match here; Caliburn.Micro also matches methods
            // with parameters, filling them from elements of the same name.
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0);
            if (method != null && element is ButtonBase or MenuItem)
            {
                element.AddHandler(element is MenuItem ? MenuItem.ClickEvent : ButtonBase.ClickEvent, new RoutedEventHandler(async (s, e) =>
                {
                    // A returned Task is awaited, but Caliburn.Micro's coroutines
                    // (IEnumerable<IResult>) are not run here.
                    if (method.Invoke(viewModel, null) is Task task)
                        await task;
                }));
                if (type.GetProperty("Can" + name) != null)
                    SetBinding(element, UIElement.IsEnabledProperty, viewModel, "Can" + name, BindingMode.OneWay);
                return;
            }
            var property = type.GetProperty(name);
            if (property == null)
                return;
            var mode = property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay;
            // Only these four element kinds get a property convention; Caliburn.Micro also binds
            // ItemsControl and Selector, among others.
            switch (element)
            {
                case TextBox:
                    SetBinding(element, TextBox.TextProperty, viewModel, name, mode);
                    break;
                case ToggleButton:
                    SetBinding(element, ToggleButton.IsCheckedProperty, viewModel, name, mode);
                    break;
                case TextBlock:
                    SetBinding(element, TextBlock.TextProperty, viewModel, name, BindingMode.OneWay);
                    break;
                case ContentControl and not UserControl and not Window:
                    SetBinding(element, ContentControl.ContentProperty, viewModel, name, BindingMode.OneWay, ModelViewConverter.Instance);
                    break;
            }
        }

        private static void SetBinding(FrameworkElement element, DependencyProperty property, object source, string path,
            BindingMode mode, IValueConverter converter = null)
        {
            if (BindingOperations.GetBindingBase(element, property) != null)
                return;
            element.SetBinding(property, new Binding(path)
            {
                Source = source,
                Mode = mode,
                Converter = converter,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }

        /// <summary>Shows a value that has a view as that view (located and bound), any other value as it is.</summary>
        private sealed class ModelViewConverter : IValueConverter
        {
            public static readonly ModelViewConverter Instance = new();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value == null || value is UIElement || ViewLocator.LocateTypeForModelType(value.GetType()) == null)
                    return value;
                var view = ViewLocator.LocateForModel(value, null);
                Bind(value, view, null);
                return view;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                throw new NotSupportedException();
        }
    }
}
