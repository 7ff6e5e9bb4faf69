/*
 * Pushes access events (credentials presented at readers) that pass the filter set on the
 * connection.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.MapView.Client.Models;

namespace Ixdalin.MapView.Core.Notifications
{
    /// <summary>
    /// Notifications of access events.
    /// </summary>
    public interface IAccessEventsNotification
    {
        /// <summary>
        /// Calls onEvent for every access event passing the filter, onConnected after the
        /// connection was (re-)established and onClosed when it ended, until the subscription is disposed.
        /// </summary>
        Task<IAsyncDisposable> SubscribeAsync(Func<AccessEvent, Task> onEvent, Func<Task> onConnected, Func<Exception, Task> onClosed);

        /// <summary>
        /// Sets which access events are pushed.
        /// </summary>
        Task SetAccessEventsFilterAsync(AccessEventsFilterRequest filter);
    }
}
