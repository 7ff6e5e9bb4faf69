/*
 * The search target of the device trees: SearchControl writes the search text to Filter, and each
 * tree entry's visibility follows it through DeviceFilterToVisibilityConverter.
 */
namespace Ixdalin.MapView.Core.Desktop.Views
{
    public class DeviceTreeFilter : BindableBase, ISearchControlTarget
    {
        private string _filter;

        /// <inheritdoc />
        public string Filter
        {
            get => _filter;
            set => SetProperty(ref _filter, value);
        }
    }
}
