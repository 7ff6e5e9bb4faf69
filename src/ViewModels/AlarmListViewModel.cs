/*
 * Keeps the alarm panel's list of active alarms in sync with the alarms backend, and turns the
 * operator's accept, done, delete and configuration actions into backend commands. InitializeAsync
 * subscribes to change notifications, bulk-change events and logoff, then loads any active alarms;
 * TerminateAsync undoes all of it, and ReloadAsync runs both but keeps the current list. Incoming
 * notifications are moved to the UI thread and then insert, update or remove AlarmViewModel
 * entries. Entries are kept sorted by AlarmViewModelComparer and capped at MaxNumberOfAlarms. Each
 * list change recomputes the critical count and indicator brushes, and pushes a per-device
 * AlarmProcessingContext to the mediator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using Ixdalin.Alarms.Client;
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Dialogs;
using Ixdalin.MapView.Core.Desktop.Mediator;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Notifications;
using Ixdalin.MapView.Core.Policies;
using MaterialDesignThemes.Wpf;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    /// <summary>
    /// Every change to Alarms runs on the UI thread: each entry point that a backend callback can
    /// reach checks _wpfContext.HasAccess and re-invokes itself through the dispatcher before it
    /// touches the collection.
    /// </summary>
    public class AlarmListViewModel : BindableBase
    {
        private static readonly ILogger _logger = Log.ForContext<AlarmListViewModel>();
        /// <summary>
        /// A single stateless comparer is shared by every instance for the binary-search inserts in
        /// InsertAlarm.
        /// </summary>
        private static readonly AlarmViewModelComparer _alarmViewModelComparer = new AlarmViewModelComparer();
        /// <summary>
        /// Caps the local list and is also the Take size of every active-alarm query, so a reload
        /// never fetches more entries than the list may hold.
        /// </summary>
        public const int MaxNumberOfAlarms = 100;
        private readonly WpfContext _wpfContext;
        private readonly SnackbarClient _snackbarClient;
        private readonly IAlarmsNotification _alarmsNotification;
        private readonly IMapViewPolicy _policy;
        private IAsyncDisposable _alarmsSubscription;
        private int _selectedIndex;
        /// <summary>
        /// Number of listed alarms in category Critical or Threat, kept by OnAlarmListChanged; it
        /// only drives the indicator brushes.
        /// </summary>
        private int _numCritical;
        private bool _changed;
        private AlarmViewModel _selectedItem;
        private readonly AlarmSoundPlayer _soundPlayer;
        private Timer _timerRefreshAges;
        /// <summary>
        /// Set on the first disconnect that carries an exception and kept across later disconnects
        /// until OnConnectedImpl has fetched the alarms created since then and cleared it.
        /// </summary>
        private DateTimeOffset? _lastOfflineTime;

        // flag to indicate 'internal' selects/deselects caused by e.g. deleting alarms and thus resetting the selected
        // index, which prevents calls to e.g. NavigateToMapByAlarmAsync in it's setter
        private bool _isInternalSelect;

        public ObservableCollection<AlarmViewModel> Alarms { get; }

        public AlarmViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                // The field is assigned before navigation starts, so the navigation lambda and
                // UpdateDeviceAlarmHandlingStates both read the new selection.
                _selectedItem = value;

                // Navigation runs only for a real, non-null selection made by the user; deletions
                // and programmatic selects set _isInternalSelect so the map does not jump.
                if (_selectedItem != null && !_isInternalSelect)
                {
                    Dispatcher.CurrentDispatcher.Invoke(
                        async () => { await NavigateToMapByAlarmAsync(_selectedItem); }
                    );
                }

                // This runs on every set, including null and internal ones, so the mediator's
                // selected-device flags always follow the current selection.
                UpdateDeviceAlarmHandlingStates();
            }
        }

        // called from the view when the item selection has changed, this includes e.g. alarm deletions
        internal void OnItemSelectionChanged()
        {
            // AcceptOrDoneCommand can execute only when exactly one alarm is selected, so it must
            // be re-queried whenever selection flags change.
            AcceptOrDoneCommand?.RaiseCanExecuteChanged();
        }

        public RelayAsyncCommand ShowUnhandledCommand { get; }

        public RelayAsyncCommand ShowAlarmChangesCommand { get; }

        public RelayAsyncCommand ConfigAlarmsCommand { get; }

        public ICommand AcceptCommand { get; }

        public ICommand DeleteCommand { get; }

        public RelayAsyncCommand AcceptOrDoneCommand { get; }

        public event EventsClearedDelegate EventCleared;

        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }

        /// <summary>
        /// A null Alarms gives "-", and an empty list gives "0".
        /// </summary>
        public string EventCounter => this.Alarms?.Count.ToString() ?? "-";

        public bool EventsExist => this.Alarms?.Any() ?? false;

        public bool Changed
        {
            get => _changed;
            set => SetProperty(ref _changed, value);
        }

        /// <summary>
        /// Both brushes are rebuilt on each read and depend only on _numCritical, so
        /// OnAlarmListChanged raises their change notifications after recounting.
        /// </summary>
        public Brush IndicatorBrush => new SolidColorBrush(
            _numCritical > 0 ? Color.FromRgb(225, 30, 40) : Color.FromRgb(251, 230, 10));

        public Brush IndicatorTextBrush => new SolidColorBrush(
            _numCritical > 0 ? Colors.White : Colors.Black);

        public IMapViewMediator Mediator { get; set; }

        /// <summary>
        /// These three flags are false when no session exists; they also serve as the CanExecute
        /// predicates of the matching commands.
        /// </summary>
        public bool IsUnhandledAlarmsVisible =>
            Session.Current?.IsAuthorized(AuthorizationPolicyType.ShowAlarmsHistory) ?? false;

        public bool IsChangeLogVisible =>
            Session.Current?.IsAuthorized(AuthorizationPolicyType.ShowAlarmsChangeLog) ?? false;

        public bool IsConfigAlarmsVisible =>
            Session.Current?.IsAuthorized(AuthorizationPolicyType.ConfigureAlarms) ?? false;

        public bool IsSoundConfigured => _soundPlayer?.IsConfigured ?? false;

        public bool IsSoundDisabled
        {
            // This is true only when a player exists and is explicitly disabled; the setter flips
            // the player's IsEnabled flag.
            get => _soundPlayer?.IsEnabled == false;
            set => _soundPlayer.IsEnabled = !value;
        }

        public AlarmListViewModel(WpfContext wpfContext, SnackbarClient snackbarClient, IAlarmsNotification alarmsNotification, IMapViewPolicy policy)
        {
            _wpfContext = wpfContext ?? throw new ArgumentNullException(nameof(wpfContext));
            _snackbarClient = snackbarClient ?? throw new ArgumentNullException(nameof(snackbarClient));
            _alarmsNotification = alarmsNotification ?? throw new ArgumentNullException(nameof(alarmsNotification));
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
            this.Alarms = new ObservableCollection<AlarmViewModel>();
            ShowUnhandledCommand = new RelayAsyncCommand(OnShowUnhandledCommandAsync, () => IsUnhandledAlarmsVisible);
            ShowAlarmChangesCommand = new RelayAsyncCommand(OnShowAlarmChangesCommandAsync, () => IsChangeLogVisible);
            ConfigAlarmsCommand = new RelayAsyncCommand(OnConfigAlarmsCommandAsync, () => IsConfigAlarmsVisible);
            // This CanExecute requires exactly one selected alarm; for example, two selected
            // alarms make it false, so the toggle never applies to a multi-selection.
            AcceptOrDoneCommand = new RelayAsyncCommand(OnAcceptOrDoneCommandAsync, () => this.Alarms.Count(e => e.IsSelected) == 1);
            DeleteCommand = new RelayAsyncCommand(OnDeleteCommandAsync);
            AcceptCommand = new RelayAsyncCommand(OnAcceptCommandAsync);
            _soundPlayer = new AlarmSoundPlayer();
        }

        /// <summary>
        /// Calls without arguments bind to this overload rather than the optional-parameter one,
        /// and it always performs a full, non-reload initialization.
        /// </summary>
        public Task InitializeAsync()
        {
            return InitializeAsync(false);
        }

        public async Task InitializeAsync(bool isReload = false)
        {
            // Tearing down first means repeated initializations or reloads never attach the event
            // handlers or the subscription twice.
            await TerminateAsync(isReload);
            _alarmsNotification.BulkAlarmsChanged += BulkAlarmsChanged;

            // The list-change handler is attached before the authorization check, so counts and
            // indicators stay live even for users who get no subscription.
            this.Alarms.CollectionChanged += OnAlarmListChanged;
            // Without the main-menu right, initialization stops here: no subscription, no age
            // timer and no sound player initialization.
            if (!Session.Current.IsAuthorized(AuthorizationPolicyType.ShowMainMenu))
            {
                return;
            }

            if (Session.Current.IsAuthorized(AuthorizationPolicyType.ShowAlarmsHistory))
            {
                _alarmsSubscription = await _alarmsNotification.SubscribeAsync(
                    OnAlarmAsync, 
                    OnConnected, 
                    OnDisconnected
                );

                // The backend subscription exists before the initial load, so alarms raised during
                // the load are not missed; OnAlarmAsync and the dedupe in CheckForUnhandledAlarms
                // handle overlaps.
                await CheckForUnhandledAlarms(false, isReload);

                Session.Current.BeforeLogoffEvent += Current_BeforeLogoffEvent;
            }

            OnPropertyChanged(nameof(IsUnhandledAlarmsVisible));
            OnPropertyChanged(nameof(IsChangeLogVisible));
            OnPropertyChanged(nameof(IsConfigAlarmsVisible));

            ShowUnhandledCommand.RaiseCanExecuteChanged();
            ShowAlarmChangesCommand.RaiseCanExecuteChanged();
            ConfigAlarmsCommand.RaiseCanExecuteChanged();

            // Sound status properties are raised only after InitAsync, because IsSoundConfigured
            // reads the player's state.
            await _soundPlayer.InitAsync();

            // refresh ages every second to show minutes/hours etc
            _timerRefreshAges = new Timer { Interval = 1000 };
            _timerRefreshAges.Tick += RefreshAges;
            _timerRefreshAges.Start();

            OnPropertyChanged(nameof(IsSoundConfigured));
            OnPropertyChanged(nameof(IsSoundDisabled));
        }

        public async Task TerminateAsync(bool isReload = false)
        {
            // Teardown must run on the UI thread because it clears the observable collection;
            // calls from other threads re-enter through the dispatcher and return here.
            if (!_wpfContext.HasAccess())
            {
                await _wpfContext.InvokeAsync(async () => await TerminateAsync(isReload));
                return;
            }

            try
            {
                // Removing a handler that was never added is a no-op for events, so this is fine
                // on the first call from InitializeAsync.
                _alarmsNotification.BulkAlarmsChanged -= BulkAlarmsChanged;

                if (_alarmsSubscription != null)
                {
                    // A subscription that fails to dispose skips none of the cleanup below.
                    try
                    {
                        await _alarmsSubscription.DisposeAsync();
                    }
                    catch (Exception e)
                    {
                        _logger.Warning(e, "Error disposing subscription");
                    }

                    _alarmsSubscription = null;
                }

                Session.Current.BeforeLogoffEvent -= Current_BeforeLogoffEvent;
                // A reload keeps the current entries so the view doesn't flash empty; only a full
                // termination clears the list.
                if (!isReload)
                {
                    this.Alarms.Clear();
                }

                this.Alarms.CollectionChanged -= OnAlarmListChanged;

                if (_timerRefreshAges != null)
                {
                    _timerRefreshAges.Dispose();
                    _timerRefreshAges = null;
                }
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Error disposing subscription");
            }
        }

        /// <summary>
        /// Re-subscribes and reloads while preserving the listed alarms, as TerminateAsync skips
        /// Clear when isReload is true.
        /// </summary>
        public Task ReloadAsync()
        {
            return InitializeAsync(true);
        }

        private Task OnDisconnected(Exception exception)
        {
            _logger.Information("Alarms backend offline");
            // Only an exceptional disconnect records a time, and only the first one, so the
            // catch-up window in OnConnectedImpl starts at the earliest outage.
            if (exception != null && !_lastOfflineTime.HasValue)
            {
                _lastOfflineTime = DateTimeOffset.UtcNow;
            }

            return Task.CompletedTask;
        }

        private async Task OnConnected()
        {
            _logger.Information("Reconnected to alarms backend");
            if (!_wpfContext.HasAccess())
            {
                // Catch-up inserts into the observable collection, so it is run on the UI thread.
                await _wpfContext.Invoke(async () => { await OnConnectedImpl(); });
            }
            else
            {
                await OnConnectedImpl();
            }
        }

        private void RefreshAges(object sender, EventArgs e)
        {
            // Each alarm re-raises its age text, so labels such as minutes or hours advance
            // without a model change.
            foreach (var alarm in this.Alarms)
            {
                alarm.InvalidateAgeTimeString();
            }
        }

        private async Task OnAcceptOrDoneCommandAsync()
        {
            if (SelectedItem == null)
            {
                return;
            }

            // This repeats the command's CanExecute check for callers that invoke the command
            // without querying it.
            if (this.Alarms.Count(e => e.IsSelected) > 1)
            {
                return;
            }

            // The command toggles by state: an accepted alarm is closed as done, and any other is
            // accepted; SetAlarmToAcceptedAsync itself ignores alarms that are not New.
            if (SelectedItem.IsAccepted)
            {
                await SetAlarmToDoneAsync(SelectedItem);
            }
            else
            {
                await SetAlarmToAcceptedAsync(SelectedItem);
            }
        }

        private async Task OnAcceptCommandAsync()
        {
            if (SelectedItem == null)
            {
                return;
            }

            if (this.Alarms.Count(e => e.IsSelected) > 1)
            {
                return;
            }

            await SetAlarmToAcceptedAsync(SelectedItem);
        }

        private async Task OnDeleteCommandAsync()
        {
            // A single selection is deleted at once; only multi-deletes ask for confirmation.
            var selected = this.Alarms.Where(e => e.IsSelected).ToArray();
            if (selected.Length == 0)
            {
                return;
            }

            if (selected.Length > 1)
            {
                var messageText = string.Format(Resources.AlarmListViewModel_MsgQueryFmtConfirmMultiAlarmsDelete, selected.Length);
                var dlg = new ConfirmationDialog { MessageText = messageText };

                // The delete is cancelled only when the dialog explicitly returns false; a null or
                // non-bool result continues with the delete.
                if (await DialogHost.Show(dlg, MapViewerConstants.MainWindowDialogHost) is bool result && !result)
                {
                    return;
                }
            }

            _isInternalSelect = true;
            // Selection is read again after the dialog, since it could have changed while the
            // dialog was open.
            selected = this.Alarms.Where(e => e.IsSelected).ToArray();
            // The index of the first selected alarm is captured before removal so the row that
            // slides into that position can be selected afterwards.
            var idxFirstSelected = this.Alarms.IndexOf(this.Alarms.FirstOrDefault(x => x.IsSelected));
            try
            {
                var markDeleteCorrelationId = Guid.NewGuid().ToString();
                // Duplicate ids are collapsed, and all selected alarms are marked deleted in one
                // backend call under one correlation id.
                var alarmIds = selected.Select(e => (Guid?)e.AlarmId).Distinct().ToList();
                await Session.Current.AlarmsClient.Alarms.MarkDeleteAsync(
                    markDeleteCorrelationId, new MarkDeleteAlarmCommand("Deleted from Map View", null, alarmIds));
            }
            catch (Exception exc)
            {
                await _policy.HandleAsync(exc, Resources.AlarmListViewModel_MsgErrorRemovingAlarm);
                _logger.Error(exc, "Could not execute 'mark delete' command");
                // On failure the list is left as is and the internal-select flag is cleared again,
                // so later user selections still navigate.
                _isInternalSelect = false;
                return;
            }

            await RemoveAlarmsAsync(selected);

            if (!this.Alarms.Any())
            {
                EventCleared?.Invoke();
            }

            // For example, deleting rows 3 and 4 of 10 leaves 8, so index 3 is reselected and
            // shows the former row 5; if the deleted rows were last, nothing is selected.
            if (idxFirstSelected < this.Alarms.Count)
            {
                SelectedIndex = idxFirstSelected;
            }

            _isInternalSelect = false;
        }

        private async Task OnShowUnhandledCommandAsync()
        {
            try
            {
                // The operator flag makes an empty result show an info message instead of
                // returning silently.
                await CheckForUnhandledAlarms(true, false);
            }
            catch (Exception e)
            {
                await _policy.HandleAsync(e, Resources.AlarmListViewModel_FailedToReachOutToBackend);
            }
        }

        private async Task OnConfigAlarmsCommandAsync()
        {
            // make sure we run in UI thread
            if (!_wpfContext.HasAccess())
            {
                await _wpfContext.InvokeAsync(OnConfigAlarmsCommandAsync).ConfigureAwait(false);
                return;
            }

            try
            {
                // The categories dialog edits a per-event rule mapping; after confirmation only
                // entries whose rule changed are sent to the backend.
                var client = Session.Current.AlarmsClient;
                var alarmRules = client.AlarmRules.GetAll();
                var vm = new AlarmCategoriesViewModel();
                await vm.Init(alarmRules);
                var dlg = new AlarmCategoriesDialog { DataContext = vm };
                if (await DialogHost.Show(dlg, MapViewerConstants.MainWindowDialogHost) is bool result && !result)
                {
                    return;
                }

                // collect
                var allEventListEntries = vm.AllEvents.Where(x => x.RuleGuidStored != x.RuleGuidNew).ToArray();
                if (allEventListEntries.Length == 0)
                {
                    return;
                }

                foreach (var entry in allEventListEntries)
                {
                    // Guid.Empty stands for no rule: A to B removes the trigger from A and then
                    // adds it to B, Empty to B only adds, and A to Empty only removes.
                    var (guidStored, guidNew) = (entry.RuleGuidStored, entry.RuleGuidNew);
                    if (guidStored != Guid.Empty)
                    {
                        var ruleStored = alarmRules.FirstOrDefault(r => r.Id == guidStored);
                        if (ruleStored == null)
                        {
                            _logger.Warning($"Could not find rule with id {guidStored}");
                            // A missing stored rule or trigger skips the whole entry, including
                            // the add to the new rule.
                            continue;
                        }

                        var eventTrigger = ruleStored.EventTriggers.FirstOrDefault(et =>
                            et.EventDomainId == entry.EventDomainId &&
                            et.EventTypeId == entry.EventTypeId);
                        if (eventTrigger == null)
                        {
                            _logger.Warning("Could not find trigger for event " + entry.EventDomainId + ":" + entry.EventTypeId);
                            continue;
                        }

                        await client.AlarmRules.RemoveEventTriggerAsync(
                            new RemoveEventTriggerCommand(entry.RuleGuidStored, new List<AlarmEventTriggerModel> { eventTrigger }));
                    }

                    if (guidNew != Guid.Empty)
                    {
                        await client.AlarmRules.AddEventTriggerAsync(
                            new AddEventTriggerCommand(entry.RuleGuidNew, new List<AlarmEventTriggerModel>
                            {
                                new AlarmEventTriggerModel
                                {
                                    // The new trigger has an empty source id list, so it is not
                                    // tied to particular sources.
                                    EventDomainId = entry.EventDomainId, 
                                    EventTypeId = entry.EventTypeId, 
                                    EventSourceIds = new List<string>()
                                }
                            }));
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Error updating alarm categories");
                await _policy.HandleAsync(e, Properties.Resources.MsgError_Failed_to_update_the_alarm_categories);
            }
        }

        private static async Task OnShowAlarmChangesCommandAsync()
        {
            await DialogHost.Show(new AlarmAuditTrailDialog(), MapViewerConstants.MainWindowDialogHost);
        }

        private async Task OnAlarmAsync(AlarmChangeNotification changeNotification)
        {
            // Notifications arrive from the subscription's thread; the handler re-enters on the UI
            // thread before it reads or changes Alarms.
            if (!_wpfContext.HasAccess())
            {
                await _wpfContext.InvokeAsync(() => OnAlarmAsync(changeNotification));
                return;
            }

            var alarmId = changeNotification.AlarmId;
            // The notification carries only the id; the current model is always fetched, so the
            // state decision uses the backend's latest status.
            var alarmModel = await Session.Current?.AlarmsClient.Alarms.GetAsync(alarmId);
            if (alarmModel == null)
            {
                _logger.Warning("Failed to load alarm with id: {0}", alarmId);
                return;
            }

            var item = this.Alarms.FirstOrDefault(a => a.AlarmId == alarmId);
            if (item != null)
            {
                AlarmStatus newState;
                try
                {
                    newState = alarmModel.AlarmStatus;
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Could not convert alarm status {alarmModel.AlarmStatus}");
                    return;
                }

                switch (newState)
                {
                    case AlarmStatus.Accepted:
                        // Accepted is applied only for update notifications, and it is split by
                        // who updated it: the current user gives Accepted, and anyone else gives
                        // AcceptedRemote.
                        if (changeNotification.Action == AlarmChangeAction.AlarmUpdated)
                        {
                            item.State = alarmModel.LastUpdatedBy == Authorization.Session.Current.UserName
                                ? AlarmViewModel.AlarmState.Accepted
                                : AlarmViewModel.AlarmState.AcceptedRemote;
                            item.LastUpdatedBy = alarmModel.LastUpdatedBy;
                        }

                        break;
                    case AlarmStatus.Completed:
                    case AlarmStatus.Deleted:
                        // Completed and deleted alarms leave the list with the removal animation,
                        // and an emptied list raises EventCleared.
                        await RemoveAlarmAsync(item);
                        if (!this.Alarms.Any())
                        {
                            EventCleared?.Invoke();
                        }

                        break;
                    case AlarmStatus.New:
                        item.State = AlarmViewModel.AlarmState.New;
                        item.LastUpdatedBy = string.Empty;
                        break;
                    default:
                        _logger.Warning("Unexpected alarm status");
                        break;
                }
            }

            else if (alarmModel.AlarmStatus == AlarmStatus.New) // new alarm
            {
                // Alarms raised by this same session are not inserted here; only other sessions'
                // alarms get sound, toast and animation.
                if (!changeNotification.SessionId.Equals(Authorization.Session.Current.SessionId))
                {
                    item = new AlarmViewModel(alarmModel, this);
                    InsertAlarm(item, true, true, true /* trigger story board */);
                }
            }

            // This is queued on the UI context so the mediator's device states reflect the insert
            // or state change above.
            _wpfContext.Invoke(UpdateDeviceAlarmHandlingStates);
        }

        internal void SelectAlarmByDeviceId(string id)
        {
            // The first alarm listing the device id wins, and an unknown id leaves the selection
            // unchanged.
            var found = this.Alarms?.FirstOrDefault(a => a.DeviceIds.Contains(id));
            if (found == null)
            {
                return;
            }

            // Selection flags change under _isInternalSelect, so a SelectedItem update that
            // follows them does not trigger map navigation.
            _isInternalSelect = true;
            foreach (var entry in this.Alarms)
            {
                entry.IsSelected = false;
            }

            found.IsSelected = true;
            _isInternalSelect = false;
        }

        private void InsertAlarm(AlarmViewModel alarmViewModel, bool playSound = false, bool showToast = false, bool triggerStoryboard = false)
        {
            // must be executed by UI thread
            if (!_wpfContext.HasAccess())
            {
                _wpfContext.Invoke(() => InsertAlarm(alarmViewModel, playSound, showToast, triggerStoryboard));
                return;
            }

            // more alarms than MaxNumberOfAlarms can arrive when a lot of alarms occur at the same time:
            // remove superfluous alarms
            if (Alarms.Count > MaxNumberOfAlarms - 1)
            {
                var alarm = Alarms.Where(a => a.State == AlarmViewModel.AlarmState.New)
                    .OrderBy(a => a.Category)
                    .ThenBy(a => a.CreationTime).FirstOrDefault();
                if (alarm != null)
                {
                    Alarms.Remove(alarm);
                }
                else
                {
                    _logger.Warning("MaxNumberOfAlarms reached, no item to be removed found");
                }
            }

            // insert alarm
            var idx = Alarms.ToList().BinarySearch(alarmViewModel, _alarmViewModelComparer);
            if (idx < 0)
            {
                idx = ~idx;
            }

            Alarms.Insert(idx, alarmViewModel);

            // trigger storyboard?
            if (triggerStoryboard)
            {
                // Setting Added starts the view's highlight animation for live arrivals; bulk
                // loads leave it off.
                alarmViewModel.Added = true;
            }

            // play sound?
            if (playSound)
            {
                _soundPlayer.OnNewAlarm(alarmViewModel.Category);
            }

            // show toast?
            if (showToast)
            {
                ShowToastMessage(alarmViewModel);
            }
        }

        private static void ShowToastMessage(AlarmViewModel alarmViewModel)
        {
        }

        private async Task Current_BeforeLogoffEvent(LogoffRequestResult lor)
        {
            // Logoff is not interrupted when no alarm is in progress.
            if (!this.Alarms.Any(e => e.IsAccepted))
            {
                return;
            }

            var dlg = new ConfirmationDialog { MessageText = Resources.AlarmListViewModel_AlarmsInProgressWillBeSetToNewOnLogoff };
            // Answering no cancels the logoff through the request object; any other result resets
            // the user's accepted alarms to New before logging off.
            if (await DialogHost.Show(dlg, MapViewerConstants.MainWindowDialogHost) is bool result && !result)
            {
                lor.Cancel = true;
                return;
            }

            try
            {
                var userName = Session.Current.UserName;
                var resetAlarmCommand = new ResetAlarmCommand(userName);
                var correlationId = Guid.NewGuid().ToString();
                await Session.Current.AlarmsClient.Alarms.ResetAsync(correlationId, resetAlarmCommand);
            }
            catch (Exception exc)
            {
                await _policy.HandleAsync(exc, Resources.AlarmListViewModel_MsgErrorResettingAlarms);
                _logger.Error(exc, "Error while resetting IsAccepted alarms to New");
            }
        }

        private async Task SetAlarmToAcceptedAsync(AlarmViewModel alarm)
        {
            // Only New alarms can be accepted, so repeated accepts and remotely accepted alarms
            // are ignored.
            if (alarm == null || alarm.State != AlarmViewModel.AlarmState.New)
            {
                return;
            }

            try
            {
                var client = Session.Current.AlarmsClient;

                // accept alarm
                var correlationId = Guid.NewGuid().ToString();
                var acceptCommand = new AcceptAlarmCommand(alarm.AlarmId);
                await client.Alarms.AcceptAsync(correlationId, acceptCommand);
                // The sound player is told only after the backend accepted, so a failed accept
                // keeps the alert sound state.
                _soundPlayer.OnAlarmAccepted(alarm.Category);
            }
            catch (Exception exc)
            {
                await _policy.HandleAsync(exc, Resources.AlarmListViewModel_MsgErrorAcceptingAlarms);
                _logger.Error(exc, "Error while accepting alarms");
                return;
            }

            // Local state changes only after the backend succeeded, so the list never shows an
            // acceptance the server rejected.
            alarm.State = AlarmViewModel.AlarmState.Accepted;
            alarm.LastUpdatedBy = Authorization.Session.Current.UserName;
            UpdateDeviceAlarmHandlingStates();
        }

        private async Task SetAlarmToDoneAsync(AlarmViewModel alarm)
        {
            // The index is read before removal so the next row can take the selection after the
            // closed alarm disappears.
            var idxSelected = this.Alarms.IndexOf(alarm);
            try
            {
                var client = Session.Current.AlarmsClient;
                var correlationId = Guid.NewGuid().ToString();
                var closeCommand = new CloseAlarmCommand(alarm.AlarmId, "(no resolution specified)");
                await client.Alarms.CloseAsync(correlationId, closeCommand);
            }
            catch (Exception exc)
            {
                await _policy.HandleAsync(exc, Resources.AlarmListViewModel_MsgErrorDoneAlarms);
                _logger.Error(exc, "Error while mark deleting alarms");
                return;
            }

            await RemoveAlarmAsync(alarm);
            if (!this.Alarms.Any())
            {
                EventCleared?.Invoke();
            }

            if (idxSelected < this.Alarms.Count)
            {
                SelectedIndex = idxSelected;
            }
        }

        internal async Task NavigateToMapByAlarmAsync(AlarmViewModel ev)
        {
            // Alarms without devices, or a view model without a mediator, do not navigate.
            if (ev == null || !ev.DeviceIds.Any() || Mediator == null)
            {
                return;
            }

            var scenes = (await Mediator.GetScenesBySceneNodeIdsAsync(ev.DeviceIds)).ToArray();
            // When none of the alarm's devices appears on any map scene, a snackbar reports it
            // instead of navigating.
            if (scenes.Length == 0)
            {
                var text = string.Format(Resources.MissingMapForDevice, ev.SourceName);
                _snackbarClient.Enqueue(text);
                return;
            }

            await Mediator.NavigateToSceneAsync(-1, ev.DeviceIds);
        }

        private void UpdateDeviceAlarmHandlingStates()
        {
            if (Mediator == null || this.Alarms == null)
            {
                return;
            }

            var selectedDeviceIds = SelectedItem?.DeviceIds ?? Array.Empty<string>();

            // One entry is produced per device id per alarm that has source devices, for example 2
            // entries for an alarm with 2 device ids, each flagged when that device belongs to the
            // selected alarm.
            var alarmProcessingInfoChain = this.Alarms
                .Where(a => a.SourceDevices.Any())
                .SelectMany(e => e.DeviceIds.Select(
                    x => new AlarmProcessingInfo(x, e.AlarmTitle, e.State, selectedDeviceIds.Contains(x))
                ));

            var alarmProcessingInfos = alarmProcessingInfoChain.ToList();
            // A new context replaces the old one each time, so the mediator never sees a partly
            // updated set.
            Mediator.AlarmProcessingContext = new AlarmProcessingContext(alarmProcessingInfos);
        }

        private async Task CheckForUnhandledAlarms(bool invokedByOperator, bool isReload = false)
        {
            var client = Session.Current.AlarmsClient;

            // Both counts are requested at once and awaited together; a failure of either call
            // propagates to the caller.
            var unhandledAlarmsTask = client.Alarms.GetNumberOfNewAlarmsAsync();
            var inProgressAlarmsTask = client.Alarms.GetNumberOfInProcessAlarmsAsync();
            await Task.WhenAll(unhandledAlarmsTask, inProgressAlarmsTask);

            var unhandledAlarms = unhandledAlarmsTask.Result;
            var inProgressAlarms = inProgressAlarmsTask.Result;
            // A null in-progress count counts as none.
            var inProgressAlarmsExist = inProgressAlarms is > 0;

            var showUnhandled = false;

            // With no new alarms, loading still goes on when alarms are in progress, so accepted
            // alarms are listed again after login.
            if (unhandledAlarms == null || unhandledAlarms == 0)
            {
                if (invokedByOperator)
                {
                    await MessageBoxes.DoInfoAsync(Resources.MsgNoUnhandledAlarmsFound);
                }

                if (!inProgressAlarmsExist)
                {
                    return;
                }
            }
            else
            {
                // On reload the dialog is skipped; then only in-progress alarms cause a load.
                if (!isReload)
                {
                    var view = new UnhandledAlarmsDialog(unhandledAlarms.Value);
                    await DialogHost.Show(view, MapViewerConstants.MainWindowDialogHost);

                    showUnhandled = view.IsShowUnhandledSelected;

                    if (view.IsDeleteEntriesChecked)
                    {
                        var markDeleteCorrelationId = Guid.NewGuid().ToString();
                        var command = new MarkDeleteAlarmCommand("Deleted from Map View", DateTime.UtcNow, null);
                        // The bulk mark-delete is not awaited; a failure is only logged through
                        // the fault-only continuation, and the dialog result still controls the
                        // load below.
                        _ = Session.Current.AlarmsClient.Alarms.MarkDeleteAsync(markDeleteCorrelationId, command)
                            .ContinueWith(
                                t => { _logger.Error(t.Exception, "Failed to delete alarms"); },
                                TaskContinuationOptions.OnlyOnFaulted
                            );
                    }
                }
            }

            if (inProgressAlarmsExist || showUnhandled)
            {
                var activeAlarms = await client.Alarms.GetActiveAlarmsAsync(
                    null, new AlarmQuery { Take = MaxNumberOfAlarms });
                if (activeAlarms == null || !activeAlarms.Any()) 
                    return;

                // A null count compares as false, so the notice appears only when more new alarms
                // exist than the list can show, for example 150 against 100.
                if (unhandledAlarms > MaxNumberOfAlarms)
                {
                    var messageText = string.Format(
                        Resources.AlarmListViewModel_CheckForUnhandledAlarms_The_maximum_number_of_alarms_to_show_is_exceeded, 
                        unhandledAlarms, MaxNumberOfAlarms);
                    await MessageBoxes.DoInfoAsync(messageText);
                }

                // Ids already listed are skipped, so reloads and overlaps with live notifications
                // do not create duplicates.
                var alarmIds = Alarms.Select(x => x.AlarmId).ToHashSet();
                foreach (var alarm in activeAlarms.Where(x => !alarmIds.Contains(x.Id))
                             .Select(a => new AlarmViewModel(a, this)))
                {
                    InsertAlarm(alarm);
                }
            }
        }

        private void OnAlarmListChanged(object sender, NotifyCollectionChangedEventArgs eventArgs)
        {
            // Resetting Changed first makes the later set to true a real change, so listeners are
            // notified on each list change even when it was already true.
            Changed = false;
            if (eventArgs.OldItems?.Count == 0)
            {
                // we're only interested in additions
                _numCritical += eventArgs.NewItems.Cast<AlarmViewModel>().Count(
                    e => e.Category == AlarmCategory.Critical || e.Category == AlarmCategory.Threat);
            }
            else
            {
                // The full recount covers removals, replacements and resets, which an incremental
                // count can't track.
                _numCritical = Alarms.Count(e => e.Category == AlarmCategory.Critical || e.Category == AlarmCategory.Threat);
            }

            Changed = true;
            OnPropertyChanged(nameof(EventCounter));
            OnPropertyChanged(nameof(EventsExist));
            OnPropertyChanged(nameof(IndicatorBrush));
            OnPropertyChanged(nameof(IndicatorTextBrush));
            UpdateDeviceAlarmHandlingStates();
        }

        private void BulkAlarmsChanged(BulkAlarmsChangedNotification notification)
        {
            if (!_wpfContext.HasAccess())
            {
                // BeginInvoke queues the reload without blocking the notifying thread.
                _wpfContext.BeginInvoke(ReloadRemovedAlarms);
                return;
            }

            ReloadRemovedAlarms();
        }

        private async Task OnConnectedImpl()
        {
            // backend has gone online - reload alarms created while offline
            if (_lastOfflineTime.HasValue)
            {
                // Only alarms created between the first exceptional disconnect and now are
                // fetched, at most 100, and ids already listed are skipped.
                var alarmQuery = new AlarmQuery
                {
                    CreatedFrom = _lastOfflineTime.Value,
                    CreatedUntil = DateTimeOffset.UtcNow,
                    Take = MaxNumberOfAlarms
                };
                var missedAlarms = await Session.Current.AlarmsClient.Alarms.GetActiveAlarmsAsync(null, alarmQuery);
                if (missedAlarms != null)
                {
                    var existing = new HashSet<Guid>(Alarms.Select(a => a.AlarmId));
                    foreach (var alarm in missedAlarms.Where(a => !existing.Contains(a.Id))
                             .Select(alarmModel => new AlarmViewModel(alarmModel, this)))
                    {
                        InsertAlarm(alarm);
                    }
                }
            }

            // The time is cleared even when no time was set or the query returned null, which
            // starts the next outage window fresh.
            _lastOfflineTime = null;
        }

        /// <summary>
        /// This is async void because it is queued as a dispatcher callback; a failed fetch is
        /// caught and logged, and the list stays as it is.
        /// </summary>
        private async void ReloadRemovedAlarms()
        {
            var client = Session.Current.AlarmsClient;
            IList<AlarmModel> remainingAlarms;
            try
            {
                remainingAlarms = await client.Alarms.GetActiveAlarmsAsync(
                    null, new AlarmQuery { Take = MaxNumberOfAlarms });
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "Error while reloading the active alarms");
                return;
            }

            if (remainingAlarms == null)
            {
                // nothing to do..
                return;
            }

            // find alarms that were not found among those remaining
            var existing = Alarms.Select(x => x.AlarmId).ToHashSet();
            var remaining = remainingAlarms.Select(x => x.Id).ToHashSet();
            // Local alarms missing from the backend's active set are removed; for example, if the
            // list holds A, B and C and the backend returns A and C, only B is removed; new
            // backend alarms are not added here.
            var toBeRemoved = existing.Where(x => !remaining.Contains(x))
                .Select(x => Alarms.First(y => y.AlarmId == x)).ToList();

            // remove them
            await RemoveAlarmsAsync(toBeRemoved);
        }

        private Task RemoveAlarmAsync(AlarmViewModel alarmViewModel)
        {
            return RemoveAlarmsAsync(new[] { alarmViewModel });
        }

        private async Task RemoveAlarmsAsync(IEnumerable<AlarmViewModel> alarmViewModels)
        {
            foreach (var alarm in alarmViewModels)
            {
                // Removed alarms are deselected first, so no removed entry stays selected or
                // counts toward AcceptOrDoneCommand.
                alarm.IsSelected = false;
                alarm.Removed = true;
            }

            // give the removal animation time to start before the alarms leave the list
            await Task.Delay(250);

            // The sequence is enumerated a second time after the delay, and the callers pass
            // arrays or lists.
            foreach (var alarm in alarmViewModels)
            {
                this.Alarms.Remove(alarm);
            }
        }

        private class AlarmViewModelComparer : IComparer<AlarmViewModel>
        {
            /// <summary>
            /// The order is descending by category, then newest CreationTime first; any other tie
            /// returns 1, and a null x sorts first.
            /// </summary>
            public int Compare(AlarmViewModel x, AlarmViewModel y)
            {
                if (x == null) return -1;
                if (y == null) return 1;
                if (x.Category < y.Category) return 1;
                if (x.Category > y.Category) return -1;

                if (x.CreationTime > y.CreationTime) return -1;
                return 1;
            }
        }
    }
}
