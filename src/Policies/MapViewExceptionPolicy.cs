/*
 * Classifies failed operations as transient, concurrency conflicts or other errors, logs them,
 * shows the user a matching message and, after a transient failure, starts the logoff action. One
 * flag blocks new handling while a message box is open, and a stored logoff task blocks it until
 * Reset.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Policies;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Rest;
using Serilog;
using HttpRequestException = System.Net.Http.HttpRequestException;

namespace Ixdalin.MapView.Core.Desktop.Policies
{
    public class MapViewExceptionPolicy : IExceptionPolicy
    {
        private readonly Func<Task> _logoffAction;
        private bool _msgBoxIsShown;

        private Task _logOffTask;

        private static readonly ILogger _logger = Log.ForContext(typeof(MapViewExceptionPolicy));

        public MapViewExceptionPolicy(Func<Task> logoffAction)
        {
            _logoffAction = logoffAction ?? throw new ArgumentNullException(nameof(logoffAction));
            _msgBoxIsShown = false;
        }

        /// <summary>
        /// Accepts every exception, so policies filtering on it catch all failures.
        /// </summary>
        public bool CanHandle(Exception exception) => true;

        public bool IsTransientError(Exception exception)
        {
            if (exception == null)
            {
                return false;
            }

            // An HTTP 408 reply from the REST client counts as transient even without a matching
            // inner exception.
            if (exception is HttpOperationException httpOperationException && httpOperationException.Response.StatusCode == HttpStatusCode.RequestTimeout)
            {
                return true;
            }

            var innerExceptions = exception.InnerExceptions();

            // Otherwise the error is transient when any exception returned by InnerExceptions is a
            // web, socket, HTTP request, cancelled task or SignalR hub exception.
            return innerExceptions
                .Any(e => 
                    e is WebException || 
                    e is SocketException || 
                    e is HttpRequestException || 
                    e is TaskCanceledException || 
                    e is HubException);
        }

        public bool IsConcurrencyError(Exception exception)
        {
            if (!(exception is HttpOperationException httpOperationException))
            {
                return false;
            }

            return httpOperationException.Response.StatusCode == HttpStatusCode.Conflict;
        }

        public async Task HandleAsync(Exception exception, string userFriendlyMessage)
        {
            // Errors arriving while a box is open, or after logoff started and before Reset, are
            // dropped without being logged.
            if (_msgBoxIsShown || (_logOffTask is not null))
            {
                return;
            }

            try
            {
                _msgBoxIsShown = true;
                if (exception is null)
                {
                    _logger.Error("Handle exception with no exception: {message}", userFriendlyMessage);
                    return;
                }

                var msg = userFriendlyMessage;

                var isTransient = IsTransientError(exception);
                if (isTransient)
                {
                    // Transient errors replace the caller's message with the backend offline text,
                    // conflicts with the retry-after-modification text; other errors keep the
                    // caller's message.
                    msg = Resources.MsgErrorBackendOffline;
                }
                else if (IsConcurrencyError(exception))
                {
                    msg = Resources.MsgDataWasModifiedByOtherOperatorRetryAction;
                }

                _logger.Error("{Error} {Exception}", msg, exception);
                await MessageBoxes.DoInfoAsync(msg);
                if (isTransient)
                {
                    // Logoff starts once the info box call has completed, and only for transient
                    // errors.
                    _logOffTask = _logoffAction.Invoke();
                }
            }
            finally
            {
                _msgBoxIsShown = false;
            }
        }

        public void Reset()
        {
            _logOffTask = null;
        }
    }
}
