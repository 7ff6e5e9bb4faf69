/*
 * Shows one info or error dialog at a time in the MaterialDesign dialog host named
 * ErrorDialogHost. A semaphore with one slot admits a single dialog. A call that arrives while
 * another dialog is open does not show its message; it only waits for the open dialog to close.
 * When the caller is off the UI thread, the dialog is opened through the dispatcher. In both paths
 * the returned task completes only after the dialog has closed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop.Dialogs;
using MaterialDesignThemes.Wpf;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    public static class MessageBoxes
    {
        private static readonly SemaphoreSlim _lock = new SemaphoreSlim(1);
        private static readonly ILogger _logger = Log.ForContext(typeof(MessageBoxes));
        private const string ErrorDialogHost = "ErrorDialogHost";

        /// <summary>
        /// This must be set to the UI thread's context before calls from background threads; when
        /// it is null, dialogs are opened on the calling thread.
        /// </summary>
        public static WpfContext WpfContext { get; set; }

        public static async Task DoInfoAsync(string message)
        {
            // Wait(0) either takes the slot at once or fails without blocking. The fallback branch
            // then takes the slot and hands it straight back, only to learn that the current
            // dialog has closed.
            if (!_lock.Wait(0))
            {
                _logger.Warning("Cannot show '{message}', another message is currently shown", message);
                await _lock.WaitAsync();
                _lock.Release();
                return;
            }

            var tcs = new TaskCompletionSource<bool>();
            try
            {
                if (WpfContext == null || WpfContext.HasAccess())
                {
                    // Direct call
                    await DialogHost.Show(new SimpleMessageDialog { MessageText = message }, ErrorDialogHost,
                        (_, __) => tcs.TrySetResult(true));
                }
                else
                {
                    // Invoke
                    await WpfContext.InvokeAsync(async () => await DialogHost.Show(
                        new SimpleMessageDialog {MessageText = message}, ErrorDialogHost,
                        (_, __) => tcs.TrySetResult(true)));
                }

                // The dialog's closing handler completes this task, so the semaphore stays held
                // until the user closes the dialog.
                await tcs.Task;
            }
            finally
            {
                _lock.Release();
            }
        }
        

        public static async Task DoErrorAsync(string message, Exception exception = null)
        {
            // The error is logged before the semaphore check, so an error whose dialog is dropped
            // still reaches the log.
            _logger.Error("{Error} {Exception}", message, exception);
            if (!_lock.Wait(0))
            {
                _logger.Warning("Cannot show error '{message}', another message is currently shown", message);
                await _lock.WaitAsync();
                _lock.Release();
                return;
            }

            var tcs = new TaskCompletionSource<bool>();
            try
            {
                if (WpfContext == null || WpfContext.HasAccess())
                {
                    // Direct call
                    await DialogHost.Show(new ErrorMessageDialog { MessageText = message, Exception = exception }, 
                        ErrorDialogHost,
                        (_, __) => tcs.TrySetResult(true));
                }
                else
                {
                    // Invoke
                    await WpfContext.InvokeAsync(async () => await DialogHost.Show(
                        new ErrorMessageDialog { MessageText = message, Exception = exception }, 
                        ErrorDialogHost,
                        (_, __) => tcs.TrySetResult(true)));
                }

                await tcs.Task;
            }
            finally
            {
                _lock.Release();
            }
        }
    }
}
