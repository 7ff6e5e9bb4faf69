/*
 * Part of the plug-in module stand-ins (access-control and intrusion modules): a list of subscriber
 * callbacks. A subscription removes its callback from the list when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixdalin.MapViewer.Common
{
    internal sealed class CallbackList<T>
    {
        private readonly List<T> _callbacks = new List<T>();

        /// <summary>
        /// Adds a callback; disposing the result removes it again.
        /// </summary>
        public IAsyncDisposable Add(T callback)
        {
            lock (_callbacks)
            {
                _callbacks.Add(callback);
            }
            return new Subscription(_callbacks, callback);
        }

        /// <summary>
        /// Calls every callback, one after another, outside the lock.
        /// </summary>
        public async Task InvokeAsync(Func<T, Task> call)
        {
            T[] callbacks;
            lock (_callbacks)
            {
                callbacks = _callbacks.ToArray();
            }
            foreach (T callback in callbacks)
            {
                await call(callback);
            }
        }

        public void Clear()
        {
            lock (_callbacks)
            {
                _callbacks.Clear();
            }
        }

        private sealed record Subscription(List<T> Callbacks, T Callback) : IAsyncDisposable
        {
            public ValueTask DisposeAsync()
            {
                lock (Callbacks)
                {
                    Callbacks.Remove(Callback);
                }
                return default;
            }
        }
    }
}
