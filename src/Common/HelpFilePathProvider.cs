/*
 * Resolves a help file name to an existing file under the help root folder, preferring a copy in
 * the session's language. HelpAssist uses a single shared instance, created lazily with a default
 * session provider. The session culture is read on every lookup, so a change of session language
 * takes effect on the next request.
 */
using System;
using System.Globalization;
using System.IO;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Constants;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    public class HelpFilePathProvider
    {
        private static readonly ILogger _logger = Log.ForContext<HelpFilePathProvider>();
        private readonly ISessionProvider _sessionProvider;

        public HelpFilePathProvider(ISessionProvider sessionProvider)
        {
            _sessionProvider = sessionProvider;
        }

        /// <summary>
        /// Lazy&lt;T&gt; with default settings is thread-safe, so only one instance is created even
        /// when the first accesses happen at the same time.
        /// </summary>
        private static readonly Lazy<HelpFilePathProvider> LazyInstance = new Lazy<HelpFilePathProvider>(() =>
        {
            return new HelpFilePathProvider(new DefaultSessionProvider());
        });

        public static HelpFilePathProvider Instance => LazyInstance.Value;

        public string GetHelpPath(string helpFilename)
        {
            if (string.IsNullOrEmpty(helpFilename))
            {
                _logger.Warning("Empty help filename {helpFilename}", helpFilename);
                return null;
            }

            // Candidates are tried in order: for "AMS_Map_View.chm" with session culture de-DE,
            // first AMS_Map_View_de.chm, then AMS_Map_View_en.chm, then AMS_Map_View.chm itself.
            // The first one that exists is returned; if none does, the result is null.
            var helpName = Path.GetFileNameWithoutExtension(helpFilename);
            // When there is no session, the thread's current culture is used.
            var currentCulture = _sessionProvider.GetCurrentSession()?.SessionCulture ?? CultureInfo.CurrentCulture;
            var currentLcidHelpFilename = $"{helpName}_{currentCulture.TwoLetterISOLanguageName}.chm";
            var currentLcidHelpPath = Path.Combine(PathConstants.HelpRootPath, currentLcidHelpFilename);
            if (File.Exists(currentLcidHelpPath))
            {
                return currentLcidHelpPath;
            }

            var enLcid = new CultureInfo("en-US");
            var enLcidHelpFilename = $"{helpName}_{enLcid.TwoLetterISOLanguageName}.chm";
            var enLcidHelpPath = Path.Combine(PathConstants.HelpRootPath, enLcidHelpFilename);
            if (File.Exists(enLcidHelpPath))
            {
                return enLcidHelpPath;
            }

            var noLocHelpPath = Path.Combine(PathConstants.HelpRootPath, helpFilename);
            if (File.Exists(noLocHelpPath))
            {
                return noLocHelpPath;
            }

            _logger.Warning("Help file '{helpFilename}' was not found", helpFilename);
            return null;
        }
    }
}
