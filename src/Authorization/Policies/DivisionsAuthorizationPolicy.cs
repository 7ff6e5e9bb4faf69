/*
 * Grants division access when the identity holds at least one granted-division claim with a
 * non-empty value. The value itself is not checked any further.
 */
using System.Security.Claims;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.Authorization.Policies
{
    /// <summary>
    /// An authorization policy that checks claim to divisions.
    /// </summary>
    public sealed class DivisionsAuthorizationPolicy : IAuthorizationPolicy
    {
        public AuthorizationPolicyType PolicyType => AuthorizationPolicyType.Divisions;

        public bool IsAuthorized(ClaimsIdentity identity)
        {
            return identity != null && identity.HasClaim(e => e.Type == "http://boschsecurity.com/claims/granteddivision" && !string.IsNullOrEmpty(e.Value));
        }
    }
}
