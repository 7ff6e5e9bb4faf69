/*
 * Disposes a group of asynchronous subscriptions as one, either one after another in list order
 * or all at once. A second DisposeAsync does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// An <see cref="IAsyncDisposable"/> made of several others.
    /// </summary>
    public sealed class CompositeAsyncDisposable : IAsyncDisposable
    {
        private readonly IAsyncDisposable[] _disposables;
        private readonly bool _disposeInParallel;
        private int _isDisposed;

        /// <param name="disposables">The items to dispose; null items are skipped.</param>
        /// <param name="disposeInParallel">True to dispose all items at once, false to dispose them one after another.</param>
        public CompositeAsyncDisposable(IEnumerable<IAsyncDisposable> disposables, bool disposeInParallel)
        {
            if (disposables == null)
            {
                throw new ArgumentNullException(nameof(disposables));
            }

            _disposables = disposables.Where(d => d != null).ToArray();
            _disposeInParallel = disposeInParallel;
        }

        public async ValueTask DisposeAsync()
        {
            if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
            {
                return;
            }

            if (_disposeInParallel)
            {
                await Task.WhenAll(_disposables.Select(d => d.DisposeAsync().AsTask())).ConfigureAwait(false);
                return;
            }

            foreach (var disposable in _disposables)
            {
                await disposable.DisposeAsync().ConfigureAwait(false);
            }
        }
    }
}
