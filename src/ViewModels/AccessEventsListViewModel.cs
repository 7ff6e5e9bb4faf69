namespace Ixdalin.MapView.Core.Desktop.ViewModels;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Ixdalin.MapView.Client;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Dialogs;
using Ixdalin.MapView.Core.Desktop.Mediator;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.Windows;
using Ixdalin.MapView.Core.Notifications;
using Ixdalin.MapView.Core.Policies;

using MaterialDesignThemes.Wpf;

using Polly.Timeout;

using Serilog;

/// <summary>
/// MVVM view model for access events list
/// </summary>
public class AccessEventsListViewModel : BindableBase
{
  private const int EventDurationMinutes = 10;

  private const int MaxNumberOfEvents = 50;

  private bool _pauseRefresh;

  private bool _isBusy;

  private readonly WpfContext _wpfContext;

  private readonly SnackbarClient _snackbarClient;

  private readonly IAccessEventsNotification _accessEventsNotification;

  private readonly IMapViewPolicy _policy;

  private readonly AccessEventsDeviceConfigViewModel _configViewModel;

  private readonly Dictionary<string, PersonImageCache> _personImageCache;

  private readonly System.Timers.Timer _eventCheckTimer;

  private AccessEventsListWindow? _accessEventsListWindowInstance;

  private static readonly ILogger _logger = Log.ForContext<AccessEventsListViewModel>();

  private AccessEventsFilter? _activeEventsFilter;

  private IAsyncDisposable? _eventSubscription;

  private DateTime _pauseRefreshTime;

  private readonly SemaphoreSlim _loadImageLock = new SemaphoreSlim(1);

  private readonly object _eventsMutex = new object();

  /// <summary>
  /// Events
  /// </summary>
  public ObservableCollection<AccessEventVisual> Events { get; }

  /// <summary>
  /// Set true to not add events to list
  /// </summary>
  public bool PauseRefresh
  {
    get => _pauseRefresh;
    set => SetProperty(ref _pauseRefresh, value);
  }

  /// <summary>
  /// Set true when events are being loaded
  /// </summary>
  public bool IsBusy
  {
    get => _isBusy;
    set => SetProperty(ref _isBusy, value);
  }

  /// <summary>
  /// Visibility of IsBusy indicator in external window
  /// </summary>
  public Visibility IsInExternalWindowVisibility { get; set; }

  /// <summary>
  /// Currently selected event
  /// </summary>
  public AccessEventVisual? SelectedItem { get; set; }

  /// <summary>
  /// Gets or sets the map view mediator instance
  /// </summary>
  public IMapViewMediator? Mediator { get; set; }

  /// <summary>
  /// Command to select device in UI on click to event
  /// </summary>
  public ICommand SelectDeviceCommand { get; }

  /// <summary>
  /// Command to toggle refresh state of events list
  /// </summary>
  public ICommand ToggleRefreshCommand { get; }

  /// <summary>
  /// Command to open settings to config list of devices for checking access events
  /// </summary>
  public ICommand OpenConfigWindowCommand { get; }

  /// <summary>
  /// Command to open access events list in new window
  /// </summary>
  public ICommand OpenInNewWindowCommand { get; }

  /// <summary>
  /// Get instance of MapViewClient
  /// </summary>
  private static IMapViewClient MapViewApiClient => Session.Current.MapViewClient;

  /// <summary>
  /// The user's access permission depends on the value returned by this property
  /// </summary>
  private static bool IsAuthorized => Session.Current.IsAuthorized(AuthorizationPolicyType.ViewAccessEvent);

  /// <summary>
  /// Constructor
  /// </summary>
  /// <param name="configViewModel">ViewModel for device filter config</param>
  /// <param name="wpfContext">WpfContext</param>
  /// <param name="snackbarClient">SnackbarClient</param>
  /// <param name="accessEventsNotification">IAccessEventsNotification</param>
  /// <param name="policy">MapViewPolicy</param>
  public AccessEventsListViewModel(
    AccessEventsDeviceConfigViewModel configViewModel,
    WpfContext wpfContext,
    SnackbarClient snackbarClient,
    IAccessEventsNotification accessEventsNotification,
    IMapViewPolicy policy)
  {
    _configViewModel = configViewModel ?? throw new ArgumentNullException(nameof(configViewModel));
    _wpfContext = wpfContext ?? throw new ArgumentNullException(nameof(wpfContext));
    _snackbarClient = snackbarClient ?? throw new ArgumentNullException(nameof(snackbarClient));
    _accessEventsNotification = accessEventsNotification ?? throw new ArgumentNullException(nameof(accessEventsNotification));
    _policy = policy ?? throw new ArgumentNullException(nameof(policy));

    Events = new ObservableCollection<AccessEventVisual>();
    IsInExternalWindowVisibility = Visibility.Visible;
    SelectDeviceCommand = new RelayAsyncCommand(OnSelectDeviceCommandAsync);
    ToggleRefreshCommand = new RelayCommand(OnToggleRefreshCommand);
    OpenConfigWindowCommand = new RelayAsyncCommand(OnOpenConfigCommandAsync);
    OpenInNewWindowCommand = new RelayAsyncCommand(OnOpenInNewWindowCommandAsync);

    _personImageCache = new Dictionary<string, PersonImageCache>();

    // Timer to delete outdated events
    _eventCheckTimer = new System.Timers.Timer(TimeSpan.FromMinutes(1).TotalMilliseconds)
    {
      AutoReset = true
    };
    _eventCheckTimer.Elapsed += OnEventCheckTimerElapsed;

    PropertyChanged += async (_, args) =>
    {
      if (args.PropertyName == nameof(PauseRefresh))
      {
        try
        {
          await OnPauseStateChangedAsync(PauseRefresh);
        }
        catch (Exception ex)
        {
          await _policy.HandleAsync(ex, Resources.MsgErrorBackendOffline);
        }
      }
    };
  }

  /// <summary>
  /// Initialize view model
  /// </summary>
  public async Task InitializeAsync()
  {
    Events.Clear();
    PauseRefresh = false;

    await TerminateAsync();

    if (!IsAuthorized)
    {
      return;
    }

    _activeEventsFilter = await GetActiveFilterAsync();

    if (_activeEventsFilter != null)
    {
      await ShowLatestEventsAsync(isLogin: true);
      _eventSubscription = await CreateSubscriptionAsync();
    }

    await _configViewModel.InitializeAsync().ConfigureAwait(false);
  }

  /// <summary>
  /// Reload view model
  /// </summary>
  public Task ReloadAsync()
  {
    if (!IsAuthorized)
    {
      return Task.CompletedTask;
    }

    return Task.WhenAll(_configViewModel.ReloadAsync(),
      ShowLatestEventsAsync());
  }

  /// <summary>
  /// Terminate view model
  /// </summary>
  public async Task TerminateAsync()
  {
    _logger.Information("Terminating access events stream");

    _accessEventsListWindowInstance?.Close();

    if (_eventSubscription != null)
    {
      await _eventSubscription!.DisposeAsync();
    }

    _eventSubscription = null;
  }

  /// <summary>
  /// Callback function which is called when a new event was received
  /// </summary>
  /// <param name="e">The event data</param>
  private Task OnEventAsync(AccessEvent e)
  {
    if (!IsAuthorized)
    {
      return Task.CompletedTask;
    }

    return AddEventToListAsync(e);
  }

  /// <summary>
  /// Callback function which is called when the event stream was connected
  /// </summary>
  private Task OnConnectedAsync()
  {
    if (!IsAuthorized)
    {
      return Task.CompletedTask;
    }

    _logger.Verbose("Access event stream is (re-)connected");

    if (!_wpfContext.HasAccess())
    {
      return _wpfContext.InvokeAsync(() => ApplyActiveFilterAsync());
    }

    return ApplyActiveFilterAsync();
  }

  /// <summary>
  /// Callback function which is called when the event stream was closed
  /// </summary>
  /// <param name="exception">Optional exception if the event stream was closed due to an error</param>
  private Task OnClosedAsync(Exception? exception)
  {
    if (exception == null)
    {
      _logger.Verbose("Access event stream is closed");
      return Task.CompletedTask;
    }

    _logger.Error(exception, "Access event stream is closed");
    return Task.CompletedTask;
  }

  /// <summary>
  /// Callback function which is called when the event check timer has elapsed
  /// </summary>
  /// <param name="sender">Sender</param>
  /// <param name="e">Event arguments</param>
  private void OnEventCheckTimerElapsed(object sender, ElapsedEventArgs e)
  {
    if (Events.Count == 0 ||
      PauseRefresh)
    {
      _eventCheckTimer!.Enabled = false;
      return;
    }

    _wpfContext.Invoke(() =>
    {
      var count = 0;

      lock (_eventsMutex)
      {
        var eventsCopy = Events.ToList();

        for (var i = eventsCopy.Count - 1; i >= 0; i--)
        {
          var visualEvent = eventsCopy[i];
          if (!IsEventStillCurrent(visualEvent.EventData))
          {
            Events.RemoveAt(i);
            count++;
          }
        }
      }

      if (count > 0)
      {
        _logger.Verbose("Deleting {0} events from access events list", count);
      }
    });
  }

  /// <summary>
  /// Callback function which is called when the pause state of events list has been changed
  /// </summary>
  /// <param name="state">The new pause state of the events list</param>
  private async Task OnPauseStateChangedAsync(bool state)
  {
    _eventCheckTimer!.Enabled = !state;

    if (state)
    {
      _pauseRefreshTime = DateTime.UtcNow;
      if (_eventSubscription != null)
      {
        await _eventSubscription.DisposeAsync();
      }
      _eventSubscription = null;
    }
    else
    {
      if (_activeEventsFilter == null)
      {
        return;
      }
      if (_eventSubscription == null)
      {
        _eventSubscription = await CreateSubscriptionAsync();
      }
      await ShowLatestEventsAsync().ConfigureAwait(false);
    }
  }

  /// <summary>
  /// Called when the device for the selected event should be selected
  /// </summary>
  private async Task OnSelectDeviceCommandAsync()
  {
    if (!IsAuthorized)
    {
      return;
    }

    if (SelectedItem == null ||
      string.IsNullOrEmpty(SelectedItem.EventData.DeviceId) ||
      Mediator == null)
    {
      return;
    }

    PauseRefresh = true;
    var scenes = (await Mediator.GetScenesBySceneNodeIdsAsync(new List<string> { SelectedItem.EventData.DeviceId })).ToArray();

    _wpfContext.Invoke(() =>
    {
      if (scenes.Length == 0)
      {
        _snackbarClient.Enqueue(string.Format(Resources.MissingMapForDevice, SelectedItem.EventData.DeviceName));
        return;
      }

      var deviceId = SelectedItem.EventData.DeviceId;
      _ = Mediator.NavigateToSceneAsync(scenes.First().Id, deviceId);
    });
  }

  /// <summary>
  /// Called when the refresh state of events list should be toggled
  /// </summary>
  private void OnToggleRefreshCommand()
  {
    if (!IsAuthorized)
    {
      return;
    }

    PauseRefresh = !PauseRefresh;
  }

  /// <summary>
  /// Called when the device filter config should be opened
  /// </summary>
  private async Task OnOpenConfigCommandAsync()
  {
    if (!IsAuthorized)
    {
      return;
    }

    try
    {
      var deviceFilterConfig = await GetFilterConfigByUserIdAsync();
      deviceFilterConfig ??= new ConfigModel();

      _configViewModel.SetDeviceFilter(deviceFilterConfig.DeviceIds);
      var dialog = new AccessEventsDeviceConfigDialog { DataContext = _configViewModel };
      if (await DialogHost.Show(dialog, MapViewerConstants.MainWindowDialogHost) is not List<string> deviceIds)
      {
        return;
      }

      deviceFilterConfig.DeviceIds = deviceIds;
      await AddOrUpdateDeviceFilterAsync(deviceFilterConfig).ConfigureAwait(false);
      await SetFilterEventsAsync(new AccessEventsFilter { DeviceIds = deviceFilterConfig.DeviceIds }).ConfigureAwait(false);
    }
    catch (Exception ex)
    {
      await _policy.HandleAsync(ex, Resources.MsgErrorBackendOffline);
    }
  }

  /// <summary>
  /// Called when the events list should be shown in new window
  /// </summary>
  private Task OnOpenInNewWindowCommandAsync()
  {
    if (!IsAuthorized)
    {
      return Task.CompletedTask;
    }

    if (_accessEventsListWindowInstance?.IsVisible ?? false)
    {
      _accessEventsListWindowInstance.Focus();
      return Task.CompletedTask;
    }

    var viewModel = new AccessEventsListWindowViewModel(this);
    _accessEventsListWindowInstance = new AccessEventsListWindow(viewModel);
    _accessEventsListWindowInstance.Show();
    return Task.CompletedTask;
  }

  /// <summary>
  /// Creates a new subscription
  /// </summary>
  /// <returns>A task reflecting the state of the operation</returns>
  private Task<IAsyncDisposable> CreateSubscriptionAsync()
  {
    return _accessEventsNotification.SubscribeAsync(OnEventAsync,
      OnConnectedAsync,
      OnClosedAsync);
  }

  /// <summary>
  /// Reads the latest events from store and add events in list
  /// </summary>
  /// <param name="isLogin">Indicates whether it is logging in or not</param>
  /// <returns>A task reflecting the state of the operation</returns>
  private async Task ShowLatestEventsAsync(bool isLogin = false)
  {
    if (_activeEventsFilter == null)
    {
      return;
    }

    lock (_eventsMutex)
    {
      Events.Clear();
    }

    IsBusy = true;

    var latestEvents = await _policy.ExecuteAsync<IEnumerable<AccessEvent>>(GetLatestEventsAsync, Resources.MsgErrorBackendOffline);

    if (latestEvents == null)
    {
      IsBusy = false;

      if (isLogin)
      {
        throw new InvalidOperationException(Resources.MsgErrorBackendOffline);
      }
      return;
    }

    foreach (var visualEvent in latestEvents
      .Where(IsEventStillCurrent)
      .Reverse())
    {
      if (PauseRefresh)
      {
        // While paused, skip events that were created after the pause was started
        if (_pauseRefreshTime < visualEvent.CreationTime.UtcDateTime)
        {
          continue;
        }
      }

      await AddEventToListAsync(visualEvent);
    }

    IsBusy = false;
  }

  /// <summary>
  /// Reads the latest events from store
  /// </summary>
  /// <returns>A task containing the result of the operation</returns>
  private async Task<IEnumerable<AccessEvent>> GetLatestEventsAsync()
  {
    try
    {
      var request = new AccessEventsFilterRequest
      {
        Name = _activeEventsFilter!.Name,
        DeviceIds = _activeEventsFilter.DeviceIds.ToList(),
        IsActive = true
      };

      var results = await MapViewApiClient.AccessEvents.GetLatestAsync(null, request);
      return results.ToList();
    }
    catch (Exception ex)
    {
      _logger.Error(ex, $"Failed to get events: {ex}");
      throw;
    }
  }

  /// <summary>
  /// Adds an event to UI list if it isn't already in the list
  /// </summary>
  /// <param name="e">The event</param>
  private Task AddEventToListAsync(AccessEvent? e)
  {
    if (!_eventCheckTimer.Enabled && !PauseRefresh)
    {
      _eventCheckTimer.Start();
    }

    void AddEventInListAction()
    {
      lock (_eventsMutex)
      {
        if (Events.Count > 0 && Events[Events.Count - 1].EventData.CreationTime.UtcDateTime > e!.CreationTime.UtcDateTime)
        {
          return;
        }

        var visualEvent = new AccessEventVisual(e!)
        {
          Added = true
        };

        _ = LoadImageForEventAsync(visualEvent, e!.CredentialHolderId);
        Events.Insert(0, visualEvent);

        if (Events.Count > 1 && Events[1].EventData.CreationTime.UtcDateTime > e.CreationTime.UtcDateTime)
        {
          // New event was created earlier than the following one, so sort the list by creation time
          var sortedList = new List<AccessEventVisual>(Events);
          sortedList.Sort((x, y) => y.EventData.CreationTime.UtcDateTime.CompareTo(x.EventData.CreationTime.UtcDateTime));
          for (int ii = 0; ii < sortedList.Count; ii++)
          {
            Events.Move(Events.IndexOf(sortedList[ii]), ii);
          }
        }

        while (Events.Count > MaxNumberOfEvents) // Remove extra events in list (Max 50 events)
        {
          Events.RemoveAt(Events.Count - 1);
        }
      }
    }

    if (_wpfContext.HasAccess())
    {
      AddEventInListAction();
    }
    else
    {
      _wpfContext.Invoke(AddEventInListAction);
    }

    return Task.CompletedTask;
  }

  /// <summary>
  /// Check if event is currently according durations
  /// </summary>
  /// <param name="e"> access event</param>
  private static bool IsEventStillCurrent(AccessEvent? e)
  {
    if (e == null)
    {
      return false;
    }

    var now = DateTime.UtcNow;
    return now.Subtract(e.CreationTime.UtcDateTime).TotalMinutes < EventDurationMinutes;
  }

  /// <summary>
  /// Loads image for event from cache or from server
  /// </summary>
  /// <param name="visualEvent">event to load image for</param>
  /// <param name="credentialHolderId">credential holder id</param>
  private async Task LoadImageForEventAsync(AccessEventVisual visualEvent, string credentialHolderId)
  {
    if (string.IsNullOrEmpty(credentialHolderId))
    {
      return;
    }

    await _loadImageLock.WaitAsync();

    try
    {
      if (_personImageCache.TryGetValue(credentialHolderId, out var cachedImage) &&
          !cachedImage.IsExpired)
      {
        visualEvent.ImageData = cachedImage.ImageData;
        return;
      }

      var personImage = await GetPersonImageAsync(credentialHolderId);
      var imageSource = GetImageSourceFromByteArray(personImage?.Image);

      visualEvent.ImageData = imageSource;
      var imageCache = new PersonImageCache(imageSource);

      if (_personImageCache.ContainsKey(credentialHolderId))
      {
        _personImageCache[credentialHolderId] = imageCache;
      }
      else
      {
        _personImageCache.Add(credentialHolderId, imageCache);
      }
    }
    finally
    {
      _loadImageLock.Release();
    }
  }

  // Converts byte array to bitmap image
  private static BitmapImage? GetImageSourceFromByteArray(byte[]? byteArrayImage)
  {
    if (byteArrayImage == null)
    {
      return null;
    }

    using var stream = new MemoryStream(byteArrayImage);
    var result = new BitmapImage();
    stream.Position = 0;

    result.BeginInit();
    result.CacheOption = BitmapCacheOption.OnLoad;
    result.StreamSource = stream;
    result.EndInit();
    result.Freeze();

    return result;
  }

  /// <summary>
  /// Gets person image
  /// </summary>
  /// <param name="credentialHolderId">credential holder id</param>
  /// <returns> A task that contains the person image data</returns>
  private static async Task<CredentialHolderPhoto?> GetPersonImageAsync(string? credentialHolderId)
  {
    try
    {
      return await MapViewApiClient.Photos.GetAsync(credentialHolderId).ConfigureAwait(false);
    }
    catch (Exception ex)
    {
      _logger.Error(ex, "Failed to get person image: {Exception}");
      throw;
    }
  }
  
  /// <summary>
  /// Convert models
  /// </summary>
  /// <param name="filter">AccessEventsFilter</param>
  /// <returns> A AccessEventsFilterRequest containing the filter </returns>
  private static AccessEventsFilterRequest ConvertFilterToRequest(AccessEventsFilter filter)
  {
    return new AccessEventsFilterRequest
    {
      Name = filter.Name,
      DeviceIds = new ObservableCollection<string>(filter.DeviceIds ?? Array.Empty<string>()),
      IsActive = filter.IsActive
    };
  }

  /// <summary>
  /// Sets a new access events filter
  /// </summary>
  /// <param name="filter">The filter</param>
  private async Task SetFilterEventsAsync(AccessEventsFilter filter)
  {
    _activeEventsFilter = filter;

    if (_eventSubscription != null)
    {
      await _accessEventsNotification.SetAccessEventsFilterAsync(ConvertFilterToRequest(filter)).ConfigureAwait(false);
    }

    // (Re-)create the access event subscription if required
    if (_eventSubscription == null &&
        !PauseRefresh)
    {
      _eventSubscription = await CreateSubscriptionAsync().ConfigureAwait(false);
    }

    await _wpfContext.InvokeAsync(() => ShowLatestEventsAsync()).ConfigureAwait(false);
  }

  /// <summary>
  /// Sends the active filter to the event stream and shows the latest events
  /// </summary>
  private async Task ApplyActiveFilterAsync()
  {
    if (_activeEventsFilter != null)
    {
      await _accessEventsNotification.SetAccessEventsFilterAsync(ConvertFilterToRequest(_activeEventsFilter));
    }

    await ShowLatestEventsAsync().ConfigureAwait(false);
  }

  /// <summary>
  /// Gets the device filter config in the current user scope
  /// </summary>
  /// <returns>A task that contains the domain object</returns>
  private async Task<AccessEventsFilter?> GetActiveFilterAsync()
  {
    var deviceFilterConfig = await _policy.ExecuteAsync<ConfigModel>(GetFilterConfigByUserIdAsync, Resources.MsgErrorBackendOffline);
    return deviceFilterConfig == null
      ? null
      : new AccessEventsFilter { DeviceIds = deviceFilterConfig.DeviceIds ?? Array.Empty<string>() };
  }

  /// <summary>
  /// Gets the device filter config in the current user scope
  /// </summary>
  /// <returns>A task that contains the domain object</returns>
  private static async Task<ConfigModel?> GetFilterConfigByUserIdAsync()
  {
    try
    {
      return await MapViewApiClient.Configs.QueryByUserAsync().ConfigureAwait(false);
    }
    catch (Exception ex)
    {
      _logger.Error(ex, "Failed to get filter config");
      throw;
    }
  }

  /// <summary>
  /// Adds a device filter config in the current user scope
  /// </summary>
  /// <param name="config">The config data</param>
  /// <returns>A task that represents the asynchronous operation</returns>
  private static Task AddOrUpdateDeviceFilterAsync(ConfigModel config)
  {
    return MapViewApiClient.Configs.UpdateAsync(config);
  }
  
  /// <summary>
  /// Represents an cached images
  /// </summary>
  private class PersonImageCache
  {
    private readonly DateTime _cacheDateTime;

    /// <summary>
    /// ImageData
    /// </summary>
    public ImageSource? ImageData { get; }

    /// <summary>
    /// Is cache expired
    /// </summary>
    public bool IsExpired => DateTime.Now.Subtract(_cacheDateTime).TotalMinutes > 5;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="imageData">image data</param>
    public PersonImageCache(ImageSource? imageData)
    {
      ImageData = imageData;
      _cacheDateTime = DateTime.Now;
    }
  }
}
