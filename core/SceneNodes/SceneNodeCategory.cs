/*
 * The kinds of scene node; the device list groups and the map draws by them.
 */
namespace Ixdalin.MapView.Core.SceneNodes
{
    /// <summary>
    /// Category of a scene node.
    /// </summary>
    public enum SceneNodeCategory
    {
        None = 0,
        Sensor = 1,
        MACIo = 2,
        AMCIo = 3,
        Entrance = 4,
        AmcNode = 5,
        MacNode = 6,
        DmsNode = 7,
        Site = 8,
        Group = 9,
        Internal = 10,
        Time = 11,
        Unmapped = 12
    }
}
