/*
 * Shows an error message and, when an exception is given, its details in a collapsed expander;
 * OK closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class ErrorMessageDialog : UserControl
    {
        private Exception _exception;

        public ErrorMessageDialog()
        {
            InitializeComponent();
        }

        public string MessageText
        {
            get => _messageTextBlock.Text;
            set => _messageTextBlock.Text = value;
        }

        /// <summary>
        /// The details expander is shown only while this is not null.
        /// </summary>
        public Exception Exception
        {
            get => _exception;
            set
            {
                _exception = value;
                _detailsTextBox.Text = value?.ToString();
                _detailsExpander.Visibility = value is null ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
