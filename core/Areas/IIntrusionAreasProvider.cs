/*
 * The intrusion areas of the intrusion module, and their changes (arming state, readiness to
 * arm) as callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Areas
{
    /// <summary>
    /// Provides intrusion areas and reports their changes.
    /// </summary>
    public interface IIntrusionAreasProvider
    {
        /// <summary>
        /// Subscribes to changes: onArmingStateChanged(areaId, state) and
        /// onIsReadyToArmChanged(areaId, isReady), called on any thread until the subscription is disposed.
        /// </summary>
        Task<IAsyncDisposable> SubscribeAsync(Func<string, AreaArmingStates, Task> onArmingStateChanged, Func<string, bool, Task> onIsReadyToArmChanged);

        /// <summary>
        /// Returns all intrusion areas.
        /// </summary>
        Task<IEnumerable<IIntrusionArea>> GetAllAsync();
    }
}
