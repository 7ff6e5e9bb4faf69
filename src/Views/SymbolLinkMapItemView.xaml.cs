/*
 * Code-behind for a map item that shows a hyperlink image and a label, and turns mouse and key
 * input into changes on its MapItemViewModel and the enclosing MapViewModel. A left press selects
 * the item and records the press point in _pointDragStart, which the move handler then uses to
 * start a drag-and-drop of a copied MapElement. The wheel rotates a selected item in edit mode,
 * and Delete runs the map's remove command. The ZIndex of the control is copied to its parent
 * ContentPresenter, so that stacking order set on the item also takes effect in the hosting panel.
 */
#nullable enable

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Serilog;
using UserControl = System.Windows.Controls.UserControl;

namespace Ixdalin.MapView.Core.Desktop.Views
{
	/// <summary>
	/// Interaction logic for SymbolLinkMapItemView.xaml
	/// </summary>
	public partial class SymbolLinkMapItemView : UserControl
	{
		/// <summary>
		/// Press position relative to the grid, set on left button down and read by the move
		/// handler to decide whether a drag begins.
		/// </summary>
		private Point _pointDragStart;

		public SymbolLinkMapItemView()
		{
			InitializeComponent();
			IsVisibleChanged += SymbolLinkMapItemView_IsVisibleChanged;
			KeyDown += UserControl_KeyDown;
			Unloaded += SymbolLinkMapItemView_Unloaded;
		}

	    /// <summary>
	    /// Runs for every dependency property change, so only a change whose name matches the
	    /// ZIndex property is passed on to the parent presenter.
	    /// </summary>
	    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
	    {
	        base.OnPropertyChanged(e);
	        if ((e.Property.Name == Panel.ZIndexProperty.Name))
	        {
	            SetZIndexOfParentContentPresenter();
	        }
	    }

        /// <summary>
        /// Does nothing while the control has no ContentPresenter as its visual parent, which is
        /// why the visibility handler repeats the copy once the control is shown.
        /// </summary>
        private void SetZIndexOfParentContentPresenter()
        {
            var zVal = (int)GetValue(Panel.ZIndexProperty);
            if (VisualTreeHelper.GetParent(this) is ContentPresenter contentPresenter)
            {
                contentPresenter.SetValue(Panel.ZIndexProperty, zVal);
            }
        }

        /// <summary>
        /// On the first change to visible the visual parent exists, so the ZIndex is copied then
        /// and the handler unsubscribes itself so this runs only once.
        /// </summary>
        private void SymbolLinkMapItemView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
	    {
	        if (e.NewValue is bool && (bool) e.NewValue)
	        {
	            SetZIndexOfParentContentPresenter();
	            IsVisibleChanged -= SymbolLinkMapItemView_IsVisibleChanged;
	        }
	    }

	    /// <summary>
	    /// The sender is the grid, whose DataContext is inherited from the control; it marks the
	    /// view model selected and makes it the shared selection.
	    /// </summary>
	    private void _mapItem_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var senderElement = sender as FrameworkElement;
			if (!(senderElement?.DataContext is MapItemViewModel vm))
				return;

			vm.IsSelected = true;
			SelectionManager.SelectedObject = vm;

			_pointDragStart = e.GetPosition(_gridMapItem);
			Focus();
		}

	    /// <summary>
	    /// Rotation works only in edit mode and only on a selected item; each wheel event turns it
	    /// by a fixed 15 degrees whatever the size of Delta.
	    /// </summary>
	    private void _mapItem_OnMouseWheel(object sender, MouseWheelEventArgs e)
	    {
	        var senderElement = sender as FrameworkElement;
	        if (!(senderElement?.DataContext is MapItemViewModel vm) || !vm.InEditMode)
	            return;

	        if (!vm.IsSelected)
	            return;

	        if (e.Delta > 0)
	        {
	            vm.Angle += 15d;
	        }
	        else
	        {
	            vm.Angle -= 15d;
	        }

	        // The remainder keeps the sign, so 345 plus 15 gives 0, while 0 minus 15 stays at -15
	        // until it reaches -360, which also becomes 0.
	        vm.Angle %= 360;

	        InvalidateVisual();
        }

        private void _mapItem_OnMouseMove(object sender, MouseEventArgs e)
		{
			// A press inside a TextBox is left alone, so selecting text there does not start a
			// drag.
			if (e.LeftButton != MouseButtonState.Pressed ||
			    e.OriginalSource is TextBox)
				return;

			var pointMousePosRelToElement = e.GetPosition(_gridMapItem);
			var differenceVec = _pointDragStart - pointMousePosRelToElement;

			// No drag starts when the press point had an X of zero or less, which includes the
			// default point before any press, or when the mouse has not moved since the press.
			if (!(_pointDragStart.X > 0) || (differenceVec.X == 0 && differenceVec.Y == 0))
				return;

			var sceneCanvas = this.FindAncestor<MapView>();
			if (!(sceneCanvas?.DataContext is MapViewModel mapViewVM) || !mapViewVM.InEditMode)
				return;

			var deviceMapItemVM = (MapItemViewModel) DataContext;
			var mapElement = MapElement.From(deviceMapItemVM.MapElement);

			// DoDragDrop blocks until the drop ends, and the flag stops further move events from
			// starting a second drag in the meantime.
			if (deviceMapItemVM.IsDragActive)
				return;

			deviceMapItemVM.IsDragActive = true;

			// Create data object. 
			var dragData = new DataObject("MapElement", mapElement);

			// Add the initial vector from the device item center to the mouse position to the drag data.
			var diffVector = pointMousePosRelToElement - new Point(_gridMapItem.ActualWidth / 2,
				_gridMapItem.ActualHeight / 2);
			// Offset from the grid centre to the cursor; for a 32 by 48 grid pressed at (10, 30)
			// it is (-6, 6), so a drop target can place the item's centre rather than its corner
			// under the cursor.
			dragData.SetData("DIFF_VECTOR", diffVector);
			DragDrop.DoDragDrop(sceneCanvas, dragData, DragDropEffects.Move);

			deviceMapItemVM.IsDragActive = false;
			e.Handled = true;
		}

		private void UserControl_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				var mapView = this.FindAncestor<MapView>();
				if (!(mapView?.DataContext is MapViewModel mapViewModel) || !mapViewModel.InEditMode)
					return;

				// The command is run with no parameter, so which item is removed is decided by the
				// map view model.
				mapViewModel.RemoveMapItemCommand?.Execute(null);
			}
		}

		private void SymbolLinkMapItemView_Unloaded(object sender, RoutedEventArgs e)
		{
			// Free memory-resources explicitly, the garbage collector releases this and finalizer thread does not have to do it
			_hyperlinkImage.Source = null;
		}
    }
}
