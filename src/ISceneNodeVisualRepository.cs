using Ixdalin.MapView.Core.Desktop.SceneNodes;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop;

/// <summary>
/// Repository for dealing with <see cref="SceneNodeVisual"/>
/// </summary>
public interface ISceneNodeVisualRepository
{
    /// <summary>
    /// Gets SceneNodeVisual for a given sceneNode
    /// </summary>
    /// <param name="sceneNode">The sceneNode to get the data from</param>
    /// <returns>The <see cref="SceneNodeVisual"/></returns>
    Task<SceneNodeVisual> GetAsync(SceneNode sceneNode);      
}
