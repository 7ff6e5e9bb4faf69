/*
 * Sends edits made in the property grid back to the editor's map view model while editing. Two
 * paths lead to UpdateMapItemAsync: the grid's own value-change event, and PointsOnMap
 * notifications raised by a polyline item itself. A selection change swaps the grid's property
 * definitions and moves the polyline subscription from the old item to the new one, so only one
 * item is listened to at a time. The button saves the shown item's current properties as defaults.
 */
using Ixdalin.MapView.Core.Desktop.ViewModels;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    public partial class MapElementPropertiesView : UserControl
    {
        /// <summary>
        /// Remembered only so its PropertyChanged handler can be removed when another item is
        /// selected.
        /// </summary>
        private MapItemViewModel _selectedObject;

        public MapElementPropertiesView()
        {
            InitializeComponent();
            _propertyGrid.PropertyValueChanged += _propertyGrid_PropertyValueChanged;
        }

        private async Task UpdateMapItemAsync()
        {
            // Edits are forwarded only when the DataContext is an EditorViewModel in edit mode and
            // the grid is visible; otherwise they stay in the item view model.
            if (DataContext is EditorViewModel { InEditMode: true } evm && _propertyGrid.Visibility == Visibility.Visible)
            {
                if (_propertyGrid.SelectedObject is MapItemViewModel miv)
                    await evm.MapViewModel.UpdateMapItemAsync(miv);
            }
        }

        private async void _propertyGrid_PropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // Equal values are skipped. A null new value always goes through, so clearing a field
            // from "A" to empty still updates the map.
            if (e.NewValue != null && e.NewValue.Equals(e.OldValue))
                return;

            await UpdateMapItemAsync();
        }

        /// <summary>
        /// A new value that is not a MapItemViewModel leaves the previous definitions and
        /// subscription in place.
        /// </summary>
        private void OnSelectedObjectChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue is MapItemViewModel viewModel)
            {
                // Remove event handler
                if (_selectedObject is PolyLineMapItemViewModel)
                {
                    _selectedObject.PropertyChanged -= Plvm_PropertyChanged;
                }
                
                _selectedObject = viewModel;
                _propertyGrid.PropertyDefinitions = viewModel.Properties;
                
                // Add event handler, e.g: redraw polygon in map when properties are changed in property grid
                if (viewModel is PolyLineMapItemViewModel polyViewModel)
                {
                    polyViewModel.PropertyChanged += Plvm_PropertyChanged;
                }
            }
        }
        
        private async void Plvm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Naming conventions from PolylineMapItemViewModel
            if (e.PropertyName == "PointsOnMap")
            {
                await UpdateMapItemAsync();
            }
        }

        /// <summary>
        /// Does nothing when the grid is not showing a map item.
        /// </summary>
        private void _btnStoreAsDefault_Click(object sender, RoutedEventArgs e)
        {
            var miv = _propertyGrid.SelectedObject as MapItemViewModel;
            if (miv == null) return;

            miv.SavePropertiesAsDefault();
        }
    }
}
