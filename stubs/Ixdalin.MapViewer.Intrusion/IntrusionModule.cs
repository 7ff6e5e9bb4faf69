/*
 * Stand-in for the intrusion plug-in module, which talks to intrusion panels. It serves the panel
 * of the in-memory intrusion system and its areas as scene nodes, their states as visuals, their
 * commands (arm, disarm, bell, sensor reset, time sync), its event types and the intrusion areas
 * with their arming state and readiness. A command changes the state in memory; the changes then
 * reach the subscribers. It needs a session to work.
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
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Events;
using Ixdalin.MapView.Core.Notifications;
using Ixdalin.MapView.Core.Policies;
using Ixdalin.MapView.Core.SceneNodes;
using Serilog;

namespace Ixdalin.MapViewer.Intrusion
{
    public class IntrusionModule : IMapViewerModule, ISceneNodeProvider, ICommandProvider, ICommandBroker, IEventsProvider, IIntrusionAreasProvider
    {
        /// <summary>
        /// The scene node type of an intrusion area, which the device tree offers to locate in the
        /// area list.
        /// </summary>
        internal const string AreaTypeId = "IArea";

        private readonly ILogger _logger;
        private readonly IntrusionSystem _system;
        private readonly IntrusionStatesRepository _states;
        private readonly IntrusionVisualProvider _visualProvider;
        private readonly List<Func<string, AreaArmingStates, Task>> _armingCallbacks = new List<Func<string, AreaArmingStates, Task>>();
        private readonly List<Func<string, bool, Task>> _readyCallbacks = new List<Func<string, bool, Task>>();

        /// <summary>
        /// Called by the extension manager with its logger.
        /// </summary>
        public IntrusionModule(ILogger logger)
        {
            _logger = (logger ?? Log.Logger).ForContext<IntrusionModule>();
            _system = IntrusionSystem.Instance;
            _states = new IntrusionStatesRepository(_system);
            _visualProvider = new IntrusionVisualProvider(_system, _states, ModuleId.ToString());
        }

        public Guid ModuleId { get; } = new Guid("6373F1C2-6515-43DA-BA98-98F19490418C");

        public string ModuleName => "Intrusion";

        public IEnumerable<OptionDefinition> ModuleOptions => Array.Empty<OptionDefinition>();

        public ISceneNodeProvider SceneNodeProvider => this;

        public ISceneNodeVisualProvider SceneNodeVisualProvider => _visualProvider;

        /// <summary>
        /// None: the library's own map items show the panel and the area polygons.
        /// </summary>
        public IModuleViewModelFactory SceneNodeViewModelFactory => null;

        public ICommandProvider CommandProvider => this;

        public ICommandBroker CommandBroker => this;

        public IEventsProvider EventsProvider => this;

        public IAccessAreasProvider AccessAreasProvider => null;

        public IIntrusionAreasProvider IntrusionAreasProvider => this;

        public Task<bool> InitializeAsync(IModuleOptionsProvider optionsProvider, IMapViewPolicy policy, IVersionRepository versionRepository,
            ISessionProvider sessionProvider, IDialogService dialogService, INotificationProxy notificationProxy)
        {
            if (sessionProvider?.GetCurrentSession() == null)
            {
                _logger.Warning("No session, the intrusion module cannot work");
                return Task.FromResult(false);
            }

            _logger.Verbose($"Intrusion module serves panel {_system.Panel.Name}");
            return Task.FromResult(true);
        }

        public Task RefreshAsync()
        {
            return Task.CompletedTask;
        }

        public Task TerminateAsync()
        {
            _states.Release();
            lock (_armingCallbacks)
            {
                _armingCallbacks.Clear();
            }
            lock (_readyCallbacks)
            {
                _readyCallbacks.Clear();
            }
            return Task.CompletedTask;
        }

        #region ISceneNodeProvider

        public Task<IEnumerable<ISceneNode>> GetAllAsync()
        {
            string moduleId = ModuleId.ToString();
            PanelData panel = _system.Panel;
            var nodes = new List<ISceneNode>
            {
                new SceneNode(panel.Id, null, moduleId, panel.Name, panel.TypeId, panel.TypeName, panel.DeviceFamily, string.Empty, panel.Category,
                    _system.GetCommands(panel.Id).ToArray()),
            };
            nodes.AddRange(_system.GetAreas().Select(a =>
                new SceneNode(a.Id, panel.Id, moduleId, a.Name, AreaTypeId, "Intrusion area", DeviceFamilyContants.IntrusionArea, string.Empty,
                    panel.Category, _system.GetCommands(a.Id).ToArray())));
            return Task.FromResult<IEnumerable<ISceneNode>>(nodes);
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

            // The panel carries out the command and reports the new states on its own line, not on the
            // caller's thread.
            return Task.Run(async () =>
            {
                IntrusionChange change = _system.Execute(commandId, sceneNodeId);
                foreach (string sourceId in change.SourceIds)
                {
                    await _states.NotifyAsync(sourceId);
                }
                foreach (var (areaId, state) in change.ArmingStates)
                {
                    foreach (var callback in Subscription<Func<string, AreaArmingStates, Task>>.Snapshot(_armingCallbacks))
                    {
                        await callback(areaId, state);
                    }
                }
                foreach (var (areaId, isReady) in change.ReadyToArm)
                {
                    foreach (var callback in Subscription<Func<string, bool, Task>>.Snapshot(_readyCallbacks))
                    {
                        await callback(areaId, isReady);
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
                .Select(e => new EventTypeDescriptor(e.Id, IntrusionSystem.DomainId, e.Name))
                .ToList();
            return Task.FromResult(eventTypes);
        }

        #endregion

        #region IIntrusionAreasProvider

        public Task<IAsyncDisposable> SubscribeAsync(Func<string, AreaArmingStates, Task> onArmingStateChanged, Func<string, bool, Task> onIsReadyToArmChanged)
        {
            var subscriptions = new IAsyncDisposable[]
            {
                new Subscription<Func<string, AreaArmingStates, Task>>(_armingCallbacks, onArmingStateChanged),
                new Subscription<Func<string, bool, Task>>(_readyCallbacks, onIsReadyToArmChanged),
            };
            return Task.FromResult<IAsyncDisposable>(new CompositeAsyncDisposable(subscriptions, false));
        }

        Task<IEnumerable<IIntrusionArea>> IIntrusionAreasProvider.GetAllAsync()
        {
            PanelData panel = _system.Panel;
            IEnumerable<IIntrusionArea> areas = _system.GetAreas()
                .Select(a => new IntrusionArea(a.Id, panel.Id, panel.Name, a.Number, a.Name, IntrusionSystem.ToArmingState(a.ArmingState), a.IsReadyToArm))
                .ToList();
            return Task.FromResult(areas);
        }

        #endregion
    }
}
