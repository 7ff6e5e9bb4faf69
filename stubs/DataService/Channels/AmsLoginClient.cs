/*
 * Stand-in for the identity server's client (the authority): the password grant is answered by
 * DataStore.Instance, which checks the seeded users and issues the tokens the in-process APIs
 * accept; they do not expire. A wrong user name or password fails with a SecurityException, as
 * the logon expects. The authority address, client id and scope are not needed here.
 */
using System.Security;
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
            return accessToken == null
                ? Task.FromException<AmsLoginResult>(new SecurityException("invalid_grant: The user name or password is incorrect."))
                : Task.FromResult(new AmsLoginResult { AccessToken = accessToken });
        }
    }
}
