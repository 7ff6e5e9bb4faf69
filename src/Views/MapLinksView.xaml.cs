/*
 * Lets the user drag a link from the list onto the map. A press records the start point in window
 * coordinates. Moving past the system's minimum drag distance builds a new MapElement for the link
 * under the pointer and starts a Link drag. The element is carried under the same "MapElement"
 * format that map item moves use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    public partial class MapLinksView : UserControl
    {
        private Point _pointDragStart;

        public MapLinksView()
        {
            InitializeComponent();
        }

        private void ListViewPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passing null measures the point relative to the window, the same frame the move
            // handler uses.
            _pointDragStart = e.GetPosition(null);
        }
        
        private void ListViewMouseMove(object sender, MouseEventArgs e)
        {
            var pointMouse = e.GetPosition(null);
            var diff = _pointDragStart - pointMouse;
            // The threshold is checked on each axis separately: with a 4 px minimum, a 5 px
            // horizontal move starts a drag even with no vertical movement.
            if (e.LeftButton == MouseButtonState.Pressed &&
                _pointDragStart.X > 0 &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)))
            {
                var listViewItem = ((DependencyObject)e.OriginalSource).FindAncestor<ListViewItem>();
                var mapLinkVm = listViewItem?.Content as MapLinkViewModel;
                if (mapLinkVm == null)
                {
                    return;
                }

                // A fresh GUID for each drag gives every dropped link its own id, even when the
                // same link is dropped twice.
                var id = mapLinkVm.IdPrefix + ":" + Guid.NewGuid();
                var sceneNodeVisual = new SceneNodeVisual(id, string.Empty, "Internal", mapLinkVm.IconSet, null, null);
                var mapElement = new MapElement(id, null, "Internal", mapLinkVm.Name, string.Empty, string.Empty, string.Empty, null, null, SceneNodeCategory.Internal, sceneNodeVisual, null);
                var dragData = new DataObject("MapElement", mapElement);
                DragDrop.DoDragDrop(listViewItem!, dragData, DragDropEffects.Link);
            }
        }
    }
}
