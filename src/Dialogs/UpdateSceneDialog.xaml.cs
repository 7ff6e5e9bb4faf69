/*
 * Dialog that edits a scene; its DataContext is the UpdateSceneViewModel set by the caller.
 * OK closes it with true, Cancel with false.
 */
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class UpdateSceneDialog : UserControl
    {
        public UpdateSceneDialog()
        {
            InitializeComponent();
        }
    }
}
