/*
 * Hosts the alarm categories grid and passes its selected rows to the view model.
 */
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class AlarmCategoriesDialog : UserControl
    {
        public AlarmCategoriesDialog()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only once a caller has replaced the self-reference with an
            // AlarmCategoriesViewModel.
            if (DataContext is AlarmCategoriesViewModel viewModel)
            {
                viewModel.SelectedItems = _dataGrid.SelectedItems;
            }
        }
    }
}
