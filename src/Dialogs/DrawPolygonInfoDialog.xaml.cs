/*
 * Shows the instructions for drawing a polyline and binds its checkbox to a static flag that stays
 * set for every later instance in the process.
 */
using Ixdalin.MapView.Core.Desktop.Properties;
using MaterialDesignThemes.Wpf;
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class DrawPolygonInfoDialog : UserControl
    {
        /// <summary>
        /// Write-only, so the checkbox binding can only store the choice into the shared static
        /// flag.
        /// </summary>
        public bool IsChecked { set => DoNotShowMessageAgain = value; }

        public static bool DoNotShowMessageAgain { get; set; }

        public string Message => Properties.Resources.MsgInstructionsToDrawPolyline;

        public DrawPolygonInfoDialog()
        {
            InitializeComponent();
            DataContext = this;
        }
    }
}
