/*
 * Where the extension manager looks for module assemblies and whether a module that fails to
 * load stops the start. The default scans the program's own folder and only logs failures.
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// Options for loading the extension modules.
    /// </summary>
    public class ExtensionManagerOptions
    {
        /// <summary>
        /// Scans the program's folder; module load failures are logged, not thrown.
        /// </summary>
        public static ExtensionManagerOptions Default { get; } =
            new ExtensionManagerOptions(new[] { AppContext.BaseDirectory.TrimEnd('\\', '/') }, false);

        public ExtensionManagerOptions(IEnumerable<string> scanDirectories, bool throwOnModuleLoadFailure)
        {
            ScanDirectories = scanDirectories ?? throw new ArgumentNullException(nameof(scanDirectories));
            ThrowOnModuleLoadFailure = throwOnModuleLoadFailure;
        }

        /// <summary>
        /// Folders holding the module assemblies; the first one is scanned.
        /// </summary>
        public IEnumerable<string> ScanDirectories { get; }

        /// <summary>
        /// True to rethrow a failure to load or create a module, false to log it and go on.
        /// </summary>
        public bool ThrowOnModuleLoadFailure { get; }
    }
}
