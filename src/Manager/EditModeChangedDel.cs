/*
 * A callback that receives the edit mode that has just been switched to.
 */
namespace Ixdalin.MapView.Core.Desktop.Manager;

public delegate void EditModeChangedDel( EditMode editMode );
