/*
 * Stand-in for the access-control module, which talks to access devices: the content of its data
 * file access.json (an embedded resource). The device and area objects also hold the current
 * state, counts included, which commands change in memory.
 */
using System.Collections.Generic;
using Ixdalin.MapView.Core.SceneNodes;
using Ixdalin.MapViewer.Common;

namespace Ixdalin.MapViewer.Access
{
    internal sealed class AccessData : ModuleData
    {
        public List<DeviceData> Devices { get; set; }
        public List<AreaData> Areas { get; set; }
        public List<CredentialHolderData> CredentialHolders { get; set; }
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
}
