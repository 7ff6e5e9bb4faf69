/*
 * Stand-in for the identity server's client (the authority): the password grant is answered by
 * DataStore.Instance, which checks the seeded users and issues the tokens the in-process APIs
 * accept; they do not expire. The authority address, client id and scope are not needed here.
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
            var accessToken = DataStore.Instance.SignIn(userName, password);
            return Task.FromResult(accessToken == null
                ? new AmsLoginResult { IsError = true, Error = "invalid_grant: The user name or password is incorrect." }
                : new AmsLoginResult { AccessToken = accessToken });
        }
    }
}
