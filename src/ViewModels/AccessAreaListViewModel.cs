using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Areas;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Mediator;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.Views;
using Serilog;
using Ixdalin.MapView.Core.Desktop.Common;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class AccessAreaListViewModel : BindableBase, ISearchControlTarget
    {
        private readonly WpfContext _wpfContext;
        private List<AccessAreaViewModel> _listAreas;
        private IEnumerable<MenuItem> _contextMenuItems;
        private static readonly ILogger _logger = Log.ForContext<AccessAreaListViewModel>();
        private IAsyncDisposable _subscription;
        private string _filter;
        private bool _isBusy;

        /// <summary>
        /// Output for main window binding (only one per app!)
        /// </summary>
        public IEnumerable<AccessAreaViewModel> Areas => string.IsNullOrEmpty(Filter) ? _listAreas : _listAreas.Where(x => x.Name.Contains(Filter, StringComparison.OrdinalIgnoreCase) || x.TypeName.Contains(Filter, StringComparison.OrdinalIgnoreCase) || x.StateText.Contains(Filter, StringComparison.OrdinalIgnoreCase));

        public AccessAreaViewModel? SelectedArea { get; set; }

        public IMapViewMediator? Mediator { get; set; }

        public IEnumerable<MenuItem>? MenuItems
        {
            get => _contextMenuItems;
            private set => SetProperty(ref _contextMenuItems, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public AccessAreaListViewModel()
        {
            _listAreas = new List<AccessAreaViewModel>();
            _wpfContext = new WpfContext();
        }

        /// <summary>
        /// Async initialization of areas information
        /// </summary>
        /// <returns></returns>
        public async Task InitializeAsync()
        {
            try
            {
                IsBusy = true;
                await TerminateAsync();

                _listAreas.Clear();

                // collect all providers, get initial values and subscribe to events
                foreach (var provider in ExtensionManager.Instance.Modules.Select(x => x.AccessAreasProvider).Where(x => x is not null))
                {
                    _subscription = new CompositeAsyncDisposable(new[] { _subscription, await provider!.SubscribeAsync(OnAreaCountChanged, OnAreaArmingChanged) }, false);

                    var listData = await provider.GetAllAsync();
                    foreach (var area in listData ?? new List<IAccessArea>())
                    {
                        _listAreas.Add(new AccessAreaViewModel(area.Id, area.ParentId, area.Name, area.TypeName, area.ReaderIds, area.MaxNo, area.Count, area.IsArmed));
                    }
                }

                // Sort: sites at first, and parking only in the end
                _listAreas = SortAreas(_listAreas);

                UpdateParkingAreasCounter();

                // Notify about Areas changes in UI thread (in order to avoid exceptions when Filter is being used in UI Thread)
                _wpfContext.BeginInvoke(() => OnPropertyChanged(nameof(Areas)));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Async cleanup of areas information
        /// </summary>
        /// <returns></returns>
        public async Task TerminateAsync()
        {
            if (_subscription != null)
            {
                await _subscription.DisposeAsync();
                _subscription = null;
            }
        }

        public Task ReloadAsync() => InitializeAsync();

        internal async Task UpdateContextMenu()
        {
            var menuItems = new List<MenuItem>();
            
            if (Mediator is not null)
            {
                // Add navigate to scene menu entry(-ies) for the selected area if valid
                if (SelectedArea?.ReaderIds is not null && SelectedArea.ReaderIds.Any())
                {
                    var scenes = (await Mediator.GetScenesBySceneNodeIdsAsync(SelectedArea.ReaderIds)).OrderBy(x => x.Name).ToArray();
                    if (scenes.Length > 0)
                    {
                        var navigateToRoot = new MenuItem(Resources.ContextMenu_NavigateToScene);
                        foreach (var scene in scenes)
                        {
                            var navigateToScene = new MenuItem(scene.Name)
                            {
                                Command = new RelayAsyncCommand(() => NavigateToMapItem(scene.Id))
                            };
                            navigateToRoot.Children.Add(navigateToScene);
                        }
                        menuItems.Add(navigateToRoot);
                    }
                }
            }
            MenuItems = menuItems;
        }

        /// <summary>
        /// Update counter of Parking Areas which is the temporary combined sum of all counters from all its child areas
        /// </summary>
        private void UpdateParkingAreasCounter()
        {
            var listParking = _listAreas.Where(a => a.TypeName == "Parking" && a.IsTopLevel);
            foreach (var parking in listParking)
            {
                var lst = _listAreas.Where(x => x.ParentId == parking.Id);
                parking.Count = lst.Sum(x => x.Count);
            }
        }

        /// <summary>
        /// Called from AVS with new area counter value
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="counter"></param>
        /// <returns></returns>
        private Task OnAreaCountChanged(string areaId, int counter)
        {
            _wpfContext.BeginInvoke(() => UpdateAreaCount(areaId, counter));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Update the person count of the specified area
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="newCount"></param>
        private void UpdateAreaCount(string areaId, int newCount)
        {
            _logger.Debug($"Updating counter for area {areaId}, new count='{newCount}'");

            var model = _listAreas.FirstOrDefault(x => x.Id == areaId);
            if (model != null)
            {
                model.Count = newCount;
                if (model.TypeName == "Parking")
                {
                    UpdateParkingAreasCounter();
                }
            }
        }


        /// <summary>
        /// Called from AVS when 'Arming state' changed
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="isArmed"></param>
        /// <returns></returns>
        private Task OnAreaArmingChanged(string areaId, bool isArmed)
        {
            _wpfContext.BeginInvoke(() => UpdateAreaArming(areaId, isArmed));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Update the 'Arming state' of the specified area
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="newValue"></param>
        private void UpdateAreaArming(string areaId, bool newValue)
        {
            _logger.Debug($"Updating armed state for area {areaId}, new value for armed is '{newValue}'");

            var model = _listAreas.FirstOrDefault(x => x.Id == areaId);
            if (model != null)
            {
                model.IsArmed = newValue;
            }
        }

        private static List<AccessAreaViewModel> SortAreas(List<AccessAreaViewModel> listAreas)
        {
            var listSorted = new List<AccessAreaViewModel>();

            // get sites sorted first
            listSorted.AddRange(listAreas.OrderBy(x => x.OrderNo).ThenBy(x => x.Name).Where(x => x.IsTopLevel));

            // get children; an area whose parent is not placed yet waits for a later pass, until a
            // pass places none
            var pending = listAreas.Where(x => x.IsTopLevel == false).OrderBy(x => x.ParentId).ThenBy(x => x.OrderNo).ThenBy(x => x.Name).ToList();
            var placedCount = -1;
            while (pending.Count > 0 && placedCount != 0)
            {
                placedCount = 0;
                foreach (var area in pending.ToList())
                {
                    var itemSameParent = listSorted.LastOrDefault(x => x.Id == area.ParentId || x.ParentId == area.ParentId);
                    if (itemSameParent is not null)
                    {
                        var pos = listSorted.LastIndexOf(itemSameParent);
                        if (pos >= 0)
                        {
                            listSorted.Insert(pos + 1, area);
                            pending.Remove(area);
                            placedCount++;
                        }
                    }
                }
            }
            return listSorted;
        }

        private async Task NavigateToMapItem(int sceneId)
        {
            if (Mediator is not null)
            {
                await Mediator.NavigateToSceneAsync(sceneId, string.Empty);
            }
        }

        public string Filter
        {
            get => _filter;
            set
            {
                if (_filter != value)
                {
                    SetProperty(ref _filter, value);
                    OnPropertyChanged(nameof(Areas));
                }
            }
        }
    }
}
