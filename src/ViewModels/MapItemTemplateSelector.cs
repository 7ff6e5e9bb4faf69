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
            var menuItem = item as MapItemViewModel;
            if (menuItem is DeviceMapItemViewModel)
            {
                return DeviceDataTemplate;
            }

            if (menuItem is SymbolLinkMapItemViewModel)
            {
                return SymbolLinkDataTemplate;
            }

            if (menuItem is PolyLinkMapItemViewModel)
            {
                return PolyLinkDataTemplate;
            }

            if (menuItem is PolyLineMapItemViewModel)
            {
                return PolyLineDataTemplate;
            }

            return null;
        }
    }
}
