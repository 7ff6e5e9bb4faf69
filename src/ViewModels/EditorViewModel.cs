/*
 * Coordinates the editor screen. It passes edit mode to the scene list, scene nodes and map view
 * models and mirrors the shared selection while editing. It tracks which of four side panels is
 * selected: devices, events, areas or online swipe. Each panel command sets all four flags so that
 * exactly one is true, and every flag set to true also opens the devices expander. A badge counts
 * newly arrived alarms, blinks for 100 ms on each arrival, and a three-second DispatcherTimer
 * clears it. InitializeAsync and ReloadAsync show or hide the online-swipe and alarm-list panels
 * from the current session's authorization, falling back to the devices panel when the selected
 * one becomes hidden.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class EditorViewModel : BaseEditorViewModel
    {
        public SceneListViewModel SceneListViewModel { get; }

        public SceneNodesViewModel SceneNodesViewModel { get; }

        public MapViewModel MapViewModel { get; }

        public AlarmListViewModel AlarmListViewModel { get; }

        public AccessAreaListViewModel AccessAreaListViewModel { get; }
        public IntrusionAreaListViewModel IntrusionAreaListViewModel { get; }
        public AccessEventsListViewModel AccessEventsListViewModel { get; }

        /// <summary>
        /// EditorBackgroundBrush picks the lighter grey in edit mode and the darker one in view
        /// mode.
        /// </summary>
        private readonly SolidColorBrush _backgroundEdit = new SolidColorBrush(Color.FromArgb(255, 125, 135, 144));
        private readonly SolidColorBrush _backgroundView = new SolidColorBrush(Color.FromArgb(255, 61, 71, 80));

        /// <summary>
        /// One-shot timer that resets the new-alarm badge three seconds after it was last started.
        /// It is created at the end of the constructor.
        /// </summary>
        private readonly DispatcherTimer _timerHideEventCounter;

        private bool _scenesExpanderExpanded;
        private bool _devicesExpanderExpanded;
        private bool _devicesViewSelected;
        private bool _eventsViewSelected;
        private bool _areasViewSelected;
        private bool _onlineSwipeViewSelected;
        /// <summary>
        /// While true, the badge is forced hidden. The alarm handler sets it for 100 ms on each
        /// arrival to make the badge blink.
        /// </summary>
        private bool _eventCounterInBlank;
        /// <summary>
        /// Lets the badge show even while the event list is open, until the timer tick or the next
        /// view change clears it.
        /// </summary>
        private bool _eventCounterTempVisible;
        private object _selectedObject;
        private int _numberNewAlarms;
        private Visibility _onlineSwipeVisibility;
        private Visibility _alarmListVisibility;

        public bool ScenesExpanderExpanded
        {
            get => _scenesExpanderExpanded;
            set => SetProperty(ref _scenesExpanderExpanded, value);
        }

        public bool DevicesExpanderExpanded
        {
            get => _devicesExpanderExpanded;
            set
            {
                // Opening or closing the expander changes EventListVisible, so the badge
                // visibility is re-raised. If the event list is now on screen, the count is reset
                // because the user can see the alarms.
                SetProperty(ref _devicesExpanderExpanded, value);
                OnPropertyChanged(nameof(IsNumberNewAlarmsVisible));
                if (EventListVisible)
                {
                    NumberNewAlarms = 0;
                    EventCounterTempVisible = false;
                }
            }
        }

        public object SelectedObject
        {
            get => _selectedObject;
            set
            {
                SetProperty(ref _selectedObject, value);
                OnPropertyChanged(nameof(IsObjectSelected));
            }
        }

        /// <summary>
        /// True only in edit mode with something selected. Both the SelectedObject setter and the
        /// edit-mode handler raise its change.
        /// </summary>
        public bool IsObjectSelected => InEditMode && SelectedObject != null;

        public Brush EditorBackgroundBrush => InEditMode ? _backgroundEdit : _backgroundView;

        public ICommand SelectDevicesViewCommand { get; }
        public ICommand SelectEventsViewCommand { get; }
        public ICommand SelectAreasViewCommand { get; }
        public ICommand SelectOnlineSwipeViewCommand { get; }

        public bool DevicesViewSelected
        {
            get => _devicesViewSelected;
            set
            {
                SetProperty(ref _devicesViewSelected, value);
                // Choosing a panel always opens the devices expander. The other three view setters
                // follow the same rule.
                if (value)
                {
                    DevicesExpanderExpanded = true;
                }
                OnPropertyChanged(nameof(DevicesButtonBorderBrush));
            }
        }
        public bool EventsViewSelected
        {
            get => _eventsViewSelected;
            set
            {
                SetProperty(ref _eventsViewSelected, value);
                if (value)
                {
                    DevicesExpanderExpanded = true;
                }
                OnPropertyChanged(nameof(EventsButtonBorderBrush));
                OnPropertyChanged(nameof(IsNumberNewAlarmsVisible));
                // Selecting the events view clears the count and the temporary badge, because the
                // alarms are now visible.
                if (value)
                {
                    NumberNewAlarms = 0;
                    EventCounterTempVisible = false;
                }
            }
        }

        public bool AreasViewSelected
        {
            get => _areasViewSelected;
            set
            {
                SetProperty(ref _areasViewSelected, value);
                if (value)
                {
                    DevicesExpanderExpanded = true;
                }
                OnPropertyChanged(nameof(AreasButtonBorderBrush));
            }
        }
        public bool OnlineSwipeViewSelected
        {
            get => _onlineSwipeViewSelected;
            set
            {
                SetProperty(ref _onlineSwipeViewSelected, value);
                if (value)
                {
                    DevicesExpanderExpanded = true;
                }
                OnPropertyChanged(nameof(OnlineSwipeButtonBorderBrush));
            }
        }

        /// <summary>
        /// Computed without a notification of its own. The setters of its two inputs re-raise the
        /// properties that depend on it.
        /// </summary>
        public bool EventListVisible => EventsViewSelected && DevicesExpanderExpanded;

        public int NumberNewAlarms
        {
            get => _numberNewAlarms;
            set
            {
                SetProperty(ref _numberNewAlarms, value);
                OnPropertyChanged(nameof(IsNumberNewAlarmsVisible));
            }
        }

        public bool EventCounterTempVisible
        {
            get => _eventCounterTempVisible;
            set
            {
                SetProperty(ref _eventCounterTempVisible, value);
                OnPropertyChanged(nameof(IsNumberNewAlarmsVisible));
            }
        }

        /// <summary>
        /// The badge shows only with a positive count, and only when the event list is hidden or
        /// the temporary flag is set, and never during the blink. For example, a count of 3 with
        /// the events panel closed shows the badge. The same count with the panel open shows it
        /// only while EventCounterTempVisible is true. A count of 0 never shows it.
        /// </summary>
        public bool IsNumberNewAlarmsVisible
        {
            get
            {
                if (NumberNewAlarms > 0 && (!EventListVisible || EventCounterTempVisible))
                {
                    return !_eventCounterInBlank;
                }
                return false;
            }
        }

        /// <summary>
        /// A new brush is created on each read. A light-grey border marks the selected panel, and a
        /// transparent one marks the others.
        /// </summary>
        public Brush DevicesButtonBorderBrush => DevicesViewSelected ? new SolidColorBrush(Colors.LightGray) : new SolidColorBrush(Colors.Transparent);
        public Brush EventsButtonBorderBrush => EventsViewSelected ? new SolidColorBrush(Colors.LightGray) : new SolidColorBrush(Colors.Transparent);
        public Brush AreasButtonBorderBrush => AreasViewSelected ? new SolidColorBrush(Colors.LightGray) : new SolidColorBrush(Colors.Transparent);
        public Brush OnlineSwipeButtonBorderBrush => OnlineSwipeViewSelected ? new SolidColorBrush(Colors.LightGray) : new SolidColorBrush(Colors.Transparent);

        public Visibility OnlineSwipeVisible
        {
            get => _onlineSwipeVisibility; 
            set => SetProperty(ref _onlineSwipeVisibility, value);
        }

        public Visibility AlarmListVisible
        {
            get => _alarmListVisibility;
            set => SetProperty(ref _alarmListVisibility, value);
        }

        public EditorViewModel(SceneListViewModel sceneListViewModel, 
            SceneNodesViewModel sceneNodesViewModel, 
            MapViewModel mapViewModel, 
            AlarmListViewModel alarmListViewModel, 
            AccessAreaListViewModel accessAreaListViewModel, 
            IntrusionAreaListViewModel intrusionListViewModel,
            AccessEventsListViewModel accessEventsListViewModel
            )
        {
            SceneListViewModel = sceneListViewModel ?? throw new ArgumentNullException(nameof(sceneListViewModel));
            SceneNodesViewModel = sceneNodesViewModel ?? throw new ArgumentNullException(nameof(sceneNodesViewModel));
            MapViewModel = mapViewModel ?? throw new ArgumentNullException(nameof(mapViewModel));
            AlarmListViewModel = alarmListViewModel ?? throw new ArgumentNullException(nameof(alarmListViewModel));
            AccessAreaListViewModel = accessAreaListViewModel ?? throw new ArgumentNullException(nameof(accessAreaListViewModel));
            IntrusionAreaListViewModel = intrusionListViewModel ?? throw new ArgumentNullException(nameof(intrusionListViewModel));
            AccessEventsListViewModel = accessEventsListViewModel ?? throw new ArgumentNullException(nameof(accessEventsListViewModel));

            // Starts with both expanders open and with the online-swipe and alarm-list panels
            // hidden until InitializeAsync checks authorization.
            DevicesExpanderExpanded = true;
            ScenesExpanderExpanded = true;

            OnlineSwipeVisible = Visibility.Collapsed;
            AlarmListVisible = Visibility.Collapsed;

            // Entering edit mode opens both expanders and adopts the selection already held by
            // SelectionManager. Leaving edit mode clears that shared selection. Both cases refresh
            // the selection flag and the background brush.
            EditModeChanged += (_, value) =>
            {
                SceneListViewModel.InEditMode = value;
                SceneNodesViewModel.InEditMode = value;
                MapViewModel.InEditMode = value;

                if (value)
                {
                    ScenesExpanderExpanded = true;
                    DevicesExpanderExpanded = true;
                    SelectedObject = SelectionManager.SelectedObject;
                }
                else
                {
                    SelectionManager.SelectedObject = null;
                }

                OnPropertyChanged(nameof(IsObjectSelected));
                OnPropertyChanged(nameof(EditorBackgroundBrush));
            };
            
            // Each panel command sets all four flags, opening the expander first. The selected
            // flag's setter then reopens it and raises its border-brush change.
            SelectDevicesViewCommand = new RelayCommand(() => 
            {
                DevicesExpanderExpanded = true;
                EventsViewSelected = false;
                DevicesViewSelected = true;
                AreasViewSelected = false;
                OnlineSwipeViewSelected = false;
            });

            SelectEventsViewCommand = new RelayCommand(() =>
            {
                DevicesExpanderExpanded = true;
                EventsViewSelected = true;
                DevicesViewSelected = false;
                AreasViewSelected = false;
                OnlineSwipeViewSelected = false;
            });

            SelectAreasViewCommand = new RelayCommand(() =>
            {
                DevicesExpanderExpanded = true;
                EventsViewSelected = false;
                DevicesViewSelected = false;
                AreasViewSelected = true;
                OnlineSwipeViewSelected = false;
            });

            SelectOnlineSwipeViewCommand = new RelayCommand(() =>
            {
                DevicesExpanderExpanded = true;
                EventsViewSelected = false;
                DevicesViewSelected = false;
                AreasViewSelected = false;
                OnlineSwipeViewSelected = true;
            });
            
            // The editor opens on the devices panel.
            SelectDevicesViewCommand.Execute(null);

            // When alarms are added while the event list is open, the temporary badge is shown and
            // the hide timer restarts from zero. The badge then blanks for 100 ms before the new
            // items are added to the count. After any change, including removals, the count is
            // capped at the list size. For example, a count of 5 with only 2 alarms left becomes
            // 2.
            AlarmListViewModel.Alarms.CollectionChanged += async (s, ea) =>
            {
                if (ea.NewItems?.Count > 0)
                {
                    if (EventListVisible)
                    {
                        EventCounterTempVisible = true;
                        _timerHideEventCounter.Stop();
                        _timerHideEventCounter.Start();
                    }

                    _eventCounterInBlank = true;
                    OnPropertyChanged(nameof(IsNumberNewAlarmsVisible));
                    await Task.Delay(100);
                    _eventCounterInBlank = false;

                    if (ea.NewItems != null) 
                        NumberNewAlarms += ea.NewItems.Count;
                }
                NumberNewAlarms = Math.Min(NumberNewAlarms, AlarmListViewModel.Alarms.Count);
            };

            // The shared selection is mirrored into SelectedObject only while editing.
            SelectionManager.SelectedObjectChanged += o =>
            {
                if (InEditMode)
                {
                    SelectedObject = o;
                }
            };

            // Switching scenes clears the shared selection, so no object from the previous scene
            // stays selected.
            SceneListViewModel.SelectedSceneChanged += _ =>
            {
                SelectionManager.SelectedObject = null;
            };

            // Starts immediately, so the first tick three seconds after construction resets the
            // count. After that it runs only when restarted by alarms arriving while the event
            // list is open.
            _timerHideEventCounter = new DispatcherTimer();
            _timerHideEventCounter.Tick += TimerHideEventCounter_Tick;
            _timerHideEventCounter.Interval = new TimeSpan(0, 0, 3);
            _timerHideEventCounter.Start();
        }

        /// <summary>
        /// Without a current session, both panels stay collapsed and the selected view is left
        /// unchanged.
        /// </summary>
        public Task InitializeAsync()
        {
            var session = Session.Current;
            if (session == null)
            {
                return Task.CompletedTask;
            }
            // Each panel is visible only if the session grants its authorization policy. Otherwise
            // it stays collapsed.
            OnlineSwipeVisible = session.IsAuthorized(AuthorizationPolicyType.MapViewOnlineSwipe) ? Visibility.Visible : Visibility.Collapsed;
            AlarmListVisible = session.IsAuthorized(AuthorizationPolicyType.MapViewAlarmList) ? Visibility.Visible : Visibility.Collapsed;

            // The default view is the devices panel, with the expander opened.
            SwitchToDefaultView();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Re-checks authorization for the same two panels. If the panel currently selected has
        /// just become hidden, the view falls back to devices. The areas and devices panels are
        /// never affected.
        /// </summary>
        public Task ReloadAsync()
        {
            var session = Session.Current;
            if (session == null)
            {
                return Task.CompletedTask;
            }

            OnlineSwipeVisible = session.IsAuthorized(AuthorizationPolicyType.MapViewOnlineSwipe) ? Visibility.Visible : Visibility.Collapsed;
            AlarmListVisible = session.IsAuthorized(AuthorizationPolicyType.MapViewAlarmList) ? Visibility.Visible : Visibility.Collapsed;

            if (OnlineSwipeVisible == Visibility.Collapsed && OnlineSwipeViewSelected)
            {
                SwitchToDefaultView();
            }
            if (AlarmListVisible == Visibility.Collapsed && EventsViewSelected)
            {
                SwitchToDefaultView();
            }
            return Task.CompletedTask;
        }

        private void SwitchToDefaultView()
        {
            DevicesExpanderExpanded = true;
            DevicesViewSelected = true;
            EventsViewSelected = false;
            AreasViewSelected = false;
            OnlineSwipeViewSelected = false;
        }
        
        /// <summary>
        /// Stopping the timer inside its own tick makes it fire once per start. The tick then
        /// clears both the count and the temporary badge.
        /// </summary>
        private void TimerHideEventCounter_Tick(object sender, EventArgs e)
        {
            _timerHideEventCounter.Stop();
            NumberNewAlarms = 0;
            EventCounterTempVisible = false;
        }
    }
}
