/*
 * Stand-in for the notification hub proxy handed to the plug-in modules
 * (Core.Notifications.INotificationProxy): one in-process connection holding the three channels.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Notifications;

namespace DataService.Channels
{
    public sealed class NotificationProxy : INotificationProxy
    {
        /// <param name="accessTokenProvider">Token of the signed-in session (see MapNotificationChannel).</param>
        public NotificationProxy(Func<Task<string>> accessTokenProvider)
        {
            Map = new MapNotificationChannel(accessTokenProvider);
            Alarms = new AlarmsNotificationChannel();
            AccessEvents = new AccessEventsNotificationChannel();
        }

        public MapNotificationChannel Map { get; }

        public AlarmsNotificationChannel Alarms { get; }

        public AccessEventsNotificationChannel AccessEvents { get; }
    }
}
