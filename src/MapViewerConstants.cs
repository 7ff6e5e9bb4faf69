/*
 * Internal to this assembly, it holds the dialog host identifier that popups in the map area
 * target.
 */
using Ixdalin.MapView.Core.Desktop.Constants;

namespace Ixdalin.MapView.Core.Desktop
{
    internal static class MapViewerConstants
    {
        /// <remarks>
        /// This constant is used by the popup windows in the map area that use
        /// the ContentDialog from <see cref="MaterialDesignThemes"/>.
        /// </remarks>
        public const string MainWindowDialogHost = "MainWindowDialogHost";
    }
}
