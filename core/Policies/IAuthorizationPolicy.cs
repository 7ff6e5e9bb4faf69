/*
 * Grants one feature (PolicyType) when the user's claims allow it.
 */
using System.Security.Claims;

namespace Ixdalin.MapView.Core.Policies
{
    /// <summary>
    /// Checks whether a user may use a feature.
    /// </summary>
    public interface IAuthorizationPolicy
    {
        /// <summary>
        /// The feature this policy guards.
        /// </summary>
        AuthorizationPolicyType PolicyType { get; }

        /// <summary>
        /// True when the identity's claims grant the feature.
        /// </summary>
        bool IsAuthorized(ClaimsIdentity identity);
    }
}
