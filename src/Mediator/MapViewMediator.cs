/*
 * Connects the map view's view models so that map-level requests reach the right panel: scene
 * lookups and scene navigation go to the scene list, device selection to the scene node hierarchy,
 * and alarm or area selection to the editor's panels. It also holds the current alarm processing
 * context and pushes each new one to the map view model and the intrusion area list. Selection
 * members first switch the editor to the matching view so the target panel is visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Mediator
{
    public class MapViewMediator : IMapViewMediator
    {
        private readonly EditorViewModel _editorViewModel;
        private readonly SceneListViewModel _sceneListViewModel;
        private readonly SceneNodesViewModel _sceneNodesViewModel;
        private readonly IntrusionAreaListViewModel _intrusionAreaListViewModel;
        private AlarmProcessingContext _alarmProcessingContext;

        public MapViewMediator(EditorViewModel editorViewModel, SceneListViewModel sceneListViewModel, SceneNodesViewModel sceneNodesViewModel, IntrusionAreaListViewModel intrusionAreaListViewModel)
        {
            _editorViewModel = editorViewModel ?? throw new ArgumentNullException(nameof(editorViewModel));
            _sceneListViewModel = sceneListViewModel ?? throw new ArgumentNullException(nameof(sceneListViewModel));
            _sceneNodesViewModel = sceneNodesViewModel ?? throw new ArgumentNullException(nameof(sceneNodesViewModel));
            _intrusionAreaListViewModel = intrusionAreaListViewModel ?? throw new ArgumentNullException(nameof(intrusionAreaListViewModel));

            // Starts with an empty context, so lookups return null until the first context is
            // assigned.
            _alarmProcessingContext = new AlarmProcessingContext(new List<AlarmProcessingInfo>());
        }

        public AlarmProcessingContext AlarmProcessingContext
        {
            get => _alarmProcessingContext;
            set
            {
                _alarmProcessingContext = value;

                // A missing map view model is skipped; the intrusion area list injected in the
                // constructor receives every new context.
                _editorViewModel.MapViewModel?.HandleAlarmProcessingContext(_alarmProcessingContext);
                _intrusionAreaListViewModel?.HandleAlarmProcessingContext(_alarmProcessingContext);
            }
        }

        async Task<IEnumerable<SceneDescriptor>> IMapViewMediator.GetScenesBySceneNodeIdsAsync(IEnumerable<string> sceneNodeIds)
        {
            return await _sceneListViewModel.GetScenesByDeviceIds(sceneNodeIds);
        }

        Task<bool> IMapViewMediator.NavigateToSceneAsync(int sceneId, string sceneNodeId)
        {
            return _sceneListViewModel.NavigateToScene(sceneId, sceneNodeId, null);
        }

        async Task<bool> IMapViewMediator.NavigateToSceneAsync(int sceneId, IEnumerable<string> sceneNodeIds)
        {
            // Ids are tried from last to first, each call also getting the full list, and the
            // first successful navigation ends the search; for ids [a, b, c] the order is c, b, a,
            // and false comes back only when all fail.
            foreach (var id in sceneNodeIds.Reverse())
            {
                if (await _sceneListViewModel.NavigateToScene(sceneId, id, sceneNodeIds))
                {
                    return true;
                }
            }

            return false;
        }

        async Task<bool> IMapViewMediator.HighlightSceneNodeOnCurrentMap(string sceneNodeId)
        {
            return await _sceneListViewModel.HighlightSceneNodeOnCurrentMap(sceneNodeId);
        }

        Task<bool> IMapViewMediator.SelectSceneNodeInHierarchyAsync(string sceneNodeId)
        {
            // Switches the editor to the devices view before the hierarchy navigation runs.
            _editorViewModel.SelectDevicesViewCommand.Execute(null);
            return _sceneNodesViewModel.NavigateToDevice(sceneNodeId);
        }

        Task IMapViewMediator.SelectAlarmEntryByDeviceAsync(string id)
        {
            if (!_editorViewModel.EventsViewSelected)
            {
                _editorViewModel.SelectEventsViewCommand.Execute(null);
            }

            _editorViewModel.AlarmListViewModel?.SelectAlarmByDeviceId(id);

            // Selection runs synchronously, so an already completed task is returned.
            return Task.CompletedTask;
        }

        Task<bool> IMapViewMediator.NavigateToIntrusionAreaInAlarmListAsync(string areaId)
        {
            if (!_editorViewModel.AreasViewSelected)
            {
                _editorViewModel.SelectAreasViewCommand.Execute(null);
            }

            // Uses the editor's own intrusion area list view model; without one the result is
            // false.
            return _editorViewModel.IntrusionAreaListViewModel?.SelectAreaByAreaId(areaId) ?? Task.FromResult(false);
        }
    }
}
