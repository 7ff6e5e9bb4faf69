/*
 * The identity server's answer to a sign-in or token renewal: the tokens, or the error.
 */
namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// Result of a sign-in or token renewal.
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

        /// <summary>
        /// Token for renewing the access token; null when renewal is not offered.
        /// </summary>
        public string RefreshToken { get; set; }

        /// <summary>
        /// Lifetime of the access token in seconds from its issue; 0 when it does not expire.
        /// </summary>
        public int ExpiresIn { get; set; }
    }
}
