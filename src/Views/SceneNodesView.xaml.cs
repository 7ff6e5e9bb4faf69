/*
 * Hosts the scene nodes view defined in XAML and exposes its DataContext as a SceneNodesViewModel,
 * which is null when another type is set.
 */
using Ixdalin.MapView.Core.Desktop.ViewModels;
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    /// <summary>
    /// Interaction logic for SceneNodesView.xaml
    /// </summary>
    public partial class SceneNodesView : UserControl
    {
        public SceneNodesView()
        {
            InitializeComponent();
        }

        public SceneNodesViewModel ViewModel => this.DataContext as SceneNodesViewModel;
    }
}
