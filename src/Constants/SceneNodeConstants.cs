// ReSharper disable InconsistentNaming

namespace Ixdalin.MapView.Core.Desktop.Constants
{
    /// <summary>
    /// Holds the identifiers for link symbols and polygons, the default map item size, and the
    /// placeholder texts shown on the map stage when a scene, scene node, node type or device
    /// family can no longer be resolved. Because several unresolved items can show the same
    /// placeholder, these texts are display values only.
    /// </summary>
    public static class SceneNodeConstants
    {
        /// <remarks>
        /// Defines the Id of a Link to a foreign map.
        /// </remarks>
        public const string SymbolLinkId = "ExternalLink";
        /// <remarks>
        /// Defines the Id of a Polygon
        /// </remarks>
        public const string PolygonLinkId = "Link";


        /// <summary>
        /// The default map item footprint is 32 wide by 48 high, so an item is one and a half times
        /// as tall as it is wide.
        /// </summary>
        public const int MapItemWidth = 32;
        public const int MapItemHeight = 48;

        /// <summary>
        /// Placeholder constant value for the case when a scene cannot be resolved, for example if it has been deleted from another host instance.  
        /// </summary>
        /// <value>The SceneId displayed on map stage is not unique as it is used for resolving the underlying scene while accessing the Data Service</value>
        public const string RemovedSceneId = "(removed)";

        /// <summary>
        /// Placholder constant value for the case when a scene node cannot be resolved, for example if it has been deleted from another host instance.
        /// </summary>  
        /// <value>The SceneNodeName displayed on map stage is not unique as it is used for resolving the underlying scene node while accessing the Data Service</value>
        public const string RemovedSceneName = "(removed node)";
                  
        /// <summary>
        /// Placholder constant value for the case when a scene node template cannot be resolved, for example if it has been deleted from another host instance.
        /// </summary>  
        /// <value>The SceneNodeTypeName displayed on map stage is not unique as it is used for resolving the underlying scene node type while accessing the Data Service</value>
        public const string RemovedSceneTypeName = "(removed node type)";

        /// <summary>
        /// Placholder constant value for the case when a scene node cannot be resolved device family, for example if it has been deleted from another host instance.
        /// </summary>  
        /// <value>The DeviceFamily displayed on map stage is not unique as it is used for resolving the underlying device family while accessing the Data Service</value>
        public const string RemovedDeviceFamily = "(removed device family)";   
    }
}
