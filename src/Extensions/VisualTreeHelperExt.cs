/*
 * Walks up the WPF visual tree from a starting element to the nearest element of a requested type,
 * returning null rather than throwing when nothing fits.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Ixdalin.MapView.Core.Desktop.Extensions
{
    using Serilog;

    internal sealed class VisualTreeHelperExt
    {
        private static readonly ILogger _logger = Log.ForContext<VisualTreeHelperExt>();

        #region main algorithms

        internal static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            if (current == null)
            {
                return null;
            }

            if (!(current is Visual))
            {
                _logger.Warning($"{nameof(VisualTreeHelperExt)}.{nameof(FindAncestor)} was used for non-visual");
                return null;
            }

            try
            {
                do
                {
                    // The start element itself counts, so a start that already is T is returned
                    // without climbing.
                    if (current is T ancestor)
                    {
                        return ancestor;
                    }

                    // At the root the parent is null, which ends the loop and leads to the null
                    // return; an exception thrown during the walk is logged and also gives null.
                    current = VisualTreeHelper.GetParent(current);
                }
                while (current != null);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Error while searching ancestor");
            }

            return null;
        }

        #endregion
    }
}
