/*
 * The states of alarm acceptance: none, not accepted, accepted remotely or accepted locally.
 */
namespace Ixdalin.MapView.Core.Desktop.Mediator
{
    public enum AlarmProcessingState
    {
        None = 0,

        AlarmNotAccepted = 1,

        AlarmAcceptedRemote = 2,

        AlarmAcceptedLocal = 3
    }
}
