/*
 * Gives WPF colors the hue, saturation and brightness readings of System.Drawing.Color by copying
 * the ARGB channels across.
 */
using System.Windows.Media;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    public static class ColorExtensions
    {
        public static float GetBrightness(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetBrightness();
        }

        public static float GetHue(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetHue();
        }

        public static float GetSaturation(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B).GetSaturation();
        }

        public static bool IsDark(this Color color)
        {
            // Brightness is (max+min)/2 of the channels, scaled to 0..1. For example, RGB
            // 100,100,100 gives about 0.39, so that color counts as dark only when its alpha is
            // 128 or more.
            return GetBrightness(color) < 0.45 && color.A > 127;
        }
    }
}
