/*
 * Version numbers of the system's components, stored per topic (e.g. a server) and component.
 */
namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// Stores and looks up component versions.
    /// </summary>
    public interface IVersionRepository
    {
        /// <summary>
        /// Stores the version of a component of a topic, replacing an earlier one.
        /// </summary>
        void AddVersion(string topic, string component, string version);

        /// <summary>
        /// Returns the stored version, or null when none is stored.
        /// </summary>
        string GetVersion(string topic, string component);
    }
}
