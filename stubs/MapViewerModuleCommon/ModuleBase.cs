/*
 * Part of the plug-in module stand-ins (access-control and intrusion modules): what both modules do
 * alike. It holds the module's system, serves the system's commands and event types, the states as
 * visuals, and carries out a command away from the caller's thread. It needs a session to work. It
 * does not implement IMapViewerModule itself, since the extension manager would try to create it:
 * each module class adds that interface and its areas provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MapView.Core;
using Ixdalin.MapView.Core.Areas;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop;
using Ixdalin.MapView.Core.Events;
using Ixdalin.MapView.Core.Notifications;
using Ixdalin.MapView.Core.Policies;
using Ixdalin.MapView.Core.SceneNodes;
using Serilog;

namespace Ixdalin.MapViewer.Common
{
    internal abstract class ModuleBase<TSystem> : ISceneNodeProvider, ICommandProvider, ICommandBroker, IEventsProvider
        where TSystem : ModuleSystem
    {
        protected readonly TSystem _system;
        private readonly VisualProvider _visualProvider;

        protected ModuleBase(ILogger logger, Guid moduleId, string moduleName, TSystem system)
        {
            Logger = (logger ?? Log.Logger).ForContext(GetType());
            ModuleId = moduleId;
            ModuleName = moduleName;
            _system = system;
            States = new StatesRepository(system);
            _visualProvider = new VisualProvider(system, States, moduleId.ToString());
        }

        public Guid ModuleId { get; }

        public string ModuleName { get; }

        public IEnumerable<OptionDefinition> ModuleOptions => Array.Empty<OptionDefinition>();

        public ISceneNodeProvider SceneNodeProvider => this;

        public ISceneNodeVisualProvider SceneNodeVisualProvider => _visualProvider;

        /// <summary>
        /// None: the library's own map items show the devices and areas.
        /// </summary>
        public IModuleViewModelFactory SceneNodeViewModelFactory => null;

        public ICommandProvider CommandProvider => this;

        public ICommandBroker CommandBroker => this;

        public IEventsProvider EventsProvider => this;

        public IAccessAreasProvider AccessAreasProvider => this as IAccessAreasProvider;

        public IIntrusionAreasProvider IntrusionAreasProvider => this as IIntrusionAreasProvider;

        protected ILogger Logger { get; }

        protected StatesRepository States { get; }

        /// <summary>
        /// What the module serves, for the log.
        /// </summary>
        protected abstract string Serving { get; }

        public Task<bool> InitializeAsync(IModuleOptionsProvider optionsProvider, IMapViewPolicy policy, IVersionRepository versionRepository,
            ISessionProvider sessionProvider, IDialogService dialogService, INotificationProxy notificationProxy)
        {
            if (sessionProvider?.GetCurrentSession() == null)
            {
                Logger.Warning($"No session, the {ModuleName.ToLowerInvariant()} module cannot work");
                return Task.FromResult(false);
            }

            Logger.Verbose($"{ModuleName} module serves {Serving}");
            return Task.FromResult(true);
        }

        public Task RefreshAsync()
        {
            return Task.CompletedTask;
        }

        public Task TerminateAsync()
        {
            States.Release();
            ReleaseAreaCallbacks();
            return Task.CompletedTask;
        }

        public abstract Task<IEnumerable<ISceneNode>> GetAllAsync();

        public Task<IEnumerable<CommandDescriptor>> GetCommandsByDeviceId(string deviceId)
        {
            return Task.FromResult<IEnumerable<CommandDescriptor>>(_system.GetCommands(deviceId));
        }

        public Task ExecuteAsync(string commandId, string sceneNodeId)
        {
            Logger.Debug($"Executing {commandId} on {sceneNodeId}");

            // The devices carry out the command and report the new states on their own line, not on
            // the caller's thread.
            return Task.Run(() => CarryOutAsync(commandId, sceneNodeId));
        }

        public async Task ExecuteBulkAsync(string commandId, string[] sceneNodeIds)
        {
            foreach (string sceneNodeId in sceneNodeIds)
            {
                await ExecuteAsync(commandId, sceneNodeId);
            }
        }

        public Task<IEnumerable<EventTypeDescriptor>> GetEventTypes()
        {
            IEnumerable<EventTypeDescriptor> eventTypes = _system.EventTypes
                .Select(e => new EventTypeDescriptor(e.Id, _system.DomainId, e.Name))
                .ToList();
            return Task.FromResult(eventTypes);
        }

        /// <summary>
        /// Carries out the command in the system and passes what changed to the subscribers.
        /// </summary>
        protected abstract Task CarryOutAsync(string commandId, string sceneNodeId);

        /// <summary>
        /// Drops every subscription to area changes.
        /// </summary>
        protected abstract void ReleaseAreaCallbacks();
    }
}
