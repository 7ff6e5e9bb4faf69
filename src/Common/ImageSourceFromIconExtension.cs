/*
 * Markup extension that turns a System.Drawing.Icon into a WPF BitmapSource, so icons from Windows
 * Forms can be used as image sources in XAML; the icon can be given as element content.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    [ContentProperty(nameof(Icon))]
    public class ImageSourceFromIconExtension : MarkupExtension
    {
        public Icon Icon { get; set; }

        public ImageSourceFromIconExtension()
        {
        }

        public ImageSourceFromIconExtension(Icon icon)
        {
            Icon = icon;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Int32Rect.Empty converts the whole icon, and Icon must be set before the value is
            // requested.
            return Imaging.CreateBitmapSourceFromHIcon(Icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
