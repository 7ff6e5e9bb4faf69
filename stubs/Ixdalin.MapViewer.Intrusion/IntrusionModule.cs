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
using Ixdalin.MapView.Core.Desktop;
using Ixdalin.MapView.Core.Desktop.Areas;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.SceneNodes;
using Ixdalin.MapViewer.Common;
using Serilog;

namespace Ixdalin.MapViewer.Intrusion
{
    internal sealed class IntrusionModule : ModuleBase<IntrusionSystem>, IMapViewerModule, IIntrusionAreasProvider
    {
        /// <summary>
        /// The scene node type of an intrusion area, which the device tree offers to locate in the
        /// area list.
        /// </summary>
        internal const string AreaTypeId = "IArea";

        private readonly CallbackList<Func<string, AreaArmingStates, Task>> _armingCallbacks = new CallbackList<Func<string, AreaArmingStates, Task>>();
        private readonly CallbackList<Func<string, bool, Task>> _readyCallbacks = new CallbackList<Func<string, bool, Task>>();

        /// <summary>
        /// Called by the extension manager with its logger.
        /// </summary>
        public IntrusionModule(ILogger logger)
            : base(logger, new Guid("6373F1C2-6515-43DA-BA98-98F19490418C"), "Intrusion", IntrusionSystem.Instance)
        {
        }

        protected override string Serving => $"panel {_system.Panel.Name}";

        public override Task<IEnumerable<ISceneNode>> GetAllAsync()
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

        protected override async Task CarryOutAsync(string commandId, string sceneNodeId)
        {
            IntrusionChange change = _system.Execute(commandId, sceneNodeId);
            await States.NotifyAsync(change.SourceIds);
            foreach (var (areaId, state) in change.ArmingStates)
            {
                await _armingCallbacks.InvokeAsync(callback => callback(areaId, state));
            }
            foreach (var (areaId, isReady) in change.ReadyToArm)
            {
                await _readyCallbacks.InvokeAsync(callback => callback(areaId, isReady));
            }
        }

        protected override void ReleaseAreaCallbacks()
        {
            _armingCallbacks.Clear();
            _readyCallbacks.Clear();
        }

        #region IIntrusionAreasProvider

        public Task<IAsyncDisposable> SubscribeAsync(Func<string, AreaArmingStates, Task> onArmingStateChanged, Func<string, bool, Task> onIsReadyToArmChanged)
        {
            var subscriptions = new[] { _armingCallbacks.Add(onArmingStateChanged), _readyCallbacks.Add(onIsReadyToArmChanged) };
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
