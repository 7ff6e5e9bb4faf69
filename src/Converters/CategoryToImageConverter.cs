/*
 * Turns an alarm category into one of four cached category icons. The value is parsed by its
 * string form, a failure is logged and rethrown, and a null value throws at once instead of
 * yielding an empty result. The bitmaps are static and load once, shared by all instances.
 */
using Ixdalin.Alarms.Client.Models;
using Serilog;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixdalin.MapView.Core.Desktop.Converters
{
    public class CategoryToImageConverter : System.Windows.Data.IValueConverter
    {
        private static readonly ILogger _logger = Log.ForContext<CategoryToImageConverter>();
        /// <summary>
        /// Each icon is a single shared BitmapImage built on first use of the class, not one per
        /// conversion.
        /// </summary>
        private static readonly ImageSource _imageSourceThreat = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Category_Threat_24.png"));
        private static readonly ImageSource _imageSourceCritical = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Category_Critical_24.png"));
        private static readonly ImageSource _imageSourceWarning = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Category_Warning_24.png"));
        private static readonly ImageSource _imageSourceMaintenance = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Category_Maintenance_24.png"));

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value is an error here, so a binding that starts out null gets an exception
            // instead of an empty image.
            if (value == null) throw new ArgumentNullException(nameof(value));

            AlarmCategory category;
            try
            {
                // ToString parsing accepts the enum itself, its name or a numeric string; "9"
                // parses even when no category has that value.
                category = (AlarmCategory)Enum.Parse(typeof(AlarmCategory), value.ToString());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Converting value failed");
                throw;
            }

            switch (category)
            {
                case AlarmCategory.Maintenance: return _imageSourceMaintenance;
                case AlarmCategory.Warning: return _imageSourceWarning;
                case AlarmCategory.Critical: return _imageSourceCritical;
                case AlarmCategory.Threat: return _imageSourceThreat;
                // Values that parsed but match no named category land here and show no icon.
                default: return null;
            }
        }

        /// <summary>
        /// One-way: a category cannot be recovered from an image.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
