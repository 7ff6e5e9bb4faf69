/*
 * Grants map editing when the identity holds the change-maps claim with a value that bool.Parse
 * reads as true, in any letter case.
 */
using System.Security.Claims;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.Authorization.Policies
{
    /// <summary>
    /// An authorization policy that checks claim to change data in maps.
    /// </summary>
    public sealed class CanChangeMapsAuthorizationPolicy : IAuthorizationPolicy
    {
        public AuthorizationPolicyType PolicyType => AuthorizationPolicyType.CanChangeMaps;

        public bool IsAuthorized(ClaimsIdentity identity)
        {
            // A change-maps claim whose value bool.Parse cannot read throws FormatException rather
            // than denying.
            return identity != null && identity.HasClaim(e => e.Type == "http://boschsecurity.com/claims/canchangemaps" && bool.Parse(e.Value));
        }
    }
}
