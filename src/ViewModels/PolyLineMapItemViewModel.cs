/*
 * Backs a polyline map item. It keeps the outline's vertices in unscaled map coordinates and
 * projects them through the shared render context's scale for drawing. It also derives a bounding
 * box and stroke, fill and label brushes from edit, alarm and visual state. Change notifications
 * fan out so that dependent values refresh: a points change raises the four bounds, an alarm
 * change raises both brushes, and every render context change republishes scale and geometry.
 * GetProperties and SetProperties round-trip the item through a string dictionary, storing
 * vertices as invariant-culture "x,y" pairs joined by "|". The property grid edits title, title
 * alignment, stroke thickness and opacity, with choices taken from the ItemsSource classes named
 * in the attributes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Policies;
using Serilog;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Ixdalin.MapView.Core.Desktop.ViewModels;

public class PolyLineMapItemViewModel : MapItemViewModel
{
    /// <summary>
    /// These are the fallbacks used by the constructor and by SetProperties when a stored value
    /// cannot be parsed; an opacity of 0.2 gives a fill alpha of 51.
    /// </summary>
    private const int DefaultStrokeThickness = 3;
    private const double DefaultOpacity = 0.2;
    private static readonly ILogger _logger;
    private static readonly Color _polylineStrokeColor;
    private static readonly Color _polylineDefaultFillColor;
    /// <summary>
    /// Vertices in unscaled map coordinates; the scaled copy exposed by Points is rebuilt from this
    /// collection on every read.
    /// </summary>
    private PointCollection _pointsOnMap;
    private string _referencedAreaId;
    private int _strokeThickness;
    private double _opacity;
    private HorizontalAlignment _titleAlignment;

    /// <summary>
    /// Builds a new collection on each read by multiplying each map vertex by the render scale and
    /// rounding, e.g. (10.4, 20) at scale 1.5 becomes (16, 30). Changes made to the returned
    /// collection are not written back to PointsOnMap.
    /// </summary>
    public PointCollection Points
    {
        get
        {
            var retVal = new PointCollection();
            foreach (var pt in PointsOnMap)
            {
                var newPt = new Point(Math.Round(pt.X * _renderContext.Scale), Math.Round(pt.Y * _renderContext.Scale));
                retVal.Add(newPt);
            }
            return retVal;
        }
    }

    public PointCollection PointsOnMap
    {
        get { return _pointsOnMap; }
        set
        {
            // Skips the update when the new sequence equals the current one element by element, so
            // reassigning identical points raises no notifications; if either side is null the
            // assignment goes through.
            if (_pointsOnMap != null && value != null && _pointsOnMap.SequenceEqual(value))
            {
                return;
            }

            SetProperty(ref _pointsOnMap, value);
            // Points is derived from this collection, and raising it also makes OnPropertyChanged
            // raise the four PL_ bounds.
            this.OnPropertyChanged("Points");
        }
    }

    [ItemsSource(typeof(IntrusionAreasItemsSource))]
    public string ReferencedAreaId
    {
        get { return _referencedAreaId; }
        set
        {
            // Blank or whitespace ids become null, so "no referenced area" has a single
            // representation in GetProperties.
            if (string.IsNullOrWhiteSpace(value))
            {
                value = null;
            }

            SetProperty(ref _referencedAreaId, value);
        }
    }

    [ItemsSource(typeof(StrokeThicknessItemsSource))]
    public int StrokeThickness
    {
        get { return _strokeThickness; }
        // Clamped to 0..10, the same range StrokeThicknessItemsSource offers: 15 is stored as 10
        // and -2 as 0.
        set { SetProperty(ref _strokeThickness, Math.Max(Math.Min(value, 10), 0)); }
    }

    [ItemsSource(typeof(OpacityItemsSource))]
    public double Opacity
    {
        get { return _opacity; }
        set
        {
            // Values above 1 are stored as 1. FillBrush reads this value, so its notification is
            // raised by hand; StrokeBrush uses full alpha and does not depend on opacity.
            SetProperty(ref _opacity, Math.Min(value, 1));
            this.OnPropertyChanged("FillBrush");
        }
    }

    public Brush StrokeBrush
    {
        get
        {
            // Reuses the RGB that FillBrush picked, so the outline follows the same edit, alarm
            // and visual color choice, but forces full alpha so that opacity only thins the fill.
            var color = FillBrush is SolidColorBrush solidColorBrush ? solidColorBrush.Color : _polylineDefaultFillColor;
            return new SolidColorBrush(Color.FromArgb(0xff, color.R, color.G, color.B));
        }
    }

    public Brush FillBrush
    {
        get
        {
            // Color precedence: edit mode uses the default color; otherwise an active alarm uses a
            // fixed red, then a non-transparent visual background color, else the default.
            var color = _polylineDefaultFillColor;
            if (!InEditMode)
            {
                if (InAlarmProcessing)
                {
                    color = Color.FromRgb(0xea, 0x00, 0x16);
                }
                else if (MapElement.Visual != null && MapElement.Visual.BackgroundColor != Colors.Transparent)
                {
                    color = MapElement.Visual.BackgroundColor;
                }
            }

            // Opacity becomes the alpha byte by truncation, e.g. 0.2 gives 51 and 1 gives 255.
            return new SolidColorBrush(Color.FromArgb((byte)(255 * Opacity), color.R, color.G, color.B));
        }
    }

    public Brush LabelBrush
    {
        get
        {
            // Unlike FillBrush, this ignores edit mode and alarm state and is always opaque, so
            // the label keeps the item's configured color.
            var color = _polylineDefaultFillColor;
            if (MapElement.Visual != null && MapElement.Visual.BackgroundColor != Colors.Transparent)
            {
                color = MapElement.Visual.BackgroundColor;
            }

            return new SolidColorBrush(Color.FromArgb(0xff, color.R, color.G, color.B));
        }
    }

    [ItemsSource(typeof(HorizontalAlignmentItemsSource))]
    public HorizontalAlignment TitleAlignment
    {
        get => _titleAlignment;
        set => SetProperty(ref _titleAlignment, value);
    }

    /// <summary>
    /// RenderContextPropertyChanged raises this whenever the shared context changes.
    /// </summary>
    public double Scalefactor
    {
        get { return _renderContext.Scale; }
    }

    /// <summary>
    /// The PL_ values form the axis-aligned bounding box of the scaled Points, e.g. vertices
    /// (16,30), (40,10), (25,50) give left 16, top 10, width 24, height 40. Each read rebuilds
    /// Points, and Min and Max need at least one vertex.
    /// </summary>
    public double PL_Left
    {
        get { return Points.ToList().Min(p => p.X); }
    }

    public double PL_Top
    {
        get { return Points.ToList().Min(p => p.Y); }
    }

    public double PL_Width
    {
        get
        {
            var x = Points.ToList().Select(p => p.X);
            return x.Max() - x.Min();
        }
    }

    public double PL_Height
    {
        get
        {
            var y = Points.ToList().Select(p => p.Y);
            return y.Max() - y.Min();
        }
    }

    public override string ToolTipMapItem => MapElement.Visual?.Tooltip;

    static PolyLineMapItemViewModel() 
    {
        // Resolved once, on first use of the class, from the running WPF application's resources;
        // both keys must exist and hold Color values for the casts to succeed.
        _logger = Log.ForContext<MapItemViewModel>();
        _polylineStrokeColor = (Color)System.Windows.Application.Current.TryFindResource("IxdalinLightBlue700");
        _polylineDefaultFillColor = (Color)System.Windows.Application.Current.TryFindResource("IxdalinLightBlue500");
    }

    public PolyLineMapItemViewModel(
        ISceneNodeVisualRepository repository,
        IMapViewPolicy policy,
        MapRenderContext renderContext,
        MapElement mapElement)
        : base(repository, policy, renderContext, mapElement)
    {
        // Starts with no vertices, the default stroke and opacity, and the title on the left.
        _pointsOnMap = new PointCollection();
        _strokeThickness = DefaultStrokeThickness;
        _opacity = DefaultOpacity;
        _titleAlignment = HorizontalAlignment.Left;
        _titleEdge = Edge.Left;

        // Every render context change, such as a new scale, republishes all scale-dependent
        // properties through RenderContextPropertyChanged.
        _renderContext.PropertyChanged += RenderContextPropertyChanged;
    }

    protected override PropertyDefinitionCollection CreatePropertyDefinitions()
    {
        string categoryName = Resources.PropertiesCategoryGeneral;
        // Post-increment numbers the four general entries 1 to 4 in the order listed.
        int displayOrderGeneral = 1;
        return new PropertyDefinitionCollection
        {
            new PropertyDefinition
            {
                TargetProperties = new List<string> { "Title" },
                Category = categoryName,
                DisplayName = Resources.Property_Title,
                DisplayOrder = displayOrderGeneral++
            },
            new PropertyDefinition
            {
                TargetProperties = new List<string> { "TitleAlignment" },
                Category = categoryName,
                DisplayName = Resources.Property_TitleAlignment,
                DisplayOrder = displayOrderGeneral++
            },
            new PropertyDefinition
            {
                TargetProperties = new List<string> { "StrokeThickness" },
                Category = categoryName,
                DisplayName = Resources.Property_StrokeThickness,
                DisplayOrder = displayOrderGeneral++
            },
            new PropertyDefinition
            {
                TargetProperties = new List<string> { "Opacity" },
                Category = categoryName,
                DisplayName = Resources.Property_Opacity,
                DisplayOrder = displayOrderGeneral++
            }
        };
    }

    public override IDictionary<string, string> GetProperties()
    {
        var result = base.GetProperties();

        // Stores the unscaled PointsOnMap, not the scaled Points, so saved geometry does not
        // depend on the current render scale; two vertices serialize as "10,20|30,40". Add throws
        // if the base dictionary already holds one of these keys.
        result.Add(nameof(Points), PointsToString(PointsOnMap));
        result.Add(nameof(ReferencedAreaId), ReferencedAreaId);
        // Invariant culture keeps the stored numbers readable by the invariant parsing in
        // SetProperties on any locale.
        result.Add(nameof(StrokeThickness), StrokeThickness.ToString(CultureInfo.InvariantCulture));
        result.Add(nameof(Opacity), Opacity.ToString(CultureInfo.InvariantCulture));
        result.Add(nameof(TitleAlignment), TitleAlignment.ToString());
        return result;
    }

    public override void SetProperties(IDictionary<string, string> properties)
    {
        if (properties == null)
        {
            throw new ArgumentNullException("properties");
        }

        // Base properties are applied first. Each key below is optional, and a missing key leaves
        // the current value in place.
        base.SetProperties(properties);

        if (properties.ContainsKey(nameof(Points)))
        {
            // Goes through the PointsOnMap setter, so an unchanged vertex list raises nothing.
            PointsOnMap = new PointCollection(PointsFromString(properties[nameof(Points)]));
        }

        if (properties.ContainsKey(nameof(ReferencedAreaId)))
        {
            ReferencedAreaId = properties[nameof(ReferencedAreaId)];
        }

        if (properties.ContainsKey(nameof(StrokeThickness)))
        {
            var strokeThicknessValue = properties[nameof(StrokeThickness)];
            try
            {
                // Parsed values still pass through the setter's 0..10 clamp; text that does not
                // parse, e.g. "abc", is logged and replaced by the default 3.
                StrokeThickness = int.Parse(strokeThicknessValue, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, $"Could not interpret property '{strokeThicknessValue}'");
                StrokeThickness = DefaultStrokeThickness;
            }
        }

        if (properties.ContainsKey(nameof(Opacity)))
        {
            var opacityValue = properties[nameof(Opacity)];
            try
            {
                // Parsed values still pass through the setter's cap at 1; text that does not parse
                // is logged and replaced by the default 0.2.
                Opacity = double.Parse(opacityValue, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, $"Could not interpret property '{opacityValue}'");
                Opacity = DefaultOpacity;
            }
        }

        if (properties.ContainsKey(nameof(TitleAlignment)))
        {
            var titleAlignmentSer = properties[nameof(TitleAlignment)];
            try
            {
                // Enum.Parse here is case-sensitive and also accepts numeric strings; anything it
                // rejects is logged and falls back to Left.
                TitleAlignment = (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), titleAlignmentSer);
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, $"Could not interpret property '{titleAlignmentSer}'");
                TitleAlignment = HorizontalAlignment.Left;
            }
        }

    }

    // Must be called from UI thread
    public override async Task UpdateContextMenu()
    {
        // Clears the menu before the short delay and the base update, so nothing stale is shown
        // while they run.
        MenuItems = new List<MenuItem>();
        await Task.Delay(50);

        await base.UpdateContextMenu();

        // add custom items
        var menuItems = new List<MenuItem>();
        // Sentinel meaning no command has been seen yet, so no separator is inserted before the
        // first group.
        var lastgroup = "initial";
        foreach (var c in MapElement.Commands)
        {
            // A null entry acts as a separator whenever the group changes, e.g. groups A, A, B
            // produce A1, A2, separator, B1.
            if (lastgroup != "initial" && c.Group != lastgroup)
            {
                menuItems.Add(null);
            }

            // The tooltip joins Description and ReasonText with one space. CanExecute is passed as
            // the item's enabled flag, while the relay command itself can always execute.
            var item = new MenuItem(c.Name, c.CanExecute, c.Description + " " + c.ReasonText)
            {
                // careful, async voidish
                Command = new RelayCommand(async () => await ExecuteCommand(MapElement, c), () => true)
            };
            menuItems.Add(item);
            lastgroup = c.Group;
        }

        // Navigate
        if (menuItems.Count > 0)
        {
            // Separates the command groups from the navigation entries only when there were
            // commands.
            menuItems.Add(null);
        }

        var itemNavToDevice = new MenuItem(Resources.ContextMenu_NavigateToDevice, true, "")
        {
            Command = new RelayAsyncCommand(NavigateToDevice)
        };
        menuItems.Add(itemNavToDevice);

        // This is always true here because the device entry was just added, so a separator always
        // comes before the area entry.
        if (menuItems.Count > 0)
        {
            menuItems.Add(null);
        }

        var itemNavToAreaInList = new MenuItem(Resources.ContextMenu_NavigateToAreaInAreaList, true, "")
        {
            Command = new RelayAsyncCommand(NavigateToAreaInList)
        };
        menuItems.Add(itemNavToAreaInList);

        // Replaces the menu in one assignment with the list built here.
        MenuItems = menuItems;
    }


    protected override void UpdateVisual()
    {
        // After the base refresh, raises the values derived from the visual so that bindings
        // re-read thickness and colors.
        base.UpdateVisual();

        this.OnPropertyChanged(nameof(StrokeThickness));
        this.OnPropertyChanged(nameof(StrokeBrush));
        this.OnPropertyChanged(nameof(FillBrush));
        this.OnPropertyChanged(nameof(LabelBrush));
    }

    internal void UpdatePoint(int idx, Point point)
    {
        // Inverse of Points: divides the render position by the scale and rounds, e.g. (16, 30) at
        // scale 1.5 is stored as (11, 20). The collection is changed in place, so both
        // notifications are raised by hand; idx must be a valid vertex index.
        Point correctedPoint = new Point(Math.Round(point.X / _renderContext.Scale), Math.Round(point.Y / _renderContext.Scale));

        _pointsOnMap[idx] = correctedPoint;
        OnPropertyChanged(nameof(PointsOnMap));
        OnPropertyChanged(nameof(Points));
    }

    internal void TriggerUpdate()
    {
        // Flipping twice leaves IsTitleVisible as it started, so any effect comes only from what
        // its setter does on each change.
        IsTitleVisible = !IsTitleVisible;
        IsTitleVisible = !IsTitleVisible;
    }

    private Task NavigateToDevice()
    {
        return SceneListViewModel.Instance.Mediator.SelectSceneNodeInHierarchyAsync(MapElement.Id);
    }

    private async Task NavigateToAreaInList()
    {
        await SceneListViewModel.Instance.Mediator.NavigateToIntrusionAreaInAlarmListAsync(MapElement.Id);
    }

    /// <summary>
    /// Invariant formatting gives "x,y" per vertex, joined by "|" to match the split in
    /// PointsFromString.
    /// </summary>
    private static string PointsToString(IEnumerable<Point> points)
    {
        return string.Join("|", points.Select(p => p.ToString(CultureInfo.InvariantCulture)));
    }
    private static List<Point> PointsFromString(string points)
    {
        // Null or empty text yields an empty vertex list; otherwise each "|"-separated part must
        // be a point string that Point.Parse accepts.
        if (string.IsNullOrEmpty(points))
        {
            return new List<Point>();
        }

        var parts = points.Split('|');
        return new List<Point>(parts.Select(s => Point.Parse(s)));
    }

    private void RenderContextPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        // A render context change can alter the scale, so the scale and every value derived from
        // the scaled vertices are republished.
        OnPropertyChanged("Scalefactor");
        OnPropertyChanged("Points");
        OnPropertyChanged("PL_Left");
        OnPropertyChanged("PL_Top");
        OnPropertyChanged("PL_Width");
        OnPropertyChanged("PL_Height");
    }

    protected override void OnPropertyChanged(string propertyName = null)
    {
        base.OnPropertyChanged(propertyName);
        // The base notification goes out first, then the dependents: the bounds depend on Points,
        // and both brushes depend on the alarm state.
        if (propertyName == "Points")
        {
            this.OnPropertyChanged("PL_Left");
            this.OnPropertyChanged("PL_Top");
            this.OnPropertyChanged("PL_Width");
            this.OnPropertyChanged("PL_Height");
        }

        if (propertyName == "InAlarmProcessing")
        {
            this.OnPropertyChanged("FillBrush");
            this.OnPropertyChanged("StrokeBrush");
        }
    }

}
