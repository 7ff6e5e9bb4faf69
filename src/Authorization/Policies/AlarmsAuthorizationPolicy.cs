/*
 * Two policies that grant access when the user holds any one of a fixed set of alarm claim types
 * with a value that parses as true. The broader Alarms policy also accepts the alarm-configuration
 * and change-log claims, while CanHandleAlarms accepts only the four alarm-category claims.
 */
using System.Linq;
using System.Security.Claims;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.Authorization.Policies
{
    /// <summary>
    /// An composite authorization policy that checks whether user has Alarm claims.
    /// </summary>
    public sealed class AlarmsAuthorizationPolicy : IAuthorizationPolicy
    {
        private readonly string[] _claimTypes;

        public AlarmsAuthorizationPolicy()
        {
            _claimTypes = new[]
            {
                "http://boschsecurity.com/claims/alarmcategorycritical",
                "http://boschsecurity.com/claims/alarmcategorythreat",
                "http://boschsecurity.com/claims/alarmcategorymaintenance",
                "http://boschsecurity.com/claims/alarmcategorywarning",
                "http://boschsecurity.com/claims/configalarms",
                "http://boschsecurity.com/claims/viewalarmschangelog"
            };
        }

        public AuthorizationPolicyType PolicyType => AuthorizationPolicyType.Alarms;

        public bool IsAuthorized(ClaimsIdentity identity)
        {
            // The type is checked first, so values of unrelated claims are never parsed. A listed
            // claim whose value bool.Parse cannot read, such as "1", throws FormatException
            // instead of returning false.
            return identity != null && identity.Claims.Any(x => _claimTypes.Contains(x.Type) && bool.Parse(x.Value));
        }
    }

    public sealed class CanHandleAlarmsAuthorizationPolicy : IAuthorizationPolicy
    {
        private readonly string[] _claimTypes;

        public CanHandleAlarmsAuthorizationPolicy()
        {
            _claimTypes = new[]
            {
                "http://boschsecurity.com/claims/alarmcategorycritical",
                "http://boschsecurity.com/claims/alarmcategorythreat",
                "http://boschsecurity.com/claims/alarmcategorymaintenance",
                "http://boschsecurity.com/claims/alarmcategorywarning"
            };
        }

        public AuthorizationPolicyType PolicyType => AuthorizationPolicyType.CanHandleAlarms;

        public bool IsAuthorized(ClaimsIdentity identity)
        {
            // Same rule as the Alarms policy. A single category claim with value "true" passes
            // both, while a configuration claim alone passes only the broader policy.
            return identity != null && identity.Claims.Any(x => _claimTypes.Contains(x.Type) && bool.Parse(x.Value));
        }
    }
}
