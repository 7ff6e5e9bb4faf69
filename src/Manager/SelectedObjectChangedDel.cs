/*
 * A callback that receives the newly selected object, typed as object so any item fits.
 */
namespace Ixdalin.MapView.Core.Desktop.Manager;

public delegate void SelectedObjectChangedDel(object o);
