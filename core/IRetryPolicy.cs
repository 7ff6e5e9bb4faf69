/*
 * Runs an action again after a delay until it succeeds or the retry limit is reached; the final
 * failure goes to the exception policy. Lives in the root namespace so it does not clash with
 * Polly.Retry.IRetryPolicy where both are imported.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// A policy which retries an action a limited number of times.
    /// </summary>
    public interface IRetryPolicy
    {
        /// <summary>
        /// Runs the asynchronous action with retries.
        /// </summary>
        Task ExecuteAsync(Func<Task> action);

        /// <summary>
        /// Handles a failure of an attempt; once the limit is reached it is reported or rethrown.
        /// </summary>
        Task HandleException(Exception exception);
    }
}
