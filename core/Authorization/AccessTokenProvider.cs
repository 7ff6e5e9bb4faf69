/*
 * Hands out the access token of a sign-in. When the token has expired (its lifetime, less a
 * minute of margin, has passed) and the sign-in gave a refresh token, a new token is fetched
 * through the login client from the authority in the options; concurrent callers wait for the
 * same renewal. Without expiry or refresh token the token is handed out as it is.
 */
using System;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// Keeps the access token of a sign-in fresh.
    /// </summary>
    public class AccessTokenProvider : IAccessTokenProvider
    {
        private const string ClientId = "MapViewDesktopApp";
        private static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(1);

        private readonly ILogger _logger = Log.ForContext<AccessTokenProvider>();
        private readonly IModuleOptionsProvider _optionsProvider;
        private readonly IAmsLoginClient _loginClient;
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        private string _accessToken;
        private string _refreshToken;
        private DateTime? _expiresAtUtc;
        private bool _isDisposed;

        public AccessTokenProvider(IModuleOptionsProvider optionsProvider, IAmsLoginClient loginClient, AmsLoginResult loginResult)
        {
            _optionsProvider = optionsProvider ?? throw new ArgumentNullException(nameof(optionsProvider));
            _loginClient = loginClient ?? throw new ArgumentNullException(nameof(loginClient));
            if (loginResult == null)
            {
                throw new ArgumentNullException(nameof(loginResult));
            }

            if (loginResult.IsError)
            {
                throw new ArgumentException(loginResult.Error, nameof(loginResult));
            }

            Take(loginResult);
        }

        public async Task<string> GetAccessTokenAsync()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(AccessTokenProvider));
            }

            if (!IsExpired())
            {
                return _accessToken;
            }

            await _lock.WaitAsync().ConfigureAwait(false);
            try
            {
                if (IsExpired())
                {
                    await RefreshAsync().ConfigureAwait(false);
                }

                return _accessToken;
            }
            finally
            {
                _lock.Release();
            }
        }

        public void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }

            _isDisposed = true;
            _accessToken = null;
            _refreshToken = null;
        }

        private bool IsExpired() =>
            _expiresAtUtc.HasValue && !string.IsNullOrEmpty(_refreshToken) && DateTime.UtcNow >= _expiresAtUtc.Value;

        private async Task RefreshAsync()
        {
            _logger.Verbose("Access token expired, refreshing...");
            var authority = _optionsProvider.GetOptionValue("AuthorityUriAddress");
            var result = await _loginClient.RefreshTokenAsync(authority, ClientId, null, _refreshToken).ConfigureAwait(false);
            if (result == null || result.IsError)
            {
                throw new SecurityException(result?.Error ?? "The access token could not be refreshed.");
            }

            Take(result);
            _logger.Verbose("Access token refreshed");
        }

        private void Take(AmsLoginResult result)
        {
            _accessToken = result.AccessToken;
            // A renewal may come without a new refresh token; the old one then stays valid.
            if (!string.IsNullOrEmpty(result.RefreshToken))
            {
                _refreshToken = result.RefreshToken;
            }

            _expiresAtUtc = result.ExpiresIn > 0
                ? DateTime.UtcNow + TimeSpan.FromSeconds(result.ExpiresIn) - ExpiryMargin
                : null;
        }
    }
}
