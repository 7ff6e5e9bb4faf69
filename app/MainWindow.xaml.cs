/*
 * The program's window: the two dialog hosts the library opens its dialogs in and the content
 * area that shows the logon screen or the editor.
 */
using System.Windows;

namespace Ixdalin.MapView.App
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
