/*
 * Stand-in for the intrusion module, which talks to intrusion panels: the visuals of the panel and
 * its areas. A visual is the placeholder icon with the overlays, colour and tooltip that the
 * library's StateVisualProcessor derives from the states; when a state changes, the subscribers
 * get the new visual.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.States;
using Ixdalin.MapView.Core.SceneNodes;

namespace Ixdalin.MapViewer.Intrusion
{
    internal sealed class IntrusionVisualProvider : ISceneNodeVisualProvider
    {
        private readonly IntrusionSystem _system;
        private readonly IntrusionStatesRepository _states;
        private readonly StateVisualProcessor _processor;
        private readonly string _moduleId;

        public IntrusionVisualProvider(IntrusionSystem system, IntrusionStatesRepository states, string moduleId)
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
                if (stateModel != null)
                {
                    string typeId = stateModel.SourceId == _system.Panel.Id ? _system.Panel.TypeId : IntrusionModule.AreaTypeId;
                    await sceneNodeVisualCallback(await CreateAsync(stateModel.SourceId, typeId, stateModel));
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
