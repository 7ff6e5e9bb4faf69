/*
 * Geometry shared by the items drawn over a map image: where the image sits in the items
 * container (Offset), the bitmap-to-view scale and the bitmap size in pixels. Map coordinates are
 * bitmap pixels, so a view position is Offset + position * Scale. Every change raises
 * PropertyChanged so the items can move.
 */
using System;
using System.Windows;

namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// Render parameters of the map view, shared by all map items of a scene.
    /// </summary>
    public class MapRenderContext : BindableBase
    {
        private static readonly Tuple<double, double> _noOffset = new Tuple<double, double>(0, 0);

        private Tuple<double, double> _offset = _noOffset;
        private double _scale = 1.0;
        private Size _mapSizePixel;

        /// <summary>
        /// Offset (x, y) of the image inside the items container, in view pixels. Never null:
        /// setting null means no offset.
        /// </summary>
        public Tuple<double, double> Offset
        {
            get => _offset;
            set => SetProperty(ref _offset, value ?? _noOffset);
        }

        /// <summary>
        /// Scale from bitmap pixels to view pixels.
        /// </summary>
        public double Scale
        {
            get => _scale;
            set => SetProperty(ref _scale, value);
        }

        /// <summary>
        /// Size of the map bitmap in pixels; 0 x 0 until an image is shown.
        /// </summary>
        public Size MapSizePixel
        {
            get => _mapSizePixel;
            set => SetProperty(ref _mapSizePixel, value);
        }
    }
}
