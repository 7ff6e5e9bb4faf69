/*
 * Builds the view model for a map element and initialises it. The element picks the kind: the area
 * device family gives a polyline item, an id starting with "ExternalLink:" a symbol link, an id
 * starting with "Link:" a poly link, and anything else is offered to the owning module's factory,
 * falling back to a device item. Every view model gets the title, default size, edit and selection
 * state and removed flag, then the info id and properties when there is info, then the optional
 * position, and InitializeAsync runs last so it sees all of these values.
 */
#nullable enable annotations

using System;
using System.Threading.Tasks;
using System.Windows;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.Policies;
 

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    public class SceneNodeViewModelFactory : ISceneNodeViewModelFactory
    {
        /// <summary>
        /// Width 32 and height 48 for every item this factory creates.
        /// </summary>
        private static readonly Size DefaultSize = new Size(SceneNodeConstants.MapItemWidth, SceneNodeConstants.MapItemHeight);

        private readonly IExtensionManager _extensionManager;
        private readonly IMapViewPolicy _policy;
        private readonly ISceneNodeVisualRepository _repository;

        public SceneNodeViewModelFactory(IExtensionManager extensionManager, IMapViewPolicy policy, ISceneNodeVisualRepository repository)
        {
            _extensionManager = extensionManager ?? throw new ArgumentNullException(nameof(extensionManager));
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public async Task<MapItemViewModel> CreateAsync(MapElement sceneNode, MapRenderContext renderContext, Point? position, bool inEditMode, bool isSelected)
        {
            if (sceneNode is null)
                throw new ArgumentNullException(nameof(sceneNode));
            if (renderContext is null)
                throw new ArgumentNullException(nameof(renderContext));

            MapItemViewModel? viewModel = null;

            // Exact, case-sensitive comparison with the family name.
            if (sceneNode.DeviceFamily == DeviceFamilyContants.IntrusionArea )
            {
                viewModel = new PolyLineMapItemViewModel(_repository, _policy, renderContext, sceneNode)
                {
                    Title = sceneNode.Name,
                    Size = DefaultSize,
                    InEditMode = inEditMode,
                    IsSelected = isSelected,
                    IsRemoved = sceneNode is RemovedMapElement,
                };
            }
            else if (sceneNode.Id.StartsWith("ExternalLink:"))
            {
                viewModel = new SymbolLinkMapItemViewModel(_repository, _policy, renderContext, sceneNode)
                {
                    Title = sceneNode.Name,
                    Size = DefaultSize,
                    InEditMode = inEditMode,
                    IsSelected = isSelected,
                    IsRemoved = sceneNode is RemovedMapElement,
                    IconName = IconNamesItemsSource.ExternalLink
                };
            }
            else if (sceneNode.Id.StartsWith("Link:"))
            {
                viewModel = new PolyLinkMapItemViewModel(_repository, _policy, renderContext, sceneNode)
                {
                    Title = sceneNode.Name,
                    Size = DefaultSize,
                    InEditMode = inEditMode,
                    IsSelected = isSelected,
                    IsRemoved = sceneNode is RemovedMapElement,
                };
            }
            else
            {
                var factory = _extensionManager.GetViewModelFactory(sceneNode.ModuleId);
                if (factory is not null)
                {
                    // The module's result is cast with as, so a result that is not a
                    // MapItemViewModel is treated like no result and the device fallback is used.
                    viewModel = await factory.CreateMapViewModel(_repository, sceneNode, renderContext, _policy) as MapItemViewModel;
                }

                viewModel ??= new DeviceMapItemViewModel(_repository, _policy, renderContext, sceneNode);

                viewModel.Title = sceneNode.Name;
                viewModel.Size = DefaultSize;
                viewModel.InEditMode = inEditMode;
                viewModel.IsSelected = isSelected;
                // True only for an actual RemovedMapElement instance; a copy made through
                // MapElement.From is a plain MapElement and counts as not removed.
                viewModel.IsRemoved = sceneNode is RemovedMapElement;
            }

            if (sceneNode.Info is not null)
            {
                viewModel.SceneNodeId = sceneNode.Info.Id;
                // Properties is rebuilt whenever Info is set, so with Info present it holds the
                // dictionary derived from that info.
                viewModel.SetProperties(sceneNode.Properties!);
            }

            if (position != null)
            {
                // Without a position the view model keeps whatever PositionOnMap it had after
                // construction.
                viewModel.PositionOnMap = position.Value;
            }

            await viewModel.InitializeAsync();

            return viewModel;
        }
    }
}
