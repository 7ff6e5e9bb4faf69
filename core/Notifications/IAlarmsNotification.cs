/*
 * Pushes alarm changes, and a bulk signal when many alarms changed at once; reports losing and
 * regaining the connection so the subscriber can reload what it missed.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Alarms.Client.Models;

namespace Ixdalin.MapView.Core.Notifications
{
    /// <summary>
    /// Notifications of alarm changes.
    /// </summary>
    public interface IAlarmsNotification
    {
        /// <summary>
        /// Raised when many alarms changed in one operation.
        /// </summary>
        event Action<BulkAlarmsChangedNotification> BulkAlarmsChanged;

        /// <summary>
        /// Calls onAlarm for every alarm change, onConnected after the connection was
        /// (re-)established and onDisconnected when it was lost, until the subscription is disposed.
        /// </summary>
        Task<IAsyncDisposable> SubscribeAsync(Func<AlarmChangeNotification, Task> onAlarm, Func<Task> onConnected, Func<Exception, Task> onDisconnected);
    }
}
