/*
 * Part of the plug-in module stand-ins (access-control and intrusion modules): what both modules'
 * data files (embedded resources) hold, the event types and the look of each state.
 */
using System.Collections.Generic;
using System.IO;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Newtonsoft.Json;

namespace Ixdalin.MapViewer.Common
{
    internal abstract class ModuleData
    {
        public List<EventTypeData> EventTypes { get; set; }
        public List<StateVisualData> StateVisuals { get; set; }

        /// <summary>
        /// Reads the data file embedded in the module's assembly under the given name.
        /// </summary>
        public static T Load<T>(string resourceName) where T : ModuleData
        {
            using (Stream stream = typeof(ModuleData).Assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
            }
        }
    }

    internal sealed class EventTypeData
    {
        /// <summary>
        /// The name the code reports the event type by; null for types the stand-in never reports.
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
