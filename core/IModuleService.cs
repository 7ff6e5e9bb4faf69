/*
 * Lifecycle of a host service that depends on the loaded modules: started after the modules are
 * initialized and stopped before they terminate.
 */
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// A service started and stopped together with the modules.
    /// </summary>
    public interface IModuleService
    {
        /// <summary>
        /// Starts the service.
        /// </summary>
        Task InitializeAsync();

        /// <summary>
        /// Stops the service and releases what it holds.
        /// </summary>
        Task TerminateAsync();
    }
}
