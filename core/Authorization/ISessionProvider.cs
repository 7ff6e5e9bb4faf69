/*
 * Gives modules the current session without tying them to the host's session class.
 */
namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// Provides the current session.
    /// </summary>
    public interface ISessionProvider
    {
        /// <summary>
        /// Returns the current session, or null when nobody is signed in.
        /// </summary>
        ISession GetCurrentSession();
    }
}
