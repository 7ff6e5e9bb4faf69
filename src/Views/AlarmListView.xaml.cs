/*
 * Keeps each alarm's selection flag in step with a data grid, and turns a single selection in a
 * list view into a real left click on that row. The click can move keyboard focus into the list,
 * and the GotFocus handler is what then asks the view model to navigate to the map for the
 * selected alarm. Both steps wait 50 ms first. The first wait lets scrolling finish. The second
 * lets the selection settle before it is checked again.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.Desktop.Controls;
using System.Runtime.InteropServices;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    public partial class AlarmListView : UserControl
    {
        /// <summary>
        /// Set while a synthetic click is being prepared and sent, because that click can raise
        /// SelectionChanged again and must not start another click.
        /// </summary>
        private bool _inSelectionChanged;
        /// <summary>
        /// Flag values for mouse_event; LeftMouseClick always sends them as a down/up pair to form
        /// one click.
        /// </summary>
        public const int MOUSEEVENTF_LEFTDOWN = 0x02;
        public const int MOUSEEVENTF_LEFTUP = 0x04;

        private AlarmListViewModel? ViewModel => DataContext as AlarmListViewModel;

        public AlarmListView()
        {
            InitializeComponent();
        }

        private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Grid rows that are not AlarmViewModel are ignored; added rows become selected and
            // removed rows become unselected.
            foreach (var item in e.AddedItems)
            {
                if (item is AlarmViewModel avm)
                    avm.IsSelected = true;
            }

            foreach (var item in e.RemovedItems)
            {
                if (item is AlarmViewModel avm)
                    avm.IsSelected = false;
            }
        }

        private async void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_inSelectionChanged)
                return;
            // Clearing the selection or selecting several rows never produces a click.
            if (_listView.SelectedItems.Count != 1)
                return;

            // Moving through the list with these keys changes the selection but must not click or
            // navigate on every row passed.
            if (Keyboard.IsKeyDown(Key.Up) || Keyboard.IsKeyDown(Key.Down) || Keyboard.IsKeyDown(Key.PageUp) ||
                Keyboard.IsKeyDown(Key.PageDown))
                return;

            // The container is null when the row has no generated item, for example under
            // virtualization; then nothing is clicked.
            var container = _listView.ItemContainerGenerator.ContainerFromItem(_listView.SelectedItem);
            if (container is not ListViewItem item)
                return;

            try
            {
                _inSelectionChanged = true;
                _listView.ScrollIntoView(_listView.SelectedItem);
                // The delay lets the layout from ScrollIntoView finish, so the screen point
                // matches the row's scrolled position. For a 30 px high row, the click lands 5 px
                // in from its left edge and 15 px down.
                await Task.Delay(50).ConfigureAwait(true);
                var point = item.PointToScreen(new Point(5, item.ActualHeight / 2));

                LeftMouseClick((int)point.X, (int)point.Y);
            }
            catch
            {
                // ignored
            }
            finally
            {
                _inSelectionChanged = false;
            }
        }

        /// <summary>
        /// Navigation happens only when exactly one row is selected and the view model has a
        /// selected alarm. Both are checked again after the delay because either may change during
        /// it.
        /// </summary>
        private async void _listView_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_listView.SelectedItems.Count != 1)
                return;
            
            if (ViewModel?.SelectedItem == null)
                return;

            await Task.Delay(50).ConfigureAwait(true);

            if (_listView.SelectedItems.Count != 1)
                return;

            if (ViewModel?.SelectedItem == null)
                return;

            await ViewModel.NavigateToMapByAlarmAsync(ViewModel.SelectedItem);
        }

        private static void LeftMouseClick(int xpos, int ypos)
        {
            // The cursor is moved to the target, pressed and released there, then put back where
            // it was, so the pointer appears not to move.
            var oldPos = new POINT();
            GetCursorPos(out oldPos);
            SetCursorPos(xpos, ypos);
            mouse_event(MOUSEEVENTF_LEFTDOWN, xpos, ypos, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, xpos, ypos, 0, 0);
            SetCursorPos(oldPos.X, oldPos.Y);
        }

        /// <summary>
        /// Sequential layout gives the two ints the order that the Win32 GetCursorPos expects.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll")]
        private static extern bool SetCursorPos(int x, int y);

        [DllImport("user32.dll")]
        private static extern void mouse_event(int dwFlags, int dx, int dy, int cButtons, int dwextraInfo);
    }
}
