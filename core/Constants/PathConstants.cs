/*
 * Fixed locations: the folder of the help files (beside the program) and the registry key
 * holding the machine's settings.
 */
using System;
using System.IO;

namespace Ixdalin.MapView.Core.Constants
{
    public static class PathConstants
    {
        /// <summary>
        /// Folder of the help files: "Help" in the program's folder.
        /// </summary>
        public static string HelpRootPath { get; } = Path.Combine(AppContext.BaseDirectory, "Help");

        /// <summary>
        /// Sub key of HKEY_LOCAL_MACHINE with the MapView settings (e.g. DiscoveryAddress).
        /// </summary>
        public const string MapViewRegistry = @"SOFTWARE\Ixdalin\MapView";
    }
}
