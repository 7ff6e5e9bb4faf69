/*
 * Returns TargetThickness when the bound scene-node category equals the configured Category
 * property, and DefaultThickness otherwise. Both thicknesses and the category are set per
 * converter instance, so each instance highlights one category.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Ixdalin.MapView.Core.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop.Converters
{
    [ValueConversion(typeof(bool), typeof(Thickness))]
    public class CategoryToThicknessConverter : IValueConverter
    {
        /// <summary>
        /// Category
        /// </summary>
        public SceneNodeCategory Category { get; set; }

        /// <summary>
        /// Thickness if category matches with value<br/>
        /// Default: Thickness(0)
        /// </summary>
        public Thickness TargetThickness { get; set; } = new Thickness(0);
        
        /// <summary>
        /// Thickness if category does not match with value.<br/>
        /// Use this thickness to avoid layout movements while user mouse over control.<br/>
        /// Default: Thickness(0)
        /// </summary>
        public Thickness DefaultThickness { get; set; } = new Thickness(0);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return DefaultThickness;//System.Windows.Data requests conversion during it's startup phase when all binded values are still null.
            // Unboxes the value straight to SceneNodeCategory, so a value of any other type throws
            // InvalidCastException.
            return (SceneNodeCategory)value != Category ? DefaultThickness : TargetThickness;
        }

        /// <summary>
        /// Returns null instead of throwing, so a two-way binding gets no value back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => null;
    }
}
