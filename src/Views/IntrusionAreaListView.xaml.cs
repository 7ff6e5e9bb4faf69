/*
 * Lists the intrusion areas of IntrusionAreaListViewModel with their arming state and readiness.
 * Several areas can be selected: the selection is copied to each area's IsSelected, which the view
 * model reads to build the context menu (the commands all selected areas offer) and to run a
 * command on all of them.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    public partial class IntrusionAreaListView : UserControl
    {
        public IntrusionAreaListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Also covers rows that are not realized, whose IsSelected binding does not exist.
        /// </summary>
        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (var area in e.RemovedItems)
            {
                if (area is IntrusionAreaViewModel viewModel && viewModel.IsSelected)
                {
                    viewModel.IsSelected = false;
                }
            }

            foreach (var area in e.AddedItems)
            {
                if (area is IntrusionAreaViewModel viewModel && !viewModel.IsSelected)
                {
                    viewModel.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Runs the default command (arm or disarm) of the first selected area on all selected areas.
        /// </summary>
        private void AreaItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is IntrusionAreaListViewModel viewModel && viewModel.ExecuteAreaCommand.CanExecute(null))
            {
                viewModel.ExecuteAreaCommand.Execute(null);
            }
        }

        private async void ListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (DataContext is IntrusionAreaListViewModel viewModel)
            {
                await viewModel.UpdateContextMenu();
            }
        }
    }
}
