/*
 * Loads scene nodes from a provider, converts them to MapElement values and arranges them as a
 * device tree under five synthetic top-level nodes, one per category group. Within each group,
 * elements are nested by ParentId and sorted by Name, and every node is initialized once the tree
 * is attached. Setting SelectedDevice highlights that node on the current map through the
 * mediator. NavigateToDeviceAsync finds a node by id, expands the path to it, collapses all other
 * branches and selects it, applying these UI changes through the WPF context.
 */
namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
  using Ixdalin.MapView.Core.Desktop.Common;
  using Ixdalin.MapView.Core.Desktop.Mediator;
  using Ixdalin.MapView.Core.Desktop.Properties;
  using Ixdalin.MapView.Core.Desktop.SceneNodes;
  using Ixdalin.MapView.Core.Policies;
  using Ixdalin.MapView.Core.SceneNodes;
  using Serilog;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Linq;
  using System.Threading.Tasks;

  /// <summary>
  /// Represents the view model for a list of devices.
  /// </summary>
  public class DeviceListViewModel : BaseEditorViewModel
  {
    private static readonly ILogger _logger = Log.ForContext<DeviceListViewModel>();

    /// <summary>
    /// These ids mark the synthetic top-level nodes; GetRootNodeFilter switches on them to choose
    /// which elements each of these nodes collects.
    /// </summary>
    private const string ROOT_DMS_ID = "ROOT-DMS-ID";
    private const string ROOT_MAC_ID = "ROOT-MAC-ID";
    private const string ROOT_AMC_ID = "ROOT-AMC-ID";
    private const string ROOT_ENTR_ID = "ROOT-ENTR-ID";
    private const string ROOT_INTPANEL_ID = "ROOT-INTPANEL-ID";

    private readonly WpfContext _wpfContext;
    private readonly IMapViewPolicy _policy;
    private readonly ISceneNodeVisualRepository _repository;
    private readonly IMapViewMediator _mediator;

    /// <summary>
    /// Gets the title of the device list.
    /// </summary>
    public string Title { get; }

    /// <summary>
    /// Gets the collection of device view models.
    /// </summary>
    public ObservableCollection<DeviceViewModel> Devices { get; private set; }

    private DeviceViewModel _selectedDevice;
    /// <summary>
    /// Gets or sets the selected device.
    /// </summary>
    public DeviceViewModel SelectedDevice
    {
      get => _selectedDevice;
      set
      {
        // Change notification is raised first, then the node is highlighted; assigning null only
        // clears the selection and sends nothing to the mediator.
        this.SetProperty(ref _selectedDevice, value);
        if (_selectedDevice != null)
        {
          _mediator.HighlightSceneNodeOnCurrentMap(_selectedDevice.Id);
        }
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DeviceListViewModel"/> class.
    /// </summary>
    public DeviceListViewModel(
      string title,
      IMapViewPolicy policy,
      ISceneNodeVisualRepository repository,
      IMapViewMediator mediator)
    {
      _wpfContext = new WpfContext();
      _policy = policy ?? throw new ArgumentNullException(nameof(policy));
      _repository = repository ?? throw new ArgumentNullException(nameof(repository));
      _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
      this.Title = title;
    }

    /// <summary>
    /// Any exception is caught and shown in an error message box, so callers never see a failure.
    /// With clearExisting false, the new top-level nodes are appended after the existing ones.
    /// </summary>
    internal async Task LoadMapElementsAsync(string moduleId, ISceneNodeProvider provider, bool clearExisting = true)
    {
      try
      {
        _logger.Verbose("Loading devices...");
        var sw = Stopwatch.StartNew();

        if (clearExisting && this.Devices != null)
        {
          this.Devices.Clear();
        }

        var mapElements = (await provider.GetAllAsync())
          .Select(MapElement.From)
          .ToList();

        var devices = PopulateMapElements(mapElements);
        if (this.Devices == null)
        {
          // The collection is created only on the first load. Later loads clear and refill the
          // same instance, so bindings to Devices keep working.
          this.Devices = new ObservableCollection<DeviceViewModel>(devices!);
        }
        else
        {
          foreach (var device in devices!)
          {
            this.Devices.Add(device);
          }
        }

        // Initialization waits until the whole tree is attached and awaits each node in turn,
        // including the synthetic roots, because Descendants yields the root itself. Roots kept
        // from an earlier load are initialized again.
        foreach (var root in this.Devices)
        {
          foreach (var device in root.Descendants())
          {
            await device.InitializeAsync();
          }
        }

        sw.Stop();
        _logger.Verbose($"Devices have been loaded ({sw.ElapsedMilliseconds}ms)");
      }
      catch (Exception ex)
      {
        await MessageBoxes.DoErrorAsync(Resources.MsgErrorLoadingDevicesFailed, ex);
      }
    }

    internal Task<bool> NavigateToDeviceAsync(string deviceId)
    {
      // AllDevices searches every tree depth-first. If several nodes share the id, the first one
      // found wins. The method runs synchronously and returns an already completed task.
      var device = AllDevices().FirstOrDefault(x => x.Id == deviceId);
      if (device == null)
      {
        return Task.FromResult(false);
      }

      // clear current node selection, if any
      if (this.SelectedDevice != null)
      {
        _wpfContext.Invoke(() => this.SelectedDevice.IsSelected = false);
      }

      var anyOperationSucceeded = false;
      // Every root is walked, not only the one holding the target, so branches in the other trees
      // are collapsed as well.
      foreach (var root in Devices)
      {
        var operationSucceeded = _wpfContext.Invoke(() => ExpandPathToDevice(root, device.Id));
        if (operationSucceeded)
        {
          anyOperationSucceeded = true;
        }
      }
      if (anyOperationSucceeded)
      {
        // The device is selected only when some root actually contained the path to it.
        _wpfContext.Invoke(() => device.IsSelected = true);
      }

      return Task.FromResult(anyOperationSucceeded);
    }

    /// <summary>
    /// Builds the hierarchy for root DMS, root MAC and root AMC
    /// </summary>
    /// <param name="mapElements">All the map elements in a given map</param>
    /// <returns>List of DeviceViewModels to add to the tree</returns>
    private IEnumerable<DeviceViewModel> PopulateMapElements(IReadOnlyList<MapElement> mapElements)
    {
      // An empty input yields no top-level nodes at all. Otherwise the module id of the first
      // element is used for every synthetic node.
      if (mapElements.Count == 0)
      {
        return Array.Empty<DeviceViewModel>();
      }

      // static root nodes for devices hierarchy
      var moduleId = mapElements[0].ModuleId;
      var commands = Array.Empty<Commands.CommandDescriptor>();

      var rootDMS = new DeviceViewModel(_policy, _repository, _mediator,
        new MapElement(ROOT_DMS_ID, null, moduleId, Resources.DeviceHierarchy_RootDMSName, "DMS", "DMS", String.Empty, "", commands, SceneNodeCategory.None));

      var rootMAC = new DeviceViewModel(_policy, _repository, _mediator,
        new MapElement(ROOT_MAC_ID, null, moduleId, Resources.DeviceHierarchy_RootMACName, "MAC", "MAC", String.Empty, "", commands, SceneNodeCategory.None));

      var rootAMC = new DeviceViewModel(_policy, _repository, _mediator,
        new MapElement(ROOT_AMC_ID, null, moduleId, Resources.DeviceHierarchy_RootAMCName, "AMC", "AMC", String.Empty, "", commands, SceneNodeCategory.None));

      var rootENTR = new DeviceViewModel(_policy, _repository, _mediator,
        new MapElement(ROOT_ENTR_ID, null, moduleId, Resources.DeviceHierarchy_RootEntranceName, "01a", "01a", String.Empty, "", commands, SceneNodeCategory.None));

      var rootINTPANEL = new DeviceViewModel(_policy, _repository, _mediator,
        new MapElement(ROOT_INTPANEL_ID, null, moduleId, Resources.DeviceHierarchy_RootIntPanelsName, "IPanel_B9512G", "IPanel_B9512G", String.Empty, "", commands, SceneNodeCategory.None));

      // apped all devices node to their respective trees
      DeviceViewModel[] devices = { rootDMS, rootMAC, rootAMC, rootENTR, rootINTPANEL };
      // Each element lands under the root whose filter matches its category. The five filters test
      // disjoint categories, and elements of any other category are left out of the tree.
      foreach (var d in devices)
      {
        var filter = GetRootNodeFilter(d);
        AddChildNodes(d, mapElements.Where(filter).ToList());
      }

      // only add devices that have child nodes
      return devices.Where(x => x.Children.Any());
    }

    /// <summary>
    /// An unrecognized root id gets a filter that rejects everything. That root stays childless and
    /// is then dropped by PopulateMapElements.
    /// </summary>
    private static Func<MapElement, bool> GetRootNodeFilter(DeviceViewModel root)
    {
      return root.Id switch
      {
        ROOT_DMS_ID => x => x.Category == SceneNodeCategory.Sensor,
        ROOT_MAC_ID => x => x.Category == SceneNodeCategory.MACIo,
        ROOT_AMC_ID => x => x.Category == SceneNodeCategory.AMCIo,
        ROOT_ENTR_ID => x => x.Category == SceneNodeCategory.Entrance,
        ROOT_INTPANEL_ID => x => x.Category == SceneNodeCategory.AmcNode || x.Category == SceneNodeCategory.MacNode || x.Category == SceneNodeCategory.DmsNode,
        _ => _ => false,
      };
    }

    private void AddChildNodes(DeviceViewModel rootDeviceViewModel, IReadOnlyList<MapElement> devices)
    {
      // get all nodes whose parent is not part of the given devices
      var rootNodes = devices.Where(x => !devices.Any(y => y.Id == x.ParentId)).ToList();
      var remaining = devices.Except(rootNodes).ToList();

      foreach (var device in rootNodes.OrderBy(x => x.Name))
      {
        rootDeviceViewModel.AddChild(new DeviceViewModel(_policy, _repository, _mediator, device));
      }

      // Checks all nodes are added in order and with their children, at any depth
      var parents = new Queue<DeviceViewModel>(rootDeviceViewModel.Children);
      while (parents.Count > 0)
      {
        var parentDeviceViewModel = parents.Dequeue();
        foreach (var childDevice in remaining.Where(x => x.ParentId == parentDeviceViewModel.Id).OrderBy(x => x.Name))
        {
          var newSubDeviceViewModel = new DeviceViewModel(_policy, _repository, _mediator, childDevice);
          parentDeviceViewModel.AddChild(newSubDeviceViewModel);
          parents.Enqueue(newSubDeviceViewModel);
        }
      }
    }

    /// <summary>
    /// The result includes the synthetic roots. Descendants pushes children onto a stack, so later
    /// children are visited before earlier ones.
    /// </summary>
    private IEnumerable<DeviceViewModel> AllDevices()
    {
      var devices = new List<DeviceViewModel>();
      foreach (var root in this.Devices)
      {
        devices.AddRange(root.Descendants());
      }
      return devices;
    }

    /// <summary>
    /// Returns true when the target is this node or lies in its subtree. Ancestors on the path are
    /// expanded and every other branch is collapsed, while the target's own IsExpanded is left
    /// unchanged. Example: for R with children A and B, where A holds T, A and R end expanded and B
    /// ends collapsed.
    /// </summary>
    private bool ExpandPathToDevice(DeviceViewModel node, string targetId)
    {
      var matchFound = false;
      if (node.Id == targetId)
      {
        return true;
      }

      foreach (var child in node.Children)
      {
        if (ExpandPathToDevice(child, targetId))
        {
          if (child.Id != targetId)
          {
            child.IsExpanded = true;
          }
          matchFound = true;
        }
        else
        {
          child.IsExpanded = false;
        }
      }

      node.IsExpanded = matchFound;
      return matchFound;
    }

  }
}
