/*
 * Executes a module's commands on one device or on several at once.
 */
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Commands
{
    /// <summary>
    /// Executes commands on devices.
    /// </summary>
    public interface ICommandBroker
    {
        /// <summary>
        /// Executes the command on the device.
        /// </summary>
        Task ExecuteAsync(string commandId, string sceneNodeId);

        /// <summary>
        /// Executes the command on each of the devices.
        /// </summary>
        Task ExecuteBulkAsync(string commandId, string[] sceneNodeIds);
    }
}
