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
using Ixdalin.MapView.Core.Areas;
using Ixdalin.MapView.Core.Desktop;
using Ixdalin.MapView.Core.Desktop.Areas;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.SceneNodes;
using Ixdalin.MapViewer.Common;
using Serilog;

namespace Ixdalin.MapViewer.Access
{
    internal sealed class AccessModule : ModuleBase<AccessSystem>, IMapViewerModule, IAccessAreasProvider
    {
        private readonly CallbackList<Func<string, int, Task>> _countCallbacks = new CallbackList<Func<string, int, Task>>();

        /// <summary>
        /// Called by the extension manager with its logger.
        /// </summary>
        public AccessModule(ILogger logger)
            : base(logger, new Guid("7999AFFD-E03F-46A9-9F7E-AF743ED7AB9C"), "Access", AccessSystem.Instance)
        {
        }

        protected override string Serving => $"{_system.Devices.Count} devices";

        public override Task<IEnumerable<ISceneNode>> GetAllAsync()
        {
            IEnumerable<ISceneNode> nodes = _system.Devices
                .Select(d => new SceneNode(d.Id, d.ParentId, ModuleId.ToString(), d.Name, d.TypeId, d.TypeName, d.DeviceFamily, string.Empty, d.Category,
                    _system.GetCommands(d.Id).ToArray()))
                .ToList();
            return Task.FromResult(nodes);
        }

        protected override async Task CarryOutAsync(string commandId, string sceneNodeId)
        {
            AccessChange change = _system.Execute(commandId, sceneNodeId);
            await States.NotifyAsync(change.DeviceIds);
            foreach (var (areaId, count) in change.AreaCounts)
            {
                await _countCallbacks.InvokeAsync(callback => callback(areaId, count));
            }
        }

        protected override void ReleaseAreaCallbacks()
        {
            _countCallbacks.Clear();
        }

        #region IAccessAreasProvider

        /// <summary>
        /// No command of this system arms or disarms an access area, so only count changes are
        /// passed on.
        /// </summary>
        public Task<IAsyncDisposable> SubscribeAsync(Func<string, int, Task> onCountChanged, Func<string, bool, Task> onArmingChanged)
        {
            return Task.FromResult(_countCallbacks.Add(onCountChanged));
        }

        Task<IEnumerable<IAccessArea>> IAccessAreasProvider.GetAllAsync()
        {
            IEnumerable<IAccessArea> areas = _system.GetAreas()
                .Select(a => new AccessArea(a.Id, a.ParentId, ModuleId.ToString(), a.Name, a.TypeName, string.Empty, _system.GetReaderIds(a.Id), a.MaxNo, a.Count, a.IsArmed))
                .ToList();
            return Task.FromResult(areas);
        }

        #endregion
    }
}
