/*
 * Sign-in against the identity server (the authority): an OAuth2 password grant.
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
    }
}
