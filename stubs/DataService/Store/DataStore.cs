/*
 * Stand-in for the servers behind the MapView and Alarms APIs and the sign-in authority: one
 * in-memory store per process (DataStore.Instance), seeded from the embedded seed.json. The client
 * stand-ins do every call on it; the notification channels (DataService.Channels) listen to its
 * plain .NET events; the plug-in module stand-ins report device events through ReportEvent.
 * Every operation takes the store lock; events are raised after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Client.Models;
using Newtonsoft.Json;

namespace DataService
{
    /// <summary>
    /// Kind of change of a map entity (scene, scene image, scene node).
    /// </summary>
    public enum EntityChange
    {
        Created,
        Updated,
        Deleted
    }

    /// <summary>
    /// A map entity changed. Entity is a copy (SceneInfo, SceneImageInfo or SceneNodeInfo);
    /// AccessToken identifies the signed-in connection that made it.
    /// </summary>
    public sealed class MapEntityChangedEventArgs : EventArgs
    {
        public MapEntityChangedEventArgs(EntityChange action, object entity, string accessToken)
        {
            Action = action;
            Entity = entity;
            AccessToken = accessToken;
        }

        public EntityChange Action { get; }
        public object Entity { get; }
        public string AccessToken { get; }
    }

    /// <summary>
    /// An alarm was created or changed; SessionId is the x-sessionid of the request that did it
    /// (null when the server raised the alarm itself).
    /// </summary>
    public sealed class AlarmChangedEventArgs : EventArgs
    {
        public AlarmChangedEventArgs(Guid alarmId, AlarmChangeAction action, Guid? sessionId)
        {
            AlarmId = alarmId;
            Action = action;
            SessionId = sessionId;
        }

        public Guid AlarmId { get; }
        public AlarmChangeAction Action { get; }
        public Guid? SessionId { get; }
    }

    public sealed class AccessEventAddedEventArgs : EventArgs
    {
        public AccessEventAddedEventArgs(AccessEvent accessEvent) { AccessEvent = accessEvent; }

        public AccessEvent AccessEvent { get; }
    }

    public sealed partial class DataStore
    {
        /// <summary>
        /// Domain id of the access (door/reader) domain.
        /// </summary>
        public const string AccessDomainId = "ACE";

        /// <summary>
        /// ChangedBy / LastUpdatedBy of changes the server makes itself.
        /// </summary>
        public const string SystemUserName = "@system@";

        private const int MaxAccessEvents = 1000;

        private static readonly Lazy<DataStore> _lazyInstance = new Lazy<DataStore>(() => new DataStore(LoadSeed()));

        private readonly object _sync = new object();
        private readonly string _claimPrefix;
        private readonly DiscoveryDocument _discovery;
        private readonly List<DivisionInfo> _divisions;
        private readonly List<SeedUser> _users;
        private readonly Dictionary<string, SeedUser> _tokens = new Dictionary<string, SeedUser>();
        private readonly List<VersionDocument> _versions;
        private readonly List<SeedCredentialHolder> _credentialHolders;
        private readonly List<AccessEvent> _accessEvents = new List<AccessEvent>();
        private long _rowVersion;

        /// <summary>
        /// The store of this process.
        /// </summary>
        public static DataStore Instance => _lazyInstance.Value;

        private DataStore(Seed seed)
        {
            _claimPrefix = seed.ClaimPrefix ?? string.Empty;
            _discovery = seed.Discovery;
            _divisions = seed.Divisions ?? new List<DivisionInfo>();
            _users = seed.Users ?? new List<SeedUser>();
            _versions = seed.Versions ?? new List<VersionDocument>();
            _credentialHolders = seed.CredentialHolders ?? new List<SeedCredentialHolder>();

            var now = DateTimeOffset.UtcNow;
            InitializeMaps(seed);
            InitializeAlarms(seed, now);
            foreach (var e in (seed.AccessEvents ?? new List<SeedAccessEvent>()).OrderByDescending(x => x.MinutesAgo))
            {
                _accessEvents.Add(CreateAccessEvent(now.AddMinutes(-e.MinutesAgo), e.DeviceId, e.DeviceName, e.CredentialHolderId));
            }
        }

        /// <summary>
        /// A scene, scene image or scene node was created, updated or deleted.
        /// </summary>
        public event EventHandler<MapEntityChangedEventArgs> MapEntityChanged;

        /// <summary>
        /// An alarm was created or changed.
        /// </summary>
        public event EventHandler<AlarmChangedEventArgs> AlarmChanged;

        /// <summary>
        /// Many alarms changed in one operation (reset, delete by date).
        /// </summary>
        public event EventHandler BulkAlarmsChanged;

        /// <summary>
        /// An access event was recorded.
        /// </summary>
        public event EventHandler<AccessEventAddedEventArgs> AccessEventAdded;

        /// <summary>
        /// Checks user name (exact spelling) and password; returns a new access token for the
        /// user, or null when they do not match. Tokens do not expire.
        /// </summary>
        public string SignIn(string userName, string password)
        {
            lock (_sync)
            {
                var user = _users.FirstOrDefault(u => u.UserName == userName);
                if (user == null || user.Password != password)
                {
                    return null;
                }

                var accessToken = NewToken();
                _tokens[accessToken] = user;
                return accessToken;
            }
        }

        /// <summary>
        /// Intake for the device modules: a device reported an event. When the access domain
        /// reports a credential presented at a door or reader (credentialHolderId given), an
        /// access event is recorded. Every alarm rule with a trigger on this domain and event
        /// type raises an alarm of its category, named eventName (or the rule name), with the
        /// device as source.
        /// </summary>
        public void ReportEvent(string eventTypeId, string domainId, string deviceId, string deviceName,
            string eventName = null, string credentialHolderId = null)
        {
            AccessEvent accessEvent = null;
            var alarmChanges = new List<AlarmChangedEventArgs>();
            lock (_sync)
            {
                var now = DateTimeOffset.UtcNow;
                if (domainId == AccessDomainId && !string.IsNullOrEmpty(credentialHolderId))
                {
                    accessEvent = CreateAccessEvent(now, deviceId, deviceName, credentialHolderId);
                    _accessEvents.Add(accessEvent);
                    if (_accessEvents.Count > MaxAccessEvents)
                    {
                        _accessEvents.RemoveAt(0);
                    }

                    accessEvent = Copy(accessEvent);
                }

                foreach (var rule in _rules.Where(r => r.EventTriggers != null && r.EventTriggers.Any(t => t.EventDomainId == domainId && t.EventTypeId == eventTypeId)))
                {
                    var alarm = RaiseAlarm(now, eventName ?? rule.Name, rule.AlarmCategory, deviceId, deviceName);
                    alarmChanges.Add(new AlarmChangedEventArgs(alarm.Id, AlarmChangeAction.AlarmCreated, null));
                }
            }

            if (accessEvent != null)
            {
                AccessEventAdded?.Invoke(this, new AccessEventAddedEventArgs(accessEvent));
            }

            PublishAlarmChanges(alarmChanges, false);
        }

        /// <summary>
        /// True when the filter selects the event's device.
        /// </summary>
        public static bool IsInFilter(AccessEventsFilterRequest filter, AccessEvent accessEvent)
        {
            return filter?.DeviceIds != null && accessEvent != null && filter.DeviceIds.Contains(accessEvent.DeviceId);
        }

        internal DiscoveryDocument GetDiscovery() => Copy(_discovery);

        internal ClaimsResult GetClaims(RequestContext context)
        {
            lock (_sync)
            {
                var user = Authenticate(context);
                var claims = (user.Claims ?? new Dictionary<string, string>())
                    .Select(c => new ClaimInfo { Type = _claimPrefix + c.Key, Value = c.Value })
                    .Concat((user.Divisions ?? new List<string>()).Select(d => new ClaimInfo { Type = _claimPrefix + "granteddivision", Value = d }))
                    .Append(new ClaimInfo { Type = _claimPrefix + "userid", Value = user.Id })
                    .ToList();
                return new ClaimsResult { Results = claims };
            }
        }

        internal DivisionsResult GetDivisions(RequestContext context)
        {
            lock (_sync)
            {
                var user = Authenticate(context);
                return new DivisionsResult { Results = _divisions.Where(d => IsGranted(user, d.DivisionId)).Select(Copy).ToList() };
            }
        }

        internal VersionsResult GetVersions(RequestContext context)
        {
            lock (_sync)
            {
                Authenticate(context);
                return new VersionsResult { Results = _versions.Select(Copy).ToList() };
            }
        }

        internal IList<AccessEvent> GetLatestAccessEvents(RequestContext context, AccessEventsFilterRequest filter)
        {
            lock (_sync)
            {
                Authenticate(context);
                return _accessEvents.Where(e => IsInFilter(filter, e))
                    .OrderByDescending(e => e.CreationTime)
                    .Take(50)
                    .Select(Copy)
                    .ToList();
            }
        }

        internal CredentialHolderPhoto GetPhoto(RequestContext context, string credentialHolderId)
        {
            lock (_sync)
            {
                Authenticate(context);
                var photo = _credentialHolders.FirstOrDefault(h => h.Id == credentialHolderId)?.Photo;
                return photo == null ? null : new CredentialHolderPhoto { Image = (byte[])photo.Clone() };
            }
        }

        internal ConfigModel GetConfig(RequestContext context)
        {
            lock (_sync)
            {
                var user = Authenticate(context);
                return user.AccessEventDeviceIds == null ? null : new ConfigModel { DeviceIds = user.AccessEventDeviceIds.ToList() };
            }
        }

        internal void UpdateConfig(RequestContext context, ConfigModel config)
        {
            lock (_sync)
            {
                var user = Authenticate(context);
                user.AccessEventDeviceIds = config?.DeviceIds?.ToList() ?? new List<string>();
            }
        }

        internal static T Copy<T>(T value)
        {
            return value == null ? default : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }

        private static string NewToken()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static Seed LoadSeed()
        {
            using var stream = typeof(DataStore).Assembly.GetManifestResourceStream("DataService.seed.json")
                ?? throw new InvalidOperationException("Embedded seed.json not found");
            using var reader = new StreamReader(stream);
            return JsonConvert.DeserializeObject<Seed>(reader.ReadToEnd());
        }

        private SeedUser Authenticate(RequestContext context)
        {
            if (context?.AccessToken == null || !_tokens.TryGetValue(context.AccessToken, out var user))
            {
                throw new StoreException(HttpStatusCode.Unauthorized, "Missing or unknown access token");
            }

            return user;
        }

        private static bool IsGranted(SeedUser user, string divisionId)
        {
            return user.Divisions != null && user.Divisions.Any(d => string.Equals(d, divisionId, StringComparison.OrdinalIgnoreCase));
        }

        private byte[] NextConcurrencyToken()
        {
            var value = ++_rowVersion;
            var bytes = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }

        private static bool SameToken(byte[] a, byte[] b) => a != null && b != null && a.AsSpan().SequenceEqual(b);

        private AccessEvent CreateAccessEvent(DateTimeOffset time, string deviceId, string deviceName, string credentialHolderId)
        {
            var holder = _credentialHolders.FirstOrDefault(h => h.Id == credentialHolderId);
            return new AccessEvent
            {
                CreationTime = time,
                DeviceId = deviceId,
                DeviceName = deviceName,
                CredentialHolderId = credentialHolderId,
                CredentialHolderFirstName = holder?.FirstName,
                CredentialHolderLastName = holder?.LastName,
                CredentialNumber = holder?.CredentialNumber,
                CompanyName = holder?.CompanyName,
                Department = holder?.Department
            };
        }
    }
}
