using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.Desktop.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop
{
    /// <summary>
    /// Provider for fetching the button icon set based on the device type
    /// </summary>
    /// <remarks>The icon set MUST be still under the plugin application root folder</remarks>
    public interface ISceneNodeIconSetProvider
    {
        /// <summary>
        /// Retrieves an icon set based on a given device type.
        /// If the requested device type is missing, the method will silently and gracefully fail, returning a GenericDevice type instead.  Null entries are not allowed for icons and names.
        /// </summary>
        /// <param name="deviceTypeId">The device type identifier.  This value is passed-in from <see cref="SceneNodeConstants"/> alongside the inherit navigation from the Data Service </param>
        /// <returns>An icon set with <see cref="SceneNodeIcon">icons</see> grouped by <see cref="IconSize"/></returns>
        Task<IconSet> GetAsync(string deviceTypeId);
    }
}
