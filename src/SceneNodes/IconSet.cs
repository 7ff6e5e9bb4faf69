/*
 * Holds one icon in several sizes and returns the one whose width is closest to a requested size,
 * optionally as an inverted copy. Bitmaps given to the constructor are turned into frozen
 * PNG-backed BitmapImages first. The inverted list is built lazily on the first inverted request
 * and then reused; it has the same count and order as the plain list, with any source that cannot
 * be rasterised copied through unchanged.
 */
#nullable enable annotations

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixdalin.MapView.Core.Annotations;
using Ixdalin.MapView.Core.Desktop.Common;
using Serilog;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    public class IconSet
    {
        private readonly List<ImageSource> _imageSources;
        private List<ImageSource>? _imageSourcesInverted;
        private static readonly ILogger _logger = Log.ForContext<IconSet>();

        /// <summary>
        /// Each bitmap is converted with BitmapToImageSource before the main constructor runs,
        /// which mutates the caller's bitmaps through MakeTransparent.
        /// </summary>
        public IconSet([NotNull] params Bitmap[] bitmaps)
            : this(bitmaps.Select(BitmapToImageSource).ToArray())
        {
        }

        public IconSet([NotNull] params ImageSource[] imageSources)
        {
            // An empty array is rejected too, so _imageSources always has at least one entry and
            // First in GetImageSource cannot fail.
            if (imageSources is null || imageSources.Length == 0)
                throw new ArgumentNullException(nameof(imageSources));

            _imageSources = imageSources.ToList();
        }

        public ImageSource GetImageSource(double requestedSize, bool inverted)
        {

            if (inverted)
            {
                CreateInverted();
            }

            if (!inverted)
            {
                // OrderBy is stable, so ties go to the earlier entry: with widths 16, 32 and 48 a
                // request for 40 gives distances 24, 8 and 8 and returns the 32 icon.
                return _imageSources
                .OrderBy(x => Math.Abs(PixelWidth(x) - requestedSize)).First();
            }
            else
            {
                return _imageSourcesInverted
                .OrderBy(x => Math.Abs(PixelWidth(x) - requestedSize)).First();
            }
        }
         
        public static ImageSource BitmapToImageSource([NotNull] Bitmap bitmap)
        {
            var momoryStream = new MemoryStream();
            // This changes the bitmap passed in, not a copy of it.
            bitmap.MakeTransparent();
            bitmap.Save(momoryStream, ImageFormat.Png);

            var bitmapimage = new BitmapImage();
            bitmapimage.BeginInit();
            // Save leaves the stream at its end; rewinding is needed so the decoder reads the PNG
            // from the start.
            momoryStream.Seek(0, SeekOrigin.Begin);
            bitmapimage.StreamSource = momoryStream;
            bitmapimage.EndInit();

            if (bitmapimage.CanFreeze)
            {
                // A frozen image can be used from threads other than the one that created it.
                bitmapimage.Freeze();
            }

            return bitmapimage;
        }

        private void CreateInverted()
        {
            // do lazily only if requested
            if (_imageSourcesInverted != null)
                return;

            // Entries are added in the same order as _imageSources, so size selection on the
            // inverted list finds the matching icon.
            _imageSourcesInverted = new List<ImageSource>(_imageSources.Count);
            foreach(ImageSource img in _imageSources)
            {
                BitmapSource? bitmapSource = img as BitmapSource;
                if (bitmapSource == null)
                {
                    DrawingImage? drawingImage = img as DrawingImage;
                    if (drawingImage != null)
                    {
                        bitmapSource = ToBitmapSource(drawingImage);
                    }
                }

                // Sources that are neither BitmapSource nor DrawingImage are logged and kept
                // uninverted, so the list never comes up short.
                if (bitmapSource == null)
                {
                    _logger.Warning("Cannot create inverted image");
                    _imageSourcesInverted.Add(img);
                }
                else
                {
                    _imageSourcesInverted.Add(bitmapSource.Invert());
                }
            }
        }

        /// <summary>
        /// Renders the drawing at 96 DPI in Pbgra32, with its Width and Height truncated to whole
        /// pixels.
        /// </summary>
        private static BitmapSource ToBitmapSource(DrawingImage source)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawImage(source, new Rect(new Point(0, 0), new Size(source.Width, source.Height)));
            drawingContext.Close();
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)source.Width, (int)source.Height, 96, 96, PixelFormats.Pbgra32);
            bmp.Render(drawingVisual);
            return bmp;
        }

        /// <summary>
        /// Decoded and cached bitmaps are measured in pixels; every other source, such as a
        /// DrawingImage, by its Width in device-independent units.
        /// </summary>
        private static double PixelWidth(ImageSource imgSrc)
        {
            if (imgSrc is BitmapImage bitmapImage)
            {
                return bitmapImage.PixelWidth;
            }
            else if (imgSrc is System.Windows.Media.Imaging.CachedBitmap cachedBitmap)
            {
                return cachedBitmap.PixelWidth;
            }
            else
            {
                return imgSrc.Width;
            }
        }
    }
}
