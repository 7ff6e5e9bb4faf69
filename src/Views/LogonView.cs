/*
 * Keeps the PasswordBox and the LogonViewModel's Password in step by hand, because the box cannot
 * be bound. Box changes are copied into the view model, and the box is cleared when the view
 * model's Password becomes empty. The PropertyChanged subscription follows DataContext changes,
 * and the operator name box takes focus on load.
 */
using System.Windows;
using System.Windows.Controls;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    /// <summary>
    /// Interaction logic for LogonView.xaml
    /// </summary>
    public partial class LogonView
    {
        #region Public properties

        public LogonViewModel ViewModel
        {
            get { return DataContext as LogonViewModel; }
        }

        #endregion

        #region ctor

        public LogonView()
        {
            InitializeComponent();
            DataContextChanged += LogonViewDataContextChanged;
            Loaded += LogonViewLoaded;
        }

        #endregion

        #region Private methods

        private void LogonViewLoaded(object sender, RoutedEventArgs e)
        {
            OperatorNameTextBox.Focus();
        }

        private void PasswordBoxTextChanged(object sender, RoutedEventArgs e)
        {
            //We need to do this manually because WPF doesn't allow binding of the password
            if (ViewModel != null)
            {
                ViewModel.Password = ((PasswordBox) sender).Password;
            }
        }

        private void LogonViewDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldViewModel = e.OldValue as LogonViewModel;
            if (oldViewModel != null)
            {
                // Unsubscribing means a replaced view model can no longer clear this box.
                oldViewModel.PropertyChanged -= ViewModelPropertyChanged;
            }
            var newViewModel = e.NewValue as LogonViewModel;
            if (newViewModel != null)
            {
                newViewModel.PropertyChanged += ViewModelPropertyChanged;
            }
        }

        private void ViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null PropertyName means every property changed, so it is handled like "Password".
            if (e.PropertyName != null && !e.PropertyName.Equals("Password"))
            {
                return;
            }
            // Example: the view model sets Password to an empty string, the event arrives and the
            // box is emptied. A non-empty value is never written back into the box.
            if (ViewModel != null && string.IsNullOrEmpty(ViewModel.Password))
            {
                PasswordBox.Password = string.Empty;
            }
        }

        #endregion

    }
}
