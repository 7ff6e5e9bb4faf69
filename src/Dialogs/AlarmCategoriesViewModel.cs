/*
 * Backs the dialog that assigns event types to alarm rules. Init builds the category list with a
 * leading no-alarm entry and maps each event type to the first rule that triggers on it. It then
 * collects event types from every module's events provider and keeps those that are in the
 * supported table or already assigned to a rule. Each row is an EventListEntry that points back to
 * this view model, so changing one row's rule copies that rule to every row in SelectedItems.
 * ShownEvents is recomputed from AllEvents and Filter on each read. Init must run before
 * ShowAllEventTypes, which reads the event types Init stored.
 */
#nullable enable
using Ixdalin.Alarms.Client;
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Common.Validations;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.Views;
using Ixdalin.MapView.Core.Events;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop.Dialogs
{
    public class AlarmCategoriesViewModel : BindableBase, IDataErrorInfo, ISearchControlTarget
    {
        private static readonly ILogger _logger = Log.ForContext<AlarmCategoriesViewModel>();

        private string? _filter;

        private readonly ValidationHelper _validationHelper;

        /// <summary>
        /// Keys are event type ids, compared with EventTypeDescriptor.Id in Init; an event type is
        /// listed by default only when its id is a key here or a rule already triggers on it. Only
        /// the keys are read.
        /// </summary>
        private Dictionary<string, string> _dictSupportedEvent;

        /// <summary>
        /// Every event type the modules returned in the last Init, before filtering;
        /// ShowAllEventTypes takes the missing rows from here.
        /// </summary>
        private IEnumerable<EventTypeDescriptor>? _allEventTypes;

        private IEnumerable<EventListEntry>? _allEvents;

        public List<Tuple<string, Guid>> Categories { get; private set; } = null!;

        /// <summary>
        /// Builds a new list on every read: all rows when Filter is null or empty, otherwise the
        /// rows whose name contains Filter ignoring case, so "door" keeps a row named "Back Door
        /// Open".
        /// </summary>
        public List<EventListEntry> ShownEvents
        {
            get
            {
                if (string.IsNullOrEmpty(Filter))
                {
                    return AllEvents.ToList();
                }
                return AllEvents.Where(x => x.EventTypeName.Contains(Filter!, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        public IEnumerable<EventListEntry> AllEvents
        {
            // Never returns null; before Init assigns any events it yields an empty list.
            get => _allEvents ?? new List<EventListEntry>();
            set
            {
                _allEvents = value;
                // ShownEvents has no backing field, so bindings learn about new rows only through
                // this notification.
                OnPropertyChanged(nameof(ShownEvents));
            }
        }

        public RelayCommand ShowAllEventsCommand { get; }

        /// <summary>
        /// Starts true and is cleared once by ShowAllEventTypes; it raises no change notification,
        /// so that method raises CanExecuteChanged itself.
        /// </summary>
        public bool IsSubsetShown { get; set; } = true;

        /// <summary>
        /// Assigned from the grid's selection; OnRuleGuidChanged copies a newly chosen rule to
        /// every entry in it.
        /// </summary>
        public IList? SelectedItems { get; set; }

        /// <summary>
        /// True while rows are being created, so the RuleGuidNew assignment in the EventListEntry
        /// constructor does not spread that row's rule to the selected rows.
        /// </summary>
        public bool InEventsInit { get; set; }

        public AlarmCategoriesViewModel()
        {
            _validationHelper = new ValidationHelper();
            _dictSupportedEvent = new Dictionary<string, string>{{ "16778244", "ACS_CARD_BLACK_LIST" }, 
                                                        { "16778859", "MSG_ACS_BIO_VERIFY_ALARM_FINGER" }, 
                                                        { "16777988", "ACS_ACCESS_PINCODE_ALARM" }, 
                                                        { "16777738", "ACS_SABOTAGE_ALERT" }, 
                                                        { "16778255", "ACS_PINCODE_MULTI_ERROR" }, 
                                                        { "16778247", "ACS_CARD_BLOCKED" }, 
                                                        { "16778251", "ACS_CARD_ANTI_PASSBACK" }, 
                                                        { "16778274", "ACS_CARD_WRONG_ROUTE" }, 
                                                        { "16777994", "ACS_ACCESS_GROUP_ERROR" }, 
                                                        { "16777730", "ACS_DOOR_OPEN_TOO_LONG" }, 
                                                        { "16777731", "ACS_DOOR_OPEN_UNAUTHORIZED" }, 
                                                        { "16778500", "ACS_MAX_TIME_PASSED" }, 
                                                        { "16778513", "ACS_VISITOR_TOO_LATE" }, 
                                                        { "16778844", "MSG_ACS_SET_CONTROL" }, 

                                                        { "268435460", "GTM_PatrolAlarmOffLine" }, 
                                                        { "268435461", "GTM_PatrolAlarmOnLine" }, 
                                                        { "268435462", "GTM_PatrolWrongSequence" }, 
                                                        { "16778767", "ACS_DEV_MALFUNCTION" }, 

                                                        { "16779266", "MSG_ACS_LCK_LOCK_STATE_INVALID" }, 
                                                        { "16779267", "MSG_ACS_LCK_BATTERY_WARNING" }, 
                                                        { "16779268", "MSG_ACS_LCK_BATTERY_ALARM" }, 
                                                        { "16779269", "MSG_ACS_LCK_WHITELIST_ACTIVE" }, 
                                                        { "16779287", "MSG_ACS_LCK_UNKNOWN_ADDRESS" }, 
                                                        { "16779290", "MSG_ACS_LCK_WHITELIST_ERROR" }, 
                                                        { "16777220", "ACS_ASM_OFF" }, 
                                                        { "16777222", "ACS_LINE_DOWN" }, 
                                                        { "16777475", "ACS_DEVICE_OFFLINE" }, 
                                                        { "16779013", "MSG_ACS_SWITCH_TO_MASTER" }, 
                                                        { "16777233", "ACS_SLAVE_SYSTEM_STOP" }, 
                                                        { "16779010", "MSG_ACS_SLAVE_OFFLINE" }, 
                                                        { "16777740", "ACS_POWER_ALERT" }, 
                                                        { "16777752", "ACS_POWER_DC_ALERT" }, 
                                                        { "16777754", "ACS_POWER_BAT_ALERT" }, 
                                                        { "16777756", "ACS_CMOS_BAT_LOW" }, 
                                                        { "2130706534", "SYS_DiskNearlyFull" }, 
                                                        { "2130706535", "SYS_DiskFull" }};
            // The command stays enabled only until the full list has been shown once.
            ShowAllEventsCommand = new RelayCommand(ShowAllEventTypes, () => IsSubsetShown);
        }

        public async Task Init(IEnumerable<AlarmRuleModel> rules)
        {
            // Materializes the rules once because they are enumerated more than once below.
            var ruleArray = rules as AlarmRuleModel[] ?? rules.ToArray();
            // First entry is always "NoAlarm"
            var categories = new List<Tuple<string, Guid>> { new (Resources.AlarmCategoriesViewModel_AlarmCategory_NoAlarm, Guid.Empty) };
            // Categories follow the AlarmCategory order of their rules and carry the rule Id, the
            // same value held in RuleGuidNew; Guid.Empty in the first entry stands for no alarm.
            categories.AddRange(ruleArray.OrderBy(x => x.AlarmCategory).Select(c => new Tuple<string, Guid>(CategoryName(c),c.Id)));
            Categories = categories;
            // Maps event type id to the Id of the rule that triggers on it.
            var dictRulePerEvent = new Dictionary<string, Guid>();
            foreach (var rule in ruleArray)
            {
                if (rule.EventTriggers == null)
                {
                    _logger.Warning("List of event triggers is not set");
                    continue;
                }

                foreach (var et in rule.EventTriggers)
                {
                    // When two rules claim the same event type, the first rule in enumeration
                    // order keeps it; the later claim is logged as an error and ignored.
                    if (dictRulePerEvent.ContainsKey(et.EventTypeId))
                    {
                        _logger.Error(
                            $"Event type {et.EventTypeId} is assigned to {rule.Id} and {dictRulePerEvent[et.EventTypeId]}");
                        continue;
                    }

                    dictRulePerEvent[et.EventTypeId] = rule.Id;
                }
            }

            var allEventTypes = new List<EventTypeDescriptor>();

            // Providers are awaited one after another; a module without an EventsProvider
            // contributes nothing.
            foreach (var module in ExtensionManager.Instance.Modules.Where(m => m.EventsProvider != null))
            {
                allEventTypes.AddRange(await module.EventsProvider!.GetEventTypes());
            }

            _allEventTypes = allEventTypes;

            // With no event types at all, AllEvents is left unchanged.
            if (_allEventTypes.Any())
            {
                // Filter out those not supported by engine
                var arrEventTypes = _allEventTypes.Where(x => _dictSupportedEvent.ContainsKey(x.Id) || dictRulePerEvent.ContainsKey(x.Id)).ToArray();
                InEventsInit = true;
                // Each row starts with its rule from the map, or Guid.Empty (no alarm) when no
                // rule triggers on it.
                var allEventsInternal = new List<EventListEntry>(arrEventTypes.OrderBy(e => e.Name).Select(et => new EventListEntry(this, et.Id, et.DomainId, et.Name,
                    dictRulePerEvent.ContainsKey(et.Id) ? dictRulePerEvent[et.Id] : Guid.Empty)).ToList());
                AllEvents = allEventsInternal.OrderBy(e => e.EventTypeName);
                InEventsInit = false;
            }
        }

        string? IDataErrorInfo.Error => null;

        /// <summary>
        /// Per-property messages come from the helper; Error is always null, so there is no
        /// object-level message.
        /// </summary>
        string? IDataErrorInfo.this[string columnName] => _validationHelper.CheckRules(columnName);

        private void ShowAllEventTypes()
        {
            // Keeps the existing rows, including unsaved rule choices, and appends one row per
            // event type not yet listed.
            var currentEvents = new List<EventListEntry>(AllEvents);
            var listedEvents = AllEvents.ToDictionary(e => e.EventTypeId, e => e);
            // New rows get Guid.Empty because Init already listed every type that a rule triggers
            // on.
            var additionalEvents = _allEventTypes!.Where(x => !listedEvents.ContainsKey(x.Id)).ToArray();
            InEventsInit = true;
            currentEvents.AddRange(additionalEvents.Select(et => new EventListEntry(this, et.Id, et.DomainId,
                et.Name, Guid.Empty)));
            InEventsInit = false;
            AllEvents = currentEvents.OrderBy(e => e.EventTypeName).ToList();
            // Disables ShowAllEventsCommand; the explicit RaiseCanExecuteChanged makes bound
            // buttons query it again.
            IsSubsetShown = false;
            ShowAllEventsCommand.RaiseCanExecuteChanged();
        }

        private string CategoryName(AlarmRuleModel alarmRuleModel)
        {
            // Prefixes number the categories from 1 for Threat to 4 for Maintenance; any other
            // category is logged and shown under the rule's own name.
            var category = alarmRuleModel.AlarmCategory;
            switch (category)
            {
                case AlarmCategory.Maintenance:
                    return "4 - " + Resources.AlarmCategory_Maintenance;
                case AlarmCategory.Warning:
                    return "3 - " + Resources.AlarmCategory_Warning;
                case AlarmCategory.Critical:
                    return "2 - " + Resources.AlarmCategory_Critical;
                case AlarmCategory.Threat:
                    return "1 - " + Resources.AlarmCategory_Threat;
                default:
                    _logger.Warning($"Unexpected category: {category}");
                    return alarmRuleModel.Name;
            }
        }

        private void OnRuleGuidChanged(EventListEntry eventListEntry)
        {
            // Ignored while rows are being built and while no selection has been handed over.
            if (InEventsInit || SelectedItems == null)
            {
                return;
            }
            // SetRuleGuidNew bypasses the RuleGuidNew setter, so copying to the selected rows,
            // including the changed row itself, does not call back into this method.
            foreach (EventListEntry selectedEntry in SelectedItems)
            {
                selectedEntry.SetRuleGuidNew(eventListEntry.RuleGuidNew);
            }
        }

        /// <summary>
        /// One grid row: an event type with the rule it was loaded with and the rule now chosen for
        /// it.
        /// </summary>
        public class EventListEntry : BindableBase
        {
            public AlarmCategoriesViewModel Owner { get; set; }

            public string EventDomainId { get; }

            public string EventDomainName
            {
                get
                {
                    // Only the ACE and IP domains have localized names; any other domain id is
                    // shown as it is.
                    switch (EventDomainId)
                    {
                        case "ACE":
                            return Resources.EventTypeAceDomainName;
                        case "IP":
                            return Resources.EventTypeIpDomainName;
                        default:
                            return EventDomainId;
                    }
                }
            }

            public string EventTypeId { get; }
            public string EventTypeName { get; }

            private Guid _ruleGuidNew;

            /// <summary>
            /// Set from the rule at construction; the edit paths here change only RuleGuidNew, so
            /// the two values differ for rows the user has changed.
            /// </summary>
            public Guid RuleGuidStored { get; set; }

            public Guid RuleGuidNew
            {
                get => _ruleGuidNew;
                set
                {
                    // Equal values return early, so choosing the current rule again does not
                    // overwrite the other selected rows.
                    if (_ruleGuidNew != value)
                    {
                        SetProperty(ref _ruleGuidNew, value);
                        Owner.OnRuleGuidChanged(this);
                    }
                }
            }

            public EventListEntry(AlarmCategoriesViewModel owner, string eventTypeId, string eventDomainId, string name, Guid guidRule)
            {
                // Owner is assigned first because setting RuleGuidNew below calls
                // Owner.OnRuleGuidChanged whenever guidRule is not Guid.Empty.
                Owner = owner;
                EventTypeId = eventTypeId;
                EventDomainId = eventDomainId;
                EventTypeName = name;
                RuleGuidStored = guidRule;
                RuleGuidNew = guidRule;
            }

            /// <summary>
            /// Raises a change notification without calling the owner; OnRuleGuidChanged uses it
            /// for bulk copies.
            /// </summary>
            public void SetRuleGuidNew(Guid value)
            {
                SetProperty(ref _ruleGuidNew, value);
            }
        }

        public string? Filter
        {
            get => _filter;
            set
            {
                // ShownEvents depends on Filter, so it is announced too; setting the same text
                // raises nothing.
                if (_filter != value)
                {
                    SetProperty(ref _filter, value);
                    OnPropertyChanged(nameof(ShownEvents));
                }
            }
        }
    }
}
