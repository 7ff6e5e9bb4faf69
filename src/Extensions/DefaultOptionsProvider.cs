/*
 * Holds module options as a name-to-value dictionary in one process-wide instance. The constructor
 * fills it first with built-in defaults and then with any valid override read from the local
 * machine registry. Callers can read values by name and replace them later.
 */
using System;
using System.Collections.Generic;
using Ixdalin.MapView.Core;
using Microsoft.Win32;
using PathConstants = Ixdalin.MapView.Core.Constants.PathConstants;

namespace Ixdalin.MapView.Core.Desktop.Extensions
{
    public class DefaultOptionsProvider : IModuleOptionsProvider
    {
        private readonly Dictionary<string, string> _options;
        /// <summary>
        /// Lazy's default thread-safe mode runs the private constructor once, on first access to
        /// Instance, even when threads race.
        /// </summary>
        private static readonly Lazy<IModuleOptionsProvider> LazyInstance = new Lazy<IModuleOptionsProvider>(() => new DefaultOptionsProvider());


        public static IModuleOptionsProvider Instance => LazyInstance.Value;
        private DefaultOptionsProvider()
        {
            _options = new Dictionary<string, string>();
            LoadDefaultSettings();
            // Runs after the defaults so that a registry value overwrites the built-in address.
            LoadRegistrySettings();
        }

        public string GetOptionValue(string name)
        {
            return _options.TryGetValue(name, out string value) ? value : null;
        }

        public void SetOptionValue(string name, string value)
        {
            // A null or empty value is ignored, so it can never clear an option that is already
            // set.
            if (!String.IsNullOrEmpty(value))
                _options[name] = value;
        }


        private static bool IsValidUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri parsed)
                   && (parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps);
        }

        private void LoadDefaultSettings()
        {
            _options["DiscoveryServiceAddress"] = "https://localhost:61802";
        }

        private void LoadRegistrySettings()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(PathConstants.MapViewRegistry))
            {
                if (key == null) return;

                // Accepts only a non-empty string that parses as an absolute http or https URI; an
                // ftp address or a relative path keeps the default.
                if (key.GetValue("DiscoveryAddress") is string address && !string.IsNullOrEmpty(address) && IsValidUrl(address))
                {
                    _options["DiscoveryServiceAddress"] = address;
                }
            }
        }
    }
}
