/*
 * Turns an area arming state into localized display text taken from the resources, keeping line
 * breaks or turning them into spaces.
 */
using Ixdalin.MapView.Core.Areas;
using System;
using Ixdalin.MapView.Core.Desktop.Properties;

namespace Ixdalin.MapView.Core.Desktop.Areas;

public static class ArmingStatesHelper
{
    /// <summary>
    /// Maps each known state to its resource string. Unknown, and any value outside the listed
    /// cases such as an unnamed number cast to the enum, both give the Unknown text, so every state
    /// ends up with some text.
    /// </summary>
    public static string ToString(AreaArmingStates state, bool multiLine = false)
    {
        var text = string.Empty;
        switch (state)
        {
            case AreaArmingStates.AreaDisables:
                {
                    text = Resources.ArmingState_AreaDisabled;
                    break;
                }
            case AreaArmingStates.AreaOn:
                {
                    text = Resources.ArmingState_AreaOn;
                    break;
                }
            case AreaArmingStates.PartOnInstant:
                {
                    text = Resources.ArmingState_PartOnInstant;
                    break;
                }
            case AreaArmingStates.PartOnDelay:
                {
                    text = Resources.ArmingState_PartOnDelay;
                    break;
                }

            case AreaArmingStates.AreaDisarmed:
                {
                    text = Resources.ArmingState_AreaDisarmed;
                    break;
                }
            case AreaArmingStates.AllOnEntryDelay:
                {
                    text = Resources.ArmingState_AllOnEntryDelay;
                    break;
                }
            case AreaArmingStates.PartOnEntryDelay:
                {
                    text = Resources.ArmingState_PartOnEntryDelay;
                    break;
                }
            case AreaArmingStates.AllOnExitDelay:
                {
                    text = Resources.ArmingState_AllOnExitDelay;
                    break;
                }
            case AreaArmingStates.PartOnExitDelay:
                {
                    text = Resources.ArmingState_PartOnExitDelay;
                    break;
                }
            case AreaArmingStates.AllOnInstantArmed:
                {
                    text = Resources.ArmingState_AllOnInstantArmed;
                    break;
                }
            case AreaArmingStates.NotSet:
                {
                    text = Resources.ArmingState_NotSet;
                    break;
                }
            case AreaArmingStates.Unknown:
                {
                    text = Resources.ArmingState_Unknown;
                    break;
                }
            default:
                {
                    text = Resources.ArmingState_Unknown;
                    break;
                }
        }
        // With multiLine false, each "\n" becomes a space so the text fits on one line; for
        // example, "X\nY" becomes "X Y". Only "\n" is replaced, so a "\r\n" pair leaves the "\r"
        // in front of the space.
        if (!multiLine)
        {
            text = text.Replace("\n", " ");
        }
        return text;
    }
}
