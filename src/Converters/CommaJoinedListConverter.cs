/*
 * Joins the string form of each collection element with ", ", so a list of "A" and "B" becomes "A,
 * B". Null input and an empty collection both give null, and only a string target with no
 * parameter is accepted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Ixdalin.MapView.Core.Desktop.Converters
{
    /// <summary>
    /// Converts string lists to string with comma space separated values
    /// </summary>
    public class CommaJoinedListConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null; // for XAML behaviors, which might try to apply the converter even if there is no value

            // Target type and parameter are checked before the input type, so a wrong target
            // throws even for a valid list.
            if (targetType != typeof(string))
                throw new NotSupportedException("Converter supports only conversion to string.");
            if (parameter != null)
                throw new NotSupportedException("Converter does not support parameters.");

            // A string is itself IEnumerable, so a string value is split into characters: "AB"
            // becomes "A, B".
            if (!(value is IEnumerable list))
                throw new NotSupportedException("Unsupported input type, expected collection.");

            var elements = new List<string>();
            foreach (var elem in list)
            {
                // A null element makes ToString throw NullReferenceException.
                elements.Add(elem.ToString());
            }

            // Null rather than an empty string, so an empty list is treated like no value.
            if (elements.Count == 0)
                return null;

            return string.Join(", ", elements);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
