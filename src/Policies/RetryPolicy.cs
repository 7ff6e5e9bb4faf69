/*
 * Runs an action repeatedly, waiting the configured delay before every attempt including the
 * first, until it succeeds or the attempt count reaches the limit. Failures before the limit are
 * swallowed so the loop tries again; the failure at the limit goes to the exception policy or is
 * rethrown. The counter is kept across calls and only Reset sets it back to zero.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.Policies
{
    /// <summary>
    /// Implements a generic policy which retries a given action, considering the passed exception handler to handle any
    /// exceptions caused by these actions.
    /// </summary>
    public class RetryPolicy : IRetryPolicy
    {
        private readonly int _maxRetries;
        private readonly TimeSpan _retryDelay;
        private readonly IExceptionPolicy _exceptionPolicy;
        private readonly object _lock;

        private int _retries;

        public RetryPolicy(IExceptionPolicy exceptionPolicy, int maxRetries, TimeSpan delay)
        {
            _exceptionPolicy = exceptionPolicy ?? throw new ArgumentNullException(nameof(exceptionPolicy));
            _maxRetries = maxRetries;
            _retryDelay = delay;
            _lock = new object();
            _retries = 0;
        }

        public async Task ExecuteAsync(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The synchronous action runs on the thread pool so it goes through the same
            // asynchronous retry loop.
            await ExecuteAsync(() => Task.Run(() => action()));
        }

        public async Task ExecuteAsync(Func<Task> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // With a limit of 2 and an action that always fails: wait, attempt 1 fails and is
            // ignored, wait, attempt 2 fails and is handled, then the loop ends; since the counter
            // persists, later calls get only the attempts left, none once the limit is hit, until
            // Reset.
            while (!LimitReached)
            {
                await Task.Delay(_retryDelay);
                lock (_lock)
                {
                    ++_retries;
                }

                try
                {
                    await action();
                    break;
                }
                catch (Exception ex)
                {
                    await HandleException(ex);
                }
            }
        }

        public async Task HandleException(Exception exception)
        {
            if (!LimitReached)
            {
                return;
            }

            if (_exceptionPolicy.CanHandle(exception))
            {
                await _exceptionPolicy.HandleAsync(exception, Core.Desktop.Properties.Resources.MsgErrorBackendOffline);
            }
            else
            {
                throw exception;
            }
        }

        public void Reset()
        {
            lock (_lock)
            {
                _retries = 0;
            }
        }

        private bool LimitReached => _retries >= _maxRetries;
    }
}
