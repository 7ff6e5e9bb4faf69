/*
 * The editor: the scene tree, the map with its properties panel, and the side panel with the
 * Devices, Events, Areas and Online swipe tabs. Edit mode is offered only to a user who may change
 * maps; the view model's flag and the global edit mode are switched together.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Dialogs;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.Policies;
using MaterialDesignThemes.Wpf;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    public partial class EditorView : UserControl
    {
        public EditorView()
        {
            InitializeComponent();
            // Shown again after each logon: edit mode is offered only to a user who may change maps.
            IsVisibleChanged += (_, __) =>
            {
                EditModeButton.Visibility = MayChangeMaps ? Visibility.Visible : Visibility.Collapsed;
                EditModeButton.IsChecked = ViewModel?.InEditMode;
            };
        }

        private static bool MayChangeMaps => Session.Current != null && Session.Current.IsAuthorized(AuthorizationPolicyType.CanChangeMaps);

        /// <summary>
        /// The program's logoff sequence, run by the Log off button.
        /// </summary>
        public ICommand LogoffCommand { get; set; }

        private EditorViewModel ViewModel => DataContext as EditorViewModel;

        private void OnEditModeClick(object sender, RoutedEventArgs e)
        {
            var editMode = !ViewModel.InEditMode && MayChangeMaps;
            ViewModel.InEditMode = editMode;
            EditModeManager.EditMode = editMode ? EditMode.EditSelect : EditMode.NoEdit;
            EditModeButton.IsChecked = editMode;
        }

        private async void OnAboutClick(object sender, RoutedEventArgs e)
        {
            await DialogHost.Show(new AboutDialog(), MapViewerConstants.MainWindowDialogHost);
        }

        private void OnLogoffClick(object sender, RoutedEventArgs e)
        {
            // Like a button bound to the command: not again while a logoff still runs (a double click).
            if (LogoffCommand?.CanExecute(null) == true)
            {
                LogoffCommand.Execute(null);
            }
        }
    }
}
