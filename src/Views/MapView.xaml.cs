/*
 * Hosts the map screen: it fits the selected floor-plan bitmap into the view, converts between
 * view and map pixel coordinates through the nested MapHelper, and pushes the resulting offset and
 * scale into the view model's ItemsRenderContext. Drag-over and drop handlers clamp the pointer to
 * the image. During a Move drag they reposition existing items live. On a Link drop they either
 * create a new map item or, for intrusion areas, switch to polyline drawing. Drawing state lives
 * in _newPolyline and _newPolylineElement: StartPolylineDrawing creates the shape, mouse clicks
 * and moves add and track points, and TerminatePolylineDrawing turns a polyline of at least two
 * points into a map item and resets the state. Edit mode changes from EditModeManager set the
 * cursor and end any drawing in progress.
 */
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Serilog;
using Ixdalin.MapView.Core.Desktop.Dialogs;
using System.Windows.Input;
using Ixdalin.MapView.Core.Desktop.Properties;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Constants;
using System.ComponentModel;
using System.Linq;
using Cursors = System.Windows.Input.Cursors;
using System.Runtime.CompilerServices;

namespace Ixdalin.MapView.Core.Desktop.Views
{
    /// <summary>
    /// Interaction logic for MapView.xaml
    /// </summary>
    public partial class MapView : INotifyPropertyChanged
    {
        /// <summary>
        /// Stroke thickness, in device-independent pixels, of a polyline while it is being drawn.
        /// </summary>
        private const int InitialStrokeWidth = 3;

        /// <summary>
        /// Stroke and fill for the polyline being drawn; both are resolved once in the constructor
        /// from theme resources.
        /// </summary>
        private readonly SolidColorBrush _polylineStrokeBrush;
        private readonly SolidColorBrush _polylineFillBrush;

        /// <summary>
        /// Shape of the area being drawn; it is non-null only between StartPolylineDrawing and
        /// TerminatePolylineDrawing, and its last point is a rubber-band point that follows the
        /// mouse.
        /// </summary>
        private Polyline _newPolyline;
        /// <summary>
        /// Map element the drawn polyline becomes when drawing ends; it is null when drawing was
        /// started by a click on the canvas, in which case no map item is created.
        /// </summary>
        private MapElement _newPolylineElement;
        private string _instructions;

        private static readonly ILogger _logger = Log.ForContext<MapView>();

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        public MapView()
        {
            InitializeComponent();
            // Theme resources are looked up with fallbacks, so the view still draws when the theme
            // keys are absent.
            _polylineStrokeBrush = this.GetValueFromRes<SolidColorBrush>("IxdalinLightBlue700Brush", Brushes.Blue);
            var polylineStrokeBrushColor = this.GetValueFromRes<Color>("IxdalinLightBlue500", Colors.Blue);
            // The fill reuses the RGB of the lighter color with alpha 32 of 255, so the area stays
            // translucent over the floor plan.
            _polylineFillBrush = new SolidColorBrush(Color.FromArgb(32, polylineStrokeBrushColor.R, polylineStrokeBrushColor.G, polylineStrokeBrushColor.B));

            // The EditModeManager subscription is tied to Loaded and Unloaded, so a view removed
            // from the tree stops reacting to mode changes.
            Loaded += OnMapViewLoaded;
            Unloaded += OnMapViewUnloaded;
        }

        /// <summary>
        /// Null until a MapViewModel is set as DataContext; the handlers below either check it or
        /// rely on it being set.
        /// </summary>
        private MapViewModel ViewModel => this.DataContext as MapViewModel;

        /// <summary>
        /// Gets whether or not map is in polygon drawing mode.
        /// </summary>
        public bool InPolygonDrawingMode => EditModeManager.EditMode == EditMode.EditDrawPolyLine;

        /// <summary>
        /// Gets instructions; or sets empty instructions if none.
        /// </summary>
        public string Instructions
        {
            get => _instructions;
            set
            {
                _instructions = value;
                // IsInstructionsVisible is derived from Instructions, so its change is raised here
                // as well for bindings.
                NotifyPropertyChanged(nameof(Instructions));
                NotifyPropertyChanged(nameof(IsInstructionsVisible));
            }
        }
        
        /// <summary>
        /// Returns true if the user should be shown instructions for a user action. False if no instructions are displayed. Can be used
        /// to bind to a control's Visibility property.
        /// </summary>
        public bool IsInstructionsVisible => !string.IsNullOrEmpty(Instructions);

        /// <summary>
        /// Recomputes how map items are placed over the image: the image is centered in
        /// _itemsContainerAreas, so the offset is half the leftover space on each axis, and the
        /// scale is the uniform fit scale from MapHelper.
        /// </summary>
        private void UpdateMapItemsPos()
        {
            if (ViewModel?.SelectedImage == null)
            {
                return;
            }

            if (ViewModel.ItemsRenderContext == null)
            {
                return;
            }

            // Forces a layout pass so that ActualWidth and ActualHeight of the image and container
            // reflect the current size before they are read.
            this.UpdateLayout();

            var mapHelper = new MapHelper(ViewModel.SelectedImage);
            mapHelper.UpdateScale(_image);
            // Example: a container 1000 wide and an image 800 wide give an X offset of 100.
            double itemsOffsetX = (_itemsContainerAreas.ActualWidth - _image.ActualWidth) / 2.0;
            double itemsOffsetY = (_itemsContainerAreas.ActualHeight - _image.ActualHeight) / 2.0;
            ViewModel.ItemsRenderContext.Offset = new Tuple<double, double>(itemsOffsetX, itemsOffsetY);
            ViewModel.ItemsRenderContext.Scale = mapHelper.Scale;
            // Items also receive the bitmap's size in pixels, which is the unit of map
            // coordinates.
            ViewModel.ItemsRenderContext.MapSizePixel = new Size(ViewModel.SelectedImage.PixelWidth, ViewModel.SelectedImage.PixelHeight);
        }

        /// <summary>
        /// Clamps a position in image coordinates so the element's icon, centered on the point,
        /// stays fully inside the image; elements not yet in MapItems have no icon size and are
        /// left unclamped.
        /// </summary>
        private void LimitToBoundaries(Image image, MapElement mapElement, ref Point posOnImage)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            if (mapElement == null)
            {
                throw new ArgumentNullException(nameof(mapElement));
            }

            var mapItem = ViewModel.MapItems.FirstOrDefault(item => item.MapElement.Id == mapElement.Id);
            if(mapItem == null)
            {
                return;
            }

            var iconWidth = mapItem.IconWidth;
            var iconHeight = mapItem.IconHeight;

            // Example: an image 800 wide and an icon 32 wide keep X within 16..784; since Max is
            // applied last, an image narrower than the icon yields half the icon width.
            var x1 = Math.Min(posOnImage.X, image.ActualWidth - iconWidth / 2);
            var y1 = Math.Min(posOnImage.Y, image.ActualHeight - iconHeight / 2);
            x1 = Math.Max(x1, iconWidth / 2);
            y1 = Math.Max(y1, iconHeight / 2);
            posOnImage = new Point(x1, y1);
        }

        /// <summary>
        /// Clamps a point to the image rectangle from 0,0 to its actual size; used for polyline
        /// points, which have no icon extent.
        /// </summary>
        private static void LimitToBoundaries(Image image, ref Point posOnImage)
        {
            if (image == null)
            {
                throw new ArgumentNullException(nameof(image));
            }

            var x1 = Math.Min(posOnImage.X, image.ActualWidth);
            var y1 = Math.Min(posOnImage.Y, image.ActualHeight);
            x1 = Math.Max(x1, 0);
            y1 = Math.Max(y1, 0);
            posOnImage = new Point(x1, y1);
        }

        #region INotifyPropertyChanged
        protected void NotifyPropertyChanged(String info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        #region Events
        private void OnMapViewLoaded(object sender, RoutedEventArgs e)
        {
            EditModeManager.EditModeChanged += EditModeManager_EditModeChanged;
        }

        private void OnMapViewUnloaded(object sender, RoutedEventArgs e)
        {
            EditModeManager.EditModeChanged -= EditModeManager_EditModeChanged;
        }

        /// <summary>
        /// Runs on every edit-mode change: the cross cursor marks drawing mode, returning to select
        /// mode ends any drawing in progress, and bindings on InPolygonDrawingMode are refreshed.
        /// </summary>
        private void EditModeManager_EditModeChanged(EditMode editMode)
        {
            Cursor = editMode == EditMode.EditDrawPolyLine ? Cursors.Cross : Cursors.Arrow;

            if (editMode == EditMode.EditSelect)
            {
                TerminatePolylineDrawing();
            }

            NotifyPropertyChanged(nameof(InPolygonDrawingMode));
        }

        private void _gridLayers_DragEnter(object sender, DragEventArgs e)
        {
            // Drags that carry a MapElement are left to DragOver and Drop; any other data is
            // refused with no effect.
            if (e.Data.GetDataPresent("MapElement"))
            {
                var mapElement = (MapElement)e.Data.GetData("MapElement");
                return;
            }

            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Runs repeatedly during a drag; for a Move it repositions the existing item live, so the
        /// item follows the pointer before the drop.
        /// </summary>
        private void _gridLayers_OnDragOver(object sender, DragEventArgs e)
        {
            // Dropping from outside is only allowed in edit mode
            if (ViewModel == null || !ViewModel.InEditMode || ViewModel.SelectedImage == null)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // Check presence of data format
            if (!e.Data.GetDataPresent("MapElement"))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // Update size
            var mapHelper = new MapHelper(ViewModel.SelectedImage);
            mapHelper.UpdateScale(_image);

            // Retrieve data
            var mapElement = (MapElement)e.Data.GetData("MapElement");
            if (mapElement == null)
            {
                throw new InvalidOperationException("No map element in drag event data");
            }

            // Elements of the Time category cannot be placed on the map.
            if (mapElement.Category == Core.SceneNodes.SceneNodeCategory.Time)
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            var pos = new Point(e.GetPosition(_image).X, e.GetPosition(_image).Y);

            // Compensate relative move
            if (e.Data.GetDataPresent("DIFF_VECTOR"))
            {
                // When DIFF_VECTOR is present, it is subtracted from the pointer position so the
                // item keeps its offset from the pointer at drag start instead of jumping to the
                // pointer.
                var diff = (Vector) e.Data.GetData("DIFF_VECTOR");
                pos -= diff;
            }

            // Limit to boundaries
            // Clamping happens in image coordinates, after the offset and before conversion, so
            // the resulting map position stays within the bitmap.
            LimitToBoundaries(_image, mapElement, ref pos);

            // To map coordinates
            var posOnMap = mapHelper.ToMap(pos);

            // Handle drag actions
            switch (e.Effects)
            {
                case DragDropEffects.Move:
                    // A Move drag only works on elements already on the map, whose Tag holds the
                    // MapItemViewModel set by CreateMapItemViewModel.
                    if (mapElement.Tag is MapItemViewModel mapItemViewModel)
                    {
                        mapItemViewModel.PositionOnMap = posOnMap;
                    }
                    else
                    {
                        throw new InvalidOperationException("No view model set on map element");
                    }

                    break;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Completes a drag: a Link drop places a new item at the clamped pointer position, while a
        /// Move drop needs no work because DragOver already moved the item.
        /// </summary>
        private async void _gridLayers_Drop(object sender, DragEventArgs e)
        {
            // Dropping from outside is only allowed in edit mode
            if (ViewModel == null || !ViewModel.InEditMode || ViewModel.SelectedImage == null)
            {
                return;
            }

            // Check presence of data format
            if (!e.Data.GetDataPresent("MapElement"))
            {
                return;
            }

            // Turns on the devices layer so the newly placed item is visible.
            ViewModel.LayerDevicesVisible = true;

            // Update size
            var mapHelper = new MapHelper(ViewModel.SelectedImage);
            mapHelper.UpdateScale(_image);

            // Retrieve data
            var mapElement = (MapElement)e.Data.GetData("MapElement");
            if (mapElement == null)
            {
                throw new InvalidOperationException("No map element in drag event data");
            }

            // Limit dragged devices to map limits
            var pos = new Point(e.GetPosition(_image).X, e.GetPosition(_image).Y);
            LimitToBoundaries(_image, mapElement, ref pos);

            // To map coordinates
            var posOnMap = mapHelper.ToMap(pos);

            // Handle drop actions
            switch (e.Effects)
            {
                // Duplicates are found by comparing Id against every item in MapItems; because the
                // conditions are joined with AND, the check applies only to elements that are
                // neither link kinds nor intrusion areas.
                case DragDropEffects.Link:
                    // throw alert when device family is of externallink or link or when devices is already on map except for intrusion areas
                    if (!mapElement.Id.StartsWith(SceneNodeConstants.SymbolLinkId)
                        && !mapElement.Id.StartsWith(SceneNodeConstants.PolygonLinkId)
                        && mapElement.DeviceFamily != DeviceFamilyContants.IntrusionArea
                        && ViewModel.MapItems.Any(x => x.MapElement.Id == mapElement.Id))
                    {
                        await MessageBoxes.DoInfoAsync(Properties.Resources.MsgDeviceIsAlreadyOnMap);
                        break;
                    }

                    // Special handling for IA (polyline drawing isn't drop event related)
                    if (mapElement.DeviceFamily == DeviceFamilyContants.IntrusionArea)
                    {
                        // Super early enable
                        EditModeManager.EditMode = EditMode.EditDrawPolyLine;

                        // Start
                        StartPolylineDrawing(pos, mapElement);
                        break;
                    }

                    // The new item gets the converted map position, is marked selected, and is
                    // then handed to the view model, which adds it to the map.
                    var mapItemViewModel = await CreateMapItemViewModel(posOnMap, mapElement);
                    mapItemViewModel.IsSelected = true;
                    await ViewModel.AddMapItemAsync(mapItemViewModel);
                    break;
                case DragDropEffects.Move:
                    break;
            }
        }

        /// <summary>
        /// Create a map item view model from a map element.
        /// </summary>
        /// <remarks>
        /// Also assign itself to map Element as a Tag.
        /// </remarks>
        private async Task<MapItemViewModel> CreateMapItemViewModel(Point posMap, MapElement mapElement)
        {
            // The factory builds the view model at the given map position using the shared render
            // context, so the new item is laid out like existing ones.
            var mapItemViewModel = await ViewModel.Factory.CreateAsync(mapElement, ViewModel.ItemsRenderContext, posMap, true, true);

            // DragOver uses this Tag back-reference to find the view model during a later Move
            // drag.
            mapElement.Tag = mapItemViewModel;

            return mapItemViewModel;
        }

        /// <summary>
        /// Any resize of the layer grid changes the fit scale and the centering offset, so item
        /// placement is recomputed.
        /// </summary>
        private void _gridLayers_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMapItemsPos();
        }

        /// <summary>
        /// Subscribes to the view model present at load time, so a change of SelectedImage
        /// re-places items for the new bitmap's size.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChangedEventHandler);
            }
        }

        private void ViewModel_PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedImage")
            {
                UpdateMapItemsPos();
            }
        }

        private void _canvas_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                // Winforms may steal away focus; so terminate polygon drawing when become invisible
                TerminatePolylineDrawing();
            }
        }

        /// <summary>
        /// Handles clicks only in drawing mode: a click with no polyline starts one, a left click
        /// adds a point, a left double click finishes, and any other button finishes as well.
        /// </summary>
        private void _canvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!InPolygonDrawingMode)
            {
                // Early return when not in polygon mode
                return;
            }

            // Update size
            var mapHelper = new MapHelper(ViewModel.SelectedImage);
            mapHelper.UpdateScale(_image);

            // Get position in view
            var posOnImage = new Point(e.GetPosition(_image).X, e.GetPosition(_image).Y);

            // Continue drawing
            if (_newPolyline != null)
            {
                if (e.ChangedButton == MouseButton.Left)        // left button: draw point or finish
                {
                    // finish drawing
                    if (e.ClickCount == 2)
                    {
                        TerminatePolylineDrawing();
                        return;
                    }

                    // New point out of bound ignored
                    if (posOnImage.X < 0 || posOnImage.Y < 0 || posOnImage.X > _canvas.Width || posOnImage.Y > _canvas.Height)
                    {
                        e.Handled = true;
                        return;
                    }

                    AddPolylinePoint(posOnImage);
                }
                else                                            // any other button: terminate
                {
                    TerminatePolylineDrawing();
                }
            }
            else
            {
                // No map element is passed here, so the polyline is drawn but no map item is
                // created when drawing ends.
                StartPolylineDrawing(posOnImage);
            }
        }

        /// <summary>
        /// While drawing, the rubber-band point follows the mouse, clamped to the image so the
        /// preview never leaves the floor plan.
        /// </summary>
        private void _canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (InPolygonDrawingMode && _newPolyline != null)
            {
                // new point
                var posOnImage = new Point(e.GetPosition(_image).X, e.GetPosition(_image).Y);
                LimitToBoundaries(_image, ref posOnImage);
                UpdatePolylineLastPoint(posOnImage);
            }
        }
        #endregion

        #region Polyline drawing
        /// <summary>
        /// Start drawing a polyline
        /// </summary>
        private async void StartPolylineDrawing(Point startPoint, MapElement mapElement = null)
        {
            if (_newPolyline != null)
            {
                _logger.Warning("Already in drawing mode, recreating Polyline");
            }

            // The polyline is created only after the info dialog closes; the dialog is skipped
            // once the user has chosen not to see it again.
            if (!DrawPolygonInfoDialog.DoNotShowMessageAgain)
            {
                var view = new DrawPolygonInfoDialog();

                //show the dialog
                await DialogHost.Show(view, MapViewerConstants.MainWindowDialogHost);
            }

            // Show IAs
            ViewModel.LayerIntrusionAreasVisible = true;

            // Start
            _newPolyline = new Polyline
            {
                Stroke = _polylineStrokeBrush,
                StrokeThickness = InitialStrokeWidth,
                Fill = _polylineFillBrush,
                FillRule = FillRule.EvenOdd
            };

            // Keep map element
            _newPolylineElement = mapElement;

            //avoid "half-pixel offset" antialiasing, since polylines are lines and not rectangles
            _newPolyline.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Unspecified);

            // The polyline is added to the canvas so it renders, and the canvas captures the mouse
            // so moves and clicks keep arriving outside it; a failed capture is only logged.
            _canvas.Children.Add(_newPolyline);
            if (!_canvas.CaptureMouse())
            {
                _logger.Warning("CaptureMouse failed");
            }

            // Show instructions for the start point
            Instructions = Properties.Resources.Instructions_SetStartPoint;

            // Clear selection
            SelectionManager.SelectedObject = null;
        }

        /// <summary>
        /// The first click stores the point twice, one fixed point and one rubber-band point that
        /// MouseMove updates; each later click appends another copy, which fixes the current point
        /// and starts a new rubber-band point.
        /// </summary>
        private void AddPolylinePoint(Point newPoint)
        {
            if (_newPolyline == null || EditModeManager.EditMode != EditMode.EditDrawPolyLine)
            {
                throw new InvalidOperationException("Not in drawing mode");
            }

            // Example: a click at A gives [A, A], a move to m gives [A, m], and a click at B gives
            // [A, B, B].
            if (_newPolyline.Points.Count == 0)
            {
                _newPolyline.Points.Add(newPoint);
                // Special placing for first point
                Instructions = Properties.Resources.Instructions_SetNextPoint;
            }

            // Duplicate last one (and used for next mouse move)
            _newPolyline.Points.Add(newPoint);
        }

        /// <summary>
        /// Replaces the rubber-band point; until the first point is placed the list is empty and
        /// moves are ignored.
        /// </summary>
        private void UpdatePolylineLastPoint(Point newPoint)
        {
            if ((!InPolygonDrawingMode) || (_newPolyline == null))
            {
                throw new InvalidOperationException("Not in drawing mode");
            }

            if (_newPolyline.Points.Count == 0)
            {
                // ignore
                return;
            }

            _newPolyline.Points[_newPolyline.Points.Count - 1] = newPoint;
        }

        /// <summary>
        /// Ends drawing while a polyline exists in drawing or select mode: it drops the rubber-band
        /// point, creates a polyline map item when at least two fixed points remain and a map
        /// element is attached, and then clears the shape and state.
        /// </summary>
        private async void TerminatePolylineDrawing()
        {
            // The drawing ends also when the mode was switched to EditSelect elsewhere. The field
            // is cleared before the switch below, so a re-entry through
            // EditModeManager_EditModeChanged returns here and repeated calls are harmless.
            var newPolyline = _newPolyline;
            if (newPolyline == null || EditModeManager.EditMode == EditMode.NoEdit)
            {
                return;
            }

            _newPolyline = null;

            // Early switch
            EditModeManager.EditMode = EditMode.EditSelect;

            // Releases the mouse capture taken in StartPolylineDrawing.
            _canvas.ReleaseMouseCapture();
            if (newPolyline.Points.Count > 0)
            {
                newPolyline.Points.RemoveAt(newPolyline.Points.Count - 1);
            }

            // Example: a click at A and a double click at B leave [A, B, B]; removing the last
            // point leaves [A, B], which is enough for an item, while a single click leaves [A]
            // and nothing is created.
            if (newPolyline.Points.Count >= 2 && _newPolylineElement != null)
            {
                // The position argument is default because a polyline item is described by its
                // points rather than by one position.
                var mapItemViewModel = await CreateMapItemViewModel(default, _newPolylineElement);

                var polylineViewModel = mapItemViewModel as PolyLineMapItemViewModel;
                if (polylineViewModel == null)
                {
                    throw new InvalidOperationException();
                }

                // View points are converted to map pixels before the item stores them.
                polylineViewModel.PointsOnMap = ToMapPoints(newPolyline.Points);
                mapItemViewModel.IsSelected = true;
                await ViewModel.AddMapItemAsync(mapItemViewModel);
            }

            _canvas.Children.Remove(newPolyline);
            _newPolylineElement = null;
            Instructions = string.Empty;
        }

        /// <summary>
        /// Converts canvas points to map pixels by dividing by the render context's scale and
        /// rounding with Math.Round's default to-even rule; for example, with Scale 0.4 the point
        /// (100, 50) becomes (250, 125).
        /// </summary>
        private PointCollection ToMapPoints(PointCollection pcView)
        {
            if (ViewModel == null || ViewModel.ItemsRenderContext == null)
            {
                throw new InvalidOperationException("No render context set");
            }

            var res = new PointCollection();
            foreach (var pView in pcView)
            {
                res.Add(new Point(Math.Round(pView.X / ViewModel.ItemsRenderContext.Scale), Math.Round(pView.Y / ViewModel.ItemsRenderContext.Scale)));
            }

            return res;
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Converts between view coordinates and the bitmap's pixel coordinates with one uniform
        /// scale that fits the whole bitmap into an element; UpdateScale must be called before
        /// ToView or ToMap.
        /// </summary>
        class MapHelper
        {
            private readonly int _imageWidth;
            private readonly int _imageHeight;

            public double Scale { get; private set; }

            /// <summary>
            /// Only the bitmap's pixel size is kept; a null bitmap is rejected.
            /// </summary>
            public MapHelper(BitmapImage image)
            {
                if (image == null)
                {
                    throw new ArgumentNullException(nameof(image));
                }

                _imageWidth = image.PixelWidth;
                _imageHeight = image.PixelHeight;
            }

            public void UpdateScale(FrameworkElement fe)
            {
                UpdateScale(fe.ActualWidth, fe.ActualHeight);
            }

            public Point ToView(Point ptMap)
            {
                return new Point(ptMap.X * Scale, ptMap.Y * Scale);
            }

            public Point ToMap(Point ptView)
            {
                return new Point(ptView.X / Scale, ptView.Y / Scale);
            }

            /// <summary>
            /// Picks the smaller of the two axis ratios so the bitmap fits in both directions; for
            /// example, a 2000x1000 bitmap in an 800x600 view gives ratios 0.4 and 0.6, so Scale is
            /// 0.4, and ToMap turns view point (400, 200) into map point (1000, 500).
            /// </summary>
            private void UpdateScale(double viewWidth, double viewHeight)
            {
                // Scale image
                if (viewWidth / _imageWidth > viewHeight / _imageHeight)
                {
                    Scale = viewHeight / _imageHeight;
                }
                else
                {
                    Scale = viewWidth / _imageWidth;
                }
            }
        }
        #endregion
    }
}
