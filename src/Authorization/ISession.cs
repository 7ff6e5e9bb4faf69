/*
 * Holds one login session for the desktop client as a single static Current instance. Begin
 * creates it with its client factories and a token provider, and the caller must then call
 * LogonAsync. LogonAsync runs RefreshAsync, which loads the user's claims and permitted divisions
 * through a short-lived map client, replaces the long-lived alarms and map clients, and records
 * the server versions. End or Dispose releases everything. IsAuthorized checks the loaded claims
 * against the policy registered for a feature, so it answers false until a refresh has succeeded.
 * Every client asks the shared token provider for its bearer token on each request, and alarms
 * requests also carry the session id as an "x-sessionid" header.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Net.Http;
using System.Threading.Tasks;
using Ixdalin.Alarms.Client;
using Ixdalin.MapView.Client;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Policies;
using Serilog;
using Ixdalin.MapView.Core.Desktop.Manager;
using System.Threading;

namespace Ixdalin.MapView.Core.Desktop.Authorization
{
    /// <summary>
    /// Represents login session containing all necessary information to access the REST APIs.
    /// </summary>
    public sealed class Session : ISession, IDisposable
    {
        private readonly IModuleOptionsProvider _optionsProvider;
        private readonly IAlarmsClientFactory _clientFactoryAlarms;
        private readonly IMapViewClientFactory _mapViewClientFactory;
        private readonly IAccessTokenProvider _tokenProvider;
        /// <summary>
        /// Copied to an array once in the constructor. IsAuthorized takes the first match for a
        /// type, so with two policies of the same type only the first one counts.
        /// </summary>
        private readonly IAuthorizationPolicy[] _authorizationPolicies;

        /// <summary>
        /// Set at the end of Dispose, so a second call returns at once.
        /// </summary>
        private bool _isDisposed;

        private readonly ILogger _logger = Log.ForContext<Session>();

        /// <summary>
        /// Created once per instance and sent as the x-sessionid header on every alarms request by
        /// SessionIdDelegatingHandler.
        /// </summary>
        public Guid SessionId { get; } = Guid.NewGuid();

        /// <summary>
        /// Captured when the instance is created, so later changes to the thread culture do not
        /// change it.
        /// </summary>
        public CultureInfo SessionCulture { get; } = CultureInfo.CurrentCulture;

        private Session(IModuleOptionsProvider optionsProvider,
            IAlarmsClientFactory clientFactoryAlarms,
            IMapViewClientFactory mapViewClientFactory,
            IAccessTokenProvider tokenProvider,
            IEnumerable<IAuthorizationPolicy> authorizationPolicies)
        {
            // Every dependency is required, and a null one throws ArgumentNullException, so no
            // session exists without all of them.
            _optionsProvider = optionsProvider ?? throw new ArgumentNullException(nameof(optionsProvider));
            _clientFactoryAlarms = clientFactoryAlarms ?? throw new ArgumentNullException(nameof(clientFactoryAlarms));
            _mapViewClientFactory = mapViewClientFactory ?? throw new ArgumentNullException(nameof(mapViewClientFactory));
            _tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
            _authorizationPolicies = authorizationPolicies?.ToArray() ?? throw new ArgumentNullException(nameof(authorizationPolicies));
            // Read once here, so the user name does not follow later changes to the options.
            UserName = _optionsProvider.GetOptionValue("UserName");
        }

        /// <summary>
        /// Returns current session.
        /// </summary>
        public static ISession Current { get; private set; }

        /// <summary>
        /// Begins new session.
        /// </summary>
        public static ISession Begin(IModuleOptionsProvider optionsProvider, IEnumerable<IAuthorizationPolicy> authorizationPolicies, AmsLoginResult loginResult)
        {
            // Only one session may exist at a time. End or Dispose must clear Current before
            // another Begin succeeds.
            if (Current != null) throw new InvalidOperationException("There is already a session active");

            // The session is only constructed here. Until the caller runs LogonAsync,
            // ClaimsIdentity, AlarmsClient, MapViewClient and GrantedDivisionsProvider stay null.
            var session = new Session(optionsProvider,
                new AlarmsClientFactory(),
                new MapViewClientFactory(),
		        new AccessTokenProvider(optionsProvider, new AmsLoginClient(), loginResult),
                authorizationPolicies);

            Current = session;

            return session;
        }
        /// <summary>
        /// Ends current session.
        /// </summary>
        public static void End()
        {
            // With no active session this does nothing. Otherwise Dispose also clears Current, and
            // this line makes sure it ends up null.
            Current?.Dispose();
            Current = null;
        }

        /// <summary>
        /// Gets the alarms client.
        /// </summary>
        public IAlarmsClient AlarmsClient { get; private set; }

        /// <summary>
        /// Gets the mapview client.
        /// </summary>
        public IMapViewClient MapViewClient { get; private set; }

        /// <summary>
        /// Identity containing the user's claims.
        /// </summary>
        public ClaimsIdentity ClaimsIdentity { get; private set; }

        /// <summary>
        /// Gets the user name.
        /// </summary>
        public string UserName { get; }

        /// <inheritdoc />
        public string UserId => ClaimsIdentity.Claims.FirstOrDefault(x => x.Type == "http://boschsecurity.com/claims/userid")?.Value;
        /// <summary>
        /// Gets the divisions the user has access to.
        /// </summary>

        public IGrantedDivisionsProvider GrantedDivisionsProvider { get; private set; }

        /// <summary>
        /// Gets the time when the session started.
        /// </summary>
        public DateTime? LogonTime { get; private set; }
        /// <inheritdoc />
        public event Func<LogoffRequestResult, Task> BeforeLogoffEvent;

        /// <summary>
        /// Returns the access token used to access mapview REST APIs.
        /// </summary>
        public Task<string> GetAccessTokenAsync()
        {
            if (_tokenProvider == null)
            {
                throw new Exception("TokenProvider is not set to a valid instance.");
            }

            // The session holds no token of its own, so each call returns whatever the token
            // provider currently has or obtains.
            return _tokenProvider.GetAccessTokenAsync();
        }

        /// <summary>
        /// Performs logon and establishes session.
        /// </summary>
        public async Task LogonAsync()
        {
            _logger.Verbose("Logging on...");
            // If the refresh throws, LogonTime stays unset and the exception reaches the caller.
            await RefreshAsync().ConfigureAwait(false);
            LogonTime = DateTime.Now;
            _logger.Verbose("Logged on");
        }

        /// <summary>
        /// Lets subscribers veto a logoff. All handlers receive the same LogoffRequestResult and
        /// any of them may set Cancel; the answer waits for every handler. With no subscribers the
        /// answer is always true.
        /// </summary>
        public async Task<bool> CanLogoffAsync()
        {
            var lor = new LogoffRequestResult();
            if (BeforeLogoffEvent != null)
            {
                var handlers = BeforeLogoffEvent.GetInvocationList().Cast<Func<LogoffRequestResult, Task>>();
                await Task.WhenAll(handlers.Select(handler => handler(lor)));
            }

            return !lor.Cancel;
        }

        /// <summary>
        /// Performs logoff and ends session.
        /// </summary>
        public Task LogoffAsync()
        {
            _logger.Verbose("Logging off...");

            // Each client is disposed in its own try block, so a failure on the first does not
            // stop the second. Failures are only logged.
            try
            {
                AlarmsClient?.Dispose();
                AlarmsClient = null;
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Error while disposing alarms client");
            }

            try
            {
                MapViewClient?.Dispose();
                MapViewClient = null;
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Error while disposing map view client");
            }

            // The session stays Current and keeps its token provider and claims, so IsAuthorized
            // still answers from the old claims. Only Dispose or End release those.
            LogonTime = null;

            _logger.Verbose("Logged off");

            // All the work above is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Refreshes session.
        /// </summary>
        public async Task RefreshAsync()
        {
            _logger.Verbose("Refreshing session...");

            List<Division> divisions;
            // A temporary map client reads the claims and divisions and is disposed when the block
            // ends. It is separate from the long-lived MapViewClient created below.
            using (var mapViewClient = await CreateMapViewClientAsync())
            {
                ClaimsIdentity = await GetClaimsIdentity(mapViewClient);
                divisions = await ResolveDivisionsAsync(mapViewClient);
                // Replaced as a whole on each refresh, so divisions no longer returned by the
                // server are dropped here too.
                this.GrantedDivisionsProvider = new GrantedDivisionsProvider(divisions);
            }

            // Alarms API
            if (AlarmsClient == null)
            {
                AlarmsClient = await CreateAlarmsClientAsync().ConfigureAwait(false);
            }

            // Any existing alarms client is disposed and replaced, so every refresh ends with a
            // new client built from the current options. A dispose failure is logged and does not
            // stop the refresh.
            try
            {
                AlarmsClient?.Dispose();
                AlarmsClient = null;
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Error while disposing Alarms API client");
            }

            AlarmsClient = await CreateAlarmsClientAsync().ConfigureAwait(false);

            // MapView API
            try
            {
                // Same replacement for the long-lived map client that callers use through
                // MapViewClient, which then also reads the versions below.
                MapViewClient?.Dispose();
                MapViewClient = null;
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Error while disposing Map View API client");
            }

            MapViewClient = await CreateMapViewClientAsync().ConfigureAwait(false);

            // Get versions
            var AllVersions = await MapViewClient.Version.GetAsync().ConfigureAwait(false);

            // A null response or result list counts as empty. Each document adds its
            // ProductVersion and Version under its Id and skips null or empty values. For example,
            // a document with Id "x", ProductVersion "2.1" and an empty Version adds only ("x",
            // "ProductVersion", "2.1").
            foreach (var ver in AllVersions?.Results ?? Array.Empty<VersionDocument>())
            {
                if (!string.IsNullOrEmpty(ver.ProductVersion))
                {
                    VersionManager.Instance.AddVersion(ver.Id, "ProductVersion", ver.ProductVersion);
                }

                if (!string.IsNullOrEmpty(ver.Version))
                {
                    VersionManager.Instance.AddVersion(ver.Id, "Version", ver.Version);
                }
            }

            _logger.Verbose("Session refreshed");
        }

        /// <summary>
        /// Checks if the user has claims in order to access a secured MapView feature.
        /// </summary>
        public bool IsAuthorized(AuthorizationPolicyType policyType)
        {
            // Returns false when no policy is registered for the type or when no claims have been
            // loaded yet. Otherwise the policy's own check decides.
            var policy = Array.Find(_authorizationPolicies, x => x.PolicyType == policyType);
            return policy != null && ClaimsIdentity != null && policy.IsAuthorized(ClaimsIdentity);
        }

        /// <summary>
        /// Clears Current, then disposes both clients and the token provider, each in its own try
        /// block, so one failure does not stop the rest.
        /// </summary>
        public void Dispose()
        {
            if (_isDisposed) return;

            // Cleared before anything is disposed, so Begin can start a new session afterwards.
            Current = null;

            IDisposable[] disposables = {
                AlarmsClient,
                MapViewClient,
                _tokenProvider
            };

            foreach (var instance in disposables)
            {
                try
                {
                    instance?.Dispose();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "Failed to dispose instance");
                }
            }

            _isDisposed = true;
        }

        private Task<IAlarmsClient> CreateAlarmsClientAsync()
        {
            // The option value must form an absolute URI. A null or malformed value makes the Uri
            // constructor throw before any client is created.
            var apiUri = new Uri(_optionsProvider.GetOptionValue("AlarmsApiAddress"));

            return _clientFactoryAlarms.CreateAsync(apiUri, options =>
            {
                // The delegate runs per request, so each call gets the provider's current token
                // rather than one fixed when the client was created.
                options.AccessTokenProvider = () => _tokenProvider.GetAccessTokenAsync();

                // Adds the x-sessionid header to every alarms request. The map client is created
                // without this handler.
                options.DelegatingHandlers = new List<DelegatingHandler>
                {
                    new SessionIdDelegatingHandler(SessionId)
                };
            });
        }

        private Task<IMapViewClient> CreateMapViewClientAsync()
        {
            // Reads the option key "MapViewApiUrAddress". As with the alarms address, the value
            // must form an absolute URI.
            var apiUri = new Uri(_optionsProvider.GetOptionValue("MapViewApiUrAddress"));
            return _mapViewClientFactory.CreateAsync(apiUri, options =>
            {
                options.AccessTokenProvider = () => _tokenProvider.GetAccessTokenAsync();
            });
        }

        private async Task<ClaimsIdentity> GetClaimsIdentity(IMapViewClient mapViewClient)
        {
            var claimsResponse = await mapViewClient.Claims.GetAsync();
            // Each returned claim becomes a Claim with the same type and value. The identity is
            // built without an authentication type, so its IsAuthenticated is false and the
            // policies look only at the claims.
            var userClaims = from c in claimsResponse.Results
                             select new Claim(c.Type, c.Value);

            return new ClaimsIdentity(userClaims);
        }

        private async Task<List<Division>> ResolveDivisionsAsync(IMapViewClient mapViewClient)
        {
            var divisions = await mapViewClient.Divisions.GetAsync();
            // Keeps only each division's id and name, in the order the server returned them.
            return divisions.Results.Select(x => new Division(x.DivisionId, x.Name)).ToList();
        }
    }

    /// <summary>
    /// Message handler that stamps each outgoing request with the session id before passing it down
    /// the handler chain.
    /// </summary>
    public class SessionIdDelegatingHandler : DelegatingHandler
    {
        private readonly string _sessionId;

        public SessionIdDelegatingHandler(Guid sessionId)
        {
            // Formatted once as a standard hyphenated GUID string, so it is not reformatted on
            // every send.
            _sessionId = sessionId.ToString();
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Added on every send before the request goes to the next handler.
            request.Headers.Add("x-sessionid", _sessionId);
            return base.SendAsync(request, cancellationToken);
        }
    }
}
