/*
 * Implementers can be switched into edit mode, and they raise EditModeChanged with the new boolean
 * flag as its value.
 */
namespace Ixdalin.MapView.Core.Desktop
{
    public delegate void EditModeChangedEventHandler(object sender, bool value);

    /// <summary>
    /// Interface for Edit support
    /// </summary>
    public interface IEditModeAware
    {
        event EditModeChangedEventHandler EditModeChanged;

        /// <summary>
        /// Property to enable, visualize or start edit function for implementing object
        /// </summary>
        bool InEditMode { get; set; }
    }
}
