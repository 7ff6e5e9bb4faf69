/*
 * Grants access to the alarms change log only when its claim has exactly the value "True". Values
 * are compared case-sensitively, so "true" fails.
 */
using Ixdalin.MapView.Core.Policies;
using System.Security.Claims;

namespace Ixdalin.MapView.Core.Desktop.Authorization.Policies;
public sealed class ViewAlarmsChangeLogAuthorizationPolicy : IAuthorizationPolicy
{
    public AuthorizationPolicyType PolicyType => AuthorizationPolicyType.ViewAlarmsChangeLog;

    public bool IsAuthorized(ClaimsIdentity identity)
    {
        return identity != null && identity.HasClaim("http://boschsecurity.com/claims/viewalarmschangelog", bool.TrueString);
    }
}
