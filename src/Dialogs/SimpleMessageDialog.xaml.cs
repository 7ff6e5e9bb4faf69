/*
 * Shows an info message; OK closes it.
 */
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class SimpleMessageDialog : UserControl
    {
        public SimpleMessageDialog()
        {
            // Builds the named controls from the markup; MessageText uses _messageTextBlock, so it
            // only works after this has run.
            InitializeComponent();
        }

        /// <summary>
        /// The text lives only in the text block, with no separate field.
        /// </summary>
        public string MessageText
        {
            get => _messageTextBlock.Text;
            set => _messageTextBlock.Text = value;
        }
    }
}
