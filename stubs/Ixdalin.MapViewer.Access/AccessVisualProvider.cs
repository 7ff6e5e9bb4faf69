/*
 * Stand-in for the access-control module, which talks to access devices: the visuals of its scene
 * nodes. A visual is the device's placeholder icon with the overlays, colour and tooltip that the
 * library's StateVisualProcessor derives from the device's state; when a state changes, the
 * subscribers get the device's new visual.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.States;
using Ixdalin.MapView.Core.SceneNodes;

namespace Ixdalin.MapViewer.Access
{
    internal sealed class AccessVisualProvider : ISceneNodeVisualProvider
    {
        private readonly AccessSystem _system;
        private readonly AccessStatesRepository _states;
        private readonly StateVisualProcessor _processor;
        private readonly string _moduleId;

        public AccessVisualProvider(AccessSystem system, AccessStatesRepository states, string moduleId)
        {
            _system = system;
            _states = states;
            _processor = new StateVisualProcessor(states);
            _moduleId = moduleId;
        }

        public async Task<SceneNodeVisual> GetAsync(ISceneNode sceneNode)
        {
            if (sceneNode == null)
                throw new ArgumentNullException(nameof(sceneNode));

            return await CreateAsync(sceneNode.Id, sceneNode.TypeId, await _states.GetAsync(sceneNode.Id));
        }

        public Task<IAsyncDisposable> SubscribeAsync(Func<SceneNodeVisual, Task> sceneNodeVisualCallback)
        {
            return _states.SubscribeAsync(async stateModel =>
            {
                DeviceData device = _system.GetDevice(stateModel?.SourceId);
                if (device != null)
                {
                    await sceneNodeVisualCallback(await CreateAsync(device.Id, device.TypeId, stateModel));
                }
            });
        }

        private async Task<SceneNodeVisual> CreateAsync(string sceneNodeId, string typeId, StateModel state)
        {
            var visual = new SceneNodeVisual(sceneNodeId, typeId ?? string.Empty, _moduleId, PlaceholderIcons.Device, null, state);
            await _processor.ProcessAsync(visual);
            return visual;
        }
    }
}
