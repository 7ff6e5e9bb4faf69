/*
 * Builds the Polly policies the map view runs calls through: a fallback that logs any failure
 * accepted by the exception policy and lets it inform the user instead of throwing, and reconnect
 * variants that first retry transient errors twice with a fixed five second wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Policies;
using Polly;
using Polly.Retry;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.Policies
{
    public class MapViewPolicy : IMapViewPolicy
    {
        private const int MaxRetries = 2;

        public IExceptionPolicy ExceptionPolicy { get; }
        public IReadOnlyList<IAuthorizationPolicy> AuthorizationPolicies { get; }
        public IAsyncPolicy ReconnectPolicy { get; }
        public IAsyncPolicy ExecutionPolicy { get; }

        private readonly ILogger _logger = Log.ForContext<MapViewPolicy>();

        private readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(5);

        public MapViewPolicy(IExceptionPolicy exceptionPolicy, IEnumerable<IAuthorizationPolicy> authorizationPolicies)
        {
            ExceptionPolicy = exceptionPolicy ?? throw new ArgumentNullException(nameof(exceptionPolicy));
            AuthorizationPolicies = (authorizationPolicies?.ToList().AsReadOnly()) ??
                                    throw new ArgumentNullException(nameof(authorizationPolicies));

            ExecutionPolicy = Policy
                .Handle<Exception>(ExceptionPolicy.CanHandle)
                .FallbackAsync(
                    (exception, context, _) =>
                    {
                        // The message comes from the Polly context entry "UserFriendlyMessage"
                        // when present and not null, else from the exception itself.
                        if (!context.TryGetValue("UserFriendlyMessage", out object message) || message is null)
                        {
                            message = exception.Message;
                        }

                        return ExceptionPolicy.HandleAsync(exception, message.ToString());
                    },
                    (exception, context) =>
                    {
                        // Polly runs this logging callback before the fallback action above, so
                        // the error is logged before the message is shown.
                        if (!context.TryGetValue("UserFriendlyMessage", out object message) || message is null)
                        {
                            message = exception.Message;
                        }

                        _logger.Error(exception, message.ToString());
                        return Task.CompletedTask;
                    });

            var reconnectRetryPolicy = Policy
                .HandleInner<Exception>(ExceptionPolicy.IsTransientError)
                .WaitAndRetryAsync(MaxRetries, retryAttempt => LinearRetryStrategy(retryAttempt));

            // The fallback wraps the retry, so a call that keeps failing transiently runs three
            // times, waiting 5 s before each retry, and then reaches the fallback; a non-transient
            // error skips retries and goes straight there.
            ReconnectPolicy = ExecutionPolicy.WrapAsync(reconnectRetryPolicy);
        }

        /// <summary>
        /// Each call yields a new RetryPolicy with its own counter, sharing this exception policy
        /// and the same limit and delay.
        /// </summary>
        public IRetryPolicy CreateRetryPolicy() => new RetryPolicy(ExceptionPolicy, MaxRetries, RetryDelay);

        public IAsyncPolicy<T> CreateReconnectPolicy<T>(string userFriendlyMessage)
        {
            var reconnectRetryPolicy = Policy
                .HandleInner<Exception>(ExceptionPolicy.IsTransientError)
                .WaitAndRetryAsync(MaxRetries, retryAttempt => LinearRetryStrategy(retryAttempt));

            var executionPolicy = CreateExecutionPolicy<T>(userFriendlyMessage);

            return executionPolicy.WrapAsync(reconnectRetryPolicy);
        }

        public IAsyncPolicy<T> CreateExecutionPolicy<T>(string userFriendlyMessage)
            => Policy<T>
                .Handle<Exception>(ExceptionPolicy.CanHandle)
                .FallbackAsync<T>(
                    async (outcome, _, __) =>
                    {
                        await ExceptionPolicy.HandleAsync(outcome.Exception, userFriendlyMessage);
                        // After the message is handled, the caller receives default(T), for
                        // example null for a reference type or 0 for an int.
                        return default;
                    },
                    (outcome, _) =>
                    {
                        _logger.Error(outcome.Exception, userFriendlyMessage);
                        return Task.CompletedTask;
                    });

        public void Reset() => ExceptionPolicy.Reset();

        /// <summary>
        /// Ignores the attempt number, so every wait is the same five seconds.
        /// </summary>
        private TimeSpan LinearRetryStrategy(int retryAttempt) => RetryDelay;

        private TimeSpan ExponentialRetryStrategy(int retryAttempt) =>
            TimeSpan.FromSeconds(Math.Pow(2, retryAttempt));
    }
}
