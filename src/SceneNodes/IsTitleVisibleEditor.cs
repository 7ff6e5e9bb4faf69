/*
 * Xceed property grid editor that shows a property as a white checkbox with no margin. The
 * checkbox IsChecked is bound to the property item's Value, one way when the item is read-only and
 * two way otherwise, with validation errors from exceptions and data errors shown on the checkbox.
 */
#nullable enable

using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    public class IsTitleVisibleEditor : ITypeEditor
    {
        public System.Windows.FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var propertyGridCheckBox = new PropertyGridEditorCheckBox()
            {
                Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                Margin = new System.Windows.Thickness(0),
            };

            var binding = new Binding("Value")
            {
                Source = propertyItem,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay,
            };

            BindingOperations.SetBinding(propertyGridCheckBox,
                ToggleButton.IsCheckedProperty, binding);

            return propertyGridCheckBox;
        }
    }
}
