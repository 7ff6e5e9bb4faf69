/*
 * Stand-in for the generated Alarms REST client (Ixdalin.Alarms.Client): the factory, the options
 * and the client with its operation groups. Each call becomes a request that runs through
 * options.DelegatingHandlers (the library's handler adds "x-sessionid") to the in-process
 * transport and is served by DataStore.Instance, which records that session as the originator.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DataService;
using Ixdalin.Alarms.Client.Models;

namespace Ixdalin.Alarms.Client
{
    public class AlarmsClientOptions
    {
        /// <summary>
        /// Called on every request for the bearer token.
        /// </summary>
        public Func<Task<string>> AccessTokenProvider { get; set; }

        /// <summary>
        /// Handlers every request runs through, outermost first.
        /// </summary>
        public IList<DelegatingHandler> DelegatingHandlers { get; set; }
    }

    public interface IAlarmsClientFactory
    {
        Task<IAlarmsClient> CreateAsync(Uri baseUri, Action<AlarmsClientOptions> configure);
    }

    public class AlarmsClientFactory : IAlarmsClientFactory
    {
        public Task<IAlarmsClient> CreateAsync(Uri baseUri, Action<AlarmsClientOptions> configure)
        {
            var options = new AlarmsClientOptions();
            configure?.Invoke(options);
            IAlarmsClient client = new AlarmsClient(new InProcessTransport(baseUri, options.AccessTokenProvider, options.DelegatingHandlers));
            return Task.FromResult(client);
        }
    }

    public interface IAlarmsClient : IDisposable
    {
        IAlarms Alarms { get; }
        IAlarmRules AlarmRules { get; }
        IAlarmHistory AlarmHistory { get; }
    }

    public interface IAlarms
    {
        Task<AlarmModel> GetAsync(Guid alarmId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Unhandled and accepted alarms, newest first. correlationId is not used.
        /// </summary>
        Task<IList<AlarmModel>> GetActiveAlarmsAsync(string correlationId, AlarmQuery query, CancellationToken cancellationToken = default);
        Task<int?> GetNumberOfNewAlarmsAsync(CancellationToken cancellationToken = default);
        Task<int?> GetNumberOfInProcessAlarmsAsync(CancellationToken cancellationToken = default);
        Task<IList<string>> GetAlarmUsersAsync(CancellationToken cancellationToken = default);
        Task AcceptAsync(string correlationId, AcceptAlarmCommand command, CancellationToken cancellationToken = default);
        Task CloseAsync(string correlationId, CloseAlarmCommand command, CancellationToken cancellationToken = default);
        Task ResetAsync(string correlationId, ResetAlarmCommand command, CancellationToken cancellationToken = default);
        Task MarkDeleteAsync(string correlationId, MarkDeleteAlarmCommand command, CancellationToken cancellationToken = default);
    }

    public interface IAlarmRules
    {
        /// <summary>
        /// Every alarm rule (synchronous).
        /// </summary>
        IList<AlarmRuleModel> GetAll();
        Task AddEventTriggerAsync(AddEventTriggerCommand command, CancellationToken cancellationToken = default);
        Task RemoveEventTriggerAsync(RemoveEventTriggerCommand command, CancellationToken cancellationToken = default);
    }

    public interface IAlarmHistory
    {
        Task<IList<AlarmAuditTrailModel>> QueryAsync(AlarmHistoryQuery query, CancellationToken cancellationToken = default);
    }

    internal sealed class AlarmsClient : IAlarmsClient, IAlarms, IAlarmRules, IAlarmHistory
    {
        private static DataStore Store => DataStore.Instance;

        private readonly InProcessTransport _transport;

        public AlarmsClient(InProcessTransport transport)
        {
            _transport = transport;
        }

        public IAlarms Alarms => this;
        public IAlarmRules AlarmRules => this;
        public IAlarmHistory AlarmHistory => this;

        public void Dispose() => _transport.Dispose();

        Task<AlarmModel> IAlarms.GetAsync(Guid alarmId, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, $"api/alarms/{alarmId}", c => Store.GetAlarm(c, alarmId), cancellationToken);

        Task<IList<AlarmModel>> IAlarms.GetActiveAlarmsAsync(string correlationId, AlarmQuery query, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/alarms/active", c => Store.GetActiveAlarms(c, query), cancellationToken);

        Task<int?> IAlarms.GetNumberOfNewAlarmsAsync(CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, "api/alarms/count/new", c => Store.CountAlarms(c, accepted: false), cancellationToken);

        Task<int?> IAlarms.GetNumberOfInProcessAlarmsAsync(CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, "api/alarms/count/inprocess", c => Store.CountAlarms(c, accepted: true), cancellationToken);

        Task<IList<string>> IAlarms.GetAlarmUsersAsync(CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Get, "api/alarms/users", c => Store.GetAlarmUsers(c), cancellationToken);

        Task IAlarms.AcceptAsync(string correlationId, AcceptAlarmCommand command, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/alarms/accept", c => Store.AcceptAlarm(c, command), cancellationToken);

        Task IAlarms.CloseAsync(string correlationId, CloseAlarmCommand command, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/alarms/close", c => Store.CloseAlarm(c, command), cancellationToken);

        Task IAlarms.ResetAsync(string correlationId, ResetAlarmCommand command, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/alarms/reset", c => Store.ResetAlarms(c, command), cancellationToken);

        Task IAlarms.MarkDeleteAsync(string correlationId, MarkDeleteAlarmCommand command, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/alarms/markdelete", c => Store.MarkDeleteAlarms(c, command), cancellationToken);

        IList<AlarmRuleModel> IAlarmRules.GetAll()
        {
            // Run on the thread pool so a caller on a UI thread cannot dead-lock on its own context.
            return Task.Run(() => _transport.SendAsync(HttpMethod.Get, "api/alarmrules", c => Store.GetAlarmRules(c), CancellationToken.None))
                .GetAwaiter().GetResult();
        }

        Task IAlarmRules.AddEventTriggerAsync(AddEventTriggerCommand command, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/alarmrules/triggers", c => Store.AddEventTriggers(c, command), cancellationToken);

        Task IAlarmRules.RemoveEventTriggerAsync(RemoveEventTriggerCommand command, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Delete, "api/alarmrules/triggers", c => Store.RemoveEventTriggers(c, command), cancellationToken);

        Task<IList<AlarmAuditTrailModel>> IAlarmHistory.QueryAsync(AlarmHistoryQuery query, CancellationToken cancellationToken)
            => _transport.SendAsync(HttpMethod.Post, "api/alarmhistory", c => Store.QueryAlarmHistory(c, query), cancellationToken);
    }
}
