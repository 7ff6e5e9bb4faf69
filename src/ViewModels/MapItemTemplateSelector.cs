/*
 * Picks a WPF data template for a map item from its view-model type, returning the template set in
 * the matching property. Anything not matched gets null, so this selector chooses no template for
 * it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class MapItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DeviceDataTemplate { get; set; }

        public DataTemplate SymbolLinkDataTemplate { get; set; }

        public DataTemplate PolyLinkDataTemplate { get; set; }

        public DataTemplate PolyLineDataTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // An item that is not a MapItemViewModel becomes null and fails every type test. If
            // any of these types derives from another, the earlier check wins, so the order of the
            // tests matters.
            var mapItem = item as MapItemViewModel;
            if (mapItem is DeviceMapItemViewModel)
            {
                return DeviceDataTemplate;
            }

            if (mapItem is SymbolLinkMapItemViewModel)
            {
                return SymbolLinkDataTemplate;
            }

            if (mapItem is PolyLinkMapItemViewModel)
            {
                return PolyLinkDataTemplate;
            }

            if (mapItem is PolyLineMapItemViewModel)
            {
                return PolyLineDataTemplate;
            }

            return null;
        }
    }
}
