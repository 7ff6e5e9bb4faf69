namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    /// <summary>
    /// Defines a multicolor image options per sensor using atop of the sensor type main icon.
    /// </summary>
    public enum OverlayStyle
    {
        /// <summary>
        /// Option for sensors, that have two different Icon for each state of the sensor overlapping each other. 
        /// </summary>
        MainIconOverride,

        /// <summary>
        /// Option for sensors, that have a main Icon and a smaller Icon overlaying the main Icon.
        /// </summary>
        MainIconOverlay,

        /// <summary>
        /// Option for sensors, that have a smaller Icon on the side of the main Icon. 
        /// </summary>
        SatelliteIcon
    }
}
