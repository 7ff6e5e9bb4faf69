using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Mediator;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.ViewModels;

/// <summary>
///     Represents the view model that handles a scene node list.
/// </summary>
public class SceneNodesViewModel : BaseEditorViewModel
{
    #region fields

    private readonly ObservableCollection<DeviceListViewModel> _deviceProviders;
    private readonly IMapViewPolicy _policy;
    private readonly ISceneNodeVisualRepository _repository;
    private MapLinksViewModel _mapLinksViewModel;
    private List<DeviceListViewModel> _models;
    private static readonly Serilog.ILogger _logger = Serilog.Log.ForContext<SceneNodesViewModel>();

    #endregion

    /// <summary>
    ///     Initializes a new instance of the <see cref="SceneNodesViewModel" /> class.
    /// </summary>
    /// <param name="policy">The map view policy with which the behavior within the view can be influenced.</param>
    /// <param name="repository">The scene node visual repository.</param>
    public SceneNodesViewModel(IMapViewPolicy policy, ISceneNodeVisualRepository repository)
    {
        _policy = policy ?? throw new ArgumentNullException(nameof(policy));
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        _deviceProviders = new ObservableCollection<DeviceListViewModel>();
        _mapLinksViewModel = new MapLinksViewModel();
        LoadSceneNodesCommand = new RelayAsyncCommand(LoadSceneNodesAsync, null);
        EditModeChanged += delegate(object _, bool value)
        {
            foreach (var deviceListViewModel in _deviceProviders)
            {
                deviceListViewModel.InEditMode = value;
            }

            _mapLinksViewModel.InEditMode = value;
        };
    }

    /// <summary>
    ///     Gets the load scene nodes command.
    /// </summary>
    /// <value>The load scene nodes command.</value>
    public RelayAsyncCommand LoadSceneNodesCommand { get; }

    /// <summary>
    ///     Gets the map link view models.
    /// </summary>
    /// <value>The map link view models.</value>
    public MapLinksViewModel MapLinksViewModel
    {
        get => _mapLinksViewModel;
        set => SetProperty(ref _mapLinksViewModel, value);
    }

    /// <summary>
    ///     Gets the device providers.
    /// </summary>
    /// <value>The device providers.</value>
    public INotifyCollectionChanged DeviceProviders => _deviceProviders;

    /// <summary>
    ///     Gets or sets the map view mediator.
    /// </summary>
    /// <value>The map view mediator.</value>
    public IMapViewMediator Mediator { get; set; }

    /// <summary>
    ///     Reload the scene nodes
    /// </summary>
    /// <returns></returns>
    public async Task ReloadAsync()
    {
        if (LoadSceneNodesCommand != null && LoadSceneNodesCommand.CanExecute(null))
        {
            await LoadSceneNodesCommand.ExecuteAsync(null);
        }
    }

    /// <summary>
    ///     Attempt to navigate to a device associated with this scene node view
    /// </summary>
    /// <param name="deviceId">The id of the device</param>
    /// <returns><c>True</c> if the device was found, otherwise <c>false</c></returns>
    public async Task<bool> NavigateToDevice(string deviceId)
    {
        if (_models == null)
        {
            return false;
        }

        foreach (var m in _models)
        {
            if (await m.NavigateToDeviceAsync(deviceId))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    ///     Loads the scene nodes asynchronous.
    /// </summary>
    private async Task LoadSceneNodesAsync()
    {
        _logger.Verbose("Loading scene nodes...");
        var sw = Stopwatch.StartNew();

        _models = [];
        if (Mediator == null)
        {
            throw new InvalidOperationException("Mediator not set");
        }

        DeviceListViewModel devicesViewModel = null;
        foreach (var module in from m in ExtensionManager.Instance.Modules where m.SceneNodeProvider != null select m)
        {
            devicesViewModel ??= new DeviceListViewModel(module.ModuleName, _policy, _repository, Mediator)
                {InEditMode = InEditMode};
            await devicesViewModel.LoadMapElementsAsync(module.ModuleId.ToString(), module.SceneNodeProvider, false);
            if (!_models.Contains(devicesViewModel))
            {
                _models.Add(devicesViewModel);
            }
        }

        _deviceProviders.Clear();
        _models.ForEach(x => { _deviceProviders.Add(x); });

        sw.Stop();
        _logger.Verbose($"Scene nodes have been loaded ({sw.ElapsedMilliseconds}ms)");
    }
}
