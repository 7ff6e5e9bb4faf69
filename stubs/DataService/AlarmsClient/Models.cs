/*
 * Stand-in for the Alarms REST client's model types (Ixdalin.Alarms.Client.Models): alarms, alarm
 * rules, the audit trail, the queries and commands of the Alarms API, and the payloads of the
 * alarm notifications. Only the members the desktop library uses (commands also expose what the
 * in-process server reads).
 */
using System;
using System.Collections.Generic;

namespace Ixdalin.Alarms.Client.Models
{
    /// <summary>
    /// Alarm priority; a higher value is more urgent.
    /// </summary>
    public enum AlarmCategory
    {
        Maintenance = 1,
        Warning = 2,
        Critical = 3,
        Threat = 4
    }

    /// <summary>
    /// Alarm status as the API reports it: New = unhandled, Accepted = in progress,
    /// Completed = closed, Deleted = marked deleted.
    /// </summary>
    public enum AlarmStatus
    {
        New = 0,
        Accepted = 1,
        Completed = 4,
        Deleted = 5
    }

    public enum AlarmChangeAction
    {
        AlarmCreated,
        AlarmUpdated
    }

    /// <summary>
    /// A device whose event raised the alarm.
    /// </summary>
    public class AlarmDetailModel
    {
        public string EventSourceId { get; set; }
        public string EventSourceName { get; set; }
    }

    public class AlarmModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset CreatedOn { get; set; }
        public string LastUpdatedBy { get; set; }
        public AlarmCategory AlarmCategory { get; set; }
        public AlarmStatus AlarmStatus { get; set; }
        public IList<AlarmDetailModel> AlarmDetails { get; set; }
    }

    /// <summary>
    /// One change of an alarm; NewValues["AlarmStatusId"] is "1" new, "2" accepted, "3" on hold,
    /// "4" closed, "5" deleted.
    /// </summary>
    public class AlarmHistoryModel
    {
        public DateTimeOffset ChangedOn { get; set; }
        public string ChangedBy { get; set; }
        public IDictionary<string, string> NewValues { get; set; }
    }

    public class AlarmAuditTrailModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public DateTimeOffset CreatedOn { get; set; }
        public AlarmCategory AlarmCategory { get; set; }
        public IList<AlarmDetailModel> AlarmDetails { get; set; }
        public IList<AlarmHistoryModel> AlarmHistories { get; set; }
    }

    /// <summary>
    /// Raises the rule's alarm for an event type of a domain.
    /// </summary>
    public class AlarmEventTriggerModel
    {
        public string EventDomainId { get; set; }
        public string EventTypeId { get; set; }
        public IList<string> EventSourceIds { get; set; }
    }

    public class AlarmRuleModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public AlarmCategory AlarmCategory { get; set; }
        public IList<AlarmEventTriggerModel> EventTriggers { get; set; }
    }

    public class AlarmQuery
    {
        public DateTimeOffset? CreatedFrom { get; set; }
        public DateTimeOffset? CreatedUntil { get; set; }
        public int? Take { get; set; }
    }

    public class AlarmHistoryQuery
    {
        public DateTimeOffset? CreatedFrom { get; set; }
        public DateTimeOffset? CreatedUntil { get; set; }
        public int? Take { get; set; }
        /// <summary>
        /// Empty = any user; "@system@" = changes made by the system.
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// Empty = any category.
        /// </summary>
        public IList<AlarmCategory?> Category { get; set; }
    }

    public class AcceptAlarmCommand
    {
        public AcceptAlarmCommand(Guid? alarmId) { AlarmId = alarmId; }
        public Guid? AlarmId { get; }
    }

    public class CloseAlarmCommand
    {
        public CloseAlarmCommand(Guid? alarmId, string resolution) { AlarmId = alarmId; Resolution = resolution; }
        public Guid? AlarmId { get; }
        public string Resolution { get; }
    }

    /// <summary>
    /// Puts every alarm accepted by the user back to unhandled.
    /// </summary>
    public class ResetAlarmCommand
    {
        public ResetAlarmCommand(string userName) { UserName = userName; }
        public string UserName { get; }
    }

    /// <summary>
    /// Marks the listed alarms deleted or, without ids, every unhandled alarm created up to Until.
    /// </summary>
    public class MarkDeleteAlarmCommand
    {
        public MarkDeleteAlarmCommand(string reason, DateTimeOffset? until, IList<Guid?> alarmIds)
        {
            Reason = reason;
            Until = until;
            AlarmIds = alarmIds;
        }

        public string Reason { get; }
        public DateTimeOffset? Until { get; }
        public IList<Guid?> AlarmIds { get; }
    }

    public class AddEventTriggerCommand
    {
        public AddEventTriggerCommand(Guid? ruleId, IList<AlarmEventTriggerModel> eventTriggers) { RuleId = ruleId; EventTriggers = eventTriggers; }
        public Guid? RuleId { get; }
        public IList<AlarmEventTriggerModel> EventTriggers { get; }
    }

    public class RemoveEventTriggerCommand
    {
        public RemoveEventTriggerCommand(Guid? ruleId, IList<AlarmEventTriggerModel> eventTriggers) { RuleId = ruleId; EventTriggers = eventTriggers; }
        public Guid? RuleId { get; }
        public IList<AlarmEventTriggerModel> EventTriggers { get; }
    }

    /// <summary>
    /// Pushed when an alarm is created or changes; SessionId is the x-sessionid of the request
    /// that caused it (null for alarms the server raises itself).
    /// </summary>
    public class AlarmChangeNotification
    {
        public Guid AlarmId { get; set; }
        public AlarmChangeAction Action { get; set; }
        public Guid? SessionId { get; set; }
    }

    /// <summary>
    /// Pushed after an operation that changed many alarms at once (reset, delete by date).
    /// </summary>
    public class BulkAlarmsChangedNotification
    {
    }
}
