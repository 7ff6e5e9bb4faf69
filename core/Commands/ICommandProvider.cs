/*
 * Lists the commands a module offers for one of its devices, in its current state.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Commands
{
    /// <summary>
    /// Provides the commands of devices.
    /// </summary>
    public interface ICommandProvider
    {
        /// <summary>
        /// Returns the commands of the device (or area) with the id; empty when it has none.
        /// </summary>
        Task<IEnumerable<CommandDescriptor>> GetCommandsByDeviceId(string deviceId);
    }
}
