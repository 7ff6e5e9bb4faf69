/*
 * Three mutually exclusive editing modes, with NoEdit as the default zero value.
 */
namespace  Ixdalin.MapView.Core.Desktop.Manager;

public enum EditMode
{
    // default mode where no map item is selected
    NoEdit,
    // selected map item can be dragged around
    EditSelect,
    // draws a polyline in the view
    EditDrawPolyLine
}
