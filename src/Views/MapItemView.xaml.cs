/*
 * Handles one item on the map. It keeps the hosting ContentPresenter's ZIndex equal to its own,
 * selects the item on a left press, rotates it with the wheel and starts a move drag with a copy
 * of its MapElement. It also selects the item or refreshes its context menu when the menu opens,
 * and deletes on the Delete key. Editing actions are allowed only when the item, or the view model
 * of the enclosing MapView, is in edit mode. The press handler records _pointDragStart, and the
 * move handler uses it to decide whether to start a drag.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Ixdalin.MapView.Core.Desktop.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    public partial class MapItemView
    {
        private Point _pointDragStart;

        public MapItemView()
        {
            InitializeComponent();
            Background = null;
            IsVisibleChanged += MapItemView_IsVisibleChanged;
            KeyDown += UserControl_KeyDown;
            Unloaded += MapItemView_Unloaded;
        }

        // BNG-19396: Fix an problem in Map Editor that overlays some MapItems over others when new map is loaded.
        // The root cause was the fact that the default ZIndex property value of the current underlying UserControl is zero.
        // Howevere, a related ContentPresenter got a ZIndex property different than the default one
        // and placed its ZIndex property value to the (Z-Order) collection AFTER the instance of the current MapItemView.
        // The problem could be solved by intercepting the rendering of the current UserControl (MapItemView).
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handler runs first so the new ZIndex value is already stored when it is
            // read back.
            base.OnPropertyChanged(e);
            if (e.Property.Name == Panel.ZIndexProperty.Name)
            {
                SetZIndexOfParentContentPresenter();
            }
        }

        private void SetZIndexOfParentContentPresenter()
        {
            // The item's own ZIndex is copied to its ContentPresenter, which is the element the
            // panel actually orders.
            int currentZIndex = (int)GetValue(Panel.ZIndexProperty);
            if (VisualTreeHelper.GetParent(this) is ContentPresenter parent)
            {
                parent.SetValue(Panel.ZIndexProperty, currentZIndex); // Force the Z-DEPTH of the parent to be the same
            }
        }

        /// <summary>
        /// Runs once: after the first time the view becomes visible, the handler detaches, and
        /// later ZIndex changes are handled by OnPropertyChanged.
        /// </summary>
        private void MapItemView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool && (bool)e.NewValue)
            {
                SetZIndexOfParentContentPresenter();
                IsVisibleChanged -= MapItemView_IsVisibleChanged;
            }
        }

        private void _mapItem_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var mapItemViewModel = fe?.DataContext as MapItemViewModel;
            if (mapItemViewModel == null)
            {
                return;
            }

            // Marks the item selected, makes it the selection shared through SelectionManager, and
            // records the press point inside _gridMapItem as the drag origin.
            mapItemViewModel.IsSelected = true;
            SelectionManager.SelectedObject = mapItemViewModel;
            _pointDragStart = e.GetPosition(_gridMapItem);
            Focus();
        }

        private async void _gridMapItemRoot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var mapItemViewModel = fe?.DataContext as MapItemViewModel;
            if (mapItemViewModel == null)
            {
                return;
            }

            // Handles the press on the root grid by passing it to the view model.
            await mapItemViewModel.HandleMouseLeftButtonDown();
        }

        private void _mapItem_OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var fe = sender as FrameworkElement;
            var mapItemViewModel = fe?.DataContext as MapItemViewModel;
            if (mapItemViewModel is not { InEditMode: true })
                return;

            if (!mapItemViewModel.IsSelected)
                return;

            // Each wheel notch turns the item by 15 degrees. The remainder keeps the sign, so 350
            // plus 15 gives 5, and 0 minus 15 stays at -15.
            if (e.Delta > 0)
            {
                mapItemViewModel.Angle += 15;
            }
            else
            {
                mapItemViewModel.Angle -= 15;
            }

            mapItemViewModel.Angle %= 360;
            InvalidateVisual();
        }

        private void _mapItem_OnMouseMove(object sender, MouseEventArgs e)
        {
            // A drag never starts from inside a TextBox, so text can be selected there by
            // dragging.
            if (e.LeftButton != MouseButtonState.Pressed || e.OriginalSource is TextBox)
            {
                return;
            }

            var pointDragCurrent = e.GetPosition(_gridMapItem);
            var diff = _pointDragStart - pointDragCurrent;

            // An X of 0 or less is taken to mean that no press was recorded. Any non-zero movement
            // then starts a drag, because there is no system drag threshold here.
            if (_pointDragStart.X <= 0 || (diff.X == 0 && diff.Y == 0))
            {
                return;
            }

            var mapView = this.FindAncestor<MapView>();
            var mapViewModel = mapView?.DataContext as MapViewModel;
            if (mapViewModel is not { InEditMode: true })
                return;
            
            var miv = (MapItemViewModel)DataContext;
            var mapElement = MapElement.From(miv.MapElement);

            // DoDragDrop blocks until the drop ends while still processing messages, so this flag
            // stops a second drag from starting inside the first.
            if (miv.IsDragActive)
                return;
            miv.IsDragActive = true;

            var dragData = new DataObject("MapElement", mapElement);
            
            // The offset from the item's centre to the cursor travels with the element as
            // DIFF_VECTOR. For example, a 100×40 grid with the cursor at (70,10) gives (20,-10).
            var mapItemDiffPoint = pointDragCurrent - new Point(_gridMapItem.ActualWidth / 2, _gridMapItem.ActualHeight / 2); 
            dragData.SetData("DIFF_VECTOR", mapItemDiffPoint);
            DragDrop.DoDragDrop(mapView!, dragData, DragDropEffects.Move);

            miv.IsDragActive = false;
            e.Handled = true;
        }
        
        private void _mapItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }

        /// <summary>
        /// Only the opening of the menu matters. Outside edit mode the view model refreshes its
        /// menu; in edit mode an unselected item is selected first, as with a left click.
        /// </summary>
        private async void _contextMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
            if (!isVisible)
            {
                return;
            }

            var fe = sender as FrameworkElement;
            var mapItemViewModel = fe?.DataContext as MapItemViewModel;
            if (mapItemViewModel == null)
            {
                return;
            }

            if (!mapItemViewModel.InEditMode)
            {
                await mapItemViewModel.UpdateContextMenu();
            }
            else
            {
                if (!mapItemViewModel.IsSelected)
                {
                    SelectionManager.SelectedObject = mapItemViewModel;
                    mapItemViewModel.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Delete runs the map-level RemoveMapItemCommand with no parameter, so the map view model
        /// decides which item to remove; nothing happens outside edit mode.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var mapView = this.FindAncestor<MapView>();
                var mapViewModel = mapView?.DataContext as MapViewModel;
                if (mapViewModel is not { InEditMode: true })
                    return;
                mapViewModel.RemoveMapItemCommand?.Execute(null);
            }
        }

        private void MapItemView_Unloaded(object sender, RoutedEventArgs e)
        {
            //BNG-24662 - force ImageSource to null which should reduce the memory sometime
            _mainImage.Source = null;
        }
    }
}
