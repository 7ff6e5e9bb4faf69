/*
 * Asks the user to confirm the action named in MessageText. OK closes it with true, Cancel with
 * false.
 */
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class ConfirmationDialog : UserControl
    {
        public ConfirmationDialog()
        {
            InitializeComponent();
        }

        public string MessageText
        {
            get => _messageTextBlock.Text;
            set => _messageTextBlock.Text = value;
        }
    }
}
