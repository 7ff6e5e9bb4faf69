/*
 * Lets the user pick the access readers whose events the Online swipe list shows. The caller sets
 * the AccessEventsDeviceConfigViewModel as DataContext; its Save and Cancel commands close the
 * dialog with the chosen reader ids or with null.
 */
using System.Windows.Controls;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public partial class AccessEventsDeviceConfigDialog : UserControl
    {
        public AccessEventsDeviceConfigDialog()
        {
            InitializeComponent();
        }
    }
}
