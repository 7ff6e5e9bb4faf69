using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Serilog;
using System.Globalization;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Mediator;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Desktop.Properties;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    using Ixdalin.MapView.Core.Commands;
    using Ixdalin.MapView.Core.Desktop.Manager;
    using Ixdalin.MapView.Core.Desktop.SceneNodes;
    using Ixdalin.MapView.Core.Policies;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Represents the view model for a map item.
    /// </summary>
    public abstract class MapItemViewModel : BaseEditorViewModel
    {
        #region Fields

        /// <summary>
        /// The default color of <see cref="BackgroundColor"/>.
        /// </summary>
        /// <remarks>
        /// It is defined here and not in XAML of sub-classes, as the default value of property
        /// <see cref="BackgroundColor"/> in the DefaultPropertiesManager is independent of the sub-classes.
        /// </remarks>
        public static readonly Color BackgroundDefault = (Color)Application.Current.Resources["IxdalinDarkGray500"];

        // default value of Panel.ZIndex
        private const int ZIndexDefault = 0;

        // z position of item during alarm processing
        private const int ZIndexAlarm = 50;

        // z position of item during alarm processing, if item focused
        private const int ZIndexAlarmFocussed = 100;

        private const int MaxTitleLength = 32;

        private static readonly ILogger _logger = Log.ForContext<MapItemViewModel>();
        private readonly ISceneNodeVisualRepository _repository;
        protected readonly MapRenderContext _renderContext;
        private readonly IMapViewPolicy _policy;
        private double _angle;
        private string _title;
        protected Edge _titleEdge;
        private IconSize _iconSize;
        private Point _positionOnMap;
        private Color _backgroundColor;
        private Size _size;
        private double _halfActualWidth;
        private double _halfActualHeight;
        private bool _isSelected;
        private bool _isDragActive;
        private int _labelGridRow;
        private int _labelGridColumn;
        private int _iconWidth;
        private int _iconHeight;
        private ObservableCollection<SatelliteIconViewModel> _satelliteViewModels;
        private PropertyDefinitionCollection _properties;
        private bool _isHighlightingActive;
        private IEnumerable<MenuItem> _menuItems;
        private AlarmProcessingState _alarmProcessingState;
        private string _alarmProcessingStateToolTip;
        private bool _isFocused;

        #endregion Fields

        #region Properties

        public int SceneNodeId { get; internal set; }

        /// <summary>
        /// Gets or sets the rotation angle. Expected values: 0-359.
        /// </summary>
        public double Angle
        {
            get { return _angle; }
            set { SetProperty(ref _angle, value % 360); }
        }

        /// <summary>
        /// Gets name of the map item as shown in the text field on the map.
        /// In edit mode this is also the value of the text field which can be changed by the user.
        /// The property will always return a trimmed text with a maximum length of 32 characters.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                if (string.IsNullOrWhiteSpace(value) || value == MapElement.UseDefaultKey)
                {
                    value = MapElement.OriginalName;
                }

                var newTitle = value.Trim();
                if (newTitle.Length > MaxTitleLength)
                {
                    newTitle = newTitle.Substring(0, MaxTitleLength);
                }

                SetProperty(ref _title, newTitle);
            }
        }

        /// <summary>
        /// Specifies at what position the name of the map item is displayed.
        /// In case the name is displayed at the top or bottom many characters of a long name
        /// will not fit next to the icon. So in general use Left or Right.
        /// </summary>>
        public Edge TitleEdge
        {
            get => _titleEdge;
            set
            {
                SetProperty(ref _titleEdge, value);

                switch (value)
                {
                    case Edge.Left:
                        LabelGridColumn = 0;
                        LabelGridRow = 1;
                        break;

                    case Edge.Top:
                        LabelGridColumn = 1;
                        LabelGridRow = 0;
                        break;

                    case Edge.Right:
                        LabelGridColumn = 2;
                        LabelGridRow = 1;
                        break;

                    case Edge.Bottom:
                        LabelGridColumn = 1;
                        LabelGridRow = 2;
                        break;
                }

                // Workaround because side effect of bound property "TitleEdge" (e.g. PositionOnMap may change of a map icon)
                // does not trigger the change event (which requires a re-navigation)
                OnPropertyChanged(nameof(IsTitleVisible));
            }
        }

        [Editor(typeof(IsTitleVisibleEditor), typeof(IsTitleVisibleEditor))]
        public bool IsTitleVisible
        {
            get => _titleEdge != Edge.None;
            set => TitleEdge = value ? Edge.Right : Edge.None;
        }

        /// <summary>
        /// Gets the icon size.
        /// </summary>
        public IconSize IconSize
        {
            get => _iconSize;
            set
            {
                SetProperty(ref _iconSize, value);

                switch (value)
                {
                    case IconSize.Small:
                        IconWidth = 24;
                        IconHeight = 24;
                        break;

                    case IconSize.Medium:
                        IconWidth = 32;
                        IconHeight = 32;
                        break;

                    case IconSize.Large:
                        IconWidth = 48;
                        IconHeight = 48;
                        break;

                    default:
                        _logger.Warning($"Unexpected icon size {value}");
                        IconWidth = MaxTitleLength;
                        IconHeight = MaxTitleLength;
                        break;
                }

                OnPropertyChanged(nameof(ImageSource));
                OnPropertyChanged(nameof(IconMargin));
            }
        }

        /// <summary>
        /// Gets or sets the width of the map item icon.
        /// </summary>
        public int IconWidth
        {
            get => _iconWidth;
            set
            {
                SetProperty(ref _iconWidth, value);
                OnPropertyChanged(nameof(SatelliteIconContainerWidth));
            }
        }

        /// <summary>
        /// Gets or sets the height of the map item icon.
        /// </summary>
        public int IconHeight
        {
            get => _iconHeight;
            set
            {
                SetProperty(ref _iconHeight, value);
                OnPropertyChanged(nameof(SatelliteIconContainerHeight));
            }
        }

        /// <summary>
        /// Gets the width of the satellite icon container.
        /// </summary>
        public int SatelliteIconContainerWidth => IconWidth + 12;

        /// <summary>
        /// Gets the height of the satellite icon container.
        /// </summary>
        public int SatelliteIconContainerHeight => IconHeight + 12;

        /// <summary>
        /// Gets the row index of the map item's label in the grid.
        /// </summary>
        public int LabelGridRow
        {
            get => _labelGridRow;
            set => SetProperty(ref _labelGridRow, value);
        }

        /// <summary>
        /// Gets the column index of the map item's label in the grid.
        /// </summary>
        public int LabelGridColumn
        {
            get => _labelGridColumn;
            set => SetProperty(ref _labelGridColumn, value);
        }

        /// <summary>
        /// Gets or sets if the map item is the one focussed.
        /// Focussed means it is the one of the map item of the selected alarm.
        /// </summary>
        public bool IsFocused
        {
            get => _isFocused && InViewMode;
            set
            {
                SetProperty(ref _isFocused, value);
                OnPropertyChanged(nameof(ZIndex));
            }
        }

        /// <summary>
        /// Gets or sets the flag indicating if the map item is selected.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected && InEditMode;
            set
            {
                SetProperty(ref _isSelected, value);

                // Maintain singleton
                if (value)
                {
                    SelectionManager.SelectedObject = this;
                }
                else
                {
                    if (SelectionManager.SelectedObject == this)
                    {
                        SelectionManager.SelectedObject = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a flag indicating if a drag is taking place at all.
        /// </summary>
        public bool IsDragActive
        {
            get => _isDragActive && InEditMode;
            set
            {
                SetProperty(ref _isDragActive, value);
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        /// <summary>
        /// Gets the position of the map item taking map rotation, zoom and panning into account.
        /// </summary>
        public Point Position =>
            new Point(
                _renderContext.Offset.Item1 + (PositionOnMap.X * _renderContext.Scale),
                _renderContext.Offset.Item2 + (PositionOnMap.Y * _renderContext.Scale));

        public Point PositionOnMap
        {
            get => _positionOnMap;
            set
            {
                var x = (int)value.X;
                var y = (int)value.Y;
                if (_renderContext.MapSizePixel.Width > 0 && _renderContext.MapSizePixel.Height > 0)
                {
                    x = (int)Math.Min(value.X, _renderContext.MapSizePixel.Width);
                    y = (int)Math.Min(value.Y, _renderContext.MapSizePixel.Height);

                    x = Math.Max(x, 0);
                    y = Math.Max(y, 0);
                }

                // Truncate decimal part
                SetProperty(ref _positionOnMap, new Point(x, y));
                OnPropertyChanged(nameof(Position));
                OnPropertyChanged(nameof(Margin));
            }
        }

        public Size Size
        {
            get => _size;
            set
            {
                SetProperty(ref _size, value);
                OnPropertyChanged(nameof(Margin));
                OnPropertyChanged(nameof(Width));
                OnPropertyChanged(nameof(Height));
            }
        }

        /// <summary>
        /// Gets or sets the map item's background color. The value is
        /// usually changed by the user.
        /// </summary>
        public virtual Color BackgroundColor
        {
            get => IsDragActive ? BackgroundDefault : _backgroundColor;
            set
            {
                if (IsDragActive)
                {
                    return;
                }

                if (SetProperty(ref _backgroundColor, value))
                {
                    // Also update foreground color accordingly
                    OnPropertyChanged(nameof(ForegroundColor));
                    OnPropertyChanged(nameof(ImageSource));
                }
            }
        }

        /// <summary>
        /// Gets a suitable foreground color (contrast color).
        /// </summary>
        /// <remarks>
        /// Either black or white.
        /// </remarks>
        public Color ForegroundColor => IsDarkBackground ? Colors.White : Colors.Black;

        /// <summary>
        /// Gets a value indicating whether the background color is dark.
        /// </summary>
        protected bool IsDarkBackground => BackgroundColor.IsDark();

        public double Width
        {
            get => HalfActualWidth * 2;
            set
            {
                // do nothing
            }
        }

        public double Height
        {
            get => HalfActualHeight * 2;
            set
            {
                // do nothing
            }
        }

        public double HalfActualWidth
        {
            get => _halfActualWidth;
            set
            {
                SetProperty(ref _halfActualWidth, (value / 2));

                // update visuals
                OnPropertyChanged(nameof(HalfActualWidth));
                OnPropertyChanged(nameof(Width));
            }
        }

        public double HalfActualHeight
        {
            get => _halfActualHeight;
            set
            {
                SetProperty(ref _halfActualHeight, (value / 2));

                // update visuals
                OnPropertyChanged(nameof(HalfActualHeight));
                OnPropertyChanged(nameof(Height));
            }
        }

        public Thickness Margin => new Thickness(Position.X, Position.Y, -Width, -Height);

        public virtual ImageSource ImageSource
        {
            get
            {
                if (MapElement.Visual == null)
                {
                    // Nothing to display, visual is not initialized yet.
                    return null;
                }

                return MapElement.Visual.IconSetOverride != null
                    ? MapElement.Visual.IconSetOverride.GetImageSource(IconWidth, !IsDarkBackground)
                    : MapElement.Visual.IconSet.GetImageSource(IconWidth, !IsDarkBackground);
            }
        }

        /// <summary>
        /// Gets a list of all satellite view models.
        /// </summary>
        public ObservableCollection<SatelliteIconViewModel> SatelliteViewModels
        {
            get => _satelliteViewModels;
            set => SetProperty(ref _satelliteViewModels, value);
        }

        public MapElement MapElement { get; }

        /// <summary>
        /// Gets the module id.
        /// </summary>
        public string ModuleId => MapElement?.ModuleId;

        /// <summary>
        /// Gets the ID of the device item in the module.
        /// </summary>
        public string ModuleNodeId => MapElement?.Id;

        /// <summary>
        /// Gets the context menu of the view model.
        /// </summary>
        public IEnumerable<MenuItem> MenuItems
        {
            get => _menuItems;
            internal set => SetProperty(ref _menuItems, value);
        }

        /// <summary>
        /// Gets a flag indicating whether the map element is removed meanwhile i.e. by the module.
        /// </summary>
        public bool IsRemoved { get; internal set; }

        public virtual string ToolTipHeader => MapElement.Name;

        public virtual string ToolTipMapItem => IsRemoved ? Resources.RemovedMapItemToolTip : string.Empty;

        public bool IsToolTipMapItemEnabled => !string.IsNullOrWhiteSpace(ToolTipMapItem);

        public PropertyDefinitionCollection Properties => _properties ?? (_properties = CreatePropertyDefinitions());

        public Thickness LabelMargin
        {
            get
            {
                // Hack: Due to a design flaw the view does not specify a grid row and column for the label,
                // instead the tilt edge determines the row and column. As a consequence the satellite
                // icon would be concealed by the label. To overcome this issue we shift the label
                // up. This works for both row and column because the label is a text box aligned with
                // the center of its original position. But this "solution" can only hide the conflict,
                // not eliminate it.
                double top = InEditMode || !LowerSatelliteIconVisible ? -2 : 0;
                return new Thickness(0, top, 0, 0);
            }
        }

        public Thickness IconMargin
        {
            get
            {
                switch (IconSize)
                {
                    case IconSize.Small:
                        return new Thickness(4);
                    case IconSize.Medium:
                        return new Thickness(10);
                    case IconSize.Large:
                        return new Thickness(12);
                    default:
                        _logger.Warning($"Unexpected icons size {IconSize}");
                        return new Thickness(10);
                }
            }
        }

        /// <summary>
        /// Gets the z-position of the map item element.
        /// </summary>
        public int ZIndex
        {
            get
            {
                // if an alarm is related to this view model the item is displayed on top of all others
                if (AlarmProcessingState != AlarmProcessingState.None)
                {
                    if (IsFocused)
                    {
                        return ZIndexAlarmFocussed;
                    }

                    return ZIndexAlarm;
                }

                // no need to calculate Z-index depending on position,
                // because map items do not overlap in panorama mode
                return ZIndexDefault;
            }
        }

        public virtual bool IsContextMenuVisible => !InEditMode && MapElement is not null and not RemovedMapElement;

        private bool LowerSatelliteIconVisible => SatelliteViewModels.Any(x => x.VerticalAlignment == VerticalAlignment.Bottom);

        public bool IsHighlightingActive
        {
            get => _isHighlightingActive;
            private set => SetProperty(ref _isHighlightingActive, value);
        }

        public AlarmProcessingState AlarmProcessingState
        {
            get { return _alarmProcessingState; }
            set
            {
                SetProperty(ref _alarmProcessingState, value);
                OnPropertyChanged(nameof(InAlarmProcessing));
                OnPropertyChanged(nameof(ZIndex));
            }
        }

        public bool InAlarmProcessing => AlarmProcessingState != AlarmProcessingState.None;

        public string AlarmProcessingStateToolTip
        {
            get => _alarmProcessingStateToolTip;
            set => SetProperty(ref _alarmProcessingStateToolTip, value);
        }

        /// <summary>
        /// Gets how the visual elements are displayed.
        /// Map items are hidden via scene list selection (see SearchBaseViewModel.UpdateNodeSelection).
        /// </summary>
        public Visibility Visibility => IsRemoved && InViewMode ? Visibility.Hidden : Visibility.Visible;

        #endregion Properties

        #region Constructors

        static MapItemViewModel()
        {
            DefaultPropertiesManager.SetDefault(nameof(BackgroundColor), BackgroundDefault);
            DefaultPropertiesManager.SetDefault(nameof(TitleEdge), Edge.None);
            DefaultPropertiesManager.SetDefault(nameof(IconSize), IconSize.Medium);
        }

        protected MapItemViewModel(
            ISceneNodeVisualRepository repository,
            IMapViewPolicy policy,
            MapRenderContext renderContext,
            MapElement mapElement)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _renderContext = renderContext ?? throw new ArgumentNullException(nameof(renderContext));
            MapElement = mapElement ?? throw new ArgumentNullException(nameof(mapElement));
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
            MenuItems = new List<MenuItem>();

            // Take default values
            BackgroundColor = DefaultPropertiesManager.GetProperty<Color>(mapElement.TypeId, nameof(BackgroundColor));
            TitleEdge = DefaultPropertiesManager.GetProperty<Edge>(mapElement.TypeId, nameof(TitleEdge));
            IconSize = DefaultPropertiesManager.GetProperty<IconSize>(mapElement.TypeId, nameof(IconSize));

            _satelliteViewModels = new ObservableCollection<SatelliteIconViewModel>();

            // edit mode
            EditModeChanged += MapItemViewModel_EditModeChanged;

            // Singleton
            SelectionManager.SelectedObjectChanged += SelectionManagerOnSelectedObjectChanged;

            _renderContext.PropertyChanged += _renderContext_PropertyChanged;
            AlarmProcessingState = AlarmProcessingState.None;
        }

        #endregion Constructors

        #region Public methods

        public virtual async Task InitializeAsync()
        {
            // remove old listener (should not be something registered, just to be sure)
            MapElement.PropertyChanged -= MapElementOnPropertyChanged;

            // Register listener which gets informed as soon as visual is set
            MapElement.PropertyChanged += MapElementOnPropertyChanged;

            if (MapElement is not RemovedMapElement)
            {
                // Retrieves visual and assigns it to the map element to be displayed as coloured icon
                MapElement.Visual = await _repository.GetAsync(MapElement);
            }
        }

        public async Task EnableHighlightingAsync(bool enable = true)
        {
            if (enable)
            {
                IsHighlightingActive = true;
                await Task.Delay(2000).ConfigureAwait(true);
                IsHighlightingActive = false;
            }
            else
            {
                IsHighlightingActive = false;
            }
        }

        protected async Task ExecuteCommand(
            MapElement mapElement,
            CommandDescriptor commandDescriptor)
        {
            IMapViewerModule module = ExtensionManager.Instance.Modules.FirstOrDefault(
                e => e.ModuleId == new Guid(mapElement.ModuleId));
            if(module is null)
            {
                await MessageBoxes.DoInfoAsync(Resources.MsgErrorNoProviderToExecuteCommand);
                return;
            }

            if(mapElement is null)
            {
                _logger.Error($"{nameof(ExecuteCommand)}: No map element");
                return;
            }

            if (commandDescriptor is null)
            {
                _logger.Error($"{nameof(ExecuteCommand)}: No command descriptor");
                return;
            }

            var readyToArm = mapElement.Visual.HasStateValue(
                "INTRUSION_AREA_READY_TO_ARM",
                "READY");

            await IntrusionHelper.ExecArmingCommandAsync(
                _policy,
                module,
                commandDescriptor,
                mapElement.Id,
                readyToArm).ConfigureAwait(true);
        }

        internal async Task HandleMouseLeftButtonDown()
        {
            if (InEditMode)
            {
                return;
            }

            if(AlarmProcessingState != AlarmProcessingState.None)
            {
                // Special case: Map element was selected by user
                await SceneListViewModel.Instance.Mediator.SelectAlarmEntryByDeviceAsync(MapElement.Id);
            }
        }

        #endregion Public methods

        #region Private methods

        private void MapElementOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) ||
                e.PropertyName.Equals(nameof(MapElement.Visual)) ||
                e.PropertyName.Equals(nameof(MapElement.Info)))
            {
                // something changed in MapElement
                UpdateVisual();

                if (MapElement.Info != null)
                {
                    SetProperties(MapElement.Properties);
                }
            }
        }

        protected virtual void UpdateVisual()
        {
            OnPropertyChanged(nameof(ImageSource));

            // clear all satellite icons and create new ones
            SatelliteViewModels.Clear();

            foreach (var overlay in MapElement.Visual?.Overlays ?? Enumerable.Empty<SceneNodeOverlay>())
            {
                VerticalAlignment? vertical = null;
                HorizontalAlignment? horizontal = null;

                switch (overlay.Style)
                {
                    case OverlayStyle.MainIconOverlay:
                        vertical = VerticalAlignment.Center;
                        horizontal = HorizontalAlignment.Center;
                        break;

                    case OverlayStyle.SatelliteIcon:
                        switch (overlay.Anchor)
                        {
                            case OverlayAnchorStyle.None:
                            case OverlayAnchorStyle.Center:
                                horizontal = HorizontalAlignment.Center;
                                vertical = VerticalAlignment.Center;
                                break;

                            case OverlayAnchorStyle.TopLeft:
                                vertical = VerticalAlignment.Top;
                                horizontal = HorizontalAlignment.Left;
                                break;

                            case OverlayAnchorStyle.TopRight:
                                vertical = VerticalAlignment.Top;
                                horizontal = HorizontalAlignment.Right;
                                break;

                            case OverlayAnchorStyle.BottomLeft:
                                vertical = VerticalAlignment.Bottom;
                                horizontal = HorizontalAlignment.Left;
                                break;

                            case OverlayAnchorStyle.BottomRight:
                                vertical = VerticalAlignment.Bottom;
                                horizontal = HorizontalAlignment.Right;
                                break;

                            default:
                                _logger.Error($"Unexpected position: {overlay.Anchor}");
                                break;
                        }

                        break;

                    case OverlayStyle.MainIconOverride:
                        break;

                    default:
                        _logger.Warning($"Presentation style {overlay.Style} not supported");
                        break;
                }

                if (vertical.HasValue)
                {
                    SatelliteViewModels.Add(new SatelliteIconViewModel(
                        overlay.ToolTip,
                        horizontal.Value,
                        vertical.Value,
                        overlay.LastChanged,
                        overlay.IconSet,
                        IconSize,
                        MapElement.Name));
                }
            }

            OnPropertyChanged(nameof(LabelMargin));
            OnPropertyChanged(nameof(ToolTipMapItem));
            OnPropertyChanged(nameof(IsToolTipMapItemEnabled));
        }

        private void _renderContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Position));
            OnPropertyChanged(nameof(Margin));
        }

        private void SelectionManagerOnSelectedObjectChanged(object o)
        {
            if (o != this)
            {
                IsSelected = false;
            }
        }

        private async void MapItemViewModel_EditModeChanged(object sender, bool value)
        {
            // Stop highlighting if active
            await EnableHighlightingAsync(false);

            UpdateVisual();

            OnPropertyChanged(nameof(IsTitleVisible));
            OnPropertyChanged(nameof(IsSelected));
            OnPropertyChanged(nameof(LabelMargin));
            OnPropertyChanged(nameof(IsContextMenuVisible));
            OnPropertyChanged(nameof(IsFocused));
            OnPropertyChanged(nameof(Visibility));
        }

        public virtual void SavePropertiesAsDefault()
        {
            DefaultPropertiesManager.SetDefault(MapElement.TypeId, nameof(BackgroundColor), BackgroundColor);
            DefaultPropertiesManager.SetDefault(MapElement.TypeId, nameof(TitleEdge), TitleEdge);
            DefaultPropertiesManager.SetDefault(MapElement.TypeId, nameof(IconSize), IconSize);
        }

        protected virtual PropertyDefinitionCollection CreatePropertyDefinitions()
        {
            var category = Resources.PropertiesCategoryGeneral;
            var order = 1;
            return new PropertyDefinitionCollection
            {
                new PropertyDefinition
                {
                    TargetProperties = new List<string>
                    {
                        nameof(Title)
                    },
                    Category = category,
                    DisplayName = Resources.Property_Title,
                    DisplayOrder = order++
                },
                new PropertyDefinition
                {
                    TargetProperties = new List<string>
                    {
                        nameof(IsTitleVisible)
                    },
                    Category = category,
                    DisplayName = Resources.Property_IsTitleVisible,
                    DisplayOrder = order++
                },
                new PropertyDefinition
                {
                    TargetProperties = new List<string>
                    {
                        nameof(IconSize)
                    },
                    Category = category,
                    DisplayName = Resources.Property_IconSize,
                    DisplayOrder = order++
                },
                new PropertyDefinition
                {
                    TargetProperties = new List<string>
                    {
                        nameof(PositionOnMap)
                    },
                    Category = category,
                    DisplayName = Resources.Property_AbsolutePosition,
                    DisplayOrder = order++
                },
                new PropertyDefinition
                {
                    TargetProperties = new List<string>
                    {
                        nameof(Angle)
                    },
                    Category = category,
                    DisplayName = Resources.Property_Angle,
                    DisplayOrder = order++
                },
                new PropertyDefinition
                {
                    TargetProperties = new List<string>
                    {
                        nameof(BackgroundColor)
                    },
                    Category = category,
                    DisplayName = Resources.Property_Backcolor,
                    DisplayOrder = order++
                }
            };
        }

        public virtual IDictionary<string, string> GetProperties()
        {
            return new Dictionary<string, string>
            {
                { nameof(Angle), Angle.ToString(CultureInfo.InvariantCulture) },
                { nameof(BackgroundColor), BackgroundColor.ToString() },
                { nameof(TitleEdge), ((int)TitleEdge).ToString() },
                { nameof(IconSize), ((int)IconSize).ToString() },
                { nameof(Position), string.Format($"{PositionOnMap.X};{PositionOnMap.Y}") }
            };
        }

        public virtual void SetProperties(IDictionary<string, string> properties)
        {
            PositionOnMap = PropertiesHelper.GetPosition(properties, default);
            Angle = PropertiesHelper.GetAngle(properties, 0);
            BackgroundColor = PropertiesHelper.GetBackgroundColor(properties, Colors.White);
            TitleEdge = PropertiesHelper.GetTiltEdge(properties, Edge.Bottom);
            IconSize = PropertiesHelper.GetIconSize(properties, IconSize.Medium);
        }

        /// <summary>
        /// Updates context menu. Can be overridden by derived classes if needed.
        /// </summary>
        public virtual Task UpdateContextMenu()
        {
            return MapElement.UpdateCommands();
        }

        #endregion Private methods
    }
}
