/*
 * The calls view models make on an IMapViewPolicy: run a backend call so that a handled failure
 * is shown to the user with the given message instead of thrown (a call with a result then gives
 * default(T)), and report a failure caught by the caller itself.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Polly;

namespace Ixdalin.MapView.Core.Policies
{
    public static class MapViewPolicyExtensions
    {
        /// <summary>
        /// The Polly context key the execution policy reads the user message from.
        /// </summary>
        private const string UserFriendlyMessageKey = "UserFriendlyMessage";

        /// <summary>
        /// Runs the action under the execution policy. A failure the exception policy can handle
        /// is reported with the message and the returned task completes normally.
        /// </summary>
        public static Task ExecuteAsync(this IMapViewPolicy policy, Func<Task> action, string userFriendlyMessage)
        {
            if (policy == null)
            {
                throw new ArgumentNullException(nameof(policy));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var context = new Context { [UserFriendlyMessageKey] = userFriendlyMessage };
            return policy.ExecutionPolicy.ExecuteAsync(_ => action(), context);
        }

        /// <summary>
        /// Runs the action under an execution policy for its result. A failure the exception
        /// policy can handle is reported with the message and default(T) is returned.
        /// </summary>
        public static Task<T> ExecuteAsync<T>(this IMapViewPolicy policy, Func<Task<T>> action, string userFriendlyMessage)
        {
            if (policy == null)
            {
                throw new ArgumentNullException(nameof(policy));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return policy.CreateExecutionPolicy<T>(userFriendlyMessage).ExecuteAsync(action);
        }

        /// <summary>
        /// Reports a caught failure with the message through the exception policy; a failure the
        /// policy cannot handle is rethrown with its original stack trace.
        /// </summary>
        public static Task HandleAsync(this IMapViewPolicy policy, Exception exception, string userFriendlyMessage)
        {
            if (policy == null)
            {
                throw new ArgumentNullException(nameof(policy));
            }

            var exceptionPolicy = policy.ExceptionPolicy;
            if (exception != null && !exceptionPolicy.CanHandle(exception))
            {
                ExceptionDispatchInfo.Capture(exception).Throw();
            }

            return exceptionPolicy.HandleAsync(exception, userFriendlyMessage);
        }
    }
}
