/*
 * Constants of the MapView sign-in.
 */
namespace Ixdalin.MapView.Core.Constants
{
    public static class MapViewConstants
    {
        /// <summary>
        /// The OAuth scopes requested at sign-in (space separated).
        /// </summary>
        public const string RequiredScopes = "openid profile offline_access mapview.api alarms.api";
    }
}
