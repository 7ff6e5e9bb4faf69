namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    /// <summary>
    /// Defines the anchored position of an overlay icon, over a main icon
    /// </summary>
    public enum OverlayAnchorStyle
    {
        /// <summary>
        /// Same size of the main icon
        /// </summary>
        None,

        /// <summary>
        /// Proportional size (1:3) the main icon, drawn at the middle
        /// </summary>
        Center,

        /// <summary>
        /// Proportional size (1:6) the main icon
        /// </summary>
        TopLeft,

        /// <summary>
        /// Proportional size (1:6) the main icon
        /// </summary>
        TopRight,

        /// <summary>
        /// Proportional size (1:6) the main icon
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Proportional size (1:6) the main icon
        /// </summary>
        BottomRight,
    }
}
