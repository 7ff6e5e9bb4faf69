/*
 * Stand-in for the Alarms API server: alarms with their change history, the alarm rules (one per
 * category, with event triggers) and the alarm commands. Each change records the acting user and
 * raises AlarmChanged with the x-sessionid of the request; reset and delete-by-date also raise
 * BulkAlarmsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Ixdalin.Alarms.Client.Models;

namespace DataService
{
    public sealed partial class DataStore
    {
        private readonly List<AlarmRecord> _alarms = new List<AlarmRecord>();
        private List<AlarmRuleModel> _rules;
        private List<string> _alarmUsers;

        /// <summary>
        /// Life cycle of an alarm in the store.
        /// </summary>
        private enum AlarmState
        {
            Unhandled,
            Accepted,
            Closed,
            Deleted
        }

        /// <summary>
        /// How the API reports a state.
        /// </summary>
        private static AlarmStatus ToApiStatus(AlarmState state)
        {
            switch (state)
            {
                case AlarmState.Unhandled: return AlarmStatus.New;
                case AlarmState.Accepted: return AlarmStatus.Accepted;
                case AlarmState.Closed: return AlarmStatus.Completed;
                default: return AlarmStatus.Deleted;
            }
        }

        /// <summary>
        /// The AlarmStatusId code of the audit trail.
        /// </summary>
        private static string ToHistoryCode(AlarmState state)
        {
            switch (state)
            {
                case AlarmState.Unhandled: return "1";
                case AlarmState.Accepted: return "2";
                case AlarmState.Closed: return "4";
                default: return "5";
            }
        }

        internal AlarmModel GetAlarm(RequestContext context, Guid alarmId)
        {
            lock (_sync)
            {
                Authenticate(context);
                return ToModel(FindAlarm(alarmId));
            }
        }

        /// <summary>
        /// Unhandled and accepted alarms, newest first.
        /// </summary>
        internal IList<AlarmModel> GetActiveAlarms(RequestContext context, AlarmQuery query)
        {
            lock (_sync)
            {
                Authenticate(context);
                return _alarms
                    .Where(a => a.State == AlarmState.Unhandled || a.State == AlarmState.Accepted)
                    .Where(a => query?.CreatedFrom == null || a.CreatedOn >= query.CreatedFrom)
                    .Where(a => query?.CreatedUntil == null || a.CreatedOn <= query.CreatedUntil)
                    .OrderByDescending(a => a.CreatedOn)
                    .Take(query?.Take ?? int.MaxValue)
                    .Select(ToModel)
                    .ToList();
            }
        }

        internal int? CountAlarms(RequestContext context, bool accepted)
        {
            lock (_sync)
            {
                Authenticate(context);
                var state = accepted ? AlarmState.Accepted : AlarmState.Unhandled;
                return _alarms.Count(a => a.State == state);
            }
        }

        /// <summary>
        /// The alarm operators, and everyone who appears in an alarm history.
        /// </summary>
        internal IList<string> GetAlarmUsers(RequestContext context)
        {
            lock (_sync)
            {
                Authenticate(context);
                return _alarmUsers.Concat(_alarms.SelectMany(a => a.History).Select(h => h.ChangedBy))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
        }

        internal void AcceptAlarm(RequestContext context, AcceptAlarmCommand command)
        {
            ChangeAlarm(context, command?.AlarmId, AlarmState.Accepted, AlarmState.Unhandled, AlarmState.Accepted);
        }

        internal void CloseAlarm(RequestContext context, CloseAlarmCommand command)
        {
            ChangeAlarm(context, command?.AlarmId, AlarmState.Closed, AlarmState.Unhandled, AlarmState.Accepted);
        }

        /// <summary>
        /// Every alarm accepted by the command's user goes back to unhandled.
        /// </summary>
        internal void ResetAlarms(RequestContext context, ResetAlarmCommand command)
        {
            var changes = new List<AlarmChangedEventArgs>();
            lock (_sync)
            {
                var user = Authenticate(context);
                var now = DateTimeOffset.UtcNow;
                foreach (var alarm in _alarms.Where(a => a.State == AlarmState.Accepted
                             && string.Equals(a.LastUpdatedBy, command?.UserName, StringComparison.OrdinalIgnoreCase)))
                {
                    SetState(alarm, AlarmState.Unhandled, user.UserName, now);
                    changes.Add(new AlarmChangedEventArgs(alarm.Id, AlarmChangeAction.AlarmUpdated, context.SessionId));
                }
            }

            PublishAlarmChanges(changes, changes.Count > 0);
        }

        /// <summary>
        /// Deletes the listed alarms or, without ids, every unhandled alarm created up to Until.
        /// </summary>
        internal void MarkDeleteAlarms(RequestContext context, MarkDeleteAlarmCommand command)
        {
            var changes = new List<AlarmChangedEventArgs>();
            var byDate = false;
            lock (_sync)
            {
                var user = Authenticate(context);
                IEnumerable<AlarmRecord> selected;
                var ids = command?.AlarmIds?.Where(id => id.HasValue).Select(id => id.Value).ToHashSet();
                if (ids != null && ids.Count > 0)
                {
                    selected = _alarms.Where(a => ids.Contains(a.Id) && a.State != AlarmState.Deleted);
                }
                else if (command?.Until != null)
                {
                    byDate = true;
                    selected = _alarms.Where(a => a.State == AlarmState.Unhandled && a.CreatedOn <= command.Until.Value);
                }
                else
                {
                    throw new StoreException(HttpStatusCode.BadRequest, "Mark delete needs alarm ids or a time");
                }

                var now = DateTimeOffset.UtcNow;
                foreach (var alarm in selected.ToList())
                {
                    SetState(alarm, AlarmState.Deleted, user.UserName, now);
                    changes.Add(new AlarmChangedEventArgs(alarm.Id, AlarmChangeAction.AlarmUpdated, context.SessionId));
                }
            }

            PublishAlarmChanges(changes, byDate && changes.Count > 0);
        }

        internal IList<AlarmRuleModel> GetAlarmRules(RequestContext context)
        {
            lock (_sync)
            {
                Authenticate(context);
                return _rules.Select(Copy).ToList();
            }
        }

        /// <summary>
        /// Adds the triggers to the rule; a trigger of the same domain and event type is replaced.
        /// </summary>
        internal void AddEventTriggers(RequestContext context, AddEventTriggerCommand command)
        {
            lock (_sync)
            {
                Authenticate(context);
                var rule = FindRule(command?.RuleId);
                foreach (var trigger in command.EventTriggers ?? new List<AlarmEventTriggerModel>())
                {
                    rule.EventTriggers.Remove(rule.EventTriggers.FirstOrDefault(t => SameEventType(t, trigger)));
                    rule.EventTriggers.Add(Copy(trigger));
                }
            }
        }

        internal void RemoveEventTriggers(RequestContext context, RemoveEventTriggerCommand command)
        {
            lock (_sync)
            {
                Authenticate(context);
                var rule = FindRule(command?.RuleId);
                foreach (var trigger in command.EventTriggers ?? new List<AlarmEventTriggerModel>())
                {
                    ((List<AlarmEventTriggerModel>)rule.EventTriggers).RemoveAll(t => SameEventType(t, trigger));
                }
            }
        }

        /// <summary>
        /// Alarms created in the time window, oldest first, each with its history in order.
        /// </summary>
        internal IList<AlarmAuditTrailModel> QueryAlarmHistory(RequestContext context, AlarmHistoryQuery query)
        {
            lock (_sync)
            {
                Authenticate(context);
                var categories = query?.Category?.Where(c => c.HasValue).Select(c => c.Value).ToHashSet();
                return _alarms
                    .Where(a => query?.CreatedFrom == null || a.CreatedOn >= query.CreatedFrom)
                    .Where(a => query?.CreatedUntil == null || a.CreatedOn <= query.CreatedUntil)
                    .Where(a => categories == null || categories.Count == 0 || categories.Contains(a.Category))
                    .Where(a => string.IsNullOrEmpty(query?.UserName)
                                || a.History.Any(h => string.Equals(h.ChangedBy, query.UserName, StringComparison.OrdinalIgnoreCase)))
                    .OrderBy(a => a.CreatedOn)
                    .Take(query?.Take ?? int.MaxValue)
                    .Select(a => new AlarmAuditTrailModel
                    {
                        Id = a.Id,
                        Name = a.Name,
                        CreatedOn = a.CreatedOn,
                        AlarmCategory = a.Category,
                        AlarmDetails = a.Details.Select(Copy).ToList(),
                        AlarmHistories = a.History.Select(Copy).ToList()
                    })
                    .ToList();
            }
        }

        private void InitializeAlarms(Seed seed, DateTimeOffset now)
        {
            _rules = seed.AlarmRules ?? new List<AlarmRuleModel>();
            foreach (var rule in _rules)
            {
                rule.EventTriggers = rule.EventTriggers?.ToList() ?? new List<AlarmEventTriggerModel>();
            }

            _alarmUsers = seed.AlarmUsers ?? new List<string>();
            foreach (var alarm in seed.Alarms ?? new List<SeedAlarm>())
            {
                var record = RaiseAlarm(now.AddMinutes(-alarm.MinutesAgo), alarm.Name, alarm.AlarmCategory, alarm.DeviceId, alarm.DeviceName);
                if (!string.IsNullOrEmpty(alarm.AcceptedBy))
                {
                    SetState(record, AlarmState.Accepted, alarm.AcceptedBy, now);
                }
            }
        }

        private AlarmRecord RaiseAlarm(DateTimeOffset now, string name, AlarmCategory category, string deviceId, string deviceName)
        {
            var alarm = new AlarmRecord
            {
                Id = Guid.NewGuid(),
                Name = name,
                CreatedOn = now,
                Category = category,
                Details = { new AlarmDetailModel { EventSourceId = deviceId, EventSourceName = deviceName } }
            };
            SetState(alarm, AlarmState.Unhandled, SystemUserName, now);
            _alarms.Add(alarm);
            return alarm;
        }

        private static bool SameEventType(AlarmEventTriggerModel a, AlarmEventTriggerModel b)
        {
            return a.EventDomainId == b.EventDomainId && a.EventTypeId == b.EventTypeId;
        }

        private void ChangeAlarm(RequestContext context, Guid? alarmId, AlarmState newState, params AlarmState[] allowedFrom)
        {
            Guid id;
            lock (_sync)
            {
                var user = Authenticate(context);
                var alarm = FindAlarm(alarmId ?? Guid.Empty);
                if (!allowedFrom.Contains(alarm.State))
                {
                    throw new StoreException(HttpStatusCode.Conflict, $"Alarm {alarm.Id} is already {alarm.State}");
                }

                SetState(alarm, newState, user.UserName, DateTimeOffset.UtcNow);
                id = alarm.Id;
            }

            PublishAlarmChanges(new[] { new AlarmChangedEventArgs(id, AlarmChangeAction.AlarmUpdated, context.SessionId) }, false);
        }

        private static void SetState(AlarmRecord alarm, AlarmState state, string userName, DateTimeOffset now)
        {
            alarm.State = state;
            alarm.LastUpdatedBy = userName;
            alarm.History.Add(new AlarmHistoryModel
            {
                ChangedOn = now,
                ChangedBy = userName,
                NewValues = new Dictionary<string, string> { ["AlarmStatusId"] = ToHistoryCode(state) }
            });
        }

        private AlarmRecord FindAlarm(Guid id)
        {
            return _alarms.FirstOrDefault(a => a.Id == id)
                ?? throw new StoreException(HttpStatusCode.NotFound, $"Alarm {id} not found");
        }

        private AlarmRuleModel FindRule(Guid? id)
        {
            return _rules.FirstOrDefault(r => r.Id == id)
                ?? throw new StoreException(HttpStatusCode.NotFound, $"Alarm rule {id} not found");
        }

        private static AlarmModel ToModel(AlarmRecord alarm)
        {
            return new AlarmModel
            {
                Id = alarm.Id,
                Name = alarm.Name,
                CreatedOn = alarm.CreatedOn,
                LastUpdatedBy = alarm.LastUpdatedBy,
                AlarmCategory = alarm.Category,
                AlarmStatus = ToApiStatus(alarm.State),
                AlarmDetails = alarm.Details.Select(Copy).ToList()
            };
        }

        private void PublishAlarmChanges(IEnumerable<AlarmChangedEventArgs> changes, bool bulk)
        {
            foreach (var change in changes)
            {
                AlarmChanged?.Invoke(this, change);
            }

            if (bulk)
            {
                BulkAlarmsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private sealed class AlarmRecord
        {
            public Guid Id { get; set; }
            public string Name { get; set; }
            public DateTimeOffset CreatedOn { get; set; }
            public AlarmCategory Category { get; set; }
            public AlarmState State { get; set; }
            public string LastUpdatedBy { get; set; }
            public List<AlarmDetailModel> Details { get; } = new List<AlarmDetailModel>();
            public List<AlarmHistoryModel> History { get; } = new List<AlarmHistoryModel>();
        }
    }
}
