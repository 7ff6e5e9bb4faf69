using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.SceneNodes;
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop;

/// <summary>
/// Provider for fetching SceneNodeVisual
/// </summary>
public interface ISceneNodeVisualProvider
{
    /// <summary>
    /// Get the SceneNodeVisual
    /// </summary>
    /// <param name="sceneNode">The SceneNode to get the SceneNodeVisual</param>
    /// <returns>The SceneNodeVisual</returns>
    Task<SceneNodeVisual> GetAsync(ISceneNode sceneNode);  

    /// <summary>
    /// Subscribes a callback to changes to SceneNode SceneNodeVisuals
    /// </summary>
    /// <param name="sceneNodeVisualCallback">Callback to subscribe to changes</param>
    /// <returns>Disposable subscription</returns>
    /// <remarks>SceneNodeVisual will only notify changes related to SceneNodes and not static visual settings that are updated in <see cref="IModuleViewModelFactory"/> (i.e. Size, Color). That can be done at registration</remarks>
    Task<IAsyncDisposable> SubscribeAsync(Func<SceneNodeVisual, Task> sceneNodeVisualCallback);
}
