/*
 * Passed to every BeforeLogoffEvent handler; any of them may veto the logoff.
 */
namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// The answer to a logoff request.
    /// </summary>
    public class LogoffRequestResult
    {
        /// <summary>
        /// Set to true to keep the session.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
