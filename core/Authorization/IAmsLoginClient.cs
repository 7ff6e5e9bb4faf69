/*
 * Sign-in against the identity server (the authority): an OAuth2 password grant, and renewing
 * an access token with the refresh token that came with it.
 */
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// Client of the identity server.
    /// </summary>
    public interface IAmsLoginClient
    {
        /// <summary>
        /// Signs in with user name and password (resource owner password grant).
        /// </summary>
        Task<AmsLoginResult> ResourceOwnerLoginAsync(string authority, string clientId, string clientSecret,
            string userName, string password, string scope);

        /// <summary>
        /// Gets a new access token for a refresh token (refresh token grant).
        /// </summary>
        Task<AmsLoginResult> RefreshTokenAsync(string authority, string clientId, string clientSecret, string refreshToken);
    }
}
