/*
 * Picks one of eight cached alarm icons from two bound values, an alarm category and an alarm
 * state. Both arrive as plain objects and are parsed by their string form into enums; a parse
 * failure is logged and then rethrown to the binding. The category picks the icon number, from 1
 * for Threat to 4 for Maintenance, and the state picks the colour: gray for AcceptedRemote, white
 * for every other state. The bitmaps are static, so they load once on first use and all instances
 * share them.
 */
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Serilog;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixdalin.MapView.Core.Desktop.Converters
{
    public class PriorityToImageConverter : System.Windows.Data.IMultiValueConverter
    {
        /// <summary>
        /// Static so that all converter instances write to one logger tagged with this type.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext<PriorityToImageConverter>();

        /// <summary>
        /// White set, returned for every state except AcceptedRemote.
        /// </summary>
        private static readonly ImageSource _imageSourcePrio1Wt = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Alarm_Prio_01_white_24.png"));
        private static readonly ImageSource _imageSourcePrio2Wt = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Alarm_Prio_02_white_24.png"));
        private static readonly ImageSource _imageSourcePrio3Wt = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Alarm_Prio_03_white_24.png"));
        private static readonly ImageSource _imageSourcePrio4Wt = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Alarm_Prio_04_white_24.png"));

        /// <summary>
        /// Gray set, returned only when the state is AcceptedRemote.
        /// </summary>
        private static readonly ImageSource _imageSourcePrio1Gr = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Alarm_Prio_01_gray_24.png"));
        private static readonly ImageSource _imageSourcePrio2Gr = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Alarm_Prio_02_gray_24.png"));
        private static readonly ImageSource _imageSourcePrio3Gr = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Alarm_Prio_03_gray_24.png"));
        private static readonly ImageSource _imageSourcePrio4Gr = new BitmapImage(new Uri("pack://application:,,,/Ixdalin.MapView.Core.Desktop;component/Assets/Alarm_Prio_04_gray_24.png"));
        
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null) throw new ArgumentNullException(nameof(values));
            // Exactly two values are required, index 0 being the category and index 1 the state;
            // any other count throws.
            if (values.Length != 2) throw new ArgumentOutOfRangeException(nameof(values));
            // Only the category gets a null check and yields an empty string instead of an image;
            // a null state reaches ToString inside the second try block, which logs and rethrows.
            if (values[0] == null) return string.Empty;

            AlarmCategory category;
            AlarmViewModel.AlarmState state;

            try
            {
                // Parsing the ToString result accepts a boxed enum as well as its name, such as
                // "Warning"; a numeric string such as "7" also parses, even if no category has
                // that value.
                category = (AlarmCategory)Enum.Parse(typeof(AlarmCategory), values[0].ToString());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Converting AlarmCategory value failed");
                throw;
            }

            try
            {
                state = (AlarmViewModel.AlarmState)Enum.Parse(typeof(AlarmViewModel.AlarmState), values[1].ToString());
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Converting AlarmState value failed");
                throw;
            }

            // Colour depends only on this one state; every other state gives the white icon.
            var isAcceptedRemote = state == AlarmViewModel.AlarmState.AcceptedRemote;

            switch (category)
            {
                case AlarmCategory.Maintenance: return isAcceptedRemote ? _imageSourcePrio4Gr : _imageSourcePrio4Wt;
                case AlarmCategory.Warning: return isAcceptedRemote ? _imageSourcePrio3Gr : _imageSourcePrio3Wt;
                case AlarmCategory.Critical: return isAcceptedRemote ? _imageSourcePrio2Gr : _imageSourcePrio2Wt;
                case AlarmCategory.Threat: return isAcceptedRemote ? _imageSourcePrio1Gr : _imageSourcePrio1Wt;
                // Reached by numeric values that parsed but match no named category, so no icon is
                // shown.
                default: return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter: writing an image back to the two sources is refused.
            throw new NotSupportedException();
        }
    }
}
