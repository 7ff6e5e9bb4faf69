/*
 * Inverts a bitmap's colours by copying its pixels into a byte array, replacing each colour byte v
 * with 255 minus v, and building a new bitmap with the same size, DPI and format. A bitmap whose
 * pixels are not 32 bits is converted to BGRA first. The source image is never written to.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    public static class BitmapSourceExtensions
    {
        /// <summary>
        /// Creates a copy of the provided <see cref="BitmapSource"/> and inverts all pixels' brightness.
        /// </summary>
        /// <param name="source">The input image.</param>
        /// <returns>A inverted copy of the input</returns>
        public static BitmapSource Invert(this BitmapSource source)
        {
            // The loop below reads four bytes a pixel, so other formats are converted to BGRA first.
            if (source.Format.BitsPerPixel != 32)
            {
                source = new FormatConvertedBitmap(source, PixelFormats.Bgra32, null, 0);
            }

            // Row length in bytes, rounded up to whole bytes: 10 pixels at 32 bits give (320 + 7)
            // / 8 = 40.
            var stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
            var bufferSize = stride * source.PixelHeight;

            var buffer = new byte[bufferSize];
            source.CopyPixels(buffer, stride, 0);

            // Pixel values (buffer[i]) are in B, G, R, A order
            for (var i = 0; i < bufferSize; i += 4)
            {
                // Example: 200 becomes 55. The byte at i + 3, alpha, is skipped, so transparency
                // is kept.
                buffer[i] = (byte)(255 - buffer[i]); // Blue
                buffer[i + 1] = (byte)(255 - buffer[i + 1]); // Green
                buffer[i + 2] = (byte)(255 - buffer[i + 2]); // Red
            }

            // No palette is passed; no 32-bit format needs one.
            return BitmapSource.Create(source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, source.Format, null, buffer, stride);
        }
    }
}
