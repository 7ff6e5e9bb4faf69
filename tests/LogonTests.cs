/*
 * Issue 2 (the logon): a seeded user signs on as LogonViewModel does (discovery, sign-in,
 * Session.Begin, LogonAsync) against the in-process stand-in, with the app's eight authorization
 * policies; then the rules the logon rests on: the policies' claim checks, the exception policy's
 * transient-error detection and Session's one-session-at-a-time rule. LogonViewModel itself runs
 * on WPF (timers, resources) and DefaultOptionsProvider reads the Windows registry, so the test
 * drives the same calls with options of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security;
using System.Security.Claims;
using System.Threading.Tasks;
using Ixdalin.MapView.Client;
using Ixdalin.MapView.Core;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Constants;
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
    [Collection("Session")]
    public class LogonTests : IDisposable
    {
        private const string Claim = "http://boschsecurity.com/claims/";

        private static readonly IAuthorizationPolicy[] Policies =
        {
            new AlarmsAuthorizationPolicy(), new CanHandleAlarmsAuthorizationPolicy(), new CanChangeMapsAuthorizationPolicy(),
            new CanViewMapsAuthorizationPolicy(), new ConfigAlarmAuthorizationPolicy(), new DivisionsAuthorizationPolicy(),
            new OnlineSwipeAuthorizationPolicy(), new ViewAlarmsChangeLogAuthorizationPolicy()
        };

        private sealed class Options : IModuleOptionsProvider
        {
            private readonly Dictionary<string, string> _values = new() { ["DiscoveryServiceAddress"] = "https://localhost:61802" };

            public string GetOptionValue(string name) => _values.TryGetValue(name, out var v) ? v : null;

            public void SetOptionValue(string name, string value) => _values[name] = value;
        }

        public LogonTests() => Session.End();

        public void Dispose() => Session.End();

        /// <summary>
        /// LogonViewModel.DoDiscovery and the sign-in that follows it.
        /// </summary>
        private static async Task<(Options Options, AmsLoginResult Login)> SignInAsync(string user, string password)
        {
            var options = new Options();
            options.SetOptionValue("UserName", user);
            string discoveryAddress = options.GetOptionValue("DiscoveryServiceAddress");
            using (IMapViewClient client = await new MapViewClientFactory().CreateAsync(new Uri(discoveryAddress)))
            {
                var document = await client.Discovery.GetAsync();
                options.SetOptionValue("AuthorityUriAddress", document.AuthorityUrl);
                options.SetOptionValue("AlarmsApiAddress", document.AlarmsApiUrl);
                options.SetOptionValue("MapViewApiUrAddress", discoveryAddress);
            }

            var login = await new AmsLoginClient().ResourceOwnerLoginAsync(options.GetOptionValue("AuthorityUriAddress"),
                "MapViewDesktopApp", null, user, password, MapViewConstants.RequiredScopes);
            return (options, login);
        }

        [Theory]
        [InlineData("admin", "Alarms CanHandleAlarms CanChangeMaps CanViewMaps ConfigAlarms Divisions OnlineSwipe ViewAlarmsChangeLog", true)]
        [InlineData("viewer", "CanViewMaps Divisions", false)]
        public async Task Logon_BringsClaimsDivisionsAndVersionsIntoTheSession(string user, string authorized, bool northWing)
        {
            var (options, login) = await SignInAsync(user, user);
            ISession session = Session.Begin(options, Policies, login);
            VersionManager.Instance.AddVersion("MapView", "Version", "stale");
            await session.LogonAsync();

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
            await Assert.ThrowsAsync<SecurityException>(() => SignInAsync("admin", "wrong"));
            await Assert.ThrowsAsync<SecurityException>(() => SignInAsync("Admin", "admin"));
        }

        [Fact]
        public async Task Session_AllowsOneAtATime_AndDisposeMakesRoomForTheNext()
        {
            var (options, login) = await SignInAsync("guard", "guard");
            var first = (Session)Session.Begin(options, Policies, login);

            Assert.Throws<InvalidOperationException>(() => Session.Begin(options, Policies, login));
            first.Dispose();
            Assert.Null(Session.Current);

            var second = Session.Begin(options, Policies, login);
            Assert.Same(second, Session.Current);
            Session.End();
            Assert.Null(Session.Current);
        }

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
        public void Policies_GrantOnlyTheirOwnClaimWithItsValueRule(Type policyType, string claim, string value, bool expected)
        {
            var policy = (IAuthorizationPolicy)Activator.CreateInstance(policyType);

            Assert.Equal(expected, policy.IsAuthorized(new ClaimsIdentity(new[] { new Claim(Claim + claim, value) })));
        }

        private static HttpOperationException Http(HttpStatusCode code) =>
            new("status " + code) { Response = new HttpResponseMessageWrapper(new HttpResponseMessage(code), "") };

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

            var policy = new MapViewExceptionPolicy(() => Task.CompletedTask);
            Assert.Equal(transient, policy.IsTransientError(ex));
            Assert.Equal(conflict, policy.IsConcurrencyError(ex));
        }
    }
}
