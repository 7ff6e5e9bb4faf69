/*
 * Status overlay for a scene node: a required tooltip, a required icon set, a style, an anchor and
 * the time it last changed. Only the anchor can be changed after construction; ToString prints the
 * time in sortable format followed by the tooltip, style and anchor.
 */
#nullable enable

using System;
using Ixdalin.MapView.Core.Annotations;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    public class SceneNodeOverlay
    {
        public SceneNodeOverlay(string toolTip, DateTimeOffset lastChanged, IconSet iconSet, OverlayStyle style, OverlayAnchorStyle anchor)
        {
            IconSet = iconSet ?? throw new ArgumentNullException(nameof(iconSet));
            Style = style;
            Anchor = anchor;
            ToolTip = toolTip ?? throw new ArgumentNullException(nameof(toolTip));
            LastChanged = lastChanged;
        }

        [NotNull]
        public string ToolTip { get; }

        public DateTimeOffset LastChanged { get; }

        [NotNull]
        public IconSet IconSet { get; }

        public OverlayStyle Style { get; }

        public OverlayAnchorStyle Anchor { get; set; }

        public override string ToString()
        {
            return $"[{LastChanged:s}] {ToolTip} ({Style}, {Anchor})";
        }
    }
}
