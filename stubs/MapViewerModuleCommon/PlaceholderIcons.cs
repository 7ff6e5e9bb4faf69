/*
 * Part of the plug-in module stand-ins (access-control and intrusion modules): their icons. The art is not
 * available, so every icon is a blank placeholder, a plain square of one colour.
 */
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.SceneNodes;

namespace Ixdalin.MapViewer.Common
{
    internal static class PlaceholderIcons
    {
        private const double IconSize = 32;
        private static readonly ConcurrentDictionary<Color, IconSet> _iconSets = new ConcurrentDictionary<Color, IconSet>();

        /// <summary>
        /// The icon of every device, panel and area.
        /// </summary>
        public static IconSet Device => Get(Color.FromRgb(0xB0, 0xBE, 0xC5));

        public static IconSet Get(Color color)
        {
            return _iconSets.GetOrAdd(color, c =>
            {
                var brush = new SolidColorBrush(c);
                brush.Freeze();
                var image = new DrawingImage(new GeometryDrawing(brush, null, new RectangleGeometry(new Rect(0, 0, IconSize, IconSize))));
                image.Freeze();
                return new IconSet(image);
            });
        }
    }
}
