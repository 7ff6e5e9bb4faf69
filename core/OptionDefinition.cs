/*
 * Describes one option a module brings along.
 */
namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// A module specific option.
    /// </summary>
    public class OptionDefinition
    {
    }
}
