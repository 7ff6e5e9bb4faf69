/*
 * Dialog that adds a scene; its DataContext is the CreateSceneViewModel set by the caller.
 * OK closes it with true, Cancel with false.
 */
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class CreateSceneDialog : UserControl
    {
        public CreateSceneDialog()
        {
            InitializeComponent();
        }
    }
}
