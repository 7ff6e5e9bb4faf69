/*
 * Grants map viewing when the identity holds the view-maps claim with a value that bool.Parse
 * reads as true, in any letter case.
 */
using System.Security.Claims;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.Authorization.Policies
{
    /// <summary>
    /// An authorization policy that checks claim to view maps.
    /// </summary>
    public sealed class CanViewMapsAuthorizationPolicy : IAuthorizationPolicy
    {
        public AuthorizationPolicyType PolicyType => AuthorizationPolicyType.CanViewMaps;

        public bool IsAuthorized(ClaimsIdentity identity)
        {
            // A view-maps claim whose value bool.Parse cannot read throws FormatException rather
            // than denying.
            return identity != null && identity.HasClaim(e => e.Type == "http://boschsecurity.com/claims/canviewmaps" && bool.Parse(e.Value));
        }
    }
}
