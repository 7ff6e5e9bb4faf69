/*
 * Keeps the map view's scene tree: it loads every scene from the map view server under a local
 * root node, tracks which node is selected, records back/forward history and expands ancestors
 * when a scene is chosen. Edit-mode commands add, edit, delete, export and set the home scene,
 * each writing to the server first and then patching the local tree. A device-to-scene index maps
 * module node ids to scene ids, so callers can jump to the scene that shows a device and highlight
 * it. InitializeAsync subscribes to server change notifications before it reloads, and
 * TerminateAsync ends that subscription. Notifications never change the tree; they only raise
 * IsStale when the server no longer matches the local copy.
 */
using Ixdalin.Alarms.Client;
using Ixdalin.MapView.Client;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Dialogs;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Notifications;
using Ixdalin.MapView.Core.Policies;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    using Manager;
    using MatrixViewModels;
    using Mediator;
    using Models;
    using Properties;

    public class SceneListViewModel : BaseEditorViewModel
    {
        public delegate void SelectedSceneChangedDel(SceneViewModel scene);

        /// <summary>
        /// Dialog host identifier passed to DialogHost.Show by the add, edit and
        /// delete-confirmation dialogs.
        /// </summary>
        private const string MainWindowDialogHost = "MainWindowDialogHost";
        private static readonly ILogger _logger = Log.ForContext<SceneListViewModel>();
        private readonly IMapViewPolicy _policy;
        private readonly ISceneNodeViewModelFactory _factory;
        private readonly IMapNotification _mapNotification;
        private readonly WpfContext _wpfContext;
        /// <summary>
        /// Rebuilt on every LoadScenes, keyed by module id; each value is a lazy Select over that
        /// module's fetched scene nodes, so MapElement.From runs again each time a value is
        /// enumerated.
        /// </summary>
        private Dictionary<Guid, IEnumerable<MapElement>> _devicesPerModule;
        private bool _isBusy;
        /// <summary>
        /// Raised by OnMapChangeAsync when a notification differs from local state, and cleared
        /// only at the end of a successful LoadScenes; while it is true, incoming notifications are
        /// not examined.
        /// </summary>
        private bool _isStale;
        /// <summary>
        /// Re-entrancy guard for SelectSceneById; a call that arrives while another is running
        /// returns at once without selecting anything.
        /// </summary>
        private bool _inSelectCall;
        private IAsyncDisposable _subscription;
        /// <summary>
        /// Back/forward list of visited scenes; it is reset after every full load and whenever view
        /// mode is entered.
        /// </summary>
        private readonly SceneHistory _sceneHistory = new();
        /// <summary>
        /// Device index from ModuleNodeId to the ids of scenes holding a node for that device. A
        /// scene id repeats once per node, so two nodes of one device on scene 4 give [4, 4].
        /// UpdateScenesPerDeviceAsync builds it, or GetScenesByDeviceIds builds it on demand when
        /// it is still null.
        /// </summary>
        private Dictionary<string, List<int>> _dictScenesPerDevice;
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed instance.
        /// </summary>
        public static SceneListViewModel Instance { get; set; }

        public SceneViewModel RootScene { get; }

        public IEnumerable<SceneViewModel> RootSceneList { get; }

        /// <summary>
        /// Not stored: selection lives in each node's IsSelected flag, and every read walks the
        /// whole tree for the first selected node.
        /// </summary>
        public SceneViewModel? SelectedScene => RootScene?.Descendants().FirstOrDefault(x => x.IsSelected);

        public IDictionary<Guid, IEnumerable<MapElement>> DevicePerModule => _devicesPerModule;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool IsStale
        {
            get => _isStale;
            set => SetProperty(ref _isStale, value);
        }

        /// <summary>
        /// The root may be selected here, because it is the parent for new top-level scenes;
        /// comparing with false also yields false when nothing is selected.
        /// </summary>
        public bool CanAddScene => InEditMode && SelectedScene?.IsNotAuthorizedForDivision == false;
        public bool CanUpdateScene => InEditMode && SelectedScene is not null && SelectedScene != RootScene && !SelectedScene.IsNotAuthorizedForDivision;
        public bool CanDownloadBitmap => InEditMode && SelectedScene is not null && SelectedScene != RootScene && !SelectedScene.IsNotAuthorizedForDivision;
        /// <summary>
        /// Unlike edit and export, deletion is also refused while the scene has child scenes this
        /// user cannot see.
        /// </summary>
        public bool CanDeleteScene => InEditMode && SelectedScene is not null && SelectedScene != RootScene && !SelectedScene.IsNotAuthorizedForDivision && !SelectedScene.HasInvisibleChilds;
        /// <summary>
        /// Scene id 0 is treated by the other methods as the root, so the root can never become the
        /// home scene.
        /// </summary>
        public bool CanSetHomeScene => InEditMode && SelectedScene is not null && SelectedScene.SceneId != 0 && !SelectedScene.IsHome && !SelectedScene.IsNotAuthorizedForDivision;
        public RelayAsyncCommand LoadScenesCommand { get; }
        public RelayAsyncCommand AddSceneCommand { get; }
        public RelayAsyncCommand UpdateSceneCommand { get; }
        public RelayAsyncCommand DeleteSceneCommand { get; }
        public RelayAsyncCommand DownloadBitmapCommand { get; }
        public RelayAsyncCommand SetHomeSceneCommand { get; }
        public IEnumerable<MenuItem> MenuItems { get; }

        public bool CanNavigateBack => _sceneHistory.CanNavigateBack;

        public bool CanNavigateForward => _sceneHistory.CanNavigateForward;

        public IMapViewMediator Mediator { get; set; }

        public event SelectedSceneChangedDel SelectedSceneChanged;

        public SceneListViewModel(
            IMapViewPolicy policy,
            ISceneNodeViewModelFactory factory,
            IMapNotification mapNotification,
            WpfContext wpfContext)
        {
            // Every dependency is required; a null argument fails construction at once.
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
            _factory = factory ?? throw new ArgumentNullException(nameof(factory));
            _mapNotification = mapNotification ?? throw new ArgumentNullException(nameof(mapNotification));
            _wpfContext = wpfContext ?? throw new ArgumentNullException(nameof(wpfContext));

            // Local-only top node, never loaded from the server; LoadScenes attaches every scene
            // whose ParentSceneId is 0 beneath it.
            RootScene =
                new SceneViewModel(_policy, _factory)
                {
                    Name = Resources.RootSceneName,
                    Description = Resources.RootSceneDescription,
                    ParentSceneId = 0,
                };

            // One-element list holding the root, giving views a collection to bind the tree to.
            RootSceneList = new List<SceneViewModel>
            {
                RootScene,
            };

            // Loading is always allowed; the other commands re-evaluate their Can* property
            // whenever UpdateCommandStates runs.
            LoadScenesCommand = new RelayAsyncCommand(
                LoadScenes,
                () => true);

            AddSceneCommand = new RelayAsyncCommand(
                AddNewSceneAsync,
                () => CanAddScene);

            UpdateSceneCommand = new RelayAsyncCommand(
                UpdateSceneAsync,
                () => CanUpdateScene);

            DeleteSceneCommand = new RelayAsyncCommand(
                DeleteSceneAsync,
                () => CanDeleteScene);

            DownloadBitmapCommand = new RelayAsyncCommand(
                DownloadBitmapAsync,
                () => CanDownloadBitmap);

            SetHomeSceneCommand = new RelayAsyncCommand(
                SetHomeSceneAsync,
                () => CanSetHomeScene);

            MenuItems = new List<MenuItem>
            {
                new MenuItem(Resources.MenuItemAddScene) { Command = AddSceneCommand },
                new MenuItem(Resources.MenuItemEditScene) { Command = UpdateSceneCommand },
                new MenuItem(Resources.MenuItemDeleteScene) { Command = DeleteSceneCommand },
                null,
                new MenuItem(Resources.MenuItemExportSceneBitmap) { Command = DownloadBitmapCommand },
                null,
                new MenuItem(Resources.MenuItemSetAsHomeScene) { Command = SetHomeSceneCommand },
            };

            // Copies the new mode onto every node. On entering view mode, history restarts with
            // the current scene as its only entry and the device index is rebuilt from the tree as
            // it stands after editing; command states are refreshed in either mode.
            EditModeChanged += async (_, value) =>
            {
                var scenes = RootScene.Descendants();
                foreach (var scene in scenes)
                {
                    scene.InEditMode = value;
                }

                if (InViewMode)
                {
                    _sceneHistory.Reset();
                    var selectedScene = SelectedScene;
                    if (selectedScene is not null)
                    {
                        _sceneHistory.Append(selectedScene.SceneId, selectedScene.Name, updatePos: true);
                    }

                    await UpdateScenesPerDeviceAsync();
                }

                UpdateCommandStates();
            };

            // Each selection change re-evaluates all command states, since every Can* property
            // depends on SelectedScene.
            SelectedSceneChanged += _ =>
            {
                UpdateCommandStates();
            };

            // When SelectedScene is announced, the selection manager receives the selected map
            // item of the new scene, or null when there is none.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(SelectedScene))
                {
                    SelectionManager.SelectedObject = SelectedScene?.MapItems.FirstOrDefault(x => x.IsSelected);
                }
            };

            // Forwards history changes so bindings to CanNavigateBack and CanNavigateForward are
            // re-read.
            _sceneHistory.HistoryChangedEvent += () =>
            {
                OnPropertyChanged(nameof(CanNavigateBack));
                OnPropertyChanged(nameof(CanNavigateForward));
            };

            Instance = this;
        }

        /// <summary>
        /// Selects the first node flagged IsHome, adding it to history; when no scene is home,
        /// nothing happens.
        /// </summary>
        public async Task SelectHomeScene()
        {
            var homeScene = RootScene.Descendants().FirstOrDefault(x => x.IsHome);
            if (homeScene is not null)
            {
                await SelectSceneById(homeScene.SceneId, true, true);
            }
        }

        /// <summary>
        /// Any earlier subscription is disposed first, so repeated calls leave a single handler.
        /// Subscribing before the reload lets changes that arrive during loading reach
        /// OnMapChangeAsync.
        /// </summary>
        public async Task InitializeAsync()
        {
            await TerminateAsync();

            _subscription = await _mapNotification.SubscribeAsync(OnMapChangeAsync);

            await ReloadAsync();
        }

        /// <summary>
        /// The device index is rebuilt after the scenes load because it is derived from the tree
        /// that the load just produced.
        /// </summary>
        public async Task ReloadAsync()
        {
            if (LoadScenesCommand?.CanExecute(null) == true)
            {
                await LoadScenesCommand.ExecuteAsync(null);
            }

            await UpdateScenesPerDeviceAsync();
        }

        /// <summary>
        /// Safe to call repeatedly; the field is nulled so a second call does nothing.
        /// </summary>
        public async Task TerminateAsync()
        {
            if (_subscription is not null)
            {
                await _subscription.DisposeAsync();
                _subscription = null;
            }
        }

        /// <summary>
        /// Selects a scene and highlights nodes on it, returning false when no scene or no matching
        /// node is found. A sceneId of -1 means "any scene that shows deviceId".
        /// </summary>
        public async Task<bool> NavigateToScene(int sceneId, string deviceId, IEnumerable<string>? highlightSceneNodeIds = null)
        {
            // Example: device D1 sits on scenes 4 and 7. If 7 is selected it stays, so the map
            // does not switch; if scene 2 is selected, the first listed scene, 4, is chosen.
            if (sceneId == -1)
            {
                // better choose scene which is already selected
                var displayedScenes = await GetScenesByDeviceIds(new List<string> { deviceId });
                if (displayedScenes.Count == 0)
                {
                    return false;
                }

                sceneId = displayedScenes.Exists(s => s.Id == SelectedScene!.SceneId)
                    ? SelectedScene!.SceneId
                    : displayedScenes.First().Id;
            }

            // The node is selected by setting IsSelected directly rather than through
            // SelectSceneById, so no history entry or ancestor expansion happens here.
            var scene = RootScene?.Descendants()
                .FirstOrDefault(s => s.SceneId == sceneId);

            if (scene is null)
            {
                return false;
            }

            if (!scene.IsSelected)
            {
                scene.IsSelected = true;

                // give map control some time to recognize map load and set default zoom
                await Task.Delay(500).ConfigureAwait(true);
            }

            // Explicit scene node ids take precedence when the list is non-empty; otherwise nodes
            // of the single device are highlighted.
            return highlightSceneNodeIds != null && highlightSceneNodeIds.Any()
                ? await HighlightSceneNodeOnCurrentMap(highlightSceneNodeIds)
                : await HighlightSceneNodeOnCurrentMap(deviceId);
        }

        public async Task<bool> HighlightSceneNodeOnCurrentMap(string deviceId)
        {
            return await HighlightSceneNodeOnCurrentMap(new List<string> { deviceId });
        }

        /// <summary>
        /// Switches highlighting off on every highlighted item of the current scene in parallel,
        /// then on for items whose ModuleNodeId is in deviceIds. A false result with a scene
        /// selected means no item matched, and earlier highlights have already been cleared.
        /// </summary>
        public async Task<bool> HighlightSceneNodeOnCurrentMap(IEnumerable<string> deviceIds)
        {
            if (SelectedScene == null)
            {
                return false;
            }

            // disable HL on all objects
            var hlItems = SelectedScene.MapItems
                            .Where(x => x.IsHighlightingActive).ToArray();
            await Task.WhenAll(hlItems.Select(item => item.EnableHighlightingAsync(false)));

            var itemsToHighlight = SelectedScene.MapItems.Where(x => deviceIds.Contains(x.ModuleNodeId));
            if (!itemsToHighlight.Any())
            {
                return false;
            }

            // (re-)enable HL on all requested items
            var tasks = SelectedScene.MapItems.Where(x => deviceIds.Contains(x.ModuleNodeId)).Select(item => item.EnableHighlightingAsync(true));
            await Task.WhenAll(tasks);

            return true;
        }

        /// <summary>
        /// Returns one descriptor per scene containing a node for any of the given devices, in the
        /// device index's order; empty input yields an empty list. A scene id missing from the
        /// local tree is named "?".
        /// </summary>
        public async Task<List<SceneDescriptor>> GetScenesByDeviceIds(IEnumerable<string> deviceIds)
        {
            var result = new List<SceneDescriptor>();

            try
            {
                if (!deviceIds.Any())
                {
                    return result;
                }

                // ToDictionary requires every SceneId in the tree to be distinct, otherwise it
                // throws into the catch below.
                var dictScenes = RootScene.Descendants().ToDictionary(x => x.SceneId, x => x);

                // Builds the index on demand by querying the server once per scene, one after
                // another, if UpdateScenesPerDeviceAsync has not filled it yet.
                if (_dictScenesPerDevice is null)
                {
                    _dictScenesPerDevice = new Dictionary<string, List<int>>();
                    foreach (var scene in dictScenes.Values)
                    {
                        var model = await Session.Current.MapViewClient.SceneNodes.QueryAsync(sceneId: scene.SceneId);
                        var nodes = model.SceneNodes;
                        var moduleNodeIds = nodes.Where(n => n.ModuleNodeId != null).Select(n => n.ModuleNodeId).ToList();

                        foreach (var moduleNodeId in moduleNodeIds)
                        {
                            if (!_dictScenesPerDevice.TryGetValue(moduleNodeId, out var scenes))
                            {
                                scenes = new List<int>();
                                _dictScenesPerDevice[moduleNodeId] = scenes;
                            }

                            scenes.Add(scene.SceneId);
                        }
                    }
                }

                // Devices without an entry are skipped rather than looked up, and Distinct merges
                // scenes shared by several devices, so devices A→[4,7] and B→[7,9] give 4, 7, 9.
                var scenesPerDevice = deviceIds.Where(x => _dictScenesPerDevice.Keys.Contains(x))
                                               .Select(id => _dictScenesPerDevice[id]);
                var scenesToAdd = scenesPerDevice.SelectMany(l => l).Distinct();

                foreach (var sceneId in scenesToAdd)
                {
                    if (result.FirstOrDefault(x => x.Id == sceneId) is null)
                    {
                        result.Add(dictScenes.TryGetValue(sceneId, out var scene)
                            ? new SceneDescriptor(sceneId, scene.Name)
                            : new SceneDescriptor(sceneId, "?"));
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the policy reports it and the list built so far is returned,
                // often empty.
                await _policy.HandleAsync(ex, Resources.MsgErrorLoadingScenesFailed);
            }

            return result;
        }

        /// <summary>
        /// Deselects the current node and selects the target on the UI thread, expands its
        /// ancestors, optionally records history, then queues SelectedSceneChanged. An unknown id
        /// shows an error box and changes nothing.
        /// </summary>
        public async Task SelectSceneById(int sceneId, bool addToHistory, bool updatePos = true)
        {
            if (_inSelectCall)
            {
                return;
            }

            _inSelectCall = true;
            _logger.Verbose("Selecting scene by id={0}", sceneId);

            var scenes = RootScene.Descendants().ToArray();
            var newNode = scenes.FirstOrDefault(x => x.SceneId == sceneId);

            if (newNode is not null)
            {
                if (SelectedScene is not null)
                {
                    _wpfContext.Invoke(() => SelectedScene.IsSelected = false);
                }

                _wpfContext.Invoke(() => newNode.IsSelected = true);

                var parentSceneId = newNode.ParentSceneId;
                // Walks up through ParentSceneId until 0 or an id missing from the tree. Example:
                // scene 9 with parent 5, whose parent is 0, expands node 5 only.
                while (parentSceneId != 0)
                {
                    var node = scenes.FirstOrDefault(x => x.SceneId == parentSceneId);
                    if (node is null)
                    {
                        break;
                    }

                    _wpfContext.Invoke(() => node.IsExpanded = true);
                    parentSceneId = node.ParentSceneId;
                }

                if (addToHistory)
                {
                    _sceneHistory.Append(newNode.SceneId, newNode.Name, updatePos);
                }

                // Queued with BeginInvoke, so handlers run after this method has returned.
                InvokeSelectedSceneChanged(newNode);
            }
            else
            {
                await MessageBoxes.DoErrorAsync(Resources.MsgErrorSelectingScene);
            }

            // Cleared only here, after the selection and the history update have completed.
            _inSelectCall = false;
        }

        /// <summary>
        /// NavigateBack supplies the target id, which is appended with updatePos false; forward
        /// navigation below does not append at all.
        /// </summary>
        public async Task NavigateToPreviousScene()
        {
            if (_sceneHistory.CanNavigateBack)
            {
                await SelectSceneById(_sceneHistory.NavigateBack(), true, false);
            }
        }

        public async Task NavigateToNextScene()
        {
            if (_sceneHistory.CanNavigateForward)
            {
                await SelectSceneById(_sceneHistory.NavigateForward(), false, true);
            }
        }

        /// <summary>
        /// Shows the create dialog, creates the scene on the server under the selected scene,
        /// uploads its image, then adds and selects the new node. Every early return leaves the
        /// local tree unchanged.
        /// </summary>
        private async Task AddNewSceneAsync()
        {
            int? parentSceneId = null;
            SceneInfo? newScene = null;
            int newSceneId = 0;

            try
            {
                var vm = new CreateSceneViewModel(Session.Current.GrantedDivisionsProvider.GrantedDivisions);
                var dialog = new CreateSceneDialog { DataContext = vm };

                var result = await DialogHost.Show(dialog, MainWindowDialogHost, CreateSceneDialogClosing);
                // Only an explicit false counts as cancel; any other dialog result continues.
                if (result is bool boolResult && !boolResult)
                {
                    return;
                }

                // A file that fails the size check ends the command without any server call.
                if (!await CreateSceneViewModel.ValidateImageFileSizeAsync(vm.ImagePath))
                {
                    return;
                }

                // The using declaration keeps the file open until the method ends. An opening
                // failure lands in the outer catch and is reported as an image-read error.
                using var imageStream = new FileStream(vm.ImagePath, FileMode.Open, FileAccess.Read);

                try
                {
                    var mapViewClient = Session.Current.MapViewClient;
                    // parentSceneId stays null when the root or nothing is selected, which makes
                    // the new scene top-level.
                    if (SelectedScene is not null && SelectedScene.SceneId != 0)
                    {
                        parentSceneId = SelectedScene.SceneId;
                    }

                    var newSceneInfo = new SceneInfo
                    {
                        Name = vm.Name.Trim(),
                        Description = vm.Description?.Trim(),
                        ParentSceneId = parentSceneId,
                        DivisionId = vm.SelectedDivision.DivisionId
                    };

                    newScene = await mapViewClient.Scenes.CreateAsync(
                        mapViewClient.Id, newSceneInfo);
                    if (newScene is null)
                    {
                        await MessageBoxes.DoErrorAsync(Resources.MsgErrorCreatingScene);
                        return;
                    }

                    var imageToUpload = new SceneImageInfo
                    {
                        SceneId = newScene.Id,
                        ContentType = "image/jpg",
                        Image = StreamToByteArray(imageStream),
                        FileName = Path.GetFileName(vm.ImagePath),
                        // first image to be uploaded (e.g. created scene w/o initial image)
                        ConcurrencyToken = SelectedScene?.ImageConcurrencyToken
                    };

                    newSceneId = newScene.Id;
                    // The scene already exists on the server before this upload; its id is kept so
                    // it can be selected afterwards.
                    var image = await mapViewClient.SceneImages.CreateAsync(mapViewClient.Id, imageToUpload);
                    if (image is null)
                    {
                        await MessageBoxes.DoErrorAsync(Resources.MsgErrorCreatingSceneImage);
                        return;
                    }

                    // adjust concurrency tokens:
                    if (SelectedScene is not null)
                    {
                        // parent scene is modified when adding child - invalidate ImageConcurrencyToken
                        SelectedScene.ImageConcurrencyToken = null;
                        SelectedScene.SceneConcurrencyToken = newScene.ConcurrencyToken;
                    }
                }
                catch (Exception ex)
                {
                    // Server failures are routed through the policy, unlike file errors, which the
                    // outer catch shows in a message box.
                    await _policy.HandleAsync(ex, Resources.MsgErrorCreatingScene);
                    return;
                }
            }
            catch (Exception ex)
            {
                await MessageBoxes.DoErrorAsync(Resources.MsgErrorReadingImage, ex);
                return;
            }

            // Runs only after both server calls succeed; the new node is attached under its parent
            // and then selected with history.
            await CreateSceneViewModelAsync(newScene);
            await SelectSceneById(newSceneId, true, true);
        }

        /// <summary>
        /// Re-reads the selected scene from the server first, so the dialog starts from current
        /// values and the scene's concurrency token. It then saves the edited fields and replaces
        /// the image when a new file was chosen. Any failure, including a null update result, is
        /// handled by the policy.
        /// </summary>
        private async Task UpdateSceneAsync()
        {
            if (SelectedScene is null || SelectedScene.SceneId == 0)
            {
                return;
            }

            try
            {
                int selectedId = SelectedScene.SceneId;
                var mapViewClient = Session.Current.MapViewClient;

                // The policy handles fetch errors and yields null, which ends the command quietly.
                var scene = await _policy.ExecuteAsync(
                     () => mapViewClient.Scenes.GetAsync(selectedId),
                     Resources.MsgErrorUpdatingScene);
                if (scene is null)
                {
                    return;
                }

                var sceneImages = await mapViewClient.SceneImages.QueryAsync(sceneId: selectedId);
                // SingleOrDefault gives null when the scene has no image and throws when it has
                // several.
                var sceneImage = sceneImages.SceneImages.SingleOrDefault();

                SelectedScene.Name = scene.Name;
                SelectedScene.Description = scene.Description;
                SelectedScene.IsHome = scene.IsHome;
                SelectedScene.SceneConcurrencyToken = scene.ConcurrencyToken;

                var vm = new UpdateSceneViewModel(Session.Current.GrantedDivisionsProvider.GrantedDivisions)
                {
                    Name = SelectedScene.Name,
                    Description = SelectedScene.Description,
                    IsHome = SelectedScene.IsHome,
                    SelectedDivision = Session.Current.GrantedDivisionsProvider.GetGrantedDivisionById(scene.DivisionId),
                    AnyPropertyChanged = false,
                };

                var dialog = new UpdateSceneDialog { DataContext = vm };

                var result = await DialogHost.Show(dialog, MainWindowDialogHost, CreateSceneDialogClosing);
                if (result is bool boolResult && !boolResult)
                {
                    return;
                }

                scene.Name = vm.Name.Trim();
                scene.Description = vm.Description?.Trim();
                scene.IsHome = vm.IsHome;
                scene.DivisionId = vm.SelectedDivision.DivisionId;

                // A parent id of 0 means top level on the local side and is sent as null to the
                // server.
                scene.ParentSceneId = SelectedScene.ParentSceneId != 0 ? SelectedScene.ParentSceneId : null;
                var updatedScene = await mapViewClient.Scenes.UpdateAsync(scene.Id, mapViewClient.Id, scene);
                if (updatedScene is null)
                {
                    throw new Exception("Failed to update scene");
                }

                // Scene fields are saved and applied locally before any image work, so a later
                // image failure leaves them updated.
                await UpdateSceneViewModelAsync(SelectedScene, updatedScene);

                // The image is replaced only when a path was chosen and differs from the resource
                // text that marks it as unchanged.
                if (!string.IsNullOrWhiteSpace(vm.ImagePath) && vm.ImagePath != Resources.UpdateSceneDialog_FilenameUnchanged)
                {
                    if (!await CreateSceneViewModel.ValidateImageFileSizeAsync(vm.ImagePath))
                    {
                        return;
                    }

                    using (FileStream imageStream = new FileStream(vm.ImagePath, FileMode.Open, FileAccess.Read))
                    {
                        // A scene without an image gets a new image record for its id; otherwise
                        // the fetched record is reused.
                        if (sceneImage == null)
                        {
                            sceneImage = new SceneImageInfo
                            {
                                SceneId = SelectedScene.SceneId
                            };
                        }

                        sceneImage.ContentType = "image/jpg";
                        sceneImage.Image = StreamToByteArray(imageStream);
                        sceneImage.FileName = Path.GetFileName(vm.ImagePath);

                        await mapViewClient.SceneImages.UpdateAsync(
                            sceneImage.SceneId, mapViewClient.Id, sceneImage);
                        // Applies the uploaded bytes locally, which may shrink the positions of
                        // map items when the new image is smaller.
                        await UpdateImageOfSceneViewModelAsync(SelectedScene, sceneImage);
                    }
                }

                InvokeSelectedSceneChanged(SelectedScene);
            }
            catch (Exception ex)
            {
                await _policy.HandleAsync(ex, Resources.MsgErrorUpdatingScene);
            }
        }

        /// <summary>
        /// Asks for confirmation, re-reads the scene to check for hidden children and get its
        /// current concurrency token, deletes it on the server, then removes the node locally.
        /// Cancel or failure leaves the tree untouched.
        /// </summary>
        private async Task DeleteSceneAsync()
        {
            if (SelectedScene is null || SelectedScene.SceneId == 0)
            {
                return;
            }

            string messageText = string.Format(Resources.MsgFmtConfirmSceneRemove, SelectedScene.Name);
            var dialog = new ConfirmationDialog
            {
                MessageText = messageText
            };

            var result = await DialogHost.Show(dialog, MainWindowDialogHost);

            if (result is bool boolResult && !boolResult)
            {
                return;
            }

            try
            {
                var mapViewClient = Session.Current.MapViewClient;
                var sceneInfo = await mapViewClient.Scenes.GetAsync(SelectedScene.SceneId);
                // Checked against the server copy as well as the local HasInvisibleChilds that
                // gates the command.
                if (sceneInfo.HasInvisibleChilds)
                {
                    throw new Exception("Scene contains child scenes not visible");
                }

                await mapViewClient.Scenes.DeleteAsync(
                    sceneInfo.Id,
                    mapViewClient.Id,
                    concurrencyCheckToken: sceneInfo.ConcurrencyToken);
            }
            catch (Exception ex)
            {
                await _policy.HandleAsync(ex, Resources.MsgErrorDeletingScene);
                return;
            }

            await RemoveSceneViewModel(SelectedScene);
        }

        /// <summary>
        /// Passed to the create and update dialogs as their closing handler; it takes no action.
        /// </summary>
        private static void CreateSceneDialogClosing(object sender, DialogClosingEventArgs eventArgs)
        {
            // do nothing, for possible future usages
        }

        /// <summary>
        /// Decodes the bytes through a MemoryStream into a WPF bitmap.
        /// </summary>
        private static BitmapImage ByteArrayToBitmapImage(byte[] image)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.StreamSource = new MemoryStream(image);
            bitmap.EndInit();
            return bitmap;
        }

        /// <summary>
        /// Copies from the current position to the end and then seeks back, so the stream can be
        /// read again from where it was; this needs a seekable stream. Example: position 0 on a 2
        /// MB file gives a 2 MB array and leaves the position at 0.
        /// </summary>
        private static byte[] StreamToByteArray(Stream input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            var position = input.Position;
            using (var memoryStream = new MemoryStream())
            {
                input.CopyTo(memoryStream);
                input.Seek(position, SeekOrigin.Begin);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Multiplies every map item position by scale, which must lie strictly between 0 and 1;
        /// this method only shrinks positions. Example: (400, 300) at 0.5 becomes (200, 150).
        /// </summary>
        private static void RepositionMapElements(SceneViewModel scene, double scale)
        {
            if (scene is null)
            {
                throw new ArgumentNullException(nameof(scene));
            }

            if (scale <= 0d || scale >= 1d)
            {
                throw new ArgumentOutOfRangeException(nameof(scale));
            }

            _logger.Verbose("RepositionMapElements, scale={0}", scale);
            foreach (var item in scene.MapItems)
            {
                item.PositionOnMap = new Point(item.PositionOnMap.X * scale, item.PositionOnMap.Y * scale);
            }
        }

        /// <summary>
        /// Makes bound controls re-query every command's CanExecute.
        /// </summary>
        private void UpdateCommandStates()
        {
            LoadScenesCommand.RaiseCanExecuteChanged();
            AddSceneCommand.RaiseCanExecuteChanged();
            UpdateSceneCommand.RaiseCanExecuteChanged();
            DeleteSceneCommand.RaiseCanExecuteChanged();
            DownloadBitmapCommand.RaiseCanExecuteChanged();
            SetHomeSceneCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Queued to the UI dispatcher and not awaited, so handlers always run later and on the UI
        /// thread.
        /// </summary>
        private void InvokeSelectedSceneChanged(SceneViewModel scene)
        {
            _wpfContext.BeginInvoke(() => SelectedSceneChanged?.Invoke(scene));
        }

        /// <summary>
        /// Moves a dragged node under a target: the local tree changes first, then the new parent
        /// is written to the server. Dropping a node on itself, or a node whose parent is not in
        /// the tree, does nothing. A failed server call is reported but the local move remains.
        /// </summary>
        internal async Task SetNewParent(SceneViewModel draggedScene, SceneViewModel targetScene)
        {
            if (draggedScene is null)
            {
                throw new ArgumentNullException(nameof(draggedScene));
            }

            if (targetScene is null)
            {
                throw new ArgumentNullException(nameof(targetScene));
            }

            if (draggedScene == targetScene)
            {
                return;
            }

            var oldParent = RootScene.Descendants().FirstOrDefault(x => x.SceneId == draggedScene.ParentSceneId);
            if (oldParent is null)
            {
                return;
            }

            oldParent.Children.Remove(draggedScene);
            draggedScene.ParentSceneId = targetScene.SceneId;
            targetScene.Children.Add(draggedScene);

            var mapViewClient = Session.Current.MapViewClient;
            // The root, id 0, has no server record; a target id of 0 is sent to the server as a
            // null parent.
            if (draggedScene.SceneId != 0)
            {
                var scene = await _policy.ExecuteAsync(
                    () => mapViewClient.Scenes.GetAsync(draggedScene.SceneId),
                    Resources.MsgErrorUpdatingScene);
                if (scene is null)
                {
                    return;
                }

                scene.ParentSceneId = draggedScene.ParentSceneId != 0 ? draggedScene.ParentSceneId : null;

                try
                {
                    await mapViewClient.Scenes.UpdateAsync(scene.Id, mapViewClient.Id, scene);
                }
                catch (Exception ex)
                {
                    await _policy.HandleAsync(ex, Resources.MsgErrorUpdatingScene);
                }
            }
        }

        /// <summary>
        /// Saves the selected scene's image to a chosen file, with the encoder picked from the file
        /// extension; nothing happens for the root, a scene without an image, or a cancelled
        /// dialog.
        /// </summary>
        private async Task DownloadBitmapAsync()
        {
            if (SelectedScene is null || SelectedScene.SceneId == 0 || SelectedScene.Image is null)
            {
                return;
            }

            var dialog = new SaveFileDialog
            {
                FileName = SelectedScene.Name,
                Filter = Resources.FilterMapImageFiles
            };

            if (dialog.ShowDialog() != true)
            {
                return;
            }

            try
            {
                _logger.Verbose("Downloading bitmap {0}", dialog.FileName);

                using var stream = new FileStream(dialog.FileName, FileMode.Create);

                // Example: "C:\maps\floor.png" upper-cases to "C:\MAPS\FLOOR.PNG"; the last dot
                // gives "PNG". A name without a dot is compared whole and falls to the default
                // case.
                var extension = dialog.FileName.ToUpper();
                var index = dialog.FileName.LastIndexOf('.');
                if (index > 0)
                {
                    extension = extension.Substring(index + 1);
                }

                BitmapEncoder encoder;
                switch (extension)
                {
                    case "PNG":
                        encoder = new PngBitmapEncoder();
                        break;
                    case "BMP":
                        encoder = new BmpBitmapEncoder();
                        break;
                    case "JPG":
                    case "JPEG":
                        encoder = new JpegBitmapEncoder();
                        break;
                    default:
                        await MessageBoxes.DoInfoAsync(Resources.MsgErrorFileTypeNotSupported);
                        return;
                }

                encoder.Frames.Add(BitmapFrame.Create(SelectedScene.Image));
                encoder.Save(stream);
            }
            catch (Exception ex)
            {
                await _policy.HandleAsync(ex, Resources.MsgErrorExportingMap);
            }
        }

        /// <summary>
        /// After the server accepts the new home scene, exactly one local node is flagged as home.
        /// Announcing SelectedScene also re-syncs the selection manager through the constructor's
        /// handler.
        /// </summary>
        private async Task SetHomeSceneAsync()
        {
            if (SelectedScene is null || SelectedScene.SceneId == 0)
            {
                return;
            }

            var mapViewClient = Session.Current.MapViewClient;
            try
            {
                await mapViewClient.Scenes.SetHomeSceneAsync(SelectedScene.SceneId, mapViewClient.Id);

                foreach (var scene in RootScene.Descendants())
                {
                    scene.IsHome = scene.SceneId == SelectedScene.SceneId;
                }

                var message = string.Format(Resources.MsgFmtHomeSceneWasSet, SelectedScene.Name);
                await MessageBoxes.DoInfoAsync(message);
                OnPropertyChanged(nameof(SelectedScene));
            }
            catch (Exception ex)
            {
                await _policy.HandleAsync(ex, Resources.MsgErrorUpdatingScene);
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from the server: remembers the selection (-1 when none), selects
        /// the root, disposes and clears the old nodes, loads module scene nodes, then builds the
        /// hierarchy. It restores the previous selection or falls back to the home scene. Errors go
        /// to the policy, and IsBusy is cleared in finally.
        /// </summary>
        private async Task LoadScenes()
        {
            var isRefresh = SelectedScene is not null;
            var selectedSceneId = isRefresh ? SelectedScene.SceneId : -1;
            _logger.Verbose($"Loading scenes (refresh={isRefresh})...");

            var swOverall = Stopwatch.StartNew();
            IsBusy = true;

            // The root is selected before the old nodes are disposed and cleared; the history
            // entry this adds is discarded by the reset at the end.
            await SelectSceneById(RootScene.SceneId, true, true);

            foreach (var child in RootScene.Children)
            {
                child.Dispose();
            }

            RootScene.Children.Clear();

            try
            {
                _devicesPerModule = new Dictionary<Guid, IEnumerable<MapElement>>();

                // Only modules with a scene node provider contribute; one failing module is logged
                // and rethrown, aborting the whole load.
                foreach (var module in ExtensionManager.Instance.Modules.Where(p => p.SceneNodeProvider is not null))
                {
                    try
                    {
                        var sceneNodes = (await module.SceneNodeProvider.GetAllAsync()).ToArray();
                        _devicesPerModule[module.ModuleId] = sceneNodes.Select(MapElement.From);
                    }
                    catch (Exception ex)
                    {
                        _logger.Verbose("Loading devices from module " + module.ModuleName + " failed: " + ex.Message);
                        throw;
                    }
                }

                _logger.Verbose("Loading scenes...");
                var response = await Session.Current.MapViewClient.Scenes.QueryAsync();
                var sceneInfos = response.Scenes.ToArray();

                _logger.Verbose("Creating scenes view models...");
                var sceneModels = sceneInfos
                    .Select(sceneInfo => new SceneViewModel(this, sceneInfo, _policy, _factory) { InEditMode = InEditMode })
                    .ToList();

                _logger.Verbose("Building hierarchy...");
                // Groups by parent id, where 0 means top level. Example: A(1, parent 0), B(2,
                // parent 1), C(3, parent 9) puts A under the root and B under A; C is dropped
                // because scene 9 is not in the response.
                foreach (var group in sceneModels.GroupBy(x => x.ParentSceneId))
                {
                    var sceneViewModels = group.ToList();
                    var parentScene = group.Key == 0
                        ? RootSceneList.First()
                        : sceneModels.FirstOrDefault(e => e.SceneId == group.Key);

                    if (parentScene is not null)
                    {
                        sceneViewModels.ForEach(x => parentScene.Children.Add(x));
                        _wpfContext.Invoke(() => sceneViewModels.ForEach(y => y.IsExpanded = true));
                    }
                }

                _wpfContext.Invoke(() => RootSceneList.First().IsExpanded = true);

                // A negative id means nothing was selected before the load, so the home scene is
                // used; a scene that vanished on reload also falls back to home.
                if (selectedSceneId < 0)
                {
                    await SelectHomeScene();
                }
                else
                {
                    var previousScene = RootScene.Descendants().FirstOrDefault(x => x.SceneId == selectedSceneId);
                    if (previousScene is not null)
                    {
                        await SelectSceneById(previousScene.SceneId, true, true);
                    }
                    else
                    {
                        await SelectHomeScene();
                    }
                }

                // History restarts after the rebuild, and the stale flag is cleared because the
                // tree now matches the server.
                _sceneHistory.Reset();
                IsStale = false;

                swOverall.Stop();
                _logger.Verbose($"Loading scenes completed ({swOverall.ElapsedMilliseconds}ms)");
            }
            catch (Exception ex)
            {
                await _policy.HandleAsync(ex, Resources.MsgErrorLoadingScenesFailed);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a node for a server scene and attaches it under its parent, or under the root for
        /// parent 0, expanding the parent. A parent missing from the tree makes First throw, which
        /// the policy handles, and null is returned.
        /// </summary>
        private async Task<SceneViewModel> CreateSceneViewModelAsync(SceneInfo sceneInfo)
        {
            if (sceneInfo is null)
            {
                throw new ArgumentNullException(nameof(sceneInfo));
            }

            IsBusy = true;
            try
            {
                var sceneModel = new SceneViewModel(this, sceneInfo, _policy, _factory) { InEditMode = InEditMode };
                var parentScene = sceneModel.ParentSceneId == 0
                    ? RootScene
                    : RootScene.Descendants().First(x => x.SceneId == sceneModel.ParentSceneId);

                parentScene.Children.Add(sceneModel);
                _wpfContext.Invoke(() => parentScene.IsExpanded = true);

                return sceneModel;
            }
            catch (Exception ex)
            {
                await _policy.HandleAsync(ex, Resources.MsgErrorLoadingSceneFailed);
                return null;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Applies a server scene to its node: checks the ids match, moves the node when its parent
        /// changed, and copies name, description, token and home flag. It works synchronously and
        /// returns a completed task.
        /// </summary>
        private Task UpdateSceneViewModelAsync(SceneViewModel sceneModel, SceneInfo sceneInfo)
        {
            if (sceneModel is null)
            {
                throw new ArgumentNullException(nameof(sceneModel));
            }

            if (sceneInfo is null)
            {
                throw new ArgumentNullException(nameof(sceneInfo));
            }

            if (sceneInfo.Id != sceneModel.SceneId)
            {
                throw new Exception("The wrong scene is to be updated!");
            }

            // A null parent id on the server side means the root; a parent id not found in the
            // tree is an error.
            var newParent = sceneInfo.ParentSceneId.HasValue
                ? GetSceneViewModel(sceneInfo.ParentSceneId.Value)
                : RootScene;
            if (newParent is null)
            {
                throw new Exception("Parent scene not found");
            }

            var oldParent = RootScene.Descendants().FirstOrDefault(x => x.SceneId == sceneModel.ParentSceneId);
            if (oldParent is not null && newParent.SceneId != oldParent.SceneId)
            {
                oldParent.Children.Remove(sceneModel);
                newParent.Children.Add(sceneModel);
            }

            sceneModel.Name = sceneInfo.Name;
            sceneModel.Description = sceneInfo.Description;
            sceneModel.SceneConcurrencyToken = sceneInfo.ConcurrencyToken;
            // Setting a new home first clears the flag on every node, so at most this node ends up
            // as home.
            if (sceneInfo.IsHome)
            {
                foreach (var scene in RootScene.Descendants())
                {
                    scene.IsHome = false;
                }
            }

            sceneModel.IsHome = sceneInfo.IsHome;
            // Stored as the resolved parent's own id, so a null server parent becomes the root's
            // id.
            sceneModel.ParentSceneId = newParent.SceneId;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces a node's image and token. When the new image is smaller in either dimension,
        /// item positions shrink by the smaller ratio. Example: old 2000×1000, new 1000×800 gives
        /// 0.5 and 0.8, so positions scale by 0.5; an image at least as large in both dimensions
        /// keeps positions unchanged.
        /// </summary>
        private Task UpdateImageOfSceneViewModelAsync(SceneViewModel sceneModel, SceneImageInfo sceneImageInfo)
        {
            if (sceneModel is null)
            {
                throw new ArgumentNullException(nameof(sceneModel));
            }

            if (sceneImageInfo is null)
            {
                throw new ArgumentNullException(nameof(sceneImageInfo));
            }

            var newImage = ByteArrayToBitmapImage(sceneImageInfo.Image);
            if (sceneModel.Image is not null && (newImage.PixelWidth < sceneModel.Image.PixelWidth || newImage.PixelHeight < sceneModel.Image.PixelHeight))
            {
                var scaleX = (double)newImage.PixelWidth / sceneModel.Image.PixelWidth;
                var scaleY = (double)newImage.PixelHeight / sceneModel.Image.PixelHeight;
                RepositionMapElements(sceneModel, Math.Min(scaleX, scaleY));
            }

            sceneModel.Image = newImage;
            sceneModel.ImageConcurrencyToken = sceneImageInfo.ConcurrencyToken;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Detaches a node from its parent; if it was selected, the parent is selected without
        /// adding history. Errors are handled by the policy.
        /// </summary>
        private async Task RemoveSceneViewModel(SceneViewModel sceneModel)
        {
            try
            {
                var parentScene = GetSceneViewModel(sceneModel.ParentSceneId);
                if (parentScene is not null)
                {
                    parentScene.Children.Remove(sceneModel);
                    if (SelectedScene.SceneId == sceneModel.SceneId)
                    {
                        await SelectSceneById(sceneModel.ParentSceneId, false, true);
                    }
                }
            }
            catch (Exception ex)
            {
                await _policy.HandleAsync(ex, Resources.MsgErrorDeletingScene);
            }
        }

        /// <summary>
        /// Linear search of the whole tree; returns null when the id is absent.
        /// </summary>
        private SceneViewModel GetSceneViewModel(int sceneId)
        {
            return RootScene.Descendants().FirstOrDefault(x => x.SceneId == sceneId);
        }

        /// <summary>
        /// Never applies a change; it only decides whether the local tree is out of date and then
        /// sets IsStale on the UI thread. For scenes, local edits copy the server's returned token
        /// onto the node, so a notification echoing such an edit matches and does not set the flag.
        /// </summary>
        private Task OnMapChangeAsync(MapChangeNotification change)
        {
            if (IsStale)
            {
                return Task.CompletedTask;
            }

            var isStale = false;
            if (change.Entity is SceneInfo sceneInfo)
            {
                _logger.Debug($"Received '{change.Action}' notification for {change.Entity.GetType().Name}:'{sceneInfo.Id}' entity");
                isStale = HandleSceneInfoChange(change, sceneInfo);
            }
            else if (change.Entity is SceneImageInfo sceneImageInfo)
            {
                _logger.Debug($"Received '{change.Action}' notification for {change.Entity.GetType().Name}:'{sceneImageInfo.SceneId}' entity");
                // For scene images only updates are checked; created and deleted image
                // notifications never mark the list stale.
                if (change.Action == MapChangeAction.Updated)
                {
                    isStale = HandleSceneImageInfoChange(change, sceneImageInfo);
                }
            }
            else if (change.Entity is SceneNodeInfo sceneNodeInfo)
            {
                _logger.Debug($"Received '{change.Action}' notification for {change.Entity.GetType().Name}:'{sceneNodeInfo.SceneId}' entity");
                isStale = HandleSceneNodeInfoChange(change, sceneNodeInfo);
            }

            if (isStale)
            {
                _wpfContext.Invoke(() => IsStale = true);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Stale when a created scene is unknown locally, an updated scene is unknown or carries a
        /// different token, or a deleted scene is still present.
        /// </summary>
        private bool HandleSceneInfoChange(MapChangeNotification change, SceneInfo sceneInfo)
        {
            var scene = GetSceneViewModel(sceneInfo.Id);
            if (change.Action == MapChangeAction.Created)
            {
                if (scene is null)
                {
                    return true;
                }
            }
            else if (change.Action == MapChangeAction.Updated)
            {
                if (scene is null || !Equals(scene.SceneConcurrencyToken, sceneInfo.ConcurrencyToken))
                {
                    return true;
                }
            }
            else if (change.Action == MapChangeAction.Deleted && scene is not null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stale when the scene is unknown locally or its image token differs from the one in the
        /// notification.
        /// </summary>
        private bool HandleSceneImageInfoChange(MapChangeNotification change, SceneImageInfo sceneImageInfo)
        {
            var scene = GetSceneViewModel(sceneImageInfo.SceneId);
            if (change.Action == MapChangeAction.Updated && (scene is null || !Equals(scene.ImageConcurrencyToken, sceneImageInfo.ConcurrencyToken)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stale when a created node has no local item or a deleted node still has one. An update
        /// counts only when a local item exists with element info whose token differs; unknown
        /// nodes are ignored on update.
        /// </summary>
        private bool HandleSceneNodeInfoChange(MapChangeNotification change, SceneNodeInfo sceneNodeInfo)
        {
            var scene = GetSceneViewModel(sceneNodeInfo.SceneId);
            var mapItem = scene?.MapItems.FirstOrDefault(e => e.SceneNodeId == sceneNodeInfo.Id);
            if (change.Action == MapChangeAction.Created)
            {
                if (mapItem is null)
                {
                    return true;
                }
            }
            else if (change.Action == MapChangeAction.Updated)
            {
                if (mapItem?.MapElement.Info != null && !Equals(mapItem.MapElement.Info.ConcurrencyToken, sceneNodeInfo.ConcurrencyToken))
                {
                    return true;
                }
            }
            else if (change.Action == MapChangeAction.Deleted && mapItem is not null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces the device index wholesale with one built from the tree's current nodes.
        /// </summary>
        private async Task UpdateScenesPerDeviceAsync()
        {
            var dictScenes = RootScene.Descendants().ToDictionary(x => x.SceneId, x => x);
            _dictScenesPerDevice = await GetScenesPerDeviceAsync(dictScenes);
        }

        /// <summary>
        /// Queries scene nodes one scene at a time and records each scene under every ModuleNodeId
        /// it contains. A failed query comes back null through the policy and stops the loop, so
        /// the index then covers only the scenes before it.
        /// </summary>
        private async Task<Dictionary<string, List<int>>> GetScenesPerDeviceAsync(Dictionary<int, SceneViewModel> dictScenes)
        {
            var scenesPerDevice = new Dictionary<string, List<int>>();

            foreach (var scene in dictScenes.Values)
            {
                var model = await _policy.ExecuteAsync(
                    () => Session.Current.MapViewClient.SceneNodes.QueryAsync(sceneId: scene.SceneId),
                    Resources.MsgErrorLoadingScenesFailed);
                if (model is null)
                {
                    break;
                }

                var nodes = model.SceneNodes;
                var moduleNodeIds = nodes.Where(n => n.ModuleNodeId != null).Select(n => n.ModuleNodeId).ToList();

                foreach (var moduleNodeId in moduleNodeIds)
                {
                    if (!scenesPerDevice.TryGetValue(moduleNodeId, out var scenes))
                    {
                        scenes = new List<int>();
                        scenesPerDevice[moduleNodeId] = scenes;
                    }

                    scenes.Add(scene.SceneId);
                }
            }

            return scenesPerDevice;
        }
    }
}
