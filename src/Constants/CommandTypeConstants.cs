/*
 * Builds command-type identifiers from prefixes: panel commands start with "IPanel_", area
 * commands with "IArea_", and arming commands with "IArea_ArmDisarm_". CommandTypeId_AllOnDelay,
 * for example, is "IArea_ArmDisarm_All_On_Delay". These are const fields, so their values are
 * copied into each calling assembly when it is compiled. The one helper tells the two all-on
 * arming identifiers apart from the others.
 */
namespace Ixdalin.MapView.Core.Desktop.Constants
{
    public static class CommandTypeConstants
    {
         /// <summary>
         /// Prefix shared by every panel-level command identifier, such as "IPanel_SyncTime".
         /// </summary>
         public const string PanelPrefix = "IPanel_";

        /// <summary>
        /// Wrapper for the ID of an <see cref="ICommandType.Id"/>  for synchonizing time.
        /// </summary>
        public const string CommandTypeId_SyncTime = PanelPrefix + "SyncTime";


        /// <summary>
        /// Prefix shared by every area-level identifier, including the arming ones below.
        /// </summary>
        public const string AreaPrefix = "IArea_";

        /// <summary>
        /// Wrapper for the ID of an <see cref="ICommandType.Id"/> for activating the bell.
        /// </summary>
        public const string CommandTypeId_ActivateBell = AreaPrefix + "Active_Bell";

        /// <summary>
        /// Wrapper for the ID of an <see cref="ICommandType.Id"/> for silencing the bell.
        /// </summary>
        public const string CommandTypeId_SilenceBell = AreaPrefix + "Silence_Bell";

        /// <summary>
        /// Wrapper for the ID of an <see cref="ICommandType.Id"/> to reset the sensors.
        /// </summary>
        public const string CommandTypeId_ResetSensors = AreaPrefix + "Reset_Sensors";


        /// <summary>
        /// Nested under AreaPrefix, so every arming identifier also starts with "IArea_".
        /// </summary>
        public const string ArmPrefix = AreaPrefix + "ArmDisarm_";
        public const string CommandTypeId_DisarmArea = ArmPrefix + "Disarm_Area";
        public const string CommandTypeId_AllOnInstant = ArmPrefix + "All_On_Instant";
        public const string CommandTypeId_AllOnDelay = ArmPrefix + "All_On_Delay";
        public const string CommandTypeId_PartOnInstant = ArmPrefix + "Part_On_Instant";
        public const string CommandTypeId_PartOnDelay = ArmPrefix + "Part_On_Delay";

        /// <summary>
        /// Exact, case-sensitive match: the two part-on identifiers, disarm and null all give
        /// false.
        /// </summary>
        internal static bool IsAllOnArmingCommand(string id) => id == CommandTypeId_AllOnInstant || id == CommandTypeId_AllOnDelay;
    }
}
