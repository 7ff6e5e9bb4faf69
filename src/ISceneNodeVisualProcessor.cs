using Ixdalin.MapView.Core.Desktop.SceneNodes;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop;

/// <summary>
/// The interface for realtime overlay processors
/// </summary>
public interface ISceneNodeVisualProcessor
{
    /// <summary>
    /// Process a sceneNodeVisual coming from the StateRepository
    /// </summary>
    /// <param name="sceneNodeVisual"></param>
    Task ProcessAsync(SceneNodeVisual sceneNodeVisual);
}
