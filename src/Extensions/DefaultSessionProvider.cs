/*
 * Returns whatever the desktop Authorization Session.Current holds each time a session is
 * requested.
 */
using Ixdalin.MapView.Core.Authorization;

namespace Ixdalin.MapView.Core.Desktop.Extensions
{
    public class DefaultSessionProvider : ISessionProvider
    {
        public ISession GetCurrentSession()
        {
            return Ixdalin.MapView.Core.Desktop.Authorization.Session.Current;
        }
    }
}
