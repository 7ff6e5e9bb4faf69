/*
 * Gives a module's whole device tree as a flat list (the tree is formed by ParentId).
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.SceneNodes
{
    /// <summary>
    /// Provides the scene nodes of a module.
    /// </summary>
    public interface ISceneNodeProvider
    {
        /// <summary>
        /// Returns all nodes of the module.
        /// </summary>
        Task<IEnumerable<ISceneNode>> GetAllAsync();
    }
}
