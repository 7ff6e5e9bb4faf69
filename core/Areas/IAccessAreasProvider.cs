/*
 * The access areas of the access module, and their changes (count, armed state) as callbacks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Areas
{
    /// <summary>
    /// Provides access areas and reports their changes.
    /// </summary>
    public interface IAccessAreasProvider
    {
        /// <summary>
        /// Subscribes to changes: onCountChanged(areaId, count) and onArmingChanged(areaId, isArmed),
        /// called on any thread until the subscription is disposed.
        /// </summary>
        Task<IAsyncDisposable> SubscribeAsync(Func<string, int, Task> onCountChanged, Func<string, bool, Task> onArmingChanged);

        /// <summary>
        /// Returns all access areas.
        /// </summary>
        Task<IEnumerable<IAccessArea>> GetAllAsync();
    }
}
