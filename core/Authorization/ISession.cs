/*
 * One signed-in user's session: the clients for the MapView and Alarms APIs, the user's claims
 * and granted divisions, and the logon/logoff steps. A logoff can be vetoed by BeforeLogoffEvent
 * handlers.
 */
using System;
using System.Globalization;
using System.Security.Claims;
using System.Threading.Tasks;
using Ixdalin.Alarms.Client;
using Ixdalin.MapView.Client;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// A login session holding what is needed to access the REST APIs.
    /// </summary>
    public interface ISession : IDisposable
    {
        /// <summary>
        /// Identifies this session; sent with alarm requests and found again in alarm notifications.
        /// </summary>
        Guid SessionId { get; }

        /// <summary>
        /// The culture at the time the session began.
        /// </summary>
        CultureInfo SessionCulture { get; }

        /// <summary>
        /// The Alarms API client; null until logon.
        /// </summary>
        IAlarmsClient AlarmsClient { get; }

        /// <summary>
        /// The MapView API client; null until logon.
        /// </summary>
        IMapViewClient MapViewClient { get; }

        /// <summary>
        /// Identity containing the user's claims; null until logon.
        /// </summary>
        ClaimsIdentity ClaimsIdentity { get; }

        /// <summary>
        /// The name the user signed in with.
        /// </summary>
        string UserName { get; }

        /// <summary>
        /// The user's id from the claims.
        /// </summary>
        string UserId { get; }

        /// <summary>
        /// The divisions the user has access to; null until logon.
        /// </summary>
        IGrantedDivisionsProvider GrantedDivisionsProvider { get; }

        /// <summary>
        /// When the logon completed; null while logged off.
        /// </summary>
        DateTime? LogonTime { get; }

        /// <summary>
        /// Raised before a logoff; a handler may veto it by setting <see cref="LogoffRequestResult.Cancel"/>.
        /// </summary>
        event Func<LogoffRequestResult, Task> BeforeLogoffEvent;

        /// <summary>
        /// Returns the access token for the REST APIs.
        /// </summary>
        Task<string> GetAccessTokenAsync();

        /// <summary>
        /// Logs on: loads claims and divisions and creates the clients.
        /// </summary>
        Task LogonAsync();

        /// <summary>
        /// Asks the BeforeLogoffEvent handlers; false when one vetoed the logoff.
        /// </summary>
        Task<bool> CanLogoffAsync();

        /// <summary>
        /// Logs off and releases the clients.
        /// </summary>
        Task LogoffAsync();

        /// <summary>
        /// Reloads claims and divisions and recreates the clients.
        /// </summary>
        Task RefreshAsync();

        /// <summary>
        /// True when the user's claims grant the feature.
        /// </summary>
        bool IsAuthorized(AuthorizationPolicyType policyType);
    }
}
