/*
 * Arming states of an intrusion area. The states are known under two spellings, the display
 * names (AreaDisarmed, ...) and the panel's names (ALL_OFF, ...); where both mean the same state
 * the panel name is an alias with the same value. Panel states without a display counterpart
 * have values of their own.
 */
namespace Ixdalin.MapView.Core.Areas
{
    /// <summary>
    /// Arming state of an intrusion area.
    /// </summary>
    public enum AreaArmingStates
    {
        Unknown = 0,
        NotSet = 1,
        AreaDisarmed = 2,
        AreaDisables = 3,
        AreaOn = 4,
        AllOnInstantArmed = 5,
        AllOnEntryDelay = 6,
        AllOnExitDelay = 7,
        PartOnInstant = 8,
        PartOnDelay = 9,
        PartOnEntryDelay = 10,
        PartOnExitDelay = 11,
        OUTDOOR_ON = 12,
        IN_WALKTEST = 13,
        INCONSISTENT_ARMING_STATE = 14,
        RESTRICTED_BUT_UNSET = 15,

        UNKNOWN = Unknown,
        ALL_OFF = AreaDisarmed,
        ALL_ON_DELAY = AreaOn,
        ALL_ON_INSTANT = AllOnInstantArmed,
        PARTIALIZED = PartOnInstant,
        PART_ON_DELAY = PartOnDelay
    }
}
