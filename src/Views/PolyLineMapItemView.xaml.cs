/*
 * Draws a map item as a polyline with a title area and routes mouse, context menu and Delete key
 * input to its view model, depending on edit mode. Outside edit mode, clicks and menu openings
 * call into the view model. Inside it, they select the item and take focus so that Delete can run
 * RemoveMapItemCommand on the enclosing MapViewModel. The control also copies its Panel.ZIndex to
 * its parent ContentPresenter when that value changes or the control becomes visible. In an items
 * control the panel orders those presenters, not this control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    /// <summary>
    /// Interaction logic for PolyLineMapItemView.xaml
    /// </summary>
    public partial class PolyLineMapItemView
    {
        #region Private properties
        
        private bool InEditMode => (DataContext as PolyLineMapItemViewModel)?.InEditMode ?? false;

        #endregion

        #region ctor

        public PolyLineMapItemView()
        {
            InitializeComponent();
            Background = null; // make sure we are hit testable everywhere

            DataContextChanged += PolyLineMapItemView_DataContextChanged;
            IsVisibleChanged += PolyLineMapItemView_IsVisibleChanged;
        }
        #endregion

        #region Overridden methods

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Only changes to Panel.ZIndex, matched by property name, are forwarded to the parent
            // presenter.
            if (e.Property.Name == Panel.ZIndexProperty.Name)
            {
                SetZIndexOfParentContentPresenter();
            }
        }

        #endregion
        #region Private methods

        private void SetZIndexOfParentContentPresenter()
        {
            //HACK: fix for z-index binding and context menu - setting the ZIndex directly on the viewmodel shouldn't work. But binding the visibility directly in this way the z-index works.
            var zIndex = (int)GetValue(Panel.ZIndexProperty);
            // Nothing happens when the parent is not a ContentPresenter. The visibility handler
            // tries again once the control is shown.
            if (VisualTreeHelper.GetParent(this) is ContentPresenter contentPresenter)
            {
                contentPresenter.SetValue(Panel.ZIndexProperty, zIndex);
            }

        }

        private void PolyLineMapItemView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The old view model's handler is removed, so it stops reaching this view, and the new
            // one's changed points reach the polyline.
            if (e.OldValue is MapItemViewModel oldViewModel)
            {
                oldViewModel.PropertyChanged -= Vm_PropertyChanged;
            }

            if (e.NewValue is PolyLineMapItemViewModel newViewModel)
            {
                newViewModel.PropertyChanged += Vm_PropertyChanged;
            }
        }

        private async void PolyLineMapItemView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.DataContext is MapItemViewModel vm)
            {
                if (!vm.InEditMode)
                { 
                    await vm.HandleMouseLeftButtonDown();
                }
                else
                {
                    // In edit mode a click selects the item and takes focus, so the Delete key
                    // reaches UserControl_KeyDown.
                    vm.IsSelected = true;
                    Focus();
                }
            }
        }

        private async void _gridTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement fe && fe.DataContext is MapItemViewModel vm)
            {
                // Unlike the polyline, the title area forwards clicks to the view model in both
                // modes.
                await vm.HandleMouseLeftButtonDown();
            }
        }

        private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Points")
            {
                var vm = (PolyLineMapItemViewModel)sender;
                // Setting the same collection instance again would not count as a change.
                // Assigning an empty collection first forces the polyline to take vm.Points anew.
                _polyLine.Points = new PointCollection();
                _polyLine.Points = vm.Points;
            }
        }

        private void PolyLineMapItemView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool b && b)
            {
                SetZIndexOfParentContentPresenter();
            }
        }
        private void _polyLine_MouseEnter(object sender, MouseEventArgs e)
        {
          
        }


        private void _polyLine_MouseLeave(object sender, MouseEventArgs e)
        {
           
        }
        
        private void _mapItem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
           
        }

        private async void _contextMenu_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var isVisible = (bool)e.NewValue;
            // Only the opening of the menu is handled. Closing it does nothing.
            if (!isVisible)
            {
                return;
            }
            if (sender is FrameworkElement fe && fe.DataContext is MapItemViewModel vm)
            {
                //update context menu (async) when it is opened
                if (!vm.InEditMode)
                {
                    // Outside edit mode, the menu contents are refreshed asynchronously as it
                    // opens.
                    await vm.UpdateContextMenu();
                }
                else
                {
                    //update selection state
                    if (!vm.IsSelected)
                    {
                        // In edit mode, opening the menu selects the item under it if it was not
                        // already selected.
                        vm.IsSelected = true;
                    }
                }
            }
        }

        #endregion

        #region Private methods

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                var mapView = this.FindAncestor<MapView>();
                var mapViewModel = mapView?.DataContext as MapViewModel;
                // The "!= true" test also returns when no MapView is found or its DataContext is
                // not a MapViewModel.
                if (mapViewModel?.InEditMode != true)
                {
                    return;
                }

                // The command runs with a null parameter and only when the MapViewModel is in edit
                // mode.
                mapViewModel.RemoveMapItemCommand?.Execute(null);
            }
        }
        #endregion
    }
}
