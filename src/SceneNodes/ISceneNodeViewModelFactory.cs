using Ixdalin.MapView.Core.Desktop.ViewModels;
using System.Threading.Tasks;
using System.Windows;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    /// <summary>
    /// Factory for create MapItem Viewmodels for MapElement.
    /// </summary>
    public interface ISceneNodeViewModelFactory
    {
        /// <summary>
        /// Creates a MapItemViewModel for the passed MapElement.
        /// </summary>
        /// <param name="sceneNode">The MapElement.</param>
        /// <param name="renderContext">The renderContext.</param>
        /// <param name="position">The position.</param>
        /// <param name="inEditMode">if set to <c>true</c> the item should be created for usage in edit mode.</param>
        /// <param name="isSelected">if set to <c>true</c> the item ist selected.</param>
        /// <returns>The MapItemViewModel or null in case the MapItemViewModel could not be created.</returns>
        Task<MapItemViewModel> CreateAsync(
            MapElement sceneNode,
            MapRenderContext renderContext,
            Point? position,
            bool inEditMode,
            bool isSelected);
    }
}
