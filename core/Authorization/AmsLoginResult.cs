/*
 * The identity server's answer to a sign-in: the access token, or the error.
 */
namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// Result of a sign-in.
    /// </summary>
    public class AmsLoginResult
    {
        /// <summary>
        /// True when the request failed; <see cref="Error"/> then tells why.
        /// </summary>
        public bool IsError { get; set; }

        /// <summary>
        /// The error text, or null on success.
        /// </summary>
        public string Error { get; set; }

        /// <summary>
        /// The bearer token for the APIs.
        /// </summary>
        public string AccessToken { get; set; }
    }
}
