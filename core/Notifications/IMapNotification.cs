/*
 * Pushes changes of maps (scenes, scene images, scene nodes) made by other operators.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Notifications
{
    /// <summary>
    /// Notifications of map changes.
    /// </summary>
    public interface IMapNotification
    {
        /// <summary>
        /// Calls onChange for every map change until the subscription is disposed.
        /// </summary>
        Task<IAsyncDisposable> SubscribeAsync(Func<MapChangeNotification, Task> onChange);
    }
}
