/*
 * Wraps an asynchronous delegate together with a progress label; ExecuteAsync invokes the delegate
 * on every call, so each call starts the work again.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class PreloadTask : IPreloadTask
    {
        private readonly Func<Task> _task;

        public PreloadTask(Func<Task> task, string progressText)
        {
            _task = task ?? throw new ArgumentNullException("task");
            // Empty text is rejected too, with the same exception type as null.
            if (String.IsNullOrEmpty(progressText))
                throw new ArgumentNullException("progressText");

            ProgressText = progressText;
        }

        public string ProgressText { get; }

        public Task ExecuteAsync()
        {
            return _task();
        }
    }
}
