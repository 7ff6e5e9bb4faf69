/*
 * Wraps an existing access events list view model for display in a separate window, setting its
 * IsInExternalWindowVisibility to Collapsed on construction.
 */
namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    using System;
    using System.Windows;

    public class AccessEventsListWindowViewModel : BindableBase
    {
        public AccessEventsListWindowViewModel(AccessEventsListViewModel accessEventListViewModel)
        {
            AccessEventsListViewModel = accessEventListViewModel ?? throw new ArgumentNullException(nameof(accessEventListViewModel));
            // This is set on the passed instance itself, so anything else holding that instance
            // sees the collapsed value too.
            AccessEventsListViewModel.IsInExternalWindowVisibility = Visibility.Collapsed;
        }

        public AccessEventsListViewModel AccessEventsListViewModel { get; }
    }
}
