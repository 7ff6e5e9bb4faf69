/*
 * Stand-in for the identity server's client (the authority): the password grant and the refresh
 * grant are answered by DataStore.Instance, which checks the seeded users and issues the tokens
 * the in-process APIs accept. The authority address, client id and scope are not needed here.
 */
using System.Threading.Tasks;
using DataService;

namespace Ixdalin.MapView.Core.Authorization
{
    public class AmsLoginClient : IAmsLoginClient
    {
        public Task<AmsLoginResult> ResourceOwnerLoginAsync(string authority, string clientId, string clientSecret,
            string userName, string password, string scope)
        {
            var tokens = DataStore.Instance.SignIn(userName, password);
            return Task.FromResult(tokens == null
                ? new AmsLoginResult { IsError = true, Error = "invalid_grant: The user name or password is incorrect." }
                : ToResult(tokens));
        }

        public Task<AmsLoginResult> RefreshTokenAsync(string authority, string clientId, string clientSecret, string refreshToken)
        {
            var tokens = DataStore.Instance.Refresh(refreshToken);
            return Task.FromResult(tokens == null
                ? new AmsLoginResult { IsError = true, Error = "invalid_grant: The refresh token is not valid." }
                : ToResult(tokens));
        }

        private static AmsLoginResult ToResult(SignInTokens tokens)
        {
            // The store's tokens do not expire, so ExpiresIn is 0 (no renewal needed).
            return new AmsLoginResult { AccessToken = tokens.AccessToken, RefreshToken = tokens.RefreshToken, ExpiresIn = 0 };
        }
    }
}
