/*
 * Code-behind for a user control whose markup holds a single Image named _alarmStateImage; the
 * constructor only loads that markup.
 */
using Ixdalin.MapView.Core.Desktop.ViewModels;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Ixdalin.MapView.Core.Desktop.Controls
{
    public partial class AlarmStateIndicator : System.Windows.Controls.UserControl
    {
        public AlarmStateIndicator()
        {
            InitializeComponent();
        }
    }
}
