using System.Windows.Input;

using Ixdalin.MapView.Core.SceneNodes;
using Ixdalin.MapView.Core.Desktop.Common;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Media;

    using Ixdalin.MapView.Core.Desktop.SceneNodes;

    public class AccessEventsDeviceViewModel : BindableBase
    {
        private const int DEFAULT_ICON_WIDTH = 32;

        private readonly AccessEventsDeviceViewModel _parentViewModel;
        private readonly ISceneNodeVisualRepository _repository;

        public AccessEventsDeviceViewModel(
          MapElement mapElement,
          AccessEventsDeviceViewModel parentViewModel,
          ISceneNodeVisualRepository repository)
        {
            _parentViewModel = parentViewModel;
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));

            MapElement = mapElement ?? throw new ArgumentNullException(nameof(mapElement));
            Children = new ObservableCollection<AccessEventsDeviceViewModel>();

            ToggleSelectionCommand = new RelayCommand(OnToggleSelectionCommand);

            if (Category == SceneNodeCategory.Site)
            {
                IsExpanded = true;
            }
        }

        public async Task InitializeAsync()
        {
            if (MapElement is RemovedMapElement)
            {
                return;
            }
            MapElement.Visual = await _repository.GetAsync(MapElement);
        }


        public MapElement MapElement { get; }

        public string Id => MapElement.Id;

        public string Name => MapElement.Name;

        public string TypeName => MapElement.TypeName;

        public ImageSource ImageSource => MapElement.Visual.IconSet.GetImageSource(IconWidth, false);

        public int IconHeight => DEFAULT_ICON_WIDTH;

        public int IconWidth => DEFAULT_ICON_WIDTH;

        public SceneNodeCategory Category => MapElement.Category;

        public ObservableCollection<AccessEventsDeviceViewModel> Children { get; }


        private bool? _isSelected = false;

        public bool? IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private bool _isExpanded;

        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }

        public void AddChild(AccessEventsDeviceViewModel model)
        {
            Children.Add(model);
        }

        public ICommand ToggleSelectionCommand { get; set; }

        private void OnToggleSelectionCommand()
        {
            var newValue = !IsSelected ?? true;

            // first, toggle all child (events devices in our case)
            var descendants = this.Descendants().ToList();

            foreach (var descendant in descendants)
            {
                descendant.IsSelected = newValue;
            }

            // Now, toggling parents
            // if all events devices are checked/unchecked, then same thing for their parents
            var ancestors = Ancestors(this).ToList();

            if (newValue)
            {
                // Setting all the ancestors state to true or indeterminate because
                // one of their child property is toggeled
                // note that: we can't change the parents because it simulate selecting all the parents
                foreach (var viewModel in ancestors)
                {
                    var descendantsOfAncestor = viewModel.Descendants().Where(x => x.Id != viewModel.Id).ToList();
                    var countDescendantChecked = descendantsOfAncestor.Count(x => x.IsSelected != null && x.IsSelected.Value);

                    if (countDescendantChecked == descendantsOfAncestor.Count) // all are checked
                    {
                        viewModel.IsSelected = true;
                    }
                    else if (countDescendantChecked > 0) // at lease one is checked and other false
                    {
                        viewModel.IsSelected = null;
                    }
                }
            }
            else
            {
                // Setting all the ancestors state to fasle or indeterminminate because
                // one ancestor property is toggled, see note above
                foreach (var viewModel in ancestors)
                {
                    var descendantsOfAncestor = viewModel.Descendants().Where(x => x.Id != viewModel.Id);

                    if (descendantsOfAncestor.Any(x => x.IsSelected != null && x.IsSelected.Value)) // at lease one is checked and other false
                    {
                        viewModel.IsSelected = null;
                    }

                    // Here, all the descendants properties are false, so we'll set the current
                    // ancestor property to false => this simulate false for all its descendants
                    else
                    {
                        viewModel.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Reterns the ancentors of root.
        /// </summary>
        public static IEnumerable<AccessEventsDeviceViewModel> Ancestors(AccessEventsDeviceViewModel root)
        {
            var next = root._parentViewModel;
            while (next != null)
            {
                yield return next;
                next = next._parentViewModel;
            }
        }
    }

    internal static class AccessDeviceViewModelExtensions
    {
        /// <summary>
        /// Returns the descendants of Root-parent, including Root-parent itself.
        /// </summary>
        public static IEnumerable<AccessEventsDeviceViewModel> Descendants(this AccessEventsDeviceViewModel root)
        {
            var nodes = new Stack<AccessEventsDeviceViewModel>(new[] { root });

            while (nodes.Any())
            {
                AccessEventsDeviceViewModel node = nodes.Pop();
                yield return node;
                foreach (AccessEventsDeviceViewModel n in node.Children)
                {
                    nodes.Push(n);
                }
            }
        }
    }
}
