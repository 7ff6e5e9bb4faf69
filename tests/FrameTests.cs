/*
 * Issue 10 (the frame): the error policies and the logoff, through the paths that load no WPF.
 * MapViewExceptionPolicy.HandleAsync shows its message through MessageBoxes (a WPF dialog), so
 * only its classification is tested (in LogonTests) and the rest of its path (message box, forced
 * logoff once until Reset) cannot run. FrameSession here signs the other tests' users on.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Ixdalin.MapView.Client;
using Ixdalin.MapView.Core;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Constants;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Policies;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Policies;
using Xunit;

namespace Ixdalin.MapView.Tests
{
    /// <summary>
    /// Signs a seeded user on as LogonViewModel does (discovery, sign-in, Session), with options of
    /// its own: DefaultOptionsProvider reads the Windows registry.
    /// </summary>
    internal static class FrameSession
    {
        /// <summary>
        /// Options come from an in-memory dictionary that starts with only the discovery address;
        /// an unknown name reads as null, and setting a name adds or overwrites it.
        /// </summary>
        internal sealed class Options : IModuleOptionsProvider
        {
            private readonly Dictionary<string, string> _values = new() { ["DiscoveryServiceAddress"] = "https://localhost:61802" };

            public string GetOptionValue(string name) => _values.TryGetValue(name, out var v) ? v : null;

            public void SetOptionValue(string name, string value) => _values[name] = value;
        }

        /// <summary>
        /// LogonViewModel.DoDiscovery and the sign-in that follows it.
        /// </summary>
        public static async Task<(Options Options, AmsLoginResult Login)> SignInAsync(string user, string password)
        {
            var options = new Options();
            options.SetOptionValue("UserName", user);
            string discoveryAddress = options.GetOptionValue("DiscoveryServiceAddress");
            // The discovery client is disposed once the discovery document has been read; the
            // sign-in below needs only the addresses copied into the options.
            using (IMapViewClient client = await new MapViewClientFactory().CreateAsync(new Uri(discoveryAddress)))
            {
                var document = await client.Discovery.GetAsync();
                options.SetOptionValue("AuthorityUriAddress", document.AuthorityUrl);
                options.SetOptionValue("AlarmsApiAddress", document.AlarmsApiUrl);
                // The MapView API address is the discovery address itself; the option key is
                // spelled as the Session reads it.
                options.SetOptionValue("MapViewApiUrAddress", discoveryAddress);
            }

            // This is a resource-owner login at the authority taken from discovery, using the
            // client id "MapViewDesktopApp" and the app's required scopes.
            var login = await new AmsLoginClient().ResourceOwnerLoginAsync(options.GetOptionValue("AuthorityUriAddress"),
                "MapViewDesktopApp", null, user, password, MapViewConstants.RequiredScopes);
            // The options are returned with the login because Session.Begin takes both and reads
            // the API addresses from the options.
            return (options, login);
        }

        public static async Task<ISession> LogonAsync(string user)
        {
            // Ending first means LogonAsync can be called while another session is current;
            // Session.Begin would otherwise throw.
            Session.End();
            // Seeded users have their user name as their password.
            var (options, login) = await SignInAsync(user, user);
            // No authorization policies are passed, so this session is used for data access rather
            // than for permission checks.
            var session = Session.Begin(options, Array.Empty<IAuthorizationPolicy>(), login);
            await session.LogonAsync();
            return session;
        }
    }

    /// <summary>
    /// Records what reaches the exception policy; the classification is the real policy's.
    /// </summary>
    internal sealed class RecordingExceptionPolicy : IExceptionPolicy
    {
        /// <summary>
        /// The wrapped policy's logoff delegate does nothing; only its IsTransientError is ever
        /// called.
        /// </summary>
        private readonly MapViewExceptionPolicy _rules = new(() => Task.CompletedTask);
        /// <summary>
        /// Entries are stored in call order, so tests can check both the sequence of messages and
        /// the exception each one came with.
        /// </summary>
        public readonly List<(Exception Exception, string Message)> Handled = new();
        /// <summary>
        /// When Handles is false, CanHandle returns false, and the tests expect MapViewPolicy to
        /// rethrow the failure instead of reporting it.
        /// </summary>
        public bool Handles { get; set; } = true;

        public bool CanHandle(Exception exception) => Handles;

        public bool IsTransientError(Exception exception) => _rules.IsTransientError(exception);

        /// <summary>
        /// The call is recorded instead of showing a message, so handling never opens a dialog.
        /// </summary>
        public Task HandleAsync(Exception exception, string userFriendlyMessage)
        {
            Handled.Add((exception, userFriendlyMessage));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Nothing is recorded beyond Handled, so resetting has nothing to clear.
        /// </summary>
        public void Reset()
        {
        }
    }

    [Collection("Session")]
    public class FrameTests
    {
        [Fact]
        public async Task MapViewPolicy_ReportsFailuresWithTheCallersMessage()
        {
            var exceptionPolicy = new RecordingExceptionPolicy();
            IMapViewPolicy policy = new MapViewPolicy(exceptionPolicy, Array.Empty<IAuthorizationPolicy>());
            var failure = new InvalidOperationException("boom");

            // A handled failure makes ExecuteAsync<string> return default(string), which is null.
            Assert.Null(await policy.ExecuteAsync<string>(() => throw failure, "loading failed"));
            await policy.ExecuteAsync(() => Task.FromException(failure), "saving failed");
            await policy.HandleAsync(failure, "deleting failed");

            Assert.Equal(new[] { "loading failed", "saving failed", "deleting failed" },
                exceptionPolicy.Handled.ConvertAll(h => h.Message));
            Assert.All(exceptionPolicy.Handled, h => Assert.Same(failure, h.Exception));

            // Once the exception policy declines the exception, both HandleAsync and ExecuteAsync
            // let it propagate to the caller.
            exceptionPolicy.Handles = false;
            await Assert.ThrowsAsync<InvalidOperationException>(() => policy.HandleAsync(failure, "x"));
            await Assert.ThrowsAsync<InvalidOperationException>(() => policy.ExecuteAsync<string>(() => throw failure, "x"));
        }

        [Fact]
        public async Task RetryPolicy_TriesUpToTheLimitAndReportsTheOutageOnce()
        {
            var exceptionPolicy = new RecordingExceptionPolicy();
            // The policy gets a limit of 3 attempts and a zero delay between them, so the test
            // runs without waiting.
            var retry = new RetryPolicy(exceptionPolicy, 3, TimeSpan.Zero);
            var attempts = 0;
            Task Failing() { attempts++; throw new HttpRequestException("down"); }

            // The first call makes all 3 attempts and reports the outage once, with the
            // backend-offline message.
            await retry.ExecuteAsync(Failing);
            Assert.Equal(3, attempts);
            Assert.Equal(Resources.MsgErrorBackendOffline, Assert.Single(exceptionPolicy.Handled).Message);

            // After an outage has been reported, the next call makes no attempt at all: attempts
            // stays at 3 until Reset.
            await retry.ExecuteAsync(Failing);
            Assert.Equal(3, attempts);

            retry.Reset();
            attempts = 0;
            // After Reset, the first attempt fails and the second succeeds, so attempts is 2 and
            // Handled still holds only the earlier report.
            await retry.ExecuteAsync(() => ++attempts < 2 ? throw new HttpRequestException("down") : Task.CompletedTask);
            Assert.Equal(2, attempts);
            Assert.Single(exceptionPolicy.Handled);
        }

        [Fact]
        public async Task Logoff_IsVetoedByAHandlerThenEndsTheSession()
        {
            var session = await FrameSession.LogonAsync("guard");
            Func<LogoffRequestResult, Task> veto = r => { r.Cancel = true; return Task.CompletedTask; };

            session.BeforeLogoffEvent += veto;
            Assert.False(await session.CanLogoffAsync());
            session.BeforeLogoffEvent -= veto;
            Assert.True(await session.CanLogoffAsync());

            // a veto set after an await counts, though a later handler has finished before it
            Func<LogoffRequestResult, Task> lateVeto = async r => { await Task.Delay(20); r.Cancel = true; };
            Func<LogoffRequestResult, Task> consent = _ => Task.CompletedTask;
            session.BeforeLogoffEvent += lateVeto;
            session.BeforeLogoffEvent += consent;
            // CanLogoffAsync must await every handler's task before it reads Cancel; the late veto
            // sets Cancel only after its 20 ms delay.
            Assert.False(await session.CanLogoffAsync());
            session.BeforeLogoffEvent -= lateVeto;
            session.BeforeLogoffEvent -= consent;

            // LogoffAsync clears the client and the logon time, but Session.Current stays set
            // until Session.End is called.
            await session.LogoffAsync();
            Assert.Null(session.MapViewClient);
            Assert.Null(session.LogonTime);
            Session.End();
            Assert.Null(Session.Current);

            // After End, a new logon creates a new current session with its own client.
            var again = await FrameSession.LogonAsync("guard");
            Assert.Same(again, Session.Current);
            Assert.NotNull(again.MapViewClient);
            Session.End();
        }
    }
}
