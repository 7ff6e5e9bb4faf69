/*
 * Stand-in for the map-change notification hub (Core.Notifications.IMapNotification), in-process
 * on DataStore.MapEntityChanged. No echo to the originator: the store tags every change with the
 * access token of the request that made it (the token the MapView client got from its
 * AccessTokenProvider), and this channel is given the token provider of its own connection (the
 * signed-in session's). A change whose token equals the channel's current token came from this
 * session and is not delivered; changes of other sessions (other tokens) are.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Notifications;

namespace DataService.Channels
{
    public sealed class MapNotificationChannel : IMapNotification
    {
        private readonly Func<Task<string>> _accessTokenProvider;

        /// <param name="accessTokenProvider">Token of this connection's session.</param>
        public MapNotificationChannel(Func<Task<string>> accessTokenProvider)
        {
            _accessTokenProvider = accessTokenProvider;
        }

        public Task<IAsyncDisposable> SubscribeAsync(Func<MapChangeNotification, Task> onChange)
        {
            if (onChange == null)
            {
                throw new ArgumentNullException(nameof(onChange));
            }

            var subscription = new ChannelSubscription();
            EventHandler<MapEntityChangedEventArgs> handler = (sender, e) => subscription.Post(() => DeliverAsync(e, onChange));
            DataStore.Instance.MapEntityChanged += handler;
            subscription.Attach(() => DataStore.Instance.MapEntityChanged -= handler, null);
            return Task.FromResult<IAsyncDisposable>(subscription);
        }

        private async Task DeliverAsync(MapEntityChangedEventArgs change, Func<MapChangeNotification, Task> onChange)
        {
            if (await _accessTokenProvider().ConfigureAwait(false) == change.AccessToken)
            {
                return;
            }

            await onChange(new MapChangeNotification
            {
                Action = ToAction(change.Action),
                Entity = change.Entity
            }).ConfigureAwait(false);
        }

        private static MapChangeAction ToAction(EntityChange action)
        {
            switch (action)
            {
                case EntityChange.Created: return MapChangeAction.Created;
                case EntityChange.Updated: return MapChangeAction.Updated;
                default: return MapChangeAction.Deleted;
            }
        }
    }
}
