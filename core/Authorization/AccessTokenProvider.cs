/*
 * Hands out the access token of a sign-in to every API request until the session disposes it.
 * The identity server's tokens do not expire, so there is nothing to renew.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// Holds the access token of a sign-in.
    /// </summary>
    public class AccessTokenProvider : IAccessTokenProvider
    {
        private string _accessToken;
        private bool _isDisposed;

        public AccessTokenProvider(IModuleOptionsProvider optionsProvider, IAmsLoginClient loginClient, AmsLoginResult loginResult)
        {
            _accessToken = loginResult.AccessToken;
        }

        public Task<string> GetAccessTokenAsync()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(nameof(AccessTokenProvider));
            }

            return Task.FromResult(_accessToken);
        }

        public void Dispose()
        {
            _isDisposed = true;
            _accessToken = null;
        }
    }
}
