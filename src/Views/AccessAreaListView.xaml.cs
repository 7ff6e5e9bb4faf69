/*
 * Lists the access areas of AccessAreaListViewModel with their counts and state. The context menu
 * is built for the selected area each time it opens.
 */
using System.Windows.Controls;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    public partial class AccessAreaListView : UserControl
    {
        public AccessAreaListView()
        {
            InitializeComponent();
        }

        private async void ListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (DataContext is AccessAreaListViewModel viewModel)
            {
                await viewModel.UpdateContextMenu();
            }
        }
    }
}
