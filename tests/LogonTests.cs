/*
 * Issue 2 (the logon): a seeded user signs on as LogonViewModel does (discovery, sign-in,
 * Session.Begin, LogonAsync) against the in-process stand-in, with the app's eight authorization
 * policies; then the rules the logon rests on: the policies' claim checks, the exception policy's
 * transient-error detection and Session's one-session-at-a-time rule. LogonViewModel itself runs
 * on WPF (timers, resources) and DefaultOptionsProvider reads the Windows registry, so the tests
 * drive the same calls through FrameSession (FrameTests.cs) with options of its own.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Authorization.Policies;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.Policies;
using Ixdalin.MapView.Core.Policies;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Rest;
using Xunit;

namespace Ixdalin.MapView.Tests
{
    /// <summary>
    /// Sharing the "Session" collection keeps these tests from running in parallel with the other
    /// classes that use the single static Session.Current.
    /// </summary>
    [Collection("Session")]
    public class LogonTests : IDisposable
    {
        /// <summary>
        /// There are eight policies, one for each type the admin row of the logon theory expects to
        /// be granted.
        /// </summary>
        private static readonly IAuthorizationPolicy[] _policies =
        {
            new AlarmsAuthorizationPolicy(), new CanHandleAlarmsAuthorizationPolicy(), new CanChangeMapsAuthorizationPolicy(),
            new CanViewMapsAuthorizationPolicy(), new ConfigAlarmAuthorizationPolicy(), new DivisionsAuthorizationPolicy(),
            new OnlineSwipeAuthorizationPolicy(), new ViewAlarmsChangeLogAuthorizationPolicy()
        };

        /// <summary>
        /// xUnit builds this class once per test, so the session is cleared both before and after
        /// every test.
        /// </summary>
        public LogonTests() => Session.End();

        public void Dispose() => Session.End();

        /// <summary>
        /// Rows: admin is granted all eight policy types, viewer only CanViewMaps and Divisions;
        /// northWing says whether the NorthWing division is granted.
        /// </summary>
        [Theory]
        [InlineData("admin", "Alarms CanHandleAlarms CanChangeMaps CanViewMaps ConfigAlarms Divisions OnlineSwipe ViewAlarmsChangeLog", true)]
        [InlineData("viewer", "CanViewMaps Divisions", false)]
        public async Task Logon_BringsClaimsDivisionsAndVersionsIntoTheSession(string user, string authorized, bool northWing)
        {
            var (options, login) = await FrameSession.SignInAsync(user, user);
            ISession session = Session.Begin(options, _policies, login);
            // A stale version is stored before LogonAsync; if the server reports the id "MapView",
            // the final assertion holds only if logon replaced "stale".
            VersionManager.Instance.AddVersion("MapView", "Version", "stale");
            await session.LogonAsync();

            // Distinct removes repeated enum values, and the granted and expected types are both
            // sorted so their order does not matter.
            var granted = Enum.GetValues<AuthorizationPolicyType>().Distinct().Where(session.IsAuthorized);
            Assert.Equal(authorized.Split(' ').Select(s => Enum.Parse<AuthorizationPolicyType>(s)).OrderBy(t => t), granted.OrderBy(t => t));
            Assert.True(session.GrantedDivisionsProvider.IsGrantedForDivision("common"));
            Assert.Equal(northWing, session.GrantedDivisionsProvider.IsGrantedForDivision("NorthWing"));

            var versions = (await session.MapViewClient.Version.GetAsync()).Results;
            Assert.NotEmpty(versions);
            Assert.All(versions, v => Assert.Equal(v.Version, VersionManager.Instance.GetVersion(v.Id, "Version")));
        }

        /// <summary>
        /// LogonViewModel counts a SecurityException as a bad password and delays the next try.
        /// </summary>
        [Fact]
        public async Task Logon_WithAWrongPasswordOrUserNameSpelling_FailsWithASecurityException()
        {
            await Assert.ThrowsAsync<SecurityException>(() => FrameSession.SignInAsync("admin", "wrong"));
            // A user name that differs only in case is refused too, so the authority compares user
            // names case-sensitively.
            await Assert.ThrowsAsync<SecurityException>(() => FrameSession.SignInAsync("Admin", "admin"));
        }

        [Fact]
        public async Task Session_AllowsOneAtATime_AndDisposeMakesRoomForTheNext()
        {
            var (options, login) = await FrameSession.SignInAsync("guard", "guard");
            // The cast gives the test the concrete Session so it can call Dispose instead of
            // Session.End.
            var first = (Session)Session.Begin(options, _policies, login);

            // A second Begin while the first session is current throws, even with the same options
            // and login.
            Assert.Throws<InvalidOperationException>(() => Session.Begin(options, _policies, login));
            first.Dispose();
            Assert.Null(Session.Current);

            var second = Session.Begin(options, _policies, login);
            Assert.Same(second, Session.Current);
            Session.End();
            Assert.Null(Session.Current);
        }

        /// <summary>
        /// Rows: canviewmaps accepts "true", configalarms grants ConfigAlarm only for "True",
        /// AlarmsAuthorizationPolicy accepts "TRUE", granteddivision needs a non-empty value, and a
        /// claim belonging to another policy grants nothing.
        /// </summary>
        [Theory]
        [InlineData(typeof(CanViewMapsAuthorizationPolicy), "canviewmaps", "true", true)]
        [InlineData(typeof(CanChangeMapsAuthorizationPolicy), "canchangemaps", "False", false)]
        [InlineData(typeof(ConfigAlarmAuthorizationPolicy), "configalarms", "True", true)]
        [InlineData(typeof(ConfigAlarmAuthorizationPolicy), "configalarms", "true", false)]
        [InlineData(typeof(OnlineSwipeAuthorizationPolicy), "canviewmaps", "True", false)]
        [InlineData(typeof(DivisionsAuthorizationPolicy), "granteddivision", "Common", true)]
        [InlineData(typeof(DivisionsAuthorizationPolicy), "granteddivision", "", false)]
        [InlineData(typeof(AlarmsAuthorizationPolicy), "configalarms", "TRUE", true)]
        [InlineData(typeof(CanHandleAlarmsAuthorizationPolicy), "configalarms", "True", false)]
        [InlineData(typeof(CanHandleAlarmsAuthorizationPolicy), "alarmcategorywarning", "true", true)]
        public async Task Policies_GrantOnlyTheirOwnClaimWithItsValueRule(Type policyType, string claim, string value, bool expected)
        {
            // The claim types share one prefix: that of the claim ISession.UserId reads.
            var session = await FrameSession.LogonAsync("viewer");
            // The user-id claim is found by its value; Single fails if no claim, or more than one,
            // carries that value.
            var userIdType = session.ClaimsIdentity.Claims.Single(c => c.Value == session.UserId).Type;
            var policy = (IAuthorizationPolicy)Activator.CreateInstance(policyType);

            // The prefix runs up to and including the last '/': for a type "a/b/userid", the claim
            // type becomes "a/b/canviewmaps".
            var type = userIdType[..(userIdType.LastIndexOf('/') + 1)] + claim;
            // The identity holds only this one claim, so the result depends on this claim alone.
            Assert.Equal(expected, policy.IsAuthorized(new ClaimsIdentity(new[] { new Claim(type, value) })));
        }

        /// <summary>
        /// The response wraps a bare HttpResponseMessage with the given status code and empty
        /// content, so the policy can only classify it by its status.
        /// </summary>
        private static HttpOperationException Http(HttpStatusCode code) =>
            new("status " + code) { Response = new HttpResponseMessageWrapper(new HttpResponseMessage(code), "") };

        /// <summary>
        /// Rows: 408 is transient and 409 is a conflict; a socket error two levels deep, an
        /// HttpRequestException second in an aggregate, a HubException and a cancellation are
        /// transient; an inner FormatException is neither.
        /// </summary>
        [Theory]
        [InlineData("408", true, false)]
        [InlineData("409", false, true)]
        [InlineData("hub", true, false)]
        [InlineData("inner socket", true, false)]
        [InlineData("aggregated http", true, false)]
        [InlineData("canceled", true, false)]
        [InlineData("other", false, false)]
        public void ExceptionPolicy_DetectsTransientErrorsAtAnyDepthAndConflicts(string kind, bool transient, bool conflict)
        {
            Exception ex = kind switch
            {
                "408" => Http(HttpStatusCode.RequestTimeout),
                "409" => Http(HttpStatusCode.Conflict),
                "hub" => new HubException("gone"),
                "inner socket" => new InvalidOperationException("x", new Exception("y", new SocketException())),
                "aggregated http" => new AggregateException(new ArgumentException(), new HttpRequestException()),
                "canceled" => new TaskCanceledException(),
                _ => new InvalidOperationException("x", new FormatException())
            };

            // The logoff delegate does nothing because only the two classification methods are
            // called.
            var policy = new MapViewExceptionPolicy(() => Task.CompletedTask);
            Assert.Equal(transient, policy.IsTransientError(ex));
            Assert.Equal(conflict, policy.IsConcurrencyError(ex));
        }
    }
}
