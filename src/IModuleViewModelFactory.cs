using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.Policies;
using Ixdalin.MapView.Core.SceneNodes;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop
{
    /// <summary>
    /// Factory for creating the view model associated to a scene node. 
    /// </summary>
    public interface IModuleViewModelFactory
    {
        /// <summary>
        /// Creates the view model associated to the scene node. <see cref="SceneNodeVisual" /> to be injected in scenarios that deal with <see cref="SceneNodeVisual" />, no additional repository fetch is required 
        /// </summary>
        /// <param name="sceneNodeVisualRepository">Repository for fetching the sceneNodes visuals</param>
        /// <param name="sceneNode">The scene node.</param>
        /// <param name="renderContext">The render context.</param>
        /// <param name="policy">Defines if the scene node is inspectable/editable.</param>
        /// <returns>
        /// BaseEditorViewModel
        /// </returns>
        Task<BaseEditorViewModel> CreateMapViewModel(
            ISceneNodeVisualRepository sceneNodeVisualRepository,
            ISceneNode sceneNode,
            MapRenderContext renderContext,
            IMapViewPolicy policy);
    }
}
