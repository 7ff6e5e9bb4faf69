/*
 * Source of the bearer token the API clients send with every request.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Authorization
{
    /// <summary>
    /// Provides a valid access token.
    /// </summary>
    public interface IAccessTokenProvider : IDisposable
    {
        /// <summary>
        /// Returns a valid access token, renewing it first when it has expired.
        /// </summary>
        Task<string> GetAccessTokenAsync();
    }
}
