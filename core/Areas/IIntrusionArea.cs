/*
 * An area of an intrusion panel with its arming state and whether it is ready to arm.
 */
namespace Ixdalin.MapView.Core.Areas
{
    /// <summary>
    /// An intrusion area of the intrusion module.
    /// </summary>
    public interface IIntrusionArea
    {
        string Id { get; }
        string PanelId { get; }
        string PanelName { get; }
        int AreaNumber { get; }
        string AreaName { get; }
        AreaArmingStates ArmingState { get; }
        bool IsReadyToArm { get; }
    }
}
