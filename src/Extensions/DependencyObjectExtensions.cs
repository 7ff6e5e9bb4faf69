/*
 * Extension form of VisualTreeHelperExt.FindAncestor, so views can write this.FindAncestor<T>().
 */
using System.Windows;

namespace Ixdalin.MapView.Core.Desktop.Extensions
{
    internal static class DependencyObjectExtensions
    {
        /// <summary>
        /// Returns the element itself or its nearest visual ancestor of type T, or null.
        /// </summary>
        internal static T FindAncestor<T>(this DependencyObject current) where T : DependencyObject
        {
            return VisualTreeHelperExt.FindAncestor<T>(current);
        }
    }
}
