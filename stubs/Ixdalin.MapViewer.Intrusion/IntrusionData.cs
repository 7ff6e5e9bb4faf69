/*
 * Stand-in for the intrusion module, which talks to intrusion panels: the content of its data file
 * intrusion.json (an embedded resource). The area objects also hold the current arming state,
 * readiness and bell, which commands change in memory.
 */
using System.Collections.Generic;
using Ixdalin.MapView.Core.SceneNodes;
using Ixdalin.MapViewer.Common;

namespace Ixdalin.MapViewer.Intrusion
{
    internal sealed class IntrusionData : ModuleData
    {
        public PanelData Panel { get; set; }
        public List<AreaData> Areas { get; set; }
    }

    internal sealed class PanelData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TypeId { get; set; }
        public string TypeName { get; set; }
        public string DeviceFamily { get; set; }
        public SceneNodeCategory Category { get; set; }
    }

    internal sealed class AreaData
    {
        public string Id { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// The value of the area's INTRUSION_AREA state, such as AREA_DISARMED.
        /// </summary>
        public string ArmingState { get; set; }
        public bool IsReadyToArm { get; set; }
        public bool IsBellOn { get; set; }
    }
}
