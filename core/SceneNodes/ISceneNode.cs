/*
 * A device or other element a module offers for placing on maps: its identity, place in the
 * module's tree, type, category and the commands it offers.
 */
using Ixdalin.MapView.Core.Commands;

namespace Ixdalin.MapView.Core.SceneNodes
{
    /// <summary>
    /// A node of a module's device tree.
    /// </summary>
    public interface ISceneNode
    {
        /// <summary>
        /// The node's id.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The parent node's id; null for a root.
        /// </summary>
        string ParentId { get; }

        /// <summary>
        /// The id (a GUID string) of the module the node belongs to.
        /// </summary>
        string ModuleId { get; }

        /// <summary>
        /// The display name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The device type id.
        /// </summary>
        string TypeId { get; }

        /// <summary>
        /// The device type name.
        /// </summary>
        string TypeName { get; }

        /// <summary>
        /// The device family, e.g. "DeviceFamilies.Reader"; may be null.
        /// </summary>
        string DeviceFamily { get; }

        /// <summary>
        /// A description; may be null.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The node's category.
        /// </summary>
        SceneNodeCategory Category { get; }

        /// <summary>
        /// The commands the node offers.
        /// </summary>
        CommandDescriptor[] Commands { get; }
    }
}
