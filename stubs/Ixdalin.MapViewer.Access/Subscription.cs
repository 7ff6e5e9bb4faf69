/*
 * Stand-in for the access-control module, which talks to access devices: a subscription that
 * removes its callback from the list it was added to when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.MapViewer.Access
{
    internal sealed class Subscription<T> : IAsyncDisposable
    {
        private readonly List<T> _callbacks;
        private readonly T _callback;

        public Subscription(List<T> callbacks, T callback)
        {
            _callbacks = callbacks;
            _callback = callback;
            lock (_callbacks)
            {
                _callbacks.Add(callback);
            }
        }

        public ValueTask DisposeAsync()
        {
            lock (_callbacks)
            {
                _callbacks.Remove(_callback);
            }
            return default;
        }

        /// <summary>
        /// A copy of the callbacks to call outside the lock.
        /// </summary>
        public static T[] Snapshot(List<T> callbacks)
        {
            lock (callbacks)
            {
                return callbacks.ToArray();
            }
        }
    }
}
