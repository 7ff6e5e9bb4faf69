/*
 * Wraps a WPF Dispatcher so other code can check whether it runs on that dispatcher's thread and
 * can move work onto it, either synchronously, as an awaitable task, or fire-and-forget.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Ixdalin.MapView.Core.Desktop.Common
{
	public sealed class WpfContext : IWpfContext
	{
		private readonly Dispatcher _dispatcher;

		/// <summary>
		/// This captures the dispatcher of the thread that creates the object, so it must be
		/// created on the UI thread to move work onto that thread.
		/// </summary>
		public WpfContext() : this(Dispatcher.CurrentDispatcher)
		{
		}

		public WpfContext(Dispatcher dispatcher)
		{
		    _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
		}

		public bool HasAccess()
		{
			return _dispatcher.Thread == Thread.CurrentThread;
		}

        public void Invoke(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            _dispatcher.Invoke(action);
        }

		public TResult Invoke<TResult>(Func<TResult> func)
		{
		    if (func == null)
		    {
		        throw new ArgumentNullException(nameof(func));
		    }

			return _dispatcher.Invoke(func);
		}

        public Task InvokeAsync(Func<Task> func)
		{
			if (func == null)
			{
				throw new ArgumentNullException(nameof(func));
			}

            // Result blocks the caller until the dispatcher has run func, then returns the task
            // that func produced, which the caller awaits to see it complete.
            return _dispatcher.InvokeAsync(func).Result;
        }

	    public void BeginInvoke(Action action)
	    {
	        if (action == null)
	        {
	            throw new ArgumentNullException(nameof(action));
	        }

	        _dispatcher.BeginInvoke(action);
        }
	}
}
