/*
 * Supplies the fixed list of map link types that the editor offers, built once in the constructor.
 */
namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    using System.Collections.ObjectModel;
    using Ixdalin.MapView.Core.Desktop.Constants;
    using Ixdalin.MapView.Core.Desktop.Properties;
    using Ixdalin.MapView.Core.Desktop.SceneNodes;

    public class MapLinksViewModel : BaseEditorViewModel
    {
        private const int IconSize = 32;

        /// <summary>
        /// Filled only in the constructor, where it receives a single entry: the symbol link type
        /// using SceneNodeConstants.SymbolLinkId as its id prefix.
        /// </summary>
        public ObservableCollection<MapLinkViewModel> LinkTypes { get; }

        public MapLinksViewModel()
        {
            // The three external-link images go into the IconSet from which
            // MapLinkViewModel.ImageSource takes its image; IconSize is set from the class
            // constant of 32.
            this.LinkTypes = new ObservableCollection<MapLinkViewModel>
                                 {
                                     new MapLinkViewModel
                                         {
                                             IdPrefix = SceneNodeConstants.SymbolLinkId,
                                             Name = Resources.MapLinkNameIcon,
                                             IconSize = IconSize,
                                             IconSet = new IconSet(
                                                 Resources.ExternalLink_24,
                                                 Resources.ExternalLink_32,
                                                 Resources.ExternalLink_48)
                                         }
                                 };
        }
    }
}
