/*
 * Gives poly-link elements their own map item view model type, which adds nothing and passes its
 * repository, policy, render context and element straight to the base constructor.
 */
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class PolyLinkMapItemViewModel : MapItemViewModel
    {
        public PolyLinkMapItemViewModel(
            ISceneNodeVisualRepository repository,
            IMapViewPolicy policy,
            MapRenderContext renderContext,
            Ixdalin.MapView.Core.Desktop.SceneNodes.MapElement mapElement)
            : base(repository, policy, renderContext, mapElement) { }
    }
}
