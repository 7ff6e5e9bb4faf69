/*
 * Wraps one alarm model for display in an alarm list. The constructor copies the alarm's id, time,
 * title, category and source devices, then maps the server status to a local State, using the
 * session user name to tell the user's own acceptance from another operator's. The State,
 * IsSelected and LastUpdatedBy setters raise change notifications for the derived properties that
 * read them, so bound buttons, tooltips and colours refresh. Setting IsSelected also calls back
 * into the owning list view model. The age text is computed on each read but only re-notified when
 * InvalidateAgeTimeString is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.Alarms.Client.Models;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class AlarmViewModel : BindableBase
    {
        private static readonly ILogger _logger = Log.ForContext<AlarmViewModel>();

        private AlarmListViewModel AlarmListViewModel { get; }
        public Guid AlarmId { get; }
        public AlarmCategory Category { get; }

        /// <summary>
        /// Each known category maps to a localized tooltip; any other value gives an empty string.
        /// </summary>
        public string CategoryToolTip
        {
            get
            {
                switch (Category)
                {
                    case AlarmCategory.Maintenance:
                        return Resources.AlarmViewModel_CategoryToolTip_Alarm_of_category_Maintenance;
                    case AlarmCategory.Warning:
                        return Resources.AlarmViewModel_CategoryToolTip_Alarm_of_category_Warning;
                    case AlarmCategory.Critical:
                        return Resources.AlarmViewModel_CategoryToolTip_Alarm_of_category_Critical;
                    case AlarmCategory.Threat:
                        return Resources.AlarmViewModel_CategoryToolTip_Alarm_of_category_Threat;
                    default:
                        return string.Empty;
                }
            }
        }

        private string _lastUpdatedBy;

        public string LastUpdatedBy
        {
            get { return _lastUpdatedBy; }
            // Both the state tooltip and its enabled flag depend on this value, so their
            // notifications are raised alongside its own.
            set
            {
                SetProperty(ref _lastUpdatedBy, value);
                OnPropertyChanged("StateToolTip");
                OnPropertyChanged("IsToolTipOnStateEnabled");
            }
        }

        public string StateToolTip
        {
            get
            {
                var operatorName = Resources.AlarmList_AlarmState_Accepted_ByOther_OperatorName;
               
                    // A format ending in ": {0}" loses its last five characters and gets " {0}"
                    // instead, so "X: {0}" becomes "X {0}"; other formats are used unchanged.
                    if (operatorName.EndsWith(": {0}"))                
                        operatorName = operatorName.Substring(0, operatorName.Length - 5) + " {0}";
                
                return string.Format(operatorName, LastUpdatedBy);

            }
        }

        /// <summary>
        /// New alarms have no accepting operator, so the state tooltip is only enabled for the two
        /// accepted states.
        /// </summary>
        public bool IsToolTipOnStateEnabled => State != AlarmState.New;

        public DateTimeOffset CreationTime { get; }

        /// <summary>
        /// Alarms created today in local time show only the long time ("T"); older ones show the
        /// full general date and time ("G").
        /// </summary>
        public string CreationTimeString =>
          DateTime.Now.Date == CreationTime.ToLocalTime().Date
            ? CreationTime.ToLocalTime().ToString("T")
            : CreationTime.ToLocalTime().ToString("G");

        public string AgeTimeString
        {
            get
            {
                var alarmAge = DateTime.Now - CreationTime;
                // Alarms older than one day show a fixed localized text instead of a duration.
                if (alarmAge.TotalDays > 1)
                {
                    return Resources.AlarmViewModel_AgeTimeString_GT_OneDay;
                }

                // Rebuilding from hours, minutes and seconds drops days and fractions of a second,
                // so 1h 2m 3.7s formats with "g" as "1:02:03" and is returned as "(-1:02:03)".
                alarmAge = new TimeSpan(alarmAge.Hours, alarmAge.Minutes, alarmAge.Seconds);
                var ageString = alarmAge.ToString("g");
                return "(-" + ageString + ")";
            }
        }

        /// <summary>
        /// AgeTimeString changes with the clock but nothing else notifies it, so callers must call
        /// this to refresh the bound text.
        /// </summary>
        public void InvalidateAgeTimeString()
        {
            OnPropertyChanged("AgeTimeString");
        }

        public string SourceName
        {
            get
            {
                string result = string.Empty;

                // Names are joined with " / ", so devices "A" and "B" give "A / B"; a null device
                // list gives an empty string. While the result is still empty, the next name
                // replaces it instead of being appended.
                var deviceNames = SourceDevices?.Select(x => x.name) ?? Array.Empty<string>();

                foreach (var name in deviceNames)
                {
                    if (string.IsNullOrEmpty(result))
                        result = name;
                    else
                        result += " / " + name;
                }

                return result;
            }
        }

        /// <summary>
        /// IDs and names of device(s) associated with this alarm.
        /// </summary>
        public IEnumerable<(string deviceId, string name)> SourceDevices { get; }

        /// <summary>
        /// Both projections fall back to an empty sequence when SourceDevices is null.
        /// </summary>
        public IEnumerable<string> DeviceIds => SourceDevices?.Select(x => x.deviceId) ?? Array.Empty<string>();

        public IEnumerable<string> DeviceNames => SourceDevices?.Select(x => x.name) ?? Array.Empty<string>();

        public string AlarmTitle { get; }

        /// <summary>
        /// New means not accepted, Accepted means accepted by the logged-in user, AcceptedRemote
        /// means accepted under another user name.
        /// </summary>
        public enum AlarmState
        {
            New,
            Accepted,
            AcceptedRemote,
        }

        private AlarmState _alarmState;

        /// <summary>
        /// The AlarmState property value, initialized by the last known alarm state.
        /// </summary>
        public AlarmState State
        {
            get { return _alarmState; }
            set
            {
                // Every property derived from State is notified here so the bound buttons, text
                // and colour update together.
                SetProperty(ref _alarmState, value);
                OnPropertyChanged("IsAcceptVisible");
                OnPropertyChanged("IsAcceptEnabled");
                OnPropertyChanged("AcceptDoneText");
                OnPropertyChanged("IsActionVisible");
                OnPropertyChanged("IsDeleteVisible");
                OnPropertyChanged("ForegroundColor");
                OnPropertyChanged("IsToolTipOnStateEnabled");
            }
        }

        /// <summary>
        /// Alarms handled by another operator are drawn in grey; a new brush is created on each
        /// read.
        /// </summary>
        public Brush ForegroundColor => State == AlarmState.AcceptedRemote
          ? new SolidColorBrush(Color.FromRgb(191, 192, 194))
          : Brushes.White;

        public bool IsAccepted => State == AlarmState.Accepted;

        public bool HandledByOtherOperator => State == AlarmState.AcceptedRemote;

        private bool _isSelected;

        /// <summary>
        /// Whether the user has selected the alarm - this may become dynamically invalid and recomputed
        /// if the selected alarm is removed by the server, or if the filter is changed to show other
        /// alarms, etc.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The list view model is told on every set, after this item's own notifications
                // are raised.
                SetProperty(ref _isSelected, value);
                OnPropertyChanged("IsAcceptVisible");
                OnPropertyChanged("IsAcceptEnabled");
                OnPropertyChanged("IsDeleteVisible");
                AlarmListViewModel.OnItemSelectionChanged();
            }
        }

        /// <summary>
        /// The accept button shows for the selected item or one the user has accepted, and never
        /// for an alarm accepted elsewhere.
        /// </summary>
        public bool IsAcceptVisible => (_isSelected || IsAccepted) && State != AlarmState.AcceptedRemote;

        public bool IsAcceptEnabled => IsAcceptVisible && IsSelected && !HandledByOtherOperator;

        public bool IsActionVisible => IsAccepted;

        /// <summary>
        /// Delete is offered only for the selected alarm when no other operator has taken it.
        /// </summary>
        public bool IsDeleteVisible => IsSelected && !HandledByOtherOperator;

        public string AcceptDoneText => IsAccepted
          ? Resources.AlarmViewModel_AcceptButtonText_Done
          : Resources.AlarmViewModel_ButtonText_Accept;

        private bool _added;

        public bool Added
        {
            get { return _added; }
            set { SetProperty(ref _added, value); }
        }

        private bool _removed;

        public bool Removed
        {
            get { return _removed; }
            set { SetProperty(ref _removed, value); }
        }

        /// <summary>
        /// Both arguments are required; the list view model is needed later by the IsSelected
        /// setter.
        /// </summary>
        public AlarmViewModel(AlarmModel alarm, AlarmListViewModel alarmListViewModel)
        {
            if (alarm == null)
            {
                throw new ArgumentNullException("alarm");
            }

            if (alarmListViewModel == null)
            {
                throw new ArgumentNullException("alarmListViewModel");
            }

            AlarmListViewModel = alarmListViewModel;

            AlarmId = alarm.Id;

            CreationTime = alarm.CreatedOn;

            // Set before State so the state tooltip already has the operator name when State
            // notifications fire.
            LastUpdatedBy = alarm.LastUpdatedBy;

            AlarmTitle = alarm.Name;

            Category = alarm.AlarmCategory;

            // The details are copied into a list, so the device pairs are fixed at construction.
            SourceDevices = alarm.AlarmDetails.Select(x => (x.EventSourceId, x.EventSourceName)).ToList();

            Added = true;

            switch (alarm.AlarmStatus)
            {
                case AlarmStatus.New:
                    {
                        State = AlarmState.New;
                        break;
                    }
                case AlarmStatus.Accepted:
                    {
                        // An accepted alarm counts as the user's own only when its last updater
                        // equals the current session user name.
                        var loggedInUserName = Session.Current.UserName;

                        State = alarm.LastUpdatedBy == loggedInUserName
                          ? AlarmState.Accepted
                          : AlarmState.AcceptedRemote;
                        break;
                    }
                // Any other status is logged and shown as New.
                default:
                    {
                        _logger.Error($"Unexpected alarm state {alarm.AlarmStatus}");
                        State = AlarmState.New;
                        break;
                    }
            }
        }

        public override string ToString()
        {
            return $"{CreationTime:G} {AlarmTitle}";
        }
    }
}
