/*
 * Access to the UI thread: check whether the caller is on it and run work there.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// Runs work on the UI thread.
    /// </summary>
    public interface IWpfContext
    {
        /// <summary>
        /// True when the caller runs on the UI thread.
        /// </summary>
        bool HasAccess();

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        void Invoke(Action action);

        /// <summary>
        /// Runs the function on the UI thread and returns its result.
        /// </summary>
        TResult Invoke<TResult>(Func<TResult> func);

        /// <summary>
        /// Runs the asynchronous function on the UI thread; the task completes when it has.
        /// </summary>
        Task InvokeAsync(Func<Task> func);

        /// <summary>
        /// Queues the action on the UI thread without waiting.
        /// </summary>
        void BeginInvoke(Action action);
    }
}
