/*
 * View model for an alarm audit trail dialog. The user sets a date range, a time-of-day range, a
 * window mode, a category and an operator; ApplyFilterCommand then checks these, queries the alarm
 * history service and flattens each alarm's change history into display rows in Events. Await Init
 * after construction to append the service's operator names to OperatorNames. IsBusy and CanClose
 * are changed while a query runs and restored when it ends. In time-window mode the query is split
 * into one request per local day, all sharing a cap of 1000 alarms; in the other mode one request
 * covers the whole span.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.Alarms.Client;
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Common.Validations;
using Ixdalin.MapView.Core.Desktop.Properties;
using Serilog;
using AlarmCategoryModel = Ixdalin.Alarms.Client.Models.AlarmCategory;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    /// <summary>
    /// Implements IDataErrorInfo by passing each property name to the ValidationHelper; the Error
    /// summary is always null.
    /// </summary>
    public class AlarmAuditTrailViewModel : BindableBase, IDataErrorInfo
    {
        /// <summary>
        /// User name the service stores for changes made by the system. ApplyFilter maps the
        /// localized system user name to it, and ToAuditTrailEntries maps it back.
        /// </summary>
        private const string InternalUserName = "@system@";
        /// <summary>
        /// Cap on alarms fetched per filter run, shared by all daily sub-queries; reaching it shows
        /// an info message after the rows are filled.
        /// </summary>
        private const int MaxNumberAlarmsToFetch = 1000;

        /// <summary>
        /// TimeWindowSelection value that selects per-day window mode; any other value treats From
        /// and Until as one continuous span.
        /// </summary>
        private const int IdxTimeWindowSelected = 1;

        private static readonly ILogger _logger = Log.ForContext<AlarmAuditTrailViewModel>();

        /// <summary>
        /// ApplyFilter returns early when ValidateAll fails, and the IDataErrorInfo indexer asks
        /// this helper for per-property messages.
        /// </summary>
        private readonly ValidationHelper _validationHelper;
        private bool _isBusy;
        private bool _canClose;

        /// <summary>
        /// Cleared and refilled on each successful filter run: alarms are ordered by creation time,
        /// and each alarm's rows by change time.
        /// </summary>
        public ObservableCollection<AlarmAuditTrailEntry> Events { get; }

        /// <summary>
        /// Pairs a filter key with its localized label; GetAlarmCategoryFilter turns the key into
        /// the service's category list.
        /// </summary>
        public List<KeyValuePair<AlarmCategory, string>> Categories { get; }

        /// <summary>
        /// Starts with the localized "any" label; Init appends the service's user names after it.
        /// </summary>
        public List<string> OperatorNames { get; }

        public KeyValuePair<AlarmCategory, string> SelectedCategory { get; set; }

        public RelayAsyncCommand ApplyFilterCommand { get; }

        /// <summary>
        /// Only the date part of DateFrom and DateUntil is used; the time of day comes from
        /// TimeFrom and TimeUntil.
        /// </summary>
        public DateTime DateFrom { get; set; }
        public DateTime DateUntil { get; set; }

        /// <summary>
        /// Only hour, minute and second are read from these; their date parts are ignored.
        /// </summary>
        public DateTime TimeFrom { get; set; }
        public DateTime TimeUntil { get; set; }

        public int TimeWindowSelection { get; set; }

        /// <summary>
        /// Trimmed before querying; the "any" label and the localized system name are mapped to
        /// special user names.
        /// </summary>
        public string Operator { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        public bool CanClose
        {
            get { return _canClose; }
            set { SetProperty(ref _canClose, value); }
        }

        /// <summary>
        /// Dates and times both default to one hour ago and now, so at 14:20 span mode covers 13:20
        /// to 14:20 of the same day.
        /// </summary>
        public AlarmAuditTrailViewModel()
        {
            _validationHelper = new ValidationHelper();

            // Always executable; all checks run inside ApplyFilter.
            ApplyFilterCommand = new RelayAsyncCommand(ApplyFilter, () => true);

            var now = DateTime.Now;
            DateFrom = now - new TimeSpan(1, 0, 0);
            DateUntil = now;

            TimeFrom = now - new TimeSpan(1, 0, 0);
            TimeUntil = now;


            Events = new ObservableCollection<AlarmAuditTrailEntry>();

            Categories = new List<KeyValuePair<AlarmCategory, string>>()
            {
                new KeyValuePair<AlarmCategory, string>(AlarmCategory.Any, Properties.Resources.AlarmCategory_Any),
                new KeyValuePair<AlarmCategory, string>(AlarmCategory.Threat, Properties.Resources.AlarmCategory_Threat),
                new KeyValuePair<AlarmCategory, string>(AlarmCategory.Critical, Properties.Resources.AlarmCategory_Critical),
                new KeyValuePair<AlarmCategory, string>(AlarmCategory.Warning, Properties.Resources.AlarmCategory_Warning),
                new KeyValuePair<AlarmCategory, string>(AlarmCategory.Maintenance, Properties.Resources.AlarmCategory_Maintenance)
            };
            this.SelectedCategory = this.Categories.First(c => c.Key == AlarmCategory.Any);

            OperatorNames = new List<string>
            {
                Properties.Resources.AlarmCategory_Any
            };
            this.Operator = Properties.Resources.AlarmCategory_Any;

            CanClose = true;
        }

        /// <summary>
        /// A failed user lookup is logged and swallowed, leaving only the "any" entry in
        /// OperatorNames.
        /// </summary>
        public async Task Init()
        {
            try
            {
                var alarmUsers = await Session.Current.AlarmsClient.Alarms.GetAlarmUsersAsync();
                // Names are sorted before being appended, so the "any" entry stays first.
                OperatorNames.AddRange(alarmUsers.OrderBy(x => x));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GetAlarmUsersAsync failed");
            }
        }

        private class Time
        {
            private TimeSpan TimeSpan { get; set; }

            public Time(DateTime dt)
            {
                var local = dt.ToLocalTime();
                this.TimeSpan = new TimeSpan(local.Hour, local.Minute, local.Second);
            }

            public static bool operator <=(Time time1, Time time2)
            {
                return Comparison(time1, time2) <= 0;
            }

            public static bool operator >=(Time time1, Time time2)
            {
                return Comparison(time1, time2) >= 0;
            }

            private static int Comparison(Time time1, Time time2)
            {
                if (time1.TimeSpan == time2.TimeSpan) { return 0; }
                if (time1.TimeSpan < time2.TimeSpan) { return -1; }
                return 1;
            }
        }

        /// <summary>
        /// Shows an info message and returns false on an invalid range. Window mode checks the
        /// dates with their times removed and compares the two times of day on their own. Span mode
        /// joins each date with its time and compares the results.
        /// </summary>
        private async Task<bool> ValidateRanges()
        {
            if (this.TimeWindowSelection == IdxTimeWindowSelected)
            {
                // get only date part for proper comparision of DateFrom and DateUntil
                var fromDate = new DateTime(this.DateFrom.Year, this.DateFrom.Month, this.DateFrom.Day, 0, 0, 0);
                var toDate = new DateTime(this.DateUntil.Year, this.DateUntil.Month, this.DateUntil.Day, 0, 0, 0);
                // Equal dates pass, so a single-day window is allowed.
                if (fromDate > toDate)
                {
                    await MessageBoxes.DoInfoAsync(Resources.AlarmAuditTrailViewModel_Msg_Invalid_date_interval);
                    return false;
                }
                // The daily window cannot cross midnight: 22:00 to 02:00 is rejected even when the
                // dates span several days.
                if (this.TimeFrom.TimeOfDay > this.TimeUntil.TimeOfDay)
                {
                    await MessageBoxes.DoInfoAsync(Resources.AlarmAuditTrailViewModel_Msg_Invalid_date_time_interval);
                    return false;
                }
            }
            else
            {
                // join date anf time parts before comparison
                var from = new DateTime(DateFrom.Year, DateFrom.Month, DateFrom.Day, TimeFrom.Hour, TimeFrom.Minute, TimeFrom.Second);
                var until = new DateTime(DateUntil.Year, DateUntil.Month, DateUntil.Day, TimeUntil.Hour, TimeUntil.Minute, TimeUntil.Second);
                // Example: DateFrom 3rd with TimeFrom 08:00 and DateUntil 3rd with TimeUntil 07:00
                // gives from after until, so the range is rejected.
                if (from > until)
                {
                    await MessageBoxes.DoInfoAsync(Resources.AlarmAuditTrailViewModel_Msg_Invalid_date_time_interval);
                    return false;
                }
            }
            return true;
        }

        private async Task ApplyFilter()
        {
            // Property rules are checked first, then the range; either failure returns before any
            // state changes.
            if (!_validationHelper.ValidateAll()) { return; }
            if (!await ValidateRanges()) { return; }
            try
            {
                // Set before clearing Events; the finally block always restores both flags.
                IsBusy = true;
                CanClose = false;
                // clear current list of alarms
                Events.Clear();
                // fetch alarms
                this.Operator = this.Operator.Trim();
                // user name to query
                var userName = this.Operator == Properties.Resources.AlarmAuditTrailViewModel_SystemUserName ? InternalUserName : this.Operator;
                // The localized system name is first replaced by the internal name. The "any"
                // label then becomes an empty string, which is sent as the user name for the
                // unfiltered case.
                if (userName == Properties.Resources.AlarmCategory_Any)
                {
                    // this is the "select all" option
                    userName = String.Empty;
                }
                var alarms = new List<AlarmAuditTrailModel>();
                if (this.TimeWindowSelection == IdxTimeWindowSelected)
                {
                    // Local midnight of DateFrom, converted to UTC.
                    var startDate = 
                        new DateTime(this.DateFrom.Year, this.DateFrom.Month, this.DateFrom.Day, 0, 0, 0, DateTimeKind.Local)
                            .ToUniversalTime();

                    // Last millisecond of DateUntil in local time, converted to UTC.
                    var endDate = 
                        new DateTime(this.DateUntil.Year, this.DateUntil.Month, this.DateUntil.Day, 23, 59, 59, 999, DateTimeKind.Local)
                            .ToUniversalTime();

                    // The start is raised to a fixed earliest UTC date and the end is lowered to
                    // the current time, so the daily loop never runs before that date or into the
                    // future.
                    var firstSupportedDate = new DateTime(2019, 7, 1, 0, 0, 0, DateTimeKind.Utc);
                    if (startDate < firstSupportedDate)
                    {
                        startDate = firstSupportedDate;
                    }

                    var utcNow = DateTime.Now.ToUniversalTime();
                    if (endDate > utcNow)
                    {
                        endDate = utcNow;
                    }

                    // Each day's query asks only for what is left of the shared cap.
                    int remainingCount = MaxNumberAlarmsToFetch;
                    // Runs once per local day until the range is used up or the cap is reached.
                    while (startDate <= endDate && remainingCount > 0)
                    {
                        // The UTC start is converted back to local time to find the calendar day
                        // that this query covers.
                        var day = startDate.ToLocalTime();
                        // Queries TimeFrom to TimeUntil on this one local day, taking at most the
                        // remaining count.
                        var query = new AlarmHistoryQuery
                        {
                            CreatedFrom = new DateTime(day.Year, day.Month, day.Day, this.TimeFrom.Hour, this.TimeFrom.Minute, this.TimeFrom.Second, DateTimeKind.Local).ToUniversalTime(),
                            CreatedUntil = new DateTime(day.Year, day.Month, day.Day, this.TimeUntil.Hour, this.TimeUntil.Minute, this.TimeUntil.Second, DateTimeKind.Local).ToUniversalTime(),
                            Take = remainingCount,
                            UserName = userName,
                            Category = GetAlarmCategoryFilter(this.SelectedCategory.Key)
                        };
                        // A null result is treated as an empty list.
                        var subQueryResults = await Session.Current.AlarmsClient.AlarmHistory.QueryAsync(query) ?? new List<AlarmAuditTrailModel>();
                        alarms.AddRange(subQueryResults);
                        // Example: if the first day returns 400 alarms, remaining becomes 600; the
                        // loop stops once it reaches 0.
                        remainingCount = MaxNumberAlarmsToFetch - alarms.Count;
                        // Steps to the next local midnight rather than adding 24 hours, so the
                        // days stay aligned when daylight-saving time changes.
                        startDate = day.Date.AddDays(1).ToUniversalTime(); // move start date to next local day
                    }
                }
                else
                {
                    // Span mode uses one query from the full start date and time to the full end
                    // date and time.
                    var query = new AlarmHistoryQuery
                    {
                        CreatedFrom = new DateTime(DateFrom.Year, DateFrom.Month, DateFrom.Day, TimeFrom.Hour, TimeFrom.Minute, TimeFrom.Second, DateTimeKind.Local).ToUniversalTime(),
                        CreatedUntil = new DateTime(DateUntil.Year, DateUntil.Month, DateUntil.Day, TimeUntil.Hour, TimeUntil.Minute, TimeUntil.Second, DateTimeKind.Local).ToUniversalTime(),
                        Take = MaxNumberAlarmsToFetch,
                        UserName = userName,
                        Category = GetAlarmCategoryFilter(this.SelectedCategory.Key)
                    };
                    var subQueryResults = await Session.Current.AlarmsClient.AlarmHistory.QueryAsync(query) ?? new List<AlarmAuditTrailModel>();
                    alarms.AddRange(subQueryResults);
                }
                

                // update ui
                foreach (var alarm in alarms.OrderBy(a => a.CreatedOn))
                {
                    // Rows are added only after all queries succeed, so a failing query leaves
                    // Events empty.
                    ToAuditTrailEntries(alarm).ForEach(x => Events.Add(x));
                }

                // IsBusy is cleared before the message so the busy state is not shown while the
                // user reads it.
                if (alarms.Count >= MaxNumberAlarmsToFetch) // Ok, but just for the safety reason
                {
                    IsBusy = false;
                    string msg = String.Format(Resources.AlarmAuditTrailViewModel_MsgError_SearchLimitReached, MaxNumberAlarmsToFetch);
                    await MessageBoxes.DoInfoAsync(msg);
                }
            }
            catch (Exception ex)
            {
                // Query errors are logged and shown to the user; the finally block still resets
                // the flags.
                _logger.Error(ex, "Error during loading alarms history");
                await MessageBoxes.DoErrorAsync(Resources.AlarmAuditTrailViewModel_MsgError_Loading_alarms_history_failed, ex);
            }
            finally
            {
                this.IsBusy = false;
                this.CanClose = true;
            }
        }

        /// <summary>
        /// Builds one row per history entry, ordered by ChangedOn. Only the first row carries the
        /// alarm name, category and devices. First and last are the first and last entries in
        /// AlarmHistories as received, matched by reference.
        /// </summary>
        private static List<AlarmAuditTrailEntry> ToAuditTrailEntries(AlarmAuditTrailModel alarm)
        {
            var result = new List<AlarmAuditTrailEntry>();

            // find newest and oldest change
            var oldestHistoryEntry = alarm.AlarmHistories.FirstOrDefault();
            var newestHistoryEntry = alarm.AlarmHistories.LastOrDefault();

            // consolidate affected devices
            var eventSources = alarm.AlarmDetails.Select(x => x.EventSourceName);
            string eventSourcesConcatenated = string.Empty;
            // Joins the device names with newlines: sources "A" and "B" give "A\nB".
            foreach (var eventSource in eventSources)
            {
                if (string.IsNullOrEmpty(eventSourcesConcatenated))
                {
                    eventSourcesConcatenated = eventSource;
                }
                else
                {
                    eventSourcesConcatenated = eventSourcesConcatenated + "\n" + eventSource;
                }
            }

            foreach (var entry in alarm.AlarmHistories.OrderBy(h => h.ChangedOn))
            {
                // this is the newest or oldest history entry for the alarm
                var isFirst = ReferenceEquals(entry, oldestHistoryEntry);
                var isLast = ReferenceEquals(entry, newestHistoryEntry);

                var alarmName = isFirst ? alarm.Name : string.Empty;
                var alarmCategory = isFirst ? ToLocalizedCategory(alarm.AlarmCategory) : string.Empty;
                // Overwrites the shared string, so every row after the first shows no devices.
                eventSourcesConcatenated = isFirst ? eventSourcesConcatenated : string.Empty;

                // status change
                string localizedActionName;
                // The action is read from the "AlarmStatusId" new value; if it is missing, a
                // warning is logged and "?" is shown.
                if (entry.NewValues.TryGetValue("AlarmStatusId", out string alarmStatusId))
                {
                    localizedActionName = ToLocalizedAlarmState(alarmStatusId);
                }
                else
                {
                    _logger.Warning($"Could not determine action for history entry of alarm {alarm.Id}");
                    localizedActionName = "?";
                }

                // Turns the internal system user back into the localized system name; all other
                // names pass through unchanged.
                string localizedUserName = entry.ChangedBy == InternalUserName ? Properties.Resources.AlarmAuditTrailViewModel_SystemUserName : entry.ChangedBy;

                // ChangedOn is converted to local time before being stored as the row time.
                var localTime = entry.ChangedOn.ToLocalTime();
                result.Add(new AlarmAuditTrailEntry(localTime, alarmCategory, alarmName, eventSourcesConcatenated, localizedActionName, localizedUserName, isFirst, isLast));
            }

            return result;
        }

        /// <summary>
        /// Maps a client model category to its label; unsupported values log a warning and yield an
        /// empty string.
        /// </summary>
        private static string ToLocalizedCategory(AlarmCategoryModel categoryKey)
        {
            switch (categoryKey)
            {
                case AlarmCategoryModel.Threat:
                    return Properties.Resources.AlarmCategory_Threat;
                case AlarmCategoryModel.Critical:
                    return Properties.Resources.AlarmCategory_Critical;
                case AlarmCategoryModel.Warning:
                    return Properties.Resources.AlarmCategory_Warning;
                case AlarmCategoryModel.Maintenance:
                    return Properties.Resources.AlarmCategory_Maintenance;

                default:
                    _logger.Warning($"Category {categoryKey} not supported");
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps the status id strings "1" to "5" to localized state names; any other value yields
        /// an empty string without logging.
        /// </summary>
        private static string ToLocalizedAlarmState(string actionKey)
        {
            switch (actionKey)
            {
                case "1":
                    return Properties.Resources.AlarmAuditTrailViewModel_AlarmState_New;
                case "2":
                    return Properties.Resources.AlarmAuditTrailViewModel_AlarmState_Accepted;
                case "3":
                    return Properties.Resources.AlarmAuditTrailViewModel_OnHold;
                case "4":
                    return Properties.Resources.AlarmAuditTrailViewModel_Closed;
                case "5":
                    return Properties.Resources.AlarmAuditTrailViewModel_Deleted;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Any and unknown values yield an empty list; each concrete category yields a one-element
        /// list of the matching client model value.
        /// </summary>
        private static List<AlarmCategoryModel?> GetAlarmCategoryFilter(AlarmCategory category)
        {
            switch (category)
            {
                case AlarmCategory.Any:
                    return new List<AlarmCategoryModel?>();
                case AlarmCategory.Maintenance:
                    return new List<AlarmCategoryModel?>() { AlarmCategoryModel.Maintenance };
                case AlarmCategory.Warning:
                    return new List<AlarmCategoryModel?>() { AlarmCategoryModel.Warning };
                case AlarmCategory.Critical:
                    return new List<AlarmCategoryModel?>() { AlarmCategoryModel.Critical };
                case AlarmCategory.Threat:
                    return new List<AlarmCategoryModel?>() { AlarmCategoryModel.Threat };
                default:
                    return new List<AlarmCategoryModel?>();
            }
        }

        #region Implementation of IDataErrorInfo

        /// <summary>
        /// No object-level error is reported; validation is per property only.
        /// </summary>
        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        /// <summary>
        /// Returns the helper's message for the named property.
        /// </summary>
        string IDataErrorInfo.this[string columnName]
        {
            get { return _validationHelper.CheckRules(columnName); }
        }

        #endregion
        /// <summary>
        /// Immutable display row; rows from one alarm form a group.
        /// </summary>
        public class AlarmAuditTrailEntry
        {
            public DateTimeOffset Time { get; }

            public string Category { get; }
            public string Message { get; }
            public string TriggeringDevice { get; }
            public string Action { get; }

            public string OperatorName { get; }
            /// <summary>
            /// Mark the rows built from the alarm's first and last history entries.
            /// </summary>
            public bool IsFirstInGroup { get; }
            public bool IsLastInGroup { get; }

            public AlarmAuditTrailEntry(
                DateTimeOffset time,
                string category,
                string message,
                string device,
                string action,
                string operatorName,
                bool isFirstInGroup,
                bool isLastInGroup)
            {
                Time = time;
                Category = category;
                Message = message;
                TriggeringDevice = device;
                Action = action;
                OperatorName = operatorName;
                IsFirstInGroup = isFirstInGroup;
                IsLastInGroup = isLastInGroup;
            }
        }

        /// <summary>
        /// Filter keys for the dialog; Any has no matching client model category and maps to an
        /// empty filter list.
        /// </summary>
        public enum AlarmCategory
        {
            Any = -1,
            Maintenance = 1,
            Warning = 2,
            Critical = 3,
            Threat = 4,
        }
    }
}
