/*
 * Issue 10 (the frame): the error policies and the logoff, through the paths that load no WPF.
 * MapViewExceptionPolicy.HandleAsync shows its message through MessageBoxes (a WPF dialog), so
 * only its classification is tested (in LogonTests) and the rest of its path (message box, forced
 * logoff once until Reset) cannot run.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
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
    /// Signs a seeded user on through Session as LogonViewModel does, with the discovery's addresses.
    /// </summary>
    internal static class FrameSession
    {
        private sealed class Options : IModuleOptionsProvider
        {
            private readonly Dictionary<string, string> _values = new()
            {
                ["AuthorityUriAddress"] = "https://localhost:61802/identity",
                ["AlarmsApiAddress"] = "https://localhost:61802/alarms",
                ["MapViewApiUrAddress"] = "https://localhost:61802",
            };

            public string GetOptionValue(string name) => _values.TryGetValue(name, out var v) ? v : null;

            public void SetOptionValue(string name, string value) => _values[name] = value;
        }

        public static async Task<ISession> LogonAsync(string user)
        {
            Session.End();
            var options = new Options();
            options.SetOptionValue("UserName", user);
            var login = await new AmsLoginClient().ResourceOwnerLoginAsync(options.GetOptionValue("AuthorityUriAddress"),
                "MapViewDesktopApp", null, user, user, MapViewConstants.RequiredScopes);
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
        public readonly MapViewExceptionPolicy Rules = new(() => Task.CompletedTask);
        public readonly List<(Exception Exception, string Message)> Handled = new();
        public bool Handles { get; set; } = true;

        public bool CanHandle(Exception exception) => Handles;

        public bool IsTransientError(Exception exception) => Rules.IsTransientError(exception);

        public Task HandleAsync(Exception exception, string userFriendlyMessage)
        {
            Handled.Add((exception, userFriendlyMessage));
            return Task.CompletedTask;
        }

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

            Assert.Null(await policy.ExecuteAsync<string>(() => throw failure, "loading failed"));
            await policy.ExecuteAsync(() => Task.FromException(failure), "saving failed");
            await policy.HandleAsync(failure, "deleting failed");

            Assert.Equal(new[] { "loading failed", "saving failed", "deleting failed" },
                exceptionPolicy.Handled.ConvertAll(h => h.Message));
            Assert.All(exceptionPolicy.Handled, h => Assert.Same(failure, h.Exception));

            exceptionPolicy.Handles = false;
            await Assert.ThrowsAsync<InvalidOperationException>(() => policy.HandleAsync(failure, "x"));
            await Assert.ThrowsAsync<InvalidOperationException>(() => policy.ExecuteAsync<string>(() => throw failure, "x"));
        }

        [Fact]
        public async Task RetryPolicy_TriesUpToTheLimitAndReportsTheOutageOnce()
        {
            var exceptionPolicy = new RecordingExceptionPolicy();
            var retry = new RetryPolicy(exceptionPolicy, 3, TimeSpan.Zero);
            var attempts = 0;
            Task Failing() { attempts++; throw new HttpRequestException("down"); }

            await retry.ExecuteAsync(Failing);
            Assert.Equal(3, attempts);
            Assert.Equal(Resources.MsgErrorBackendOffline, Assert.Single(exceptionPolicy.Handled).Message);

            await retry.ExecuteAsync(Failing);
            Assert.Equal(3, attempts);

            retry.Reset();
            attempts = 0;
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

            await session.LogoffAsync();
            Assert.Null(session.MapViewClient);
            Assert.Null(session.LogonTime);
            Session.End();
            Assert.Null(Session.Current);

            var again = await FrameSession.LogonAsync("guard");
            Assert.Same(again, Session.Current);
            Assert.NotNull(again.MapViewClient);
            Session.End();
        }
    }
}
