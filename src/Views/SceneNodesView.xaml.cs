/*
 * Hosts the scene nodes view defined in XAML and exposes its DataContext as a SceneNodesViewModel,
 * which is null when another type is set.
 * In edit mode a device can be dragged from the device tree onto the map: a press records the start
 * point in window coordinates, and moving past the system's minimum drag distance starts a Link
 * drag that carries a copy of the device's MapElement under the "MapElement" format the map
 * accepts; the tree's group roots (category None) are not dragged. A tree's selection goes to its
 * device list, and a device's context menu is filled with its commands as it opens.
 */
using Ixdalin.MapView.Core.Desktop.ViewModels;
using System.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Input;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    /// <summary>
    /// Interaction logic for SceneNodesView.xaml
    /// </summary>
    public partial class SceneNodesView : UserControl
    {
        private Point _pointDragStart;

        public SceneNodesView()
        {
            InitializeComponent();
        }

        public SceneNodesViewModel ViewModel => this.DataContext as SceneNodesViewModel;

        /// <summary>
        /// Passes the tree's selection to its device list, which highlights the device on the map.
        /// </summary>
        private void DeviceTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (((FrameworkElement)sender).DataContext is DeviceListViewModel deviceList)
            {
                deviceList.SelectedDevice = e.NewValue as DeviceViewModel;
            }
        }

        /// <summary>
        /// Fills the device's context menu with its current commands and scenes as it opens.
        /// </summary>
        private async void DeviceItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (((FrameworkElement)sender).DataContext is DeviceViewModel device)
            {
                await device.UpdateContextMenu();
            }
        }

        private void DeviceTreePreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _pointDragStart = e.GetPosition(null);
        }

        private void DeviceTreeMouseMove(object sender, MouseEventArgs e)
        {
            var diff = _pointDragStart - e.GetPosition(null);
            if (e.LeftButton != MouseButtonState.Pressed ||
                _pointDragStart.X <= 0 ||
                (Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance &&
                 Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance) ||
                ViewModel is not { InEditMode: true })
            {
                return;
            }

            var treeViewItem = ((DependencyObject)e.OriginalSource).FindAncestor<TreeViewItem>();
            if (treeViewItem?.DataContext is not DeviceViewModel deviceViewModel || deviceViewModel.Category == SceneNodeCategory.None)
            {
                return;
            }

            // The copy keeps the device tree's element untouched when the dropped item gets its
            // scene node info.
            var dragData = new DataObject("MapElement", MapElement.From(deviceViewModel.MapElement));
            DragDrop.DoDragDrop(treeViewItem, dragData, DragDropEffects.Link);
        }
    }
}
