/*
 * The event types a module's devices can report, for configuring alarm rules.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Events
{
    /// <summary>
    /// Provides the event types of a module.
    /// </summary>
    public interface IEventsProvider
    {
        /// <summary>
        /// Returns the module's event types.
        /// </summary>
        Task<IEnumerable<EventTypeDescriptor>> GetEventTypes();
    }
}
