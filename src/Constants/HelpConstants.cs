/*
 * Names the compiled help file and the keywords that open its edit mode, view mode and
 * command-sending topics.
 */
namespace Ixdalin.MapView.Core.Desktop.Constants
{
    public static class HelpConstants
    {
        public const string HelpFilename = "AMS_Map_View.chm";
    }

    public static class HelpKeywords
    {
        public const string EditModeKeyword = "EditMode";

        public const string ViewModeKeyword = "ViewMode";

        public const string SendingCommands = "SendingCommands";
    }
}
