/*
 * Stand-in for the access-event notification hub (Core.Notifications.IAccessEventsNotification),
 * in-process on DataStore.AccessEventAdded. The filter is per connection (this channel): an event
 * is pushed only when the last filter set holds the event's device. onConnected is called right
 * after subscribing (the subscriber sends its filter then); disposing the last subscription ends
 * the connection, calls onClosed(null) and forgets the filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Notifications;

namespace DataService.Channels
{
    public sealed class AccessEventsNotificationChannel : IAccessEventsNotification
    {
        private readonly object _sync = new object();
        private readonly List<ChannelSubscription> _subscriptions = new List<ChannelSubscription>();
        private AccessEventsFilterRequest _filter;

        public Task<IAsyncDisposable> SubscribeAsync(Func<AccessEvent, Task> onEvent, Func<Task> onConnected, Func<Exception, Task> onClosed)
        {
            if (onEvent == null)
            {
                throw new ArgumentNullException(nameof(onEvent));
            }

            var subscription = new ChannelSubscription();
            EventHandler<AccessEventAddedEventArgs> handler = (sender, e) =>
            {
                if (DataStore.IsInFilter(GetFilter(), e.AccessEvent))
                {
                    subscription.Post(() => onEvent(e.AccessEvent));
                }
            };

            lock (_sync)
            {
                _subscriptions.Add(subscription);
            }

            DataStore.Instance.AccessEventAdded += handler;
            subscription.Attach(() =>
            {
                DataStore.Instance.AccessEventAdded -= handler;
                lock (_sync)
                {
                    _subscriptions.Remove(subscription);
                    if (_subscriptions.Count == 0)
                    {
                        _filter = null;
                    }
                }
            }, onClosed == null ? null : () => onClosed(null));

            if (onConnected != null)
            {
                subscription.Post(onConnected);
            }

            return Task.FromResult<IAsyncDisposable>(subscription);
        }

        public Task SetAccessEventsFilterAsync(AccessEventsFilterRequest filter)
        {
            var copy = filter == null ? null : new AccessEventsFilterRequest
            {
                Name = filter.Name,
                DeviceIds = filter.DeviceIds?.ToList(),
                IsActive = filter.IsActive
            };

            lock (_sync)
            {
                _filter = copy;
            }

            return Task.CompletedTask;
        }

        private AccessEventsFilterRequest GetFilter()
        {
            lock (_sync)
            {
                return _filter;
            }
        }
    }
}
