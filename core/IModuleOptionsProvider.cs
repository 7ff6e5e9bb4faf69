/*
 * Named string options shared by the host and the modules (service addresses, user name).
 */
namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// Reads and writes named option values.
    /// </summary>
    public interface IModuleOptionsProvider
    {
        /// <summary>
        /// Returns the value of the option, or null when it is not set.
        /// </summary>
        string GetOptionValue(string name);

        /// <summary>
        /// Sets the value of the option.
        /// </summary>
        void SetOptionValue(string name, string value);
    }
}
