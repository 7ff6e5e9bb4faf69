/*
 * Grants online-swipe viewing only when the view-online-swipe claim has exactly the value "True".
 * HasClaim compares the value case-sensitively, so "true" fails.
 */
using System.Security.Claims;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.Authorization.Policies
{
    public sealed class OnlineSwipeAuthorizationPolicy : IAuthorizationPolicy
    {
        public AuthorizationPolicyType PolicyType => AuthorizationPolicyType.OnlineSwipe;

        public bool IsAuthorized(ClaimsIdentity identity)
        {
            return identity != null && identity.HasClaim("http://boschsecurity.com/claims/viewonlineswipe", bool.TrueString);
        }
    }
}
