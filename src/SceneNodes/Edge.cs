/*
 * Tells which border of an adorned element the pointer is near, or None when the pointer is beyond
 * the threshold distance from every border. The values are not flags, so only one edge can be
 * reported at a time.
 */
namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    public enum Edge
    {
        /// <summary>
        /// Pointer is not near to any adorned element border -within a thresold distance-
        /// </summary>
        None,

        /// <summary>
        /// The pointer is near the left border of the adorned element.
        /// </summary>
        Left,

        /// <summary>
        /// The pointer is near the top border of the adorned element.
        /// </summary>
        Top,

        /// <summary>
        /// The pointer is near the right border of the adorned element.
        /// </summary>
        Right,

        /// <summary>
        /// The pointer is near the bottom border of the adorned element.
        /// </summary>
        Bottom
    }
}
