/*
 * Describes one small status icon shown beside a map item: its name, its placement relative to the
 * main icon, when it last changed, and its colors. An icon centered on both axes counts as an
 * overlay and is sized 24 instead of 16, square. The tooltip is rebuilt from the current values on
 * every read.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
  public class SatelliteIconViewModel : BindableBase
  {
    public string Name { get; }
    public HorizontalAlignment HorizontalAlignment { get; }
    public VerticalAlignment VerticalAlignment { get; }

    public DateTimeOffset LastChange { get; set; }
    public string ToolTipHeader { get; set; }
    /// <summary>
    /// Combines the name, a localized label and the change time converted to local time in the
    /// short general date and time pattern.
    /// </summary>
    public string ToolTip => string.Format("{0}\n{1} {2:g}", Name , Resources.MapItemToolTip_ChangedAt, LastChange.ToLocalTime());
    public Brush BackColor { get; set; }
    public Brush ForegroundColor { get; set; }
    public IconSet IconSet { get; }
    public IconSize MainIconSize { get; }
    public Visibility Visibility => Visibility.Visible;

    public SatelliteIconViewModel(
      string name,
      HorizontalAlignment horizontalAlignment,
      VerticalAlignment verticalAlignment,
      DateTimeOffset lastChange,
      IconSet iconsSet,
      IconSize iconSize,
      string toolTipHeader)
    {
      // Empty strings are rejected as well as null, with ArgumentNullException in both cases.
      if (String.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");

      if (String.IsNullOrEmpty(toolTipHeader))
        throw new ArgumentNullException("toolTipHeader");

      Name = name;
      HorizontalAlignment = horizontalAlignment;
      VerticalAlignment = verticalAlignment;
      LastChange = lastChange;
      IconSet = iconsSet;
      MainIconSize = iconSize;
      ToolTipHeader = toolTipHeader;
      // Starts as black on light gray; both brushes can be replaced later through their setters.
      BackColor = Brushes.LightGray;
      ForegroundColor = Brushes.Black;
    }

    /// <summary>
    /// Requests the 16-size image from the icon set, or yields null when no icon set was given.
    /// </summary>
    public ImageSource ImageSource => IconSet?.GetImageSource(16, false);

    public double IconWidth
    {
      get
      {
        return IsOverlayIcon ? 24 : 16;
      }
    }

    public double IconHeight => IconWidth;

    public override string ToString()
    {
      return Name ?? "";
    }

    public bool IsOverlayIcon => HorizontalAlignment == HorizontalAlignment.Center && VerticalAlignment == VerticalAlignment.Center;
  }

}
