/*
 * Exposes the map of the currently selected scene to the view: its items split into device and
 * area layers, its image, layer visibility and item removal. It follows SceneListViewModel through
 * the SelectedSceneChanged event, initializing a scene on first selection, re-attaching to its
 * item collection and raising change notifications for the derived lists. Layer toggles keep a
 * hidden-layer count up to date and clear the current selection when devices or areas are hidden.
 * Alarm processing state from the mediator is copied onto each map item whenever the scene changes
 * or an item is added.
 */
namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using Ixdalin.MapView.Core.Desktop.Common;
    using Ixdalin.MapView.Core.Desktop.Dialogs;
    using Ixdalin.MapView.Core.Desktop.Manager;
    using Ixdalin.MapView.Core.Desktop.Mediator;
    using Ixdalin.MapView.Core.Desktop.Properties;
    using Ixdalin.MapView.Core.Desktop.SceneNodes;
    using Ixdalin.MapView.Core.Policies;
    using MaterialDesignThemes.Wpf;
    using Serilog;

    public class MapViewModel : BaseEditorViewModel
    {
        /// <summary>
        /// Identifier of the dialog host in which the remove confirmation is shown.
        /// </summary>
        private const string MainWindowDialogHost = "MainWindowDialogHost";
        private static readonly ILogger _logger = Log.ForContext<MapViewModel>();
        private readonly SceneListViewModel _sceneListViewModel;
        private readonly ISnackbarMessageQueue _snackbarMessageQueue;
        private BitmapImage _selectedImage;
        private bool _layerImageVisible;
        private bool _layerIntrusionAreasVisible;
        private bool _layerDevicesVisible;

        /// <summary>
        /// Gets or sets the selected scene image.
        /// </summary>
        public BitmapImage SelectedImage
        {
            get
            {
                return _selectedImage;
            }
            set
            {
                // The scene name is raised as well because the image is set when the selected
                // scene changes, so the name label refreshes together with the picture.
                SetProperty(ref _selectedImage, value);
                OnPropertyChanged(nameof(SelectedSceneName));
            }
        }

        public string SelectedSceneName
        {
            get
            {
                if (_sceneListViewModel.SelectedScene == null)
                {
                    return Resources.LabelNoSceneSelected;
                }

                return _sceneListViewModel.SelectedScene.Name;
            }
        }

        /// <summary>
        /// Gets the scene map items.
        /// </summary>
        public ObservableCollection<MapItemViewModel> MapItems
        {
            get
            {
                return _sceneListViewModel.SelectedScene?.MapItems;
            }
        }

        /// <summary>
        /// Gets the device map items.
        /// </summary>
        public IEnumerable<MapItemViewModel> MapItemsDevices
        {
            get
            {
                if (MapItems == null)
                {
                    return Array.Empty<MapItemViewModel>();
                }

                // Symbol links are drawn with the devices layer; the Where is lazy, so the filter
                // runs again on every enumeration of the live collection.
                return MapItems.Where(x => x is DeviceMapItemViewModel || x is SymbolLinkMapItemViewModel);
            }
        }

        /// <summary>
        /// Gets the area map items.
        /// </summary>
        public IEnumerable<MapItemViewModel> MapItemsAreas
        {
            get
            {
                if (MapItems == null)
                {
                    return Array.Empty<MapItemViewModel>();
                }

                return MapItems.Where(x => x is PolyLineMapItemViewModel);
            }
        }

        /// <summary>
        /// Gets the scene render context.
        /// </summary>
        public MapRenderContext ItemsRenderContext
        {
            get
            {
                return _sceneListViewModel.SelectedScene?.ItemsRenderContext;
            }
        }

        public IMapViewPolicy Policy { get; }

        public ISceneNodeViewModelFactory Factory { get; }

        public ICommand RemoveMapItemCommand { get; set; }

        public ICommand ResetMapFilterCommand { get; set; }

        public IMapViewMediator Mediator { get; set; }

        public ISnackbarMessageQueue SnackbarMessageQueue => _snackbarMessageQueue;

        public bool LayerImageVisible
        {
            get
            {
                return _layerImageVisible;
            }
            set
            {
                // Every layer setter raises both hidden-layer properties, since each of them is
                // computed from all three flags.
                SetProperty(ref _layerImageVisible, value);
                OnPropertyChanged(nameof(NumberHiddenLayers));
                OnPropertyChanged(nameof(IsNumberHiddenLayersVisible));
            }
        }

        public bool LayerIntrusionAreasVisible
        {
            get
            {
                return _layerIntrusionAreasVisible;
            }
            set
            {
                SetProperty(ref _layerIntrusionAreasVisible, value);
                OnPropertyChanged(nameof(NumberHiddenLayers));
                OnPropertyChanged(nameof(IsNumberHiddenLayersVisible));

                // Hiding a layer clears the selection so an item on the hidden layer does not stay
                // selected; hiding the image layer does not do this.
                if (!value)
                {
                    SelectionManager.SelectedObject = null;
                }
            }
        }

        public bool LayerDevicesVisible
        {
            get
            {
                return _layerDevicesVisible;
            }
            set
            {
                SetProperty(ref _layerDevicesVisible, value);
                OnPropertyChanged(nameof(NumberHiddenLayers));
                OnPropertyChanged(nameof(IsNumberHiddenLayersVisible));

                if (!value)
                {
                    SelectionManager.SelectedObject = null;
                }
            }
        }

        /// <summary>
        /// Counts hidden layers, e.g. image and devices hidden with areas shown gives 1 + 0 + 1 =
        /// 2.
        /// </summary>
        public int NumberHiddenLayers => (LayerImageVisible ? 0 : 1) +
                                          (LayerIntrusionAreasVisible ? 0 : 1) +
                                          (LayerDevicesVisible ? 0 : 1);

        public bool IsNumberHiddenLayersVisible => NumberHiddenLayers > 0;

        public MapViewModel(
            SceneListViewModel sceneListViewModel,
            IMapViewPolicy policy,
            ISceneNodeViewModelFactory factory,
            ISnackbarMessageQueue snackbarMessageQueue)
        {
            _sceneListViewModel = sceneListViewModel ?? throw new ArgumentNullException(nameof(sceneListViewModel));
            Policy = policy ?? throw new ArgumentNullException(nameof(policy));
            Factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _snackbarMessageQueue = snackbarMessageQueue ?? throw new ArgumentNullException(nameof(snackbarMessageQueue));

            _sceneListViewModel.SelectedSceneChanged += _sceneListViewModelSelectedSceneChangedAsync;

            // The command can run only in edit mode, and RemoveSelectedMapItemAsync checks again
            // in case it is invoked anyway.
            RemoveMapItemCommand = new RelayAsyncCommand(RemoveSelectedMapItemAsync, () => InEditMode);
            ResetMapFilterCommand = new RelayCommand(ResetMapFilter, () => true);

            // All layers start visible, so NumberHiddenLayers starts at 0.
            LayerImageVisible = true;
            LayerIntrusionAreasVisible = true;
            LayerDevicesVisible = true;
        }

        internal async Task AddMapItemAsync(MapItemViewModel viewModel)
        {
            // Without a selected scene the add completes without doing anything.
            await (_sceneListViewModel?.SelectedScene?.AddMapItemAsync(_sceneListViewModel.SelectedScene.SceneId, viewModel) ?? Task.CompletedTask);

            // Alarm state is reapplied after the add so the new item picks up its current
            // processing state at once.
            if (this.Mediator != null)
            {
                HandleAlarmProcessingContext(this.Mediator.AlarmProcessingContext);
            }
        }

        internal Task RemoveMapItemAsync(MapItemViewModel mapItemViewModel)
        {
            // Both this method and UpdateMapItemAsync return a completed task when no scene is
            // selected, so callers can always await them.
            return _sceneListViewModel?.SelectedScene?.RemoveMapItemAsync(_sceneListViewModel.SelectedScene.SceneId, mapItemViewModel)
                   ?? Task.CompletedTask;
        }

        internal Task UpdateMapItemAsync(MapItemViewModel mapItemViewModel)
        {
            return _sceneListViewModel?.SelectedScene?.QueueUpdateMapItemAsync(mapItemViewModel)
                   ?? Task.CompletedTask;
        }

        private async Task RemoveSelectedMapItemAsync()
        {
            if (!InEditMode)
            {
                return;
            }

            if (!(SelectionManager.SelectedObject is MapItemViewModel mapItemViewModel))
            {
                return;
            }

            var messageText = string.Format(Resources.MsgFmtConfirmMapItemRemove, mapItemViewModel.Title);
            var dialog = new ConfirmationDialog { MessageText = messageText };

            // Any result other than an explicit false, including null or a non-boolean value,
            // falls through and removes the item.
            var dialogResult = await DialogHost.Show(dialog, MainWindowDialogHost);

            // Use case: cancel (result type: boolean)
            if (dialogResult is bool boolResult && !boolResult)
            {
                return;
            }

            await RemoveMapItemAsync(mapItemViewModel);
            // The selection is cleared afterwards because the removed item is no longer on the
            // map.
            SelectionManager.SelectedObject = null;
        }

        private void ResetMapFilter()
        {
            LayerImageVisible = true;
            LayerIntrusionAreasVisible = true;
            LayerDevicesVisible = true;
        }

        /// <summary>
        /// Runs as async void from the event, so an exception thrown here is not passed back to the
        /// code that raised SelectedSceneChanged.
        /// </summary>
        private async void _sceneListViewModelSelectedSceneChangedAsync(SceneViewModel scene)
        {
            // Detaching before re-attaching further down keeps the collection handler from being
            // added twice to the same collection.
            if (MapItems != null)
            {
                MapItems.CollectionChanged -= MapItems_CollectionChanged;
            }

            if (!scene.IsInitialized)
            {
                // The property handler is attached before initialization so image changes raised
                // while the scene loads reach SelectedImage.
                scene.PropertyChanged += Scene_PropertyChanged;

                _logger.Verbose($"Scene {scene.Name}: Initializing ...");
                await scene.InitializeAsync(SceneListViewModel.Instance.DevicePerModule);
            }

            // handle alarm processing info on scene changed
            if (this.Mediator != null)
            {
                HandleAlarmProcessingContext(this.Mediator.AlarmProcessingContext);
            }

            if (MapItems != null)
            {
                MapItems.CollectionChanged += MapItems_CollectionChanged;
            }

            // update sorted lists
            OnPropertyChanged(nameof(MapItems));
            // The filtered device and area lists are derived from MapItems, so each needs its own
            // notification to be re-read.
            OnPropertyChanged(nameof(MapItemsDevices));
            OnPropertyChanged(nameof(MapItemsAreas));

            // selected image is updated async by event handler
        }

        /// <summary>
        /// Any add, remove or reset in the item collection refreshes the layer lists built from it.
        /// </summary>
        private void MapItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(MapItems));
            OnPropertyChanged(nameof(MapItemsDevices));
            OnPropertyChanged(nameof(MapItemsAreas));
        }

        private void Scene_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var changedScene = sender as SceneViewModel;
            if (changedScene == null || _sceneListViewModel.SelectedScene == null)
            {
                return;
            }

            // Scenes that were subscribed earlier stay attached, so changes from scenes other than
            // the selected one are ignored here.
            if (_sceneListViewModel.SelectedScene.SceneId == changedScene.SceneId)
            {
                SelectedImage = changedScene.Image;
            }
        }

        public void HandleAlarmProcessingContext(AlarmProcessingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (MapItems == null)
            {
                return;
            }

            // Items with no processing info are reset to None, an empty tooltip and unfocused,
            // which clears state left over from an earlier context.
            foreach (var item in MapItems)
            {
                var info = context.GetProcessingInfo(item.ModuleNodeId);

                item.AlarmProcessingState = info?.State ?? AlarmProcessingState.None;
                item.AlarmProcessingStateToolTip = info?.AlarmTitle ?? string.Empty;
                item.IsFocused = info?.IsFocused ?? false;
            }
        }
    }
}
