/*
 * Stand-in for the intrusion module, which talks to intrusion panels: the content of its data file
 * intrusion.json (an embedded resource). The area objects also hold the current arming state,
 * readiness and bell, which commands change in memory.
 */
using System.Collections.Generic;
using System.IO;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.SceneNodes;
using Newtonsoft.Json;

namespace Ixdalin.MapViewer.Intrusion
{
    internal sealed class IntrusionData
    {
        public PanelData Panel { get; set; }
        public List<AreaData> Areas { get; set; }
        public List<EventTypeData> EventTypes { get; set; }
        public List<StateVisualData> StateVisuals { get; set; }

        public static IntrusionData Load()
        {
            using (Stream stream = typeof(IntrusionData).Assembly.GetManifestResourceStream("intrusion.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<IntrusionData>(reader.ReadToEnd());
            }
        }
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

    internal sealed class EventTypeData
    {
        public string Key { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
    }

    internal sealed class StateVisualData
    {
        public string TypeId { get; set; }
        public string Value { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public OverlayStyle Style { get; set; }
        public OverlayAnchorStyle Anchor { get; set; }
        public int Priority { get; set; }
    }
}
