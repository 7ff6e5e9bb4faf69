/*
 * Part of the plug-in module stand-ins (access-control and intrusion modules): the visuals of a
 * module's scene nodes. A visual is the placeholder icon with the overlays, colour and tooltip that
 * the library's StateVisualProcessor derives from the states; when a state changes, the subscribers
 * get the new visual.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.States;
using Ixdalin.MapView.Core.SceneNodes;

namespace Ixdalin.MapViewer.Common
{
    internal sealed class VisualProvider : ISceneNodeVisualProvider
    {
        private readonly ModuleSystem _system;
        private readonly StatesRepository _states;
        private readonly StateVisualProcessor _processor;
        private readonly string _moduleId;

        public VisualProvider(ModuleSystem system, StatesRepository states, string moduleId)
        {
            _system = system;
            _states = states;
            _processor = new StateVisualProcessor(states);
            _moduleId = moduleId;
        }

        public async Task<SceneNodeVisual> GetAsync(ISceneNode sceneNode)
        {
            if (sceneNode == null)
            {
                throw new ArgumentNullException(nameof(sceneNode));
            }

            return await CreateAsync(sceneNode.Id, sceneNode.TypeId, await _states.GetAsync(sceneNode.Id));
        }

        public Task<IAsyncDisposable> SubscribeAsync(Func<SceneNodeVisual, Task> sceneNodeVisualCallback)
        {
            return _states.SubscribeAsync(async stateModel =>
            {
                if (stateModel != null)
                {
                    await sceneNodeVisualCallback(await CreateAsync(stateModel.SourceId, _system.GetTypeId(stateModel.SourceId), stateModel));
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
