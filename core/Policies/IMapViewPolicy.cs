/*
 * The error-handling and authorization policies the host hands to view models and modules: the
 * exception policy, the registered authorization policies, and Polly policies built on the
 * exception policy (execution with fallback to the user message).
 */
using System.Collections.Generic;
using Polly;

namespace Ixdalin.MapView.Core.Policies
{
    /// <summary>
    /// Policies for executing backend calls and checking permissions.
    /// </summary>
    public interface IMapViewPolicy
    {
        /// <summary>
        /// Classifies and reports failures.
        /// </summary>
        IExceptionPolicy ExceptionPolicy { get; }

        /// <summary>
        /// The authorization policies, one per feature.
        /// </summary>
        IReadOnlyList<IAuthorizationPolicy> AuthorizationPolicies { get; }

        /// <summary>
        /// Reports a handled failure through the exception policy instead of throwing. The message
        /// shown is taken from the context key "UserFriendlyMessage", else the exception message.
        /// </summary>
        IAsyncPolicy ExecutionPolicy { get; }

        /// <summary>
        /// Creates a policy that returns default(T) after reporting a handled failure with the message.
        /// </summary>
        IAsyncPolicy<T> CreateExecutionPolicy<T>(string userFriendlyMessage);

        /// <summary>
        /// Re-arms error reporting after a forced logoff.
        /// </summary>
        void Reset();
    }
}
