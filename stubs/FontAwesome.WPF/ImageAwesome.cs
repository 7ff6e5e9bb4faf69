/*
 * Stands in for the FontAwesome.WPF library's ImageAwesome. The icon art is not available, so an
 * icon image is a blank placeholder: a frozen drawing of a square of the requested size, painted
 * with the given brush.
 */
using System.Windows;
using System.Windows.Media;

namespace FontAwesome.WPF
{
    public static class ImageAwesome
    {
        /// <summary>
        /// Creates the image of an icon with a width and height of <paramref name="emSize"/>.
        /// </summary>
        public static ImageSource CreateImageSource(FontAwesomeIcon icon, Brush foregroundBrush, double emSize = 100)
        {
            var drawing = new GeometryDrawing(foregroundBrush, null, new RectangleGeometry(new Rect(0, 0, emSize, emSize)));
            var image = new DrawingImage(drawing);
            image.Freeze();
            return image;
        }
    }
}
