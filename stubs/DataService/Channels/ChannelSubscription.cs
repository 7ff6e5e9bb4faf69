/*
 * Stand-in for a notification hub connection's subscription: delivers the pushed messages of one
 * subscriber one after another on the thread pool (like messages arriving from a server), and
 * detaches from the DataStore event when disposed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace DataService.Channels
{
    internal sealed class ChannelSubscription : IAsyncDisposable
    {
        private static readonly ILogger _logger = Log.ForContext<ChannelSubscription>();

        private readonly object _sync = new object();
        private Action _detach;
        private Func<Task> _onClosed;
        private Task _tail = Task.CompletedTask;
        private int _isDisposed;

        public bool IsDisposed => Volatile.Read(ref _isDisposed) != 0;

        /// <summary>
        /// Sets what disposing does: detach from the store, then tell the subscriber (may be null).
        /// </summary>
        public void Attach(Action detach, Func<Task> onClosed)
        {
            _detach = detach;
            _onClosed = onClosed;
        }

        /// <summary>
        /// Queues a delivery after the ones before it; a failing subscriber is logged.
        /// </summary>
        public void Post(Func<Task> delivery)
        {
            lock (_sync)
            {
                _tail = _tail.ContinueWith(async _ =>
                {
                    if (IsDisposed)
                    {
                        return;
                    }

                    try
                    {
                        await delivery().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        _logger.Warning(ex, "Notification subscriber failed");
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
            }
        }

        public async ValueTask DisposeAsync()
        {
            if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
            {
                return;
            }

            _detach?.Invoke();
            if (_onClosed != null)
            {
                await _onClosed().ConfigureAwait(false);
            }
        }
    }
}
