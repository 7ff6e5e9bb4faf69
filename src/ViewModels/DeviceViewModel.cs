/*
 * Presents one map element as a tree node with an icon, overlay icons placed around it, and a
 * context menu. InitializeAsync subscribes to the element's property changes and loads its visual
 * from the repository. Later "Visual" changes rebuild SatelliteViewModels from the visual's
 * overlays. UpdateContextMenu refreshes the element's commands and rebuilds MenuItems from three
 * sources: command descriptors, the scenes that contain the element, and an area-list entry for
 * "IArea" elements. Null entries in the menu act as separators. Commands run through the extension
 * module matching the element's ModuleId, and navigation entries go through the mediator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.Mediator;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Policies;
using Ixdalin.MapView.Core.SceneNodes;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class DeviceViewModel : BindableBase
    {
        /// <summary>
        /// Both IconWidth and IconHeight return this value. The satellite container adds 12 to
        /// each, so 32 gives a 44 by 44 container.
        /// </summary>
        private const int DefaultIconWidth = 32;
        private readonly ISceneNodeVisualRepository _repository;
        private readonly IMapViewPolicy _policy;
        private readonly IMapViewMediator _mediator;

        private bool _isSelected;
        private bool _isExpanded;
        private ObservableCollection<SatelliteIconViewModel> _satelliteViewModels;
        private IEnumerable<MenuItem> _menuItems;

        public MapElement MapElement { get; }

        public string Id => MapElement.Id;

        public string Name => MapElement.Name;

        public string TypeName => MapElement.TypeName;

        /// <summary>
        /// Reads MapElement.Visual, which InitializeAsync loads. UpdateVisual raises the change
        /// notification for this property whenever the visual changes.
        /// </summary>
        public virtual ImageSource ImageSource => MapElement.Visual.IconSet.GetImageSource(IconWidth, false);

        public ObservableCollection<SatelliteIconViewModel> SatelliteViewModels
        {
            get => _satelliteViewModels;
            set => SetProperty(ref _satelliteViewModels, value);
        }

        public SceneNodeCategory Category => MapElement.Category;

        public ObservableCollection<DeviceViewModel> Children { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public IEnumerable<MenuItem> MenuItems
        {
            get => _menuItems;
            internal set => SetProperty(ref _menuItems, value);
        }

        public int IconHeight => DefaultIconWidth;

        public int IconWidth => DefaultIconWidth;

        public int SatelliteIconContainerWidth => IconWidth + 12;

        public int SatelliteIconContainerHeight => IconHeight + 12;

        public Thickness LabelMargin => new Thickness(1, 5, 1, 1);

        public DeviceViewModel(
            IMapViewPolicy policy,
            ISceneNodeVisualRepository repository,
            IMapViewMediator mediator,
            MapElement mapElement)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

            _satelliteViewModels = new ObservableCollection<SatelliteIconViewModel>();

            MapElement = mapElement ?? throw new ArgumentNullException(nameof(mapElement));
            Children = new ObservableCollection<DeviceViewModel>();
            // Group nodes start expanded in the tree, and every other category starts collapsed.
            IsExpanded = mapElement.Category == SceneNodeCategory.Group;
        }

        public void AddChild(DeviceViewModel model)
        {
            Children.Add(model);
        }

        public async Task InitializeAsync()
        {
            // Removing the handler before adding it keeps a single subscription when
            // InitializeAsync runs more than once. Removing a handler that was never attached does
            // nothing.
            MapElement.PropertyChanged -= MapElementOnPropertyChanged;
            MapElement.PropertyChanged += MapElementOnPropertyChanged;

            // A RemovedMapElement keeps whatever Visual it already has, and the repository is not
            // queried for it.
            if (!(MapElement is RemovedMapElement))
            {
                MapElement.Visual = await _repository.GetAsync(MapElement);
            }

            // The menu starts empty and is only filled by UpdateContextMenu.
            MenuItems = new List<MenuItem>();
        }

        public virtual async Task UpdateContextMenu()
        {
            // MenuItems is emptied first, so the bound menu shows nothing stale while the
            // element's commands are refreshed after a 50 ms delay and the menu is rebuilt.
            MenuItems = new List<MenuItem>();
            await Task.Delay(50);
            await MapElement.UpdateCommands();
            await InitContextMenu();
        }

        public override string ToString()
        {
            return Name;
        }

        private async Task InitContextMenu()
        {
            MenuItems = new List<MenuItem>();
            var menuItems = new List<MenuItem>();
            // "initial" marks that no command has been seen yet, so no separator precedes the
            // first item. After that, a null separator goes in whenever a descriptor's Group
            // differs from the previous one. For example, groups A, A, B give item, item, null,
            // item.
            string previousCommandGroup = "initial";

            foreach (var commandDescriptor in MapElement.Commands)
            {
                if (previousCommandGroup != "initial" && commandDescriptor.Group != previousCommandGroup)
                {
                    menuItems.Add(null);
                }
                // The descriptor's CanExecute value goes to the MenuItem, while the relay
                // command's own predicate always returns true. The third argument joins
                // Description and ReasonText with a space.
                var menuItem = new MenuItem(commandDescriptor.Name, commandDescriptor.CanExecute, commandDescriptor.Description + " " + commandDescriptor.ReasonText)
                {
                    Command = new RelayAsyncCommand(() =>
                    {
                        return ExecuteCommand(MapElement, commandDescriptor);
                    }, () => true)
                };
                menuItems.Add(menuItem);
                previousCommandGroup = commandDescriptor.Group;
            }

            // Each scene containing this element's id becomes a child of one "navigate to scene"
            // submenu. The submenu is preceded by a separator only when command items already
            // exist.
            SceneDescriptor[] scenes = (await _mediator.GetScenesBySceneNodeIdsAsync(new[] { MapElement.Id })).ToArray();
            if (scenes.Length > 0)
            {
                if (menuItems.Count > 0)
                    menuItems.Add(null);
                MenuItem subMenu = new MenuItem(Resources.ContextMenuDevice_NavigateToScene, true, "");
                foreach (var scene in scenes)
                {
                    MenuItem scenseMenuItem = new MenuItem(scene.Name, true, "")
                    {
                        Command = new RelayAsyncCommand(() => NavigateToMapItem(scene.Id, MapElement))
                    };
                    subMenu.Children.Add(scenseMenuItem);
                }
                menuItems.Add(subMenu);
            }

            // The area-list entry is added only when TypeId is exactly "IArea", again after a
            // separator if earlier items exist.
            if (MapElement.TypeId == "IArea")
            {
                if (menuItems.Count > 0)
                    menuItems.Add(null);
                var menuItem = new MenuItem(Resources.ContextMenu_NavigateToAreaInAreaList, true, "")
                {
                    Command = new RelayAsyncCommand(() => NavigateToAreaInList(MapElement))
                };
                menuItems.Add(menuItem);
            }
            // The list is built locally and assigned once, so bindings see one complete change
            // instead of partial menus.
            MenuItems = menuItems;
        }

        private void MapElementOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null or empty property name, which by convention means all properties changed, or
            // "Visual" triggers a rebuild. Other property changes are ignored.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName.Equals("Visual"))
            {
                UpdateVisual();
            }
        }

        /// <summary>
        /// Raises the ImageSource change, then replaces every satellite entry with one built from
        /// each overlay of the current visual. MainIconOverlay is centred. SatelliteIcon is placed
        /// by its anchor, with None treated like Center. MainIconOverride and unknown styles add no
        /// entry.
        /// </summary>
        private void UpdateVisual()
        {
            OnPropertyChanged(nameof(ImageSource));

            SatelliteViewModels.Clear();

            foreach (var overlay in MapElement.Visual.Overlays)
            {
                VerticalAlignment? verticalAlignment = null;
                HorizontalAlignment? horizontalAlignment = null;

                switch (overlay.Style)
                {
                    case OverlayStyle.MainIconOverlay:
                        verticalAlignment = VerticalAlignment.Center;
                        horizontalAlignment = HorizontalAlignment.Center;
                        break;
                    case OverlayStyle.SatelliteIcon:
                        switch (overlay.Anchor)
                        {
                            case OverlayAnchorStyle.None:
                            case OverlayAnchorStyle.Center:
                                horizontalAlignment = HorizontalAlignment.Center;
                                verticalAlignment = VerticalAlignment.Center;
                                break;
                            case OverlayAnchorStyle.TopLeft:
                                verticalAlignment = VerticalAlignment.Top;
                                horizontalAlignment = HorizontalAlignment.Left;
                                break;
                            case OverlayAnchorStyle.TopRight:
                                verticalAlignment = VerticalAlignment.Top;
                                horizontalAlignment = HorizontalAlignment.Right;
                                break;
                            case OverlayAnchorStyle.BottomLeft:
                                verticalAlignment = VerticalAlignment.Bottom;
                                horizontalAlignment = HorizontalAlignment.Left;
                                break;
                            case OverlayAnchorStyle.BottomRight:
                                verticalAlignment = VerticalAlignment.Bottom;
                                horizontalAlignment = HorizontalAlignment.Right;
                                break;
                            default:
                                // An unknown anchor leaves both alignments null, so the overlay is
                                // logged and skipped.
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
                // Every branch that sets one alignment also sets the other, so testing the
                // vertical one alone covers both before .Value is read.
                if (verticalAlignment != null)
                {
                    SatelliteViewModels.Add(new SatelliteIconViewModel(
                        overlay.ToolTip, horizontalAlignment.Value, verticalAlignment.Value, 
                        overlay.LastChanged, overlay.IconSet, IconSize.Large, MapElement.Name));
                }

            }
            // Raised after the rebuild even though LabelMargin always returns the same 1, 5, 1, 1
            // thickness.
            OnPropertyChanged(nameof(LabelMargin));
        }

        /// <summary>
        /// Looks up the loaded extension module whose ModuleId equals the element's ModuleId parsed
        /// as a Guid. If none is found, it shows an info message and runs nothing.
        /// </summary>
        private async Task ExecuteCommand(MapElement mapElement, CommandDescriptor commandDescriptor)
        {
            var module = ExtensionManager.Instance.Modules.FirstOrDefault(x => x.ModuleId == new Guid(mapElement.ModuleId));
            if (module == null)
            {
                await MessageBoxes.DoInfoAsync(Resources.MsgErrorNoProviderToExecuteCommand);
                return;
            }

            // The arming helper receives whether the visual holds the state
            // "INTRUSION_AREA_READY_TO_ARM" with the value "READY".
            bool readyToArm = mapElement.Visual.HasStateValue("INTRUSION_AREA_READY_TO_ARM", "READY");

            await IntrusionHelper.ExecArmingCommandAsync(_policy, module, commandDescriptor, mapElement.Id, readyToArm);
        }

        /// <summary>
        /// Asks the mediator to open the given scene and focus this element in it.
        /// </summary>
        private Task NavigateToMapItem(int sceneId, MapElement mapElement)
        {
            return _mediator.NavigateToSceneAsync(sceneId, mapElement.Id);
        }

        private async Task NavigateToAreaInList(MapElement mapElement)
        {
            await _mediator.NavigateToIntrusionAreaInAlarmListAsync(mapElement.Id);
        }

        /// <summary>
        /// One static logger is shared by all instances and tagged with the DeviceViewModel
        /// context. UpdateVisual uses it for unsupported overlay styles and anchors.
        /// </summary>
        private static readonly ILogger _logger = Log.ForContext<DeviceViewModel>();
    }
}
