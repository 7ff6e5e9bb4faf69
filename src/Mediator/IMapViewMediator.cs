using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop.Models;

namespace Ixdalin.MapView.Core.Desktop.Mediator
{
    /// <summary>
    /// Mediator between different parts of the view.
    /// </summary>
    public interface IMapViewMediator
    {
        /// <summary>
        /// Returns the scenes that belong to one or more sceneNodeIds.
        /// </summary>
        /// <param name="sceneNodeIds">The scene node ids.</param>
        /// <returns>The scenes.</returns>
        Task<IEnumerable<SceneDescriptor>> GetScenesBySceneNodeIdsAsync(IEnumerable<string> sceneNodeIds);

        /// <summary>
        /// Navigates to a scene belonging to a sceneNodeId.
        /// </summary>
        /// <param name="sceneId">The scene id.</param>
        /// <param name="sceneNodeId">The scene node id.</param>
        /// <returns>true if the navigation has been successful.</returns>
        Task<bool> NavigateToSceneAsync(int sceneId, string sceneNodeId);

        /// <summary>
        /// Navigates to a scene belonging to one or more sceneNodeIds.
        /// </summary>
        /// <param name="sceneId">The scene id.</param>
        /// <param name="sceneNodeIds">The scene node ids.</param>
        /// <returns>true if the navigation has been successful.</returns>
        Task<bool> NavigateToSceneAsync(int sceneId, IEnumerable<string> sceneNodeIds);

        /// <summary>
        /// Zoom into the passed map node and highlight it.
        /// </summary>
        /// <param name="sceneNodeId">The node id.</param>
        /// <returns>true if the highlighting has been successful.</returns>
        Task<bool> HighlightSceneNodeOnCurrentMap(string sceneNodeId);

        /// <summary>
        /// Selects the provided device in the hierarchy list, expanding all parents (fetched submaps).
        /// </summary>
        /// <param name="sceneNodeId">The scene node id.</param>
        /// <returns>true if node was selected.</returns>
        Task<bool> SelectSceneNodeInHierarchyAsync(string sceneNodeId);

        /// <summary>
        /// Provides the accept alarm context from the alarm viewer into the map view context.
        /// </summary>
        /// <value>The accept alarm context.</value>
        AlarmProcessingContext AlarmProcessingContext { set; get; }

        /// <summary>
        /// Selects the alarm entry.
        /// </summary>
        /// <returns>The selected alarm entry.</returns>
        Task SelectAlarmEntryByDeviceAsync(string id);

        /// <summary>
        /// Navigates to and selects an intrusion area alarm in the alarm list based on the given areaId.
        /// </summary>
        /// <param name="areaId">The ID of the intrusion area to navigate to.</param>
        Task<bool> NavigateToIntrusionAreaInAlarmListAsync(string areaId);
    }
}
