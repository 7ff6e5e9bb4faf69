/*
 * Supplies the property grid with a white, margin-free check box whose checked state is bound to
 * the edited item's Value.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Ixdalin.MapView.Core.Desktop.Editors
{
    public class IsTitleVisibleEditor : ITypeEditor
    {
        public FrameworkElement ResolveEditor(PropertyItem propertyItem)
        {
            var result = new PropertyGridEditorCheckBox
            {
                Background = new SolidColorBrush(Colors.White),
                Margin = new Thickness(0)
            };

            var isCheckedBinding = new Binding("Value")
            {
                Source = propertyItem,
                ValidatesOnExceptions = true,
                ValidatesOnDataErrors = true,
                Mode = propertyItem.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay
            };

            BindingOperations.SetBinding(result, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, isCheckedBinding);

            return result;
        }
    }
}
