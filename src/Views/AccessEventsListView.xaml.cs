/*
 * Lists the live access events of AccessEventsListViewModel with the person's photo, and offers
 * pause/resume, the device filter and the separate window. A click on an event runs the view
 * model's SelectDeviceCommand for it.
 */
using System.Windows.Controls;
using System.Windows.Input;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    public partial class AccessEventsListView : UserControl
    {
        public AccessEventsListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The item is selected on the button press, so SelectedItem is the clicked event here.
        /// </summary>
        private void EventItem_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is AccessEventsListViewModel viewModel && viewModel.SelectDeviceCommand.CanExecute(null))
            {
                viewModel.SelectDeviceCommand.Execute(null);
            }
        }
    }
}
