// Stand-in for Caliburn.Micro's WPF platform package (not served here): finds a view model's view by name,
// ...ViewModels.XViewModel -> ...Views.XView in the view model's assembly.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        public static Type LocateTypeForModelType(Type modelType)
        {
            var name = modelType.FullName;
            if (name == null || !name.EndsWith("ViewModel"))
                return null;
            return modelType.Assembly.GetType(name.Replace(".ViewModels.", ".Views.")[..^"Model".Length]);
        }

        /// <summary>Reuses the model's last view when it is free (not a window, not placed anywhere), else makes one.</summary>
        public static UIElement LocateForModel(object model, object context)
        {
            if (model is IViewAware aware && aware.GetView(context) is FrameworkElement cached && cached is not Window
                && cached.Parent == null && VisualTreeHelper.GetParent(cached) == null)
                return cached;
            var viewType = LocateTypeForModelType(model.GetType());
            return viewType == null
                ? new TextBlock { Text = "Cannot find view for " + model.GetType() + "." }
                : (UIElement)Activator.CreateInstance(viewType);
        }
    }
}
