/*
 * Stand-in for the MapView REST client's model types (Ixdalin.MapView.Client.Models): the plain
 * data objects the MapView API sends and receives. Only the members the desktop library uses.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.MapView.Client.Models
{
    /// <summary>
    /// A scene (map) of the scene tree; ParentSceneId null means top level.
    /// </summary>
    public class SceneInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int? ParentSceneId { get; set; }
        public string DivisionId { get; set; }
        public bool IsHome { get; set; }
        /// <summary>
        /// Set by the server: some descendant scene belongs to a division the caller is not granted.
        /// </summary>
        public bool HasInvisibleChilds { get; set; }
        public byte[] ConcurrencyToken { get; set; }
    }

    /// <summary>
    /// The (at most one) background image of a scene.
    /// </summary>
    public class SceneImageInfo
    {
        public int SceneId { get; set; }
        public string ContentType { get; set; }
        public byte[] Image { get; set; }
        public string FileName { get; set; }
        public byte[] ConcurrencyToken { get; set; }
    }

    /// <summary>
    /// An element placed on a scene: a module device or an internal link.
    /// </summary>
    public class SceneNodeInfo
    {
        public int Id { get; set; }
        public int SceneId { get; set; }
        public string ModuleId { get; set; }
        public string ModuleNodeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// JSON object of string properties; opaque to the server.
        /// </summary>
        public string JsonProperties { get; set; }
        public byte[] ConcurrencyToken { get; set; }
    }

    public class SceneQueryResult { public IList<SceneInfo> Scenes { get; set; } }

    public class SceneImageQueryResult { public IList<SceneImageInfo> SceneImages { get; set; } }

    public class SceneNodeQueryResult { public IList<SceneNodeInfo> SceneNodes { get; set; } }

    public class ClaimInfo
    {
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class ClaimsResult { public IList<ClaimInfo> Results { get; set; } }

    public class DivisionInfo
    {
        public string DivisionId { get; set; }
        public string Name { get; set; }
    }

    public class DivisionsResult { public IList<DivisionInfo> Results { get; set; } }

    public class VersionDocument
    {
        public string Id { get; set; }
        public string ProductVersion { get; set; }
        public string Version { get; set; }
    }

    public class VersionsResult { public IList<VersionDocument> Results { get; set; } }

    /// <summary>
    /// Answer of the anonymous discovery call: where the authority and the Alarms API are.
    /// </summary>
    public class DiscoveryDocument
    {
        public string AuthorityUrl { get; set; }
        public string AlarmsApiUrl { get; set; }
    }

    /// <summary>
    /// A credential presented at a reader.
    /// </summary>
    public class AccessEvent
    {
        public DateTimeOffset CreationTime { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string CredentialHolderId { get; set; }
        public string CredentialHolderFirstName { get; set; }
        public string CredentialHolderLastName { get; set; }
        public string CredentialNumber { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
    }

    /// <summary>
    /// Selects the access events of the listed devices.
    /// </summary>
    public class AccessEventsFilterRequest
    {
        public string Name { get; set; }
        public IList<string> DeviceIds { get; set; }
        public bool? IsActive { get; set; }
    }

    public class CredentialHolderPhoto { public byte[] Image { get; set; } }

    /// <summary>
    /// Per-user configuration: the devices whose access events the user watches.
    /// </summary>
    public class ConfigModel { public IList<string> DeviceIds { get; set; } }

    /// <summary>
    /// A real-time state of a device (SourceId is the device id).
    /// </summary>
    public class State
    {
        public string SourceId { get; set; }
        public string TypeId { get; set; }
        public string Value { get; set; }
    }
}
