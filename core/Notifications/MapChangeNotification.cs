/*
 * One map change: what happened and the changed entity (a scene, scene image or scene node of
 * the MapView client models).
 */
namespace Ixdalin.MapView.Core.Notifications
{
    /// <summary>
    /// A change of a map entity.
    /// </summary>
    public class MapChangeNotification
    {
        /// <summary>
        /// What happened to the entity.
        /// </summary>
        public MapChangeAction Action { get; set; }

        /// <summary>
        /// The entity as it is after the change (before it, for a deletion).
        /// </summary>
        public object Entity { get; set; }
    }

    /// <summary>
    /// Kind of a map change.
    /// </summary>
    public enum MapChangeAction
    {
        Created,
        Updated,
        Deleted
    }
}
