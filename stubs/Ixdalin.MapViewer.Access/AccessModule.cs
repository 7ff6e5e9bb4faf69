/*
 * Stand-in for the access-control plug-in module, which talks to access devices. It serves the
 * devices of the in-memory access system as scene nodes, their states as visuals, their commands,
 * its event types and the access areas with their counts. A command changes the state in memory;
 * the changed states and counts then reach the subscribers. It needs a session to work.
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
using Ixdalin.MapView.Core.Desktop.Areas;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Events;
using Ixdalin.MapView.Core.Notifications;
using Ixdalin.MapView.Core.Policies;
using Ixdalin.MapView.Core.SceneNodes;
using Serilog;

namespace Ixdalin.MapViewer.Access
{
    public class AccessModule : IMapViewerModule, ISceneNodeProvider, ICommandProvider, ICommandBroker, IEventsProvider, IAccessAreasProvider
    {
        private readonly ILogger _logger;
        private readonly AccessSystem _system;
        private readonly AccessStatesRepository _states;
        private readonly AccessVisualProvider _visualProvider;
        private readonly List<Func<string, int, Task>> _countCallbacks = new List<Func<string, int, Task>>();

        /// <summary>
        /// Called by the extension manager with its logger.
        /// </summary>
        public AccessModule(ILogger logger)
        {
            _logger = (logger ?? Log.Logger).ForContext<AccessModule>();
            _system = AccessSystem.Instance;
            _states = new AccessStatesRepository(_system);
            _visualProvider = new AccessVisualProvider(_system, _states, ModuleId.ToString());
        }

        public Guid ModuleId { get; } = new Guid("7999AFFD-E03F-46A9-9F7E-AF743ED7AB9C");

        public string ModuleName => "Access";

        public IEnumerable<OptionDefinition> ModuleOptions => Array.Empty<OptionDefinition>();

        public ISceneNodeProvider SceneNodeProvider => this;

        public ISceneNodeVisualProvider SceneNodeVisualProvider => _visualProvider;

        /// <summary>
        /// None: the library's own map items show the devices.
        /// </summary>
        public IModuleViewModelFactory SceneNodeViewModelFactory => null;

        public ICommandProvider CommandProvider => this;

        public ICommandBroker CommandBroker => this;

        public IEventsProvider EventsProvider => this;

        public IAccessAreasProvider AccessAreasProvider => this;

        public IIntrusionAreasProvider IntrusionAreasProvider => null;

        public Task<bool> InitializeAsync(IModuleOptionsProvider optionsProvider, IMapViewPolicy policy, IVersionRepository versionRepository,
            ISessionProvider sessionProvider, IDialogService dialogService, INotificationProxy notificationProxy)
        {
            if (sessionProvider?.GetCurrentSession() == null)
            {
                _logger.Warning("No session, the access module cannot work");
                return Task.FromResult(false);
            }

            _logger.Verbose($"Access module serves {_system.Devices.Count} devices");
            return Task.FromResult(true);
        }

        public Task RefreshAsync()
        {
            return Task.CompletedTask;
        }

        public Task TerminateAsync()
        {
            _states.Release();
            lock (_countCallbacks)
            {
                _countCallbacks.Clear();
            }
            return Task.CompletedTask;
        }

        #region ISceneNodeProvider

        public Task<IEnumerable<ISceneNode>> GetAllAsync()
        {
            string moduleId = ModuleId.ToString();
            IEnumerable<ISceneNode> nodes = _system.Devices
                .Select(d => new SceneNode(d.Id, d.ParentId, moduleId, d.Name, d.TypeId, d.TypeName, d.DeviceFamily, string.Empty, d.Category,
                    _system.GetCommands(d.Id).ToArray()))
                .ToList();
            return Task.FromResult(nodes);
        }

        #endregion

        #region ICommandProvider, ICommandBroker

        public Task<IEnumerable<CommandDescriptor>> GetCommandsByDeviceId(string deviceId)
        {
            return Task.FromResult<IEnumerable<CommandDescriptor>>(_system.GetCommands(deviceId));
        }

        public Task ExecuteAsync(string commandId, string sceneNodeId)
        {
            _logger.Debug($"Executing {commandId} on {sceneNodeId}");

            // The devices carry out the command and report their new states on their own line, not on
            // the caller's thread.
            return Task.Run(async () =>
            {
                AccessChange change = _system.Execute(commandId, sceneNodeId);
                foreach (string deviceId in change.DeviceIds)
                {
                    await _states.NotifyAsync(deviceId);
                }
                foreach (var (areaId, count) in change.AreaCounts)
                {
                    foreach (var callback in Subscription<Func<string, int, Task>>.Snapshot(_countCallbacks))
                    {
                        await callback(areaId, count);
                    }
                }
            });
        }

        public async Task ExecuteBulkAsync(string commandId, string[] sceneNodeIds)
        {
            foreach (string sceneNodeId in sceneNodeIds)
            {
                await ExecuteAsync(commandId, sceneNodeId);
            }
        }

        #endregion

        #region IEventsProvider

        public Task<IEnumerable<EventTypeDescriptor>> GetEventTypes()
        {
            IEnumerable<EventTypeDescriptor> eventTypes = _system.EventTypes
                .Select(e => new EventTypeDescriptor(e.Id, AccessSystem.DomainId, e.Name))
                .ToList();
            return Task.FromResult(eventTypes);
        }

        #endregion

        #region IAccessAreasProvider

        /// <summary>
        /// No command of this system arms or disarms an access area, so only count changes are
        /// passed on.
        /// </summary>
        public Task<IAsyncDisposable> SubscribeAsync(Func<string, int, Task> onCountChanged, Func<string, bool, Task> onArmingChanged)
        {
            return Task.FromResult<IAsyncDisposable>(new Subscription<Func<string, int, Task>>(_countCallbacks, onCountChanged));
        }

        Task<IEnumerable<IAccessArea>> IAccessAreasProvider.GetAllAsync()
        {
            IEnumerable<IAccessArea> areas = _system.GetAreas()
                .Select(a => new AccessArea(a.Id, a.ParentId, a.Name, a.TypeName, string.Empty, _system.GetReaderIds(a.Id), a.MaxNo, a.Count, a.IsArmed))
                .ToList();
            return Task.FromResult(areas);
        }

        #endregion
    }
}
