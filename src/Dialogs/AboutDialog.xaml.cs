/*
 * Hosts the about box and binds it to a new AboutDialogModel.
 */
using System.Windows.Controls;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class AboutDialog : UserControl
    {
        public AboutDialog()
        {
            InitializeComponent();
            DataContext = new AboutDialogModel();
        }
    }
}
