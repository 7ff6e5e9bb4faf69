/*
 * Records version strings per topic and component in one static map keyed "topic-component", so
 * every VersionManager instance shares the same data; Instance offers a replaceable default
 * repository.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.MapView.Core.Desktop.Manager
{
    public class VersionManager : IVersionRepository
    {
        private static readonly Dictionary<string, string> _versionMap = new Dictionary<string, string>();

        public static IVersionRepository Instance { get; set; } = new VersionManager();

        public void AddVersion(string topic, string component, string version)
        {
            if (topic == null)
            {
                throw new ArgumentNullException(nameof(topic));
            }

            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            // The lock serializes writers and readers of the shared map; a later call for the same
            // topic and component overwrites the earlier version.
            lock (_versionMap)
            {
                _versionMap[topic + "-" + component] = version;
            }
        }

        public string GetVersion(string topic, string component)
        {
            if (topic == null)
            {
                throw new ArgumentNullException(nameof(topic));
            }

            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }

            lock (_versionMap)
            {
                // An unknown pair gives null rather than an exception.
                _versionMap.TryGetValue(topic + "-" + component, out var result);
                return result;
            }
        }
    }
}
