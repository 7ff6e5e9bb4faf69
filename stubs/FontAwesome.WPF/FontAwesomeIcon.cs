/*
 * Stands in for the FontAwesome.WPF library's FontAwesomeIcon enum: the icon names the map viewer
 * uses in code or stores as a symbol link's icon name.
 */
namespace FontAwesome.WPF
{
    /// <summary>
    /// Names of the icons; member names are parsed from stored icon names.
    /// </summary>
    public enum FontAwesomeIcon
    {
        ChevronDown,
        ChevronLeft,
        ChevronRight,
        ChevronUp,
        Expand,
        ExternalLink,
        QuestionCircle,
        SearchMinus,
        SearchPlus,
    }
}
