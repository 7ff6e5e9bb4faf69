/*
 * Stand-in for the access-control module, which talks to access devices: the content of its data
 * file access.json (an embedded resource). The device and area objects also hold the current
 * state, counts included, which commands change in memory.
 */
using System.Collections.Generic;
using System.IO;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.SceneNodes;
using Newtonsoft.Json;

namespace Ixdalin.MapViewer.Access
{
    internal sealed class AccessData
    {
        public List<DeviceData> Devices { get; set; }
        public List<AreaData> Areas { get; set; }
        public List<CredentialHolderData> CredentialHolders { get; set; }
        public List<EventTypeData> EventTypes { get; set; }
        public List<StateVisualData> StateVisuals { get; set; }

        public static AccessData Load()
        {
            using (Stream stream = typeof(AccessData).Assembly.GetManifestResourceStream("access.json"))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<AccessData>(reader.ReadToEnd());
            }
        }
    }

    internal sealed class DeviceData
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Name { get; set; }
        public string TypeId { get; set; }
        public string TypeName { get; set; }
        public string DeviceFamily { get; set; }
        public SceneNodeCategory Category { get; set; }
        public string StateTypeId { get; set; }
        public string StateValue { get; set; }

        /// <summary>
        /// For a reader: the access area it leads into ("in") or out of ("out").
        /// </summary>
        public string AreaId { get; set; }
        public string Direction { get; set; }
    }

    internal sealed class AreaData
    {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string Name { get; set; }
        public string TypeName { get; set; }
        public int MaxNo { get; set; }
        public int Count { get; set; }
        public bool IsArmed { get; set; }
    }

    /// <summary>
    /// A card holder; the DataService store holds the name and card number under the same id.
    /// </summary>
    internal sealed class CredentialHolderData
    {
        public string Id { get; set; }
        public bool BlackListed { get; set; }
    }

    internal sealed class EventTypeData
    {
        /// <summary>
        /// The name the code reports the event type by; null for types this stand-in never reports.
        /// </summary>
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
