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
        /// Returns the access token for the next API request.
        /// </summary>
        Task<string> GetAccessTokenAsync();
    }
}
