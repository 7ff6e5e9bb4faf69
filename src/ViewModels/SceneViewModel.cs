/*
 * Represents one scene in a scene tree: its metadata from a SceneInfo, its cover image, its child
 * scenes and the map items placed on it, with Descendants walking such a tree. InitializeAsync
 * loads the image and scene nodes from the session's MapViewClient once. It resolves each node to
 * a MapElement from the caller's devices-per-module lookup and builds item view models through the
 * factory. Adding and removing items go straight to the server, while edits go through
 * QueueUpdateMapItemAsync into a queue drained by a 300 ms timer. One semaphore serializes the
 * queue, the timer handler and Dispose.
 */
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Client;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Policies;
using Ixdalin.MapView.Core.SceneNodes;
using FontAwesome.WPF;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ApplicationSession = Ixdalin.MapView.Core.Desktop.Authorization.Session;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    internal static class ScenesViewModelExtensions
    {
        /// <summary>
        /// Yields the root and then every descendant depth-first using an explicit stack, so deep
        /// trees need no recursion. Because children are pushed in order, the last child of a node
        /// is visited first.
        /// </summary>
        public static IEnumerable<SceneViewModel> Descendants(this SceneViewModel root)
        {
            var nodes = new Stack<SceneViewModel>(new[] { root });
            while (nodes.Count > 0)
            {
                var node = nodes.Pop();
                yield return node;
                foreach (var n in node.Children) nodes.Push(n);
            }
        }
    }

    public class SceneViewModel : BaseEditorViewModel
    {
        private static readonly ILogger _logger = Log.ForContext<SceneViewModel>();

        /// <summary>
        /// Allows one holder at a time. It guards _updateQueue and _updateTimer across
        /// QueueUpdateMapItemAsync, the timer handler and Dispose.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlimQueue = new SemaphoreSlim(1, 1);

        private string _name;
        private string _description;
        private bool _isHome;
        private bool _isSelected;
        private bool _isExpanded;
        private BitmapImage _image;
        private bool _hasInvisibleChilds;
        /// <summary>
        /// Its Elapsed event is raised on a thread-pool thread, so _updateTimer_Elapsed runs off
        /// the thread that queued the items.
        /// </summary>
        private readonly System.Timers.Timer _updateTimer;
        private readonly Queue<MapItemViewModel> _updateQueue;
        private readonly IMapViewPolicy _policy;
        private readonly WpfContext _wpfContext;
        private bool _isNotGrantedForDivision;

        public int SceneId { get; set; }
        public int ParentSceneId { get; set; }

        public string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value);
                OnPropertyChanged(nameof(ToolTip));
            }
        }

        public string Description { get => _description; set { SetProperty(ref _description, value); OnPropertyChanged(nameof(ToolTip)); } }
        public bool IsHome { get => _isHome; set => SetProperty(ref _isHome, value); }
        public bool IsNotAuthorizedForDivision { get => _isNotGrantedForDivision; set => SetProperty(ref _isNotGrantedForDivision, value); }
        public bool HasInvisibleChilds { get => _hasInvisibleChilds; set => SetProperty(ref _hasInvisibleChilds, value); }
        /// <summary>
        /// Both indicators show only in edit mode. The constructor's EditModeChanged handler raises
        /// their change notifications when the mode flips.
        /// </summary>
        public bool IndicateChildsOfNotAllowedDivision => _hasInvisibleChilds && !_isNotGrantedForDivision && InEditMode;
        public bool IndicateNotAuthorizedForDivision => _isNotGrantedForDivision && InEditMode;

        public byte[] SceneConcurrencyToken { get; set; }
        public byte[] ImageConcurrencyToken { get; set; }

        /// <summary>
        /// Lines are chosen by precedence: missing division permission first, then hidden children.
        /// Otherwise it shows the image size, such as 1920x1080, or a not-yet-loaded notice while
        /// Image is null. The Name, Description and Image setters notify ToolTip so bindings
        /// refresh.
        /// </summary>
        public string ToolTip
        {
            get
            {
                var toolTip = Resources.TooltipName + ": " + Name + "\n" +
                              Resources.TooltipDescription + ": " + Description;

                if (IsNotAuthorizedForDivision)
                {
                    toolTip += "\n" + Resources.TooltipNoPermissionForSceneDivision;
                }
                else if (HasInvisibleChilds && !IsNotAuthorizedForDivision)
                {
                    toolTip += "\n" + Resources.TooltipHasChildsOfNotAllowedDivision;
                }
                else
                {
                    if (Image != null)
                    {
                        toolTip += $"\n{Image.PixelWidth}x{Image.PixelHeight}";
                    }
                    else
                    {
                        toolTip += "\n" + Resources.InfoImageNotYetLoaded;
                    }
                }

                return toolTip;
            }
        }

        public BitmapImage Image
        {
            get => _image;

            set
            {
                SetProperty(ref _image, value);
                OnPropertyChanged(nameof(ToolTip));
            }
        }

        public ObservableCollection<MapItemViewModel> MapItems { get; }
        public ObservableCollection<SceneViewModel> Children { get; }

        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
        public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }

        public bool IsInitialized { get; private set; }

        public MapRenderContext ItemsRenderContext { get; }

        public ISceneNodeViewModelFactory Factory { get; }

        public SceneViewModel(IMapViewPolicy policy, ISceneNodeViewModelFactory factory)
        {
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
            Factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _wpfContext = new WpfContext();

            MapItems = new ObservableCollection<MapItemViewModel>();
            Children = new ObservableCollection<SceneViewModel>();
            ItemsRenderContext = new MapRenderContext();

            // Pushes the new edit mode down to every map item and direct child scene.
            EditModeChanged += delegate (object sender, bool value)
            {
                foreach (var item in MapItems)
                {
                    item.InEditMode = value;
                }

                foreach (var sceneNodeViewModel in Children)
                {
                    sceneNodeViewModel.InEditMode = value;
                }

                OnPropertyChanged(nameof(IndicateChildsOfNotAllowedDivision));
                OnPropertyChanged(nameof(IndicateNotAuthorizedForDivision));
            };

            _updateQueue = new Queue<MapItemViewModel>();
            // Created stopped. QueueUpdateMapItemAsync starts it the first time an item is queued.
            _updateTimer = new System.Timers.Timer(300);
            _updateTimer.Elapsed += _updateTimer_Elapsed;

            _isNotGrantedForDivision = false;
        }

        public SceneViewModel(
            SceneListViewModel sceneListViewModel,
            SceneInfo sceneInfo,
            IMapViewPolicy policy, ISceneNodeViewModelFactory factory)
            : this(policy, factory)
        {
            if (sceneInfo == null)
            {
                throw new ArgumentNullException(nameof(sceneInfo));
            }

            SceneId = sceneInfo.Id;
            Name = sceneInfo.Name;
            Description = sceneInfo.Description ?? string.Empty;
            IsHome = sceneInfo.IsHome;
            // A scene without a parent gets ParentSceneId 0.
            ParentSceneId = sceneInfo.ParentSceneId ?? default;
            SceneConcurrencyToken = sceneInfo.ConcurrencyToken;
            HasInvisibleChilds = sceneInfo.HasInvisibleChilds;

            // Assigned through the field, so division permission is evaluated once, at
            // construction, against the current session, and it raises no change notification.
            _isNotGrantedForDivision =
                !ApplicationSession.Current.GrantedDivisionsProvider.IsGrantedForDivision(sceneInfo.DivisionId);
        }

        private static MapElement GetMapElement(IDictionary<Guid, IEnumerable<MapElement>> devicesPerModule, SceneNodeInfo sceneNodeInfo)
        {
            // Resolves a stored scene node to a MapElement. Nodes of module "Internal" are built
            // locally, with an icon from the node properties, falling back to ExternalLink when
            // the name is not a FontAwesomeIcon member. Any other ModuleId must be a GUID, since
            // Guid.Parse throws otherwise, and must name a module present in devicesPerModule, or
            // an InvalidOperationException is thrown. A device missing from that module becomes a
            // RemovedMapElement, so the node still shows.
            MapElement mapElement;
            if (sceneNodeInfo.ModuleId == "Internal")
            {
                var iconName = PropertiesHelper.GetIconName(sceneNodeInfo.JsonProperties, sceneNodeInfo.ModuleNodeId);
                ImageSource imageSource = ImageAwesome.CreateImageSource(Enum.TryParse(iconName, out FontAwesomeIcon fas) ? fas : FontAwesomeIcon.ExternalLink, Brushes.Black);
                var sceneNodeVisual = new SceneNodeVisual(sceneNodeInfo.ModuleNodeId, sceneNodeInfo.Name, sceneNodeInfo.ModuleId, new IconSet(new[] { imageSource }));
                mapElement = new MapElement(
                    id: sceneNodeInfo.ModuleNodeId,
                    parentId: string.Empty,
                    moduleId: sceneNodeInfo.ModuleId,
                    name: sceneNodeInfo.Name,
                    typeId: sceneNodeInfo.Name,
                    typeName: string.Empty,
                    deviceFamily: string.Empty,
                    description: sceneNodeInfo.Description,
                    commands: null,
                    category: SceneNodeCategory.Internal,
                    visual: sceneNodeVisual,
                    sceneNodeInfo: sceneNodeInfo);
            }
            else
            {
                var moduleId = Guid.Parse(sceneNodeInfo.ModuleId);
                if (!devicesPerModule.ContainsKey(moduleId))
                {
                    throw new InvalidOperationException("Could not find provider for " + sceneNodeInfo.ModuleId);
                }

                var devices = devicesPerModule[moduleId];

                mapElement = devices.FirstOrDefault(e => e.Id == sceneNodeInfo.ModuleNodeId);
                if (mapElement == null)
                {
                    _logger.Warning("Could not find device with ID " + sceneNodeInfo.ModuleNodeId +
                                    ", using RemovedMapElement instead");
                    mapElement = new RemovedMapElement(sceneNodeInfo.ModuleId);
                }

                // Attaches the stored node info to the resolved element; UpdateMapItemAsync and
                // RemoveMapItemAsync later read it from there.
                mapElement.Info = sceneNodeInfo;
            }

            return mapElement;
        }

        internal async Task InitializeAsync(IDictionary<Guid, IEnumerable<MapElement>> devicesPerModule)
        {
            if (devicesPerModule is null)
                throw new ArgumentNullException(nameof(devicesPerModule));

            if (IsInitialized)
            {
                // Already initialized.
                return;
            }

            // Set before the first await, so a second call made while loading is still in progress
            // returns at once instead of loading twice.
            IsInitialized = true;

            // Scenes of a division the user may not access stay empty and count as initialized, so
            // they are never queried.
            if (SceneId != default(int) && IsNotAuthorizedForDivision)
            {
                MapItems.Clear();
                Image = null;
                return;
            }

            try
            {
                #region Load cover image of scene

                // SceneId 0 skips the cover image but still queries scene nodes with id 0.
                if (SceneId != default(int))
                {
                    var queryResult = await ApplicationSession.Current.MapViewClient.SceneImages.QueryAsync(SceneId);

                    var sceneImageInfo = queryResult.SceneImages.FirstOrDefault();

                    // A missing or empty image aborts the whole load: the catch below reports it
                    // and resets IsInitialized, and map items are not loaded.
                    if (sceneImageInfo?.Image == null || sceneImageInfo.Image.Length == 0)
                        throw new Exception(@"Failed to load image");

                    var image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = new MemoryStream(sceneImageInfo.Image);
                    image.EndInit();
                    image.CacheOption = BitmapCacheOption.None;
                    Image = image;
                    ImageConcurrencyToken = sceneImageInfo.ConcurrencyToken;
                }

                #endregion

                #region Load MapItems (scene nodes)

                MapItems.Clear();

                var queryResponse = await ApplicationSession.Current.MapViewClient.SceneNodes.QueryAsync(sceneId: SceneId);

                var sceneNodeInfos = queryResponse.SceneNodes;

                // An empty scene returns early but remains initialized.
                if (sceneNodeInfos == null || !sceneNodeInfos.Any())
                {
                    _logger.Verbose("Scene " + Name + " has no scene nodes");
                    return;
                }

                // Counts removed elements that needed a fallback position, to lay them out in
                // columns of ten.
                var iNoRemoved = 0;

                foreach (var sceneNodeInfo in sceneNodeInfos)
                {
                    var sceneNode = GetMapElement(devicesPerModule, sceneNodeInfo);
                    var mapItem = await Factory.CreateAsync(sceneNode, ItemsRenderContext, null, InEditMode, false);
                    if (sceneNode is RemovedMapElement)
                    {
                        // An item with either coordinate 0 counts as unplaced. Example: the 14th
                        // such item has iNoRemoved 13, giving x = 100 + 1 * 200 = 300 and y = 50 +
                        // 3 * 100 = 350.
                        if (mapItem.PositionOnMap.X == 0 || mapItem.PositionOnMap.Y == 0)
                        {
                            var x = (100 + (iNoRemoved / 10) * 200);
                            var y = (50 + (iNoRemoved % 10) * 100);
                            mapItem.PositionOnMap = new Point(x, y);
                            iNoRemoved++;
                        }
                    }
                    // Links the element back to the view model built for it.
                    sceneNode.Tag = mapItem;
                    MapItems.Add(mapItem);
                }

                #endregion
            }
            catch (Exception ex)
            {
                IsInitialized = false; // Retry next time initialization is requested.

                await _policy.HandleAsync(ex, Resources.MsgErrorLoadingMapItemsFailed);
            }
        }

        /// <summary>
        /// Persists a new scene node for viewModel under sceneId, sending Id 0 so the server
        /// assigns one, then stores the returned id and info on the view model. The item joins
        /// MapItems even when the server returns no info, but not when the call throws. Errors go
        /// to the policy and are not rethrown.
        /// </summary>
        internal async Task AddMapItemAsync(int sceneId, MapItemViewModel viewModel)
        {
            try
            {
                var mapViewClient = ApplicationSession.Current.MapViewClient;
                var sceneNode = new SceneNodeInfo()
                {
                    Id = 0,
                    ModuleId = viewModel.ModuleId,
                    ModuleNodeId = viewModel.ModuleNodeId,
                    SceneId = sceneId,
                    Name = viewModel.Title,
                    Description = string.Empty
                };

                _wpfContext.Invoke(() =>
                {
                    PropertiesHelper.SetProperties(viewModel, sceneNode);
                });

                var sceneNodeInfoResult = await mapViewClient.SceneNodes.CreateAsync(mapViewClient.Id, sceneNode);
                if (sceneNodeInfoResult != null)
                {
                    viewModel.SceneNodeId = sceneNodeInfoResult.Id;
                    viewModel.MapElement.Info = sceneNodeInfoResult;
                }
                else
                {
                    _logger.Warning("Could not get SceneNodeInfo from result");
                }

                MapItems.Add(viewModel);
            }
            catch (Exception ex)
            {
                await _policy.HandleAsync(ex, Resources.MsgErrorAddingMapItemFailed);
            }
        }

        internal async Task UpdateMapItemAsync(MapItemViewModel mapItemViewModel)
        {
            try
            {
                var mapViewClient = ApplicationSession.Current.MapViewClient;
                // Items without Info cannot be updated and are skipped with a warning.
                if (mapItemViewModel.MapElement?.Info == null)
                {
                    _logger.Warning("UpdateMapItemAsync: MapElement.Info is not set");
                    return;
                }

                // The element's existing Info object is edited in place and sent, then replaced
                // with the copy the server returns.
                var sceneNode = mapItemViewModel.MapElement.Info;
                sceneNode.ModuleId = mapItemViewModel.ModuleId;
                sceneNode.ModuleNodeId = mapItemViewModel.ModuleNodeId;
                sceneNode.SceneId = SceneId;
                // A link (module "Internal") has no module name to fall back on, so it keeps its own title.
                if (mapItemViewModel.Title == mapItemViewModel.MapElement.OriginalName && mapItemViewModel.ModuleId != "Internal")
                {
                    // An unchanged title is stored as MapElement.UseDefaultKey instead of the text
                    // itself.
                    sceneNode.Name = MapElement.UseDefaultKey;
                }
                else
                {
                    sceneNode.Name = mapItemViewModel.Title;
                }

                sceneNode.Description = string.Empty;

                _wpfContext.Invoke(() =>
                {
                    PropertiesHelper.SetProperties(mapItemViewModel, sceneNode);
                });

                var updatedSceneNode =
                    await mapViewClient.SceneNodes.UpdateAsync(sceneNode.Id, mapViewClient.Id, sceneNode);
                _wpfContext.Invoke(() => mapItemViewModel.MapElement.Info = updatedSceneNode);
            }
            catch (Exception ex)
            {
                // Errors are reported through the policy instead of thrown, so one failing item
                // does not stop the timer's drain loop.
                await _policy.HandleAsync(ex, Resources.MsgErrorUpdatingMapItemFailed);
            }
        }

        internal async Task RemoveMapItemAsync(int sceneId, MapItemViewModel mapItem)
        {
            // Argument and membership checks throw to the caller. Only failures inside the try
            // below are routed to the policy.
            if (mapItem is null)
                throw new ArgumentNullException(nameof(mapItem));

            if (!MapItems.Contains(mapItem))
                throw new InvalidOperationException($"Map item {mapItem.Title} not found");

            try
            {
                var mapViewClient = ApplicationSession.Current.MapViewClient;
                // The node is deleted on the server first and removed locally only after that
                // succeeds, so a failed delete leaves the item shown.
                await mapViewClient.SceneNodes.DeleteAsync(mapItem.MapElement.Info.Id, mapViewClient.Id);
                MapItems.Remove(mapItem);
            }
            catch (Exception ex)
            {
                await _policy.HandleAsync(ex, Resources.MsgErrorRemovingMapItemFailed);
            }
        }

        internal async Task QueueUpdateMapItemAsync(MapItemViewModel mapItem)
        {
            try
            {
                await _semaphoreSlimQueue.WaitAsync();
                // Stopping and restarting the timer restarts its 300 ms countdown. A burst of
                // quick changes is therefore sent once the burst pauses, not once per change.
                _updateTimer.Stop();
                // An item already waiting is not enqueued again. Its current state is read when
                // UpdateMapItemAsync runs.
                if (!_updateQueue.Contains(mapItem))
                {
                    _logger.Debug("Adding mapitem " + mapItem.ModuleNodeId + " to update queue");
                    _updateQueue.Enqueue(mapItem);
                }

                _updateTimer.Start();
            }
            finally
            {
                _semaphoreSlimQueue.Release();
            }
        }

        private async void _updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Holds the semaphore for the whole drain, including each awaited server update,
                // so queueing callers and Dispose wait until it finishes. An overlapping tick
                // waits too and then finds the queue empty.
                await _semaphoreSlimQueue.WaitAsync();
                _updateTimer.Enabled = false;
                var unavailableItems = new List<MapItemViewModel>();
                while (_updateQueue.Any())
                {
                    var qmapItem = _updateQueue.Dequeue();
                    // Items still being dragged are held back and re-queued after the loop, so
                    // their update is sent on a later tick once the drag ends.
                    if (qmapItem.IsDragActive)
                    {
                        unavailableItems.Add(qmapItem);
                        continue;
                    }

                    await UpdateMapItemAsync(qmapItem);
                }

                unavailableItems.ForEach(x => _updateQueue.Enqueue(x));
                // With AutoReset at its default of true, the re-enabled timer keeps ticking every
                // 300 ms, which retries held-back items. If the drain throws, the timer stays
                // disabled until the next QueueUpdateMapItemAsync call starts it.
                _updateTimer.Enabled = true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Update timer crashed");
            }
            finally
            {
                _semaphoreSlimQueue.Release();
            }
        }

        public override string ToString()
        {
            // For example, scene 42 named Lobby gives "42: Lobby".
            return $"{SceneId}: {Name}";
        }

        public void Dispose()
        {
            try
            {
                // Waits synchronously for any running drain before disposing the timer, so the
                // timer is not torn down mid-update. This blocks the calling thread meanwhile.
                _semaphoreSlimQueue.Wait();
                _updateTimer?.Dispose();
            }
            finally
            {
                _semaphoreSlimQueue.Release();
            }
        }
    }
}
