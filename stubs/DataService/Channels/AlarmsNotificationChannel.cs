/*
 * Stand-in for the alarm notification hub (Core.Notifications.IAlarmsNotification), in-process on
 * DataStore.AlarmChanged / BulkAlarmsChanged. Every subscriber gets every alarm change with the
 * session id (x-sessionid) of the request that made it; the subscriber itself skips its own. The
 * in-process connection never drops, so onConnected / onDisconnected are not called. The bulk
 * notification is raised on the thread of the operation, before its call returns: so the list
 * reloads while the session that made it (e.g. the reset at logoff) still exists.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Core.Notifications;
using Serilog;

namespace DataService.Channels
{
    public sealed class AlarmsNotificationChannel : IAlarmsNotification
    {
        private readonly ILogger _logger = Log.ForContext<AlarmsNotificationChannel>();

        public AlarmsNotificationChannel()
        {
            DataStore.Instance.BulkAlarmsChanged += OnBulkAlarmsChanged;
        }

        /// <summary>
        /// Raised on the operation's thread after it changed many alarms at once.
        /// </summary>
        public event Action<BulkAlarmsChangedNotification> BulkAlarmsChanged;

        public Task<IAsyncDisposable> SubscribeAsync(Func<AlarmChangeNotification, Task> onAlarm, Func<Task> onConnected, Func<Exception, Task> onDisconnected)
        {
            if (onAlarm == null)
            {
                throw new ArgumentNullException(nameof(onAlarm));
            }

            var subscription = new ChannelSubscription();
            EventHandler<AlarmChangedEventArgs> handler = (sender, e) => subscription.Post(() => onAlarm(new AlarmChangeNotification
            {
                AlarmId = e.AlarmId,
                Action = e.Action,
                SessionId = e.SessionId
            }));
            DataStore.Instance.AlarmChanged += handler;
            subscription.Attach(() => DataStore.Instance.AlarmChanged -= handler, null);
            return Task.FromResult<IAsyncDisposable>(subscription);
        }

        private void OnBulkAlarmsChanged(object sender, EventArgs e)
        {
            try
            {
                BulkAlarmsChanged?.Invoke(new BulkAlarmsChangedNotification());
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Bulk alarms handler failed");
            }
        }
    }
}
