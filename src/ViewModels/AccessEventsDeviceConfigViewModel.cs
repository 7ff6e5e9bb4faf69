/*
 * Builds a selectable tree of access-control readers under a single entrance root and returns the
 * chosen reader ids when its dialog closes. InitializeAsync loads scene nodes from the access
 * module, PopulateMapElements and AddChildNodes turn them into a two-level entrance/reader tree
 * held in Devices, and every node is then initialized and deselected. SetDeviceFilter marks nodes
 * whose ids are in a given list and derives a tri-state value for unselected branches from their
 * readers. The last filter is kept so ReloadAsync can rebuild the tree and restore the same
 * selection. Save and cancel close the enclosing dialog with the reader ids or with null.
 */
namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Ixdalin.MapView.Core.Commands;
    using Ixdalin.MapView.Core.SceneNodes;
    using Ixdalin.MapView.Core.Desktop.Common;
    using Ixdalin.MapView.Core.Desktop.Extensions;
    using Ixdalin.MapView.Core.Desktop.Models;
    using Ixdalin.MapView.Core.Desktop.Properties;
    using Ixdalin.MapView.Core.Desktop.SceneNodes;
    using MaterialDesignThemes.Wpf;
    using Serilog;

    public class AccessEventsDeviceConfigViewModel : BindableBase
    {
        /// <summary>
        /// Id of the synthetic root node; GetRootNodeFilter matches on it to decide which map
        /// elements belong under that root.
        /// </summary>
        private const string ROOT_ENTR_ID = "ROOT-ENTR-ID";
        /// <summary>
        /// Device family that marks a node as a reader; only readers become leaf nodes, count
        /// toward tri-state selection and are returned on save.
        /// </summary>
        private const string READER_DEVICEFAMILY = "DeviceFamilies.Reader";

        private readonly ISceneNodeVisualRepository _repository;
        private ObservableCollection<AccessEventsDeviceViewModel> _devices;
        /// <summary>
        /// Last filter passed to SetDeviceFilter, kept so ReloadAsync can reapply it after
        /// InitializeAsync has cleared all selections.
        /// </summary>
        private AccessEventsFilter _latestFilter;

        private readonly ILogger _logger = Log.ForContext<AccessEventsDeviceConfigViewModel>();

        public ObservableCollection<AccessEventsDeviceViewModel> Devices
        {
            get
            {
                return _devices;
            }

            set
            {
                SetProperty(ref _devices, value);
            }
        }

        public ICommand SaveConfigCommand { get; }

        public ICommand CancelConfigCommand { get; }

        public AccessEventsDeviceConfigViewModel(
            ISceneNodeVisualRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));

            Devices = new ObservableCollection<AccessEventsDeviceViewModel>();

            SaveConfigCommand = new RelayCommand(HandleSaveConfigCommand);
            CancelConfigCommand = new RelayCommand(HandleCancelConfigCommand);
        }

        public async Task InitializeAsync()
        {
            var GuidAccess = new Guid("7999AFFD-E03F-46A9-9F7E-AF743ED7AB9C");
            var accessModule = Extensions.ExtensionManager.Instance.Modules
                .FirstOrDefault(m => m.ModuleId == GuidAccess);
            // Without the module the method stops here, so Devices keeps whatever tree it already
            // held.
            if (accessModule == null)
            {
                _logger.Warning($"Could not find access module (Guid={GuidAccess}");
                return;
            }

            var mapElements = await accessModule.SceneNodeProvider.GetAllAsync();
            PopulateMapElements(mapElements.Select(MapElement.From).ToList());

            // Nodes are initialized one after another, and each is deselected afterwards so a
            // fresh load starts with nothing checked.
            foreach (var root in Devices)
            {
                foreach (var d in root.Descendants())
                {
                    await d.InitializeAsync();
                    d.IsSelected = false;
                }
            }
        }

        public async Task ReloadAsync()
        {
            await InitializeAsync();
            // Runs even when InitializeAsync returned early, in which case the filter is reapplied
            // to the existing tree.
            if (_latestFilter != null)
            {
                SetDeviceFilter(_latestFilter.DeviceIds);
            };
        }

        public void SetDeviceFilter(IEnumerable<string> deviceIds)
        {
            // A null list is treated as empty, which deselects every node and still records an
            // empty filter for later reloads.
            deviceIds = deviceIds ?? Array.Empty<string>();
            _latestFilter = new AccessEventsFilter { DeviceIds = deviceIds };
            var flatDevices = Devices.SelectMany(x => x.Descendants()).ToList();

            foreach (var device in flatDevices)
            {
                device.IsSelected = deviceIds.Contains(device.Id);
            }

            // Only unselected nodes with children are revisited, so a parent whose own id was in
            // the list stays true; the value is false when no reader below it is selected, true
            // when all are, and null for a partial selection, e.g. 2 of 3 readers selected gives
            // null.
            foreach (var device in flatDevices.Where(x => x.IsSelected == false && x.Children.Any()))
            {
                var readers = device.Descendants().Where(x => x.MapElement.DeviceFamily == READER_DEVICEFAMILY).ToList();
                var selectedReaders = readers.Where(x => x.IsSelected == true).ToList();

                if (selectedReaders.Count == 0)
                {
                    device.IsSelected = false;
                }
                else if (readers.Count == selectedReaders.Count)
                {
                    device.IsSelected = true;
                }
                else
                {
                    device.IsSelected = null;
                }
            }
        }

        private void HandleSaveConfigCommand()
        {
            // Only readers count: a selected parent without the reader family is left out, and
            // partly selected (null) nodes are ignored.
            var selectedDevices = Devices.SelectMany(x => x.Descendants())
                .Where(x => x.MapElement.DeviceFamily == READER_DEVICEFAMILY && x.IsSelected == true)
                .Select(x => x.Id)
                .ToList();
            // The id list becomes the dialog result, which the caller can tell apart from the null
            // result used by cancel.
            DialogHost.CloseDialogCommand.Execute(selectedDevices, null);
        }

        private void HandleCancelConfigCommand()
        {
            DialogHost.CloseDialogCommand.Execute(null, null);
        }

        private void PopulateMapElements(IReadOnlyList<MapElement> mapElements)
        {
            // With no elements the method returns before replacing Devices, so the previous tree
            // stays bound.
            if (!mapElements.Any())
            {
                return;
            }

            // The root takes its module id from the first element, since the root has no element
            // of its own to take it from.
            var moduleId = mapElements.First().ModuleId;
            var rootEntrance = new AccessEventsDeviceViewModel(
                new MapElement(
                    ROOT_ENTR_ID,
                    null,
                    moduleId,
                    Resources.DeviceHierarchy_RootEntranceName,
                    "01a",
                    "01a",
                    string.Empty,
                    "",
                    Array.Empty<CommandDescriptor>(),
                    SceneNodeCategory.Unmapped,
                    null,
                    null),
                null,
                _repository);

            var rootNodes = new[] { rootEntrance };
            // Each root receives only the elements its filter selects; for the entrance root these
            // are elements with the Entrance category.
            foreach (var root in rootNodes)
            {
                var rootNodePredicate = GetRootNodeFilter(root);
                AddChildNodes(root, mapElements.Where(rootNodePredicate).ToList());
            }

            // Assigning a new collection goes through the Devices setter, so bindings are notified
            // of the rebuilt tree.
            Devices = new ObservableCollection<AccessEventsDeviceViewModel>(rootNodes);
        }

        private void AddChildNodes(AccessEventsDeviceViewModel deviceViewModel, IReadOnlyList<MapElement> devices)
        {
            // We don't want over indexing yet, so we have to make sure, that we add all parent nodes first
            var parentNodes = devices.Where(x => devices.All(y => y.Id != x.ParentId)).ToList();
            // Top-level elements are those whose ParentId matches no id in the list; children are
            // the rest, restricted to readers, so non-reader children are dropped.
            var allChildNodes = devices.Except(parentNodes).Where(x => x.DeviceFamily == READER_DEVICEFAMILY).ToList();

            foreach (var p in parentNodes.OrderBy(x => x.Name))
            {
                var parentViewModel = new AccessEventsDeviceViewModel(p, deviceViewModel, _repository);
                // Only readers whose parent is this top-level element are attached, giving at most
                // two levels; a reader whose parent is another reader is not placed anywhere.
                var childNodes = allChildNodes
                    .Where(x => x.ParentId == parentViewModel.Id)
                    .OrderBy(x => x.Name)
                    .ToList();

                if (childNodes.Count == 0)
                {
                    // no direct children nodes -> parent itself is a node -> no need to add the parent node itself
                    continue;
                }

                // The parent is added only after it is known to have readers, so entrances without
                // readers never appear in the tree.
                deviceViewModel.AddChild(parentViewModel);

                foreach (var child in childNodes)
                {
                    parentViewModel.AddChild(new AccessEventsDeviceViewModel(child, parentViewModel, _repository));
                }
            }
        }

        private static Func<MapElement, bool> GetRootNodeFilter(AccessEventsDeviceViewModel root)
        {
            // Any id other than the entrance root gets a filter that matches nothing, leaving that
            // root empty.
            return root.Id switch
            {
                ROOT_ENTR_ID => new Func<MapElement, bool>(x => x.Category == SceneNodeCategory.Entrance),
                _ => new Func<MapElement, bool>(_ => false)
            };
        }
    }
}
