/*
 * A separate window showing the same access-event list as the editor's Online swipe tab. The list
 * view model closes it on logoff.
 */
using System.Windows;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Windows
{
    public partial class AccessEventsListWindow : Window
    {
        public AccessEventsListWindow(AccessEventsListWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
