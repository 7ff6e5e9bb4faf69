/*
 * Shows a map item's icon and, on a right-click, opens the context menu of the item's surface
 * grid. The handler climbs the visual tree from the image to the enclosing ItemsControl, takes
 * that control's parent Grid, and uses the ContextMenu of that Grid's first child Grid. When the
 * view unloads, it clears the image source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.Dialogs;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    /// <summary>
    /// Interaction logic for SatelliteIconView.xaml
    /// </summary>
    public partial class SatelliteIconView : UserControl
    {
        private static readonly ILogger _logger = Log.ForContext<SatelliteIconView>();

        public SatelliteIconView()
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler(SatelliteIconView_Unloaded);
        }

        #region Events
        private void Image_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sender is the image
            if (sender is Image image)
            {
                // Up to the items container
                var itemsControl = FindParent<ItemsControl>(image);

                // Grid holding the items container
                var mapElementGrid = itemsControl.Parent as Grid;

                // Find surface grid
                var surfaceGrid = mapElementGrid?.Children[0] as Grid;

                // Pop up context menu
                if (surfaceGrid?.ContextMenu != null)
                {
                    // A ContextMenu lives in its own popup tree and does not inherit DataContext,
                    // so the surface grid's DataContext is copied over before the menu opens.
                    surfaceGrid.ContextMenu.DataContext = surfaceGrid.DataContext;
                    surfaceGrid.ContextMenu.IsOpen = true;
                }
                else
                {
                    _logger.Warning("Could not handle mouse right click to open context menu");
                }
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Returns the nearest visual ancestor of type T by walking VisualTreeHelper parents
        /// recursively, or null when the root is reached without a match.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // Get parent item
            var parentObject = VisualTreeHelper.GetParent(child);

            // We've reached the end of the tree
            if (parentObject == null)
            {
                return null;
            }

            // Check if the parent matches the the type we're looking for
            var parent = parentObject as T;
            return parent ?? FindParent<T>(parentObject);
        }

        private void SatelliteIconView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing Source releases this view's reference to the bitmap once the icon leaves
            // the tree.
            _image.Source = null;
        }
        #endregion
    }
}
