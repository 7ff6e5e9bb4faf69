/*
 * Stand-in data: the shape of seed.json, the start content of the in-process server store
 * (users, divisions, scenes, alarm rules, ...). Read once when DataStore.Instance is first used.
 */
using System.Collections.Generic;
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Client.Models;

namespace DataService
{
    internal sealed class Seed
    {
        public string ClaimPrefix { get; set; }
        public DiscoveryDocument Discovery { get; set; }
        public List<DivisionInfo> Divisions { get; set; }
        public List<SeedUser> Users { get; set; }
        public List<VersionDocument> Versions { get; set; }
        public List<SeedScene> Scenes { get; set; }
        public List<SceneNodeInfo> SceneNodes { get; set; }
        public List<SeedCredentialHolder> CredentialHolders { get; set; }
        public List<SeedAccessEvent> AccessEvents { get; set; }
        public List<AlarmRuleModel> AlarmRules { get; set; }
        public List<string> AlarmUsers { get; set; }
        public List<SeedAlarm> Alarms { get; set; }
    }

    internal sealed class SeedUser
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Claim name (appended to ClaimPrefix) to value.
        /// </summary>
        public Dictionary<string, string> Claims { get; set; }
        public List<string> Divisions { get; set; }
        /// <summary>
        /// The user's access-event device filter; null = no configuration yet.
        /// </summary>
        public List<string> AccessEventDeviceIds { get; set; }
    }

    internal sealed class SeedScene : SceneInfo
    {
        public string FileName { get; set; }
        public byte[] Image { get; set; }
    }

    internal sealed class SeedCredentialHolder
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CredentialNumber { get; set; }
        public string CompanyName { get; set; }
        public string Department { get; set; }
        public byte[] Photo { get; set; }
    }

    internal sealed class SeedAccessEvent
    {
        public int MinutesAgo { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string CredentialHolderId { get; set; }
    }

    internal sealed class SeedAlarm
    {
        public int MinutesAgo { get; set; }
        public string Name { get; set; }
        public AlarmCategory AlarmCategory { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        /// <summary>
        /// When set, the alarm starts in progress, accepted by this operator.
        /// </summary>
        public string AcceptedBy { get; set; }
    }
}
