/*
 * Shows a device of the device tree while the search text is blank or is found, ignoring case, in
 * the name or type name of the device or of one of its descendants; hides it otherwise. The first
 * value is the DeviceViewModel, the second the search text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Converters
{
    public class DeviceFilterToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length < 2 || values[0] is not DeviceViewModel device || values[1] is not string filter || string.IsNullOrWhiteSpace(filter))
            {
                return Visibility.Visible;
            }

            var isMatch = device.Descendants().Any(d =>
                (d.Name?.Contains(filter, StringComparison.OrdinalIgnoreCase) ?? false) ||
                (d.TypeName?.Contains(filter, StringComparison.OrdinalIgnoreCase) ?? false));
            return isMatch ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
