/*
 * Supplies the about box with the executing assembly version, versions from VersionManager, and
 * the current session's operator and logon time.
 */
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.Properties;
using MaterialDesignThemes.Wpf;
using System;
using System.Reflection;
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public class AboutDialogModel : BindableBase
    {
        /// <summary>
        /// Version of the assembly this code runs in, not of the process entry assembly.
        /// </summary>
        public string AppVersion => Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public string ProductVersion => GetVersion("AccessManagementSystem", "ProductVersion");

        public string AMSVersion => GetVersion("AccessManagementSystem", "Version");

        /// <summary>
        /// Null when no session is active.
        /// </summary>
        public string? OperatorName => Session.Current?.UserName;

        /// <summary>
        /// Short date and time in the current culture, or an empty string when there is no session
        /// or no logon time.
        /// </summary>
        public string? LogonTime => Session.Current?.LogonTime?.ToString("g") ?? string.Empty;

        public AboutDialogModel()
        {
        }

        /// <summary>
        /// Get installed component version.
        /// </summary>
        private static string GetVersion(string topic, string component)
        {
            var version = VersionManager.Instance.GetVersion(topic, component);
            // A null, empty or whitespace version is shown as the "?.?.?.?" placeholder.
            return !string.IsNullOrWhiteSpace(version)
                ? version
                : "?.?.?.?";
        }
    }
}
