/*
 * Part of the plug-in module stand-ins (access-control and intrusion modules): what both in-memory
 * systems share: the data file's event types and state looks, the lock over the states, and the
 * reporting of events to the DataService store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataService;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Commands;
using Serilog;

namespace Ixdalin.MapViewer.Common
{
    internal abstract class ModuleSystem
    {
        private readonly ILogger _logger;
        private readonly ModuleData _data;

        protected ModuleSystem(ModuleData data, string domainId)
        {
            _logger = Log.ForContext(GetType());
            _data = data;
            DomainId = domainId;
        }

        /// <summary>
        /// The event domain of the module's events.
        /// </summary>
        public string DomainId { get; }

        public IReadOnlyList<EventTypeData> EventTypes => _data.EventTypes;

        public IReadOnlyList<StateVisualData> StateVisuals => _data.StateVisuals;

        protected object Lock { get; } = new object();

        public abstract IReadOnlyList<CommandDescriptor> GetCommands(string deviceId);

        /// <summary>
        /// The states of a source, the main state first, each with the time it last changed; null
        /// for an unknown id.
        /// </summary>
        public abstract IReadOnlyList<(State State, DateTimeOffset ChangedAt)> GetStates(string sourceId);

        /// <summary>
        /// The scene node type of a known source.
        /// </summary>
        public abstract string GetTypeId(string sourceId);

        protected static CommandDescriptor Describe(string id, string name, string group, string description, string reasonNotExecutable)
        {
            return new CommandDescriptor(id, name, group, description, reasonNotExecutable == null, reasonNotExecutable ?? string.Empty);
        }

        /// <summary>
        /// Reports an event to the DataService store's intake for module events; with a credential
        /// holder the store also records the access event.
        /// </summary>
        protected void Report(string eventKey, string sourceId, string sourceName, string credentialHolderId = null)
        {
            EventTypeData eventType = _data.EventTypes.First(e => e.Key == eventKey);
            _logger.Debug($"Reporting event {eventType.Name} ({eventType.Id}) of {sourceName}");
            DataStore.Instance.ReportEvent(eventType.Id, DomainId, sourceId, sourceName, eventType.Name, credentialHolderId);
        }
    }
}
