/*
 * Converts a version collection into a combo box enabled flag. It returns true only for a non-null
 * collection with at least one item, and false for null or empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using QUAREFEN.Common.Tool.WebAPI;

namespace TeltaDex.Modules.SubModules.RemoteApps.Apps.MRTD.Converters
{
    public class ComboBoxEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }
            // Any non-null value of another type makes this cast throw.
            var models = (ObservableCollection<SoftwareVersion>)value;
            if (models.Count > 0)
            {
                return true;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
