/*
 * Maps a bool to a grid row height. False or null collapses the row to zero pixels. True opens it
 * to the pixel height given in the string converter parameter, or to one star, the row's share of
 * free space, when no positive height can be read.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Ixdalin.MapView.Core.Desktop.Converters
{
    /// <summary>
    /// Converter of boolean values into grid row heights.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(GridLength))]
    public class BoolToGridRowHeightConverter : IValueConverter
    {
        /// <summary>
        /// Converts boolean value to grid row height. Optional parameter specifies the height in pixels.
        /// </summary>
        /// <param name="value">Value of bool type.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Height in pixels.</param>
        /// <param name="culture">Culture info.</param>
        /// <returns>Grid height in pixels or empty.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays 0 when the parameter is missing or not a string, which later selects the star
            // height.
            int height = 0;
            // Only string parameters are read, and a failed TryParse also leaves 0: "120" gives
            // 120 pixels, while "abc" gives 0 and therefore a star row.
            if (parameter is string)
                int.TryParse(parameter.ToString(), out height);

            // A true value with height 0 or below, such as "-5", yields one star; a non-bool value
            // throws on the unboxing cast.
            return value != null && (bool)value ? GetHeight(height) : new GridLength(0);
        }

        /// <summary>
        /// Converting back is not supported.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is returned for any input, so the bound bool is never updated from the row
            // height.
            return null;
        }

        /// <summary>
        /// Gets grid length object by height in pixels. Height 0 returns grid car with height full of parent's free space.
        /// </summary>
        /// <param name="height">Height in pixels.</param>
        /// <returns>Instance of GridLength matching the passed height.</returns>
        private static GridLength GetHeight(int height) =>
            height <= 0 ? new GridLength(1, GridUnitType.Star) : new GridLength(height, GridUnitType.Pixel);

    }
}
