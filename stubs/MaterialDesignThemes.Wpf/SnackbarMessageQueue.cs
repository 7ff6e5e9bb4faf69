/*
 * Stands in for the MaterialDesignThemes.Wpf library's snackbar message queue. Messages wait in
 * arrival order until a Snackbar bound to the queue takes them; Enqueue may be called from any
 * thread.
 */
using System;
using System.Collections.Generic;

namespace MaterialDesignThemes.Wpf
{
    public interface ISnackbarMessageQueue
    {
        /// <summary>
        /// Queues a message to be shown by the snackbar.
        /// </summary>
        void Enqueue(object content);
    }

    public class SnackbarMessageQueue : ISnackbarMessageQueue
    {
        private readonly Queue<object> _messages = new Queue<object>();

        /// <summary>
        /// Raised after a message was queued, on the thread that queued it.
        /// </summary>
        internal event EventHandler MessageEnqueued;

        public void Enqueue(object content)
        {
            lock (_messages)
            {
                _messages.Enqueue(content);
            }

            MessageEnqueued?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Takes the oldest waiting message; false when none waits.
        /// </summary>
        internal bool TryDequeue(out object content)
        {
            lock (_messages)
            {
                return _messages.TryDequeue(out content);
            }
        }
    }
}
