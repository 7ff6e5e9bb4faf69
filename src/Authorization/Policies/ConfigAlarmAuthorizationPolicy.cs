/*
 * Grants alarm configuration when the identity holds the configure-alarms claim with exactly the
 * value "True".
 */
using System.Security.Claims;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.Authorization.Policies
{
    /// <summary>
    /// An authorization policy that checks claim to configure alarms.
    /// </summary>
    public sealed class ConfigAlarmAuthorizationPolicy : IAuthorizationPolicy
    {
        public AuthorizationPolicyType PolicyType => AuthorizationPolicyType.ConfigAlarms;

        public bool IsAuthorized(ClaimsIdentity identity)
        {
            // HasClaim compares the value case-sensitively, so "true" in lower case does not
            // match, unlike the policies that use bool.Parse.
            return identity != null && identity.HasClaim("http://boschsecurity.com/claims/configalarms", bool.TrueString);
        }
    }
}
