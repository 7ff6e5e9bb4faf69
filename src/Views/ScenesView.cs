/*
 * Shows the scene tree and turns selection changes and right clicks into scene selections on the
 * SceneListViewModel. In edit mode only, it also lets the user drag one scene onto another to give
 * it a new parent. The handlers are attached to every TreeViewItem through the container style. A
 * press records a start point, and a later move past the system drag distance starts DoDragDrop
 * carrying the selected scene under the format name "SceneViewModel". DragOver and Drop read that
 * format back, hit test the target row and refuse the dragged scene's own descendants. The press
 * position is the only state kept between these calls.
 */
using System;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    /// <summary>
    /// Interaction logic for ScenesView.xaml
    /// </summary>
    public partial class ScenesView
    {
        #region Private fields

        /// <summary>
        /// Press position in window coordinates. It keeps its default (0,0) until the first left
        /// press, and the X &gt; 0 test in the move handler rejects that default.
        /// </summary>
        private Point _pointDragStart;

        #endregion

        #region Public properties

        /// <summary>
        /// Null whenever the DataContext is not a SceneListViewModel, which is why most handlers
        /// check it first.
        /// </summary>
        public SceneListViewModel ViewModel
        {
            get { return DataContext as SceneListViewModel; }
        }

        #endregion

        #region ctor

        public ScenesView()
        {
            InitializeComponent();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Hit tests the tree at a point relative to it and takes the DataContext of the innermost
        /// visual hit. Elements inside a row inherit the row's DataContext, so a hit anywhere on a
        /// row yields its scene. Any other DataContext gives null.
        /// </summary>
        private SceneViewModel GetItemAtLocation(Point location)
        {
            SceneViewModel sceneViewModel = null;

            HitTestResult result = VisualTreeHelper.HitTest(_treeViewScenes, location);
            if (result.VisualHit is FrameworkElement fe)
            {
                if (fe.DataContext is SceneViewModel vm)
                {
                    sceneViewModel = vm;
                }
            }
            return sceneViewModel;
        }

        #endregion

        #region Private methods

        private static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            // Climbs visual parents until a TreeViewItem or the root is reached, and returns null
            // when no row encloses the source.
            while (source != null && !(source is TreeViewItem))
                source = VisualTreeHelper.GetParent(source);

            return source as TreeViewItem;
        }

        #endregion

        #region Event handlers

        private async void ScenesTreeSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (ViewModel == null)
            {
                return;
            }
            var selected = e.NewValue as SceneViewModel;
            if (selected == null)
            {
                return;
            }
            await ViewModel.SelectSceneById(selected.SceneId, true, true);

        }

        private async void NavigateBackClick(object sender, RoutedEventArgs e) => await ViewModel.NavigateToPreviousScene();

        private async void NavigateForwardClick(object sender, RoutedEventArgs e) => await ViewModel.NavigateToNextScene();

        private async void _treeView_OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // PreviewMouseRightButtonDown tunnels, so the outermost row runs this handler first.
            // Searching up from OriginalSource still finds the innermost row, and setting Handled
            // keeps inner rows from selecting it again.
            var treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            var scene = treeViewItem?.DataContext as SceneViewModel;
            if (scene != null)
            {
                await ViewModel.SelectSceneById(scene.SceneId, true, true);
                e.Handled = true;
            }
        }

        private void _treeView_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Runs once for each nested row as the press tunnels. A position relative to the
            // window is the same every time, so the stored point does not depend on which row ran
            // last.
            _pointDragStart = e.GetPosition(null);
        }

        private void _treeView_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }
            if (!ViewModel.InEditMode)
            {
                return;
            }
            Point mousePos = e.GetPosition(null);
            Vector diff = _pointDragStart - mousePos;

            // Example with a threshold of 4: a start at (100,50) and the mouse at (103,58) give a
            // diff of (3,-8). Because |-8| > 4, a drag starts.
            if (e.LeftButton == MouseButtonState.Pressed &&
                _pointDragStart.X > 0 &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                var sceneViewModel = (SceneViewModel)_treeViewScenes.SelectedItem;
                // Scene id 0 and scenes flagged IsNotAuthorizedForDivision or HasInvisibleChilds
                // never start a drag.
                if (sceneViewModel != null && sceneViewModel.SceneId != 0
                                           && !sceneViewModel.IsNotAuthorizedForDivision
                                           && !sceneViewModel.HasInvisibleChilds)
                {
                    var data = new DataObject("SceneViewModel", sceneViewModel); 
                    // DoDragDrop runs a modal loop and returns only after the drop or cancel.
                    // DragOver and Drop below fire during that loop.
                    DragDrop.DoDragDrop(_treeViewScenes, data,DragDropEffects.Move);
                }
                e.Handled = true;
            }
        }

        private void _treeView_OnDragOver(object sender, DragEventArgs e)
        {
            // Outside edit mode, or for data without the scene format, the drop is shown as
            // refused.
            if ((ViewModel == null) 
                || (!ViewModel.InEditMode) 
                || (!e.Data.GetDataPresent("SceneViewModel")))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            var sceneViewModel = (SceneViewModel) e.Data.GetData("SceneViewModel");
            var targetScene = GetItemAtLocation(e.GetPosition(_treeViewScenes));
            if (targetScene == null || targetScene.IsNotAuthorizedForDivision)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // Putting a scene under one of its own descendants would make a cycle, so such targets
            // get no effect. Otherwise Effects is left as it came in.
            if (sceneViewModel.Descendants().FirstOrDefault(x => x.SceneId == targetScene.SceneId) != null)
            {
                e.Effects = DragDropEffects.None;
            }

            e.Handled = true;
        }

        private async void _treeView_OnDrop(object sender, DragEventArgs e)
        {
            if ((ViewModel == null) 
                || (!ViewModel.InEditMode) 
                || (!e.Data.GetDataPresent("SceneViewModel")))
            {
                e.Handled = true;
                return;
            }

            // Drop repeats the edit mode, format, hit target and descendant checks before handing
            // both scenes to SetNewParent.
            var sceneViewModel = (SceneViewModel)e.Data.GetData("SceneViewModel");
            var targetScene = GetItemAtLocation(e.GetPosition(_treeViewScenes));
            if (targetScene == null)
            {
                e.Handled = true;
                return;
            }

            if (sceneViewModel.Descendants().FirstOrDefault(x => x.SceneId == targetScene.SceneId) != null)
            {
                e.Handled = true;
                return;
            }

            e.Handled = true;
            await ViewModel.SetNewParent(sceneViewModel, targetScene);
        }

        #endregion

    }
}
