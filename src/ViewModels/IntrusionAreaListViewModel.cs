/*
 * Keeps an observable, filterable list of intrusion-area view models that it loads from every
 * module's intrusion-area provider, and keeps each area's arming state and default command current
 * as provider callbacks arrive. One module, found by a fixed GUID, supplies the commands for every
 * area, whichever provider the area came from. The list, that module and the combined provider
 * subscription are shared by loading, context-menu building, command execution and the change
 * callbacks. Mediator must be assigned before InitializeAsync or SelectedArea is used, because
 * both dereference it directly. Selection, filtering and the busy flags together decide which
 * areas a command or a menu applies to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Ixdalin.MapView.Core.Areas;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Mediator;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.Views;
using Ixdalin.MapView.Core.Policies;
using Serilog;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class IntrusionAreaListViewModel : BindableBase, ISearchControlTarget
    {
        private static readonly ILogger _logger = Log.ForContext<IntrusionAreaListViewModel>();
        private readonly WpfContext _wpfContext;
        private readonly IMapViewPolicy _policy;
        /// <summary>
        /// Set by InitializeAsync and null until that lookup succeeds; its CommandProvider answers
        /// command queries for all areas in the list.
        /// </summary>
        private IMapViewerModule _intrusionModule;
        private readonly ObservableCollection<IntrusionAreaViewModel> _listAreas;
        private IntrusionAreaViewModel _selectedArea;
        private IEnumerable<MenuItem> _contextMenuItems;
        /// <summary>
        /// Holds the provider subscriptions nested into one composite, so that TerminateAsync
        /// releases them through this single field.
        /// </summary>
        private IAsyncDisposable _subscription;
        private string _filter;
        private bool _isBusy;
        private bool _isListVisible = true;

        /// <summary>
        /// Reassigned by every constructor call, so it refers to the most recently constructed
        /// list.
        /// </summary>
        public static IntrusionAreaListViewModel Instance { get; private set; }
        public CollectionViewSource AreasViewSource { get; private set; }

        public IntrusionAreaViewModel SelectedArea
        {
            get => _selectedArea;
            set
            {
                // The setter raises no change notification; a non-null area is highlighted on the
                // current map through Mediator.
                _selectedArea = value;
                if (_selectedArea != null)
                {
                    Mediator.HighlightSceneNodeOnCurrentMap(_selectedArea.Id);
                }
            }
        }

        public IMapViewMediator Mediator { get; set; }
        public IEnumerable<MenuItem> MenuItems
        {
            get => _contextMenuItems;
            private set => SetProperty(ref _contextMenuItems, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public bool IsListVisible
        {
            get => _isListVisible;
            set => SetProperty(ref _isListVisible, value);
        }

        public ICommand ExecuteAreaCommand { get; }

        public IntrusionAreaListViewModel(IMapViewPolicy policy)
        {
            _policy = policy ?? throw new ArgumentNullException(nameof(policy));

            Instance = this;

            _listAreas = new ObservableCollection<IntrusionAreaViewModel>();

            AreasViewSource = new CollectionViewSource { Source = _listAreas };
            // Attaching the filter here lets a later View.Refresh in the Filter setter re-run
            // AreasViewSource_Filter over every area.
            AreasViewSource.Filter += AreasViewSource_Filter;

            _wpfContext = new WpfContext();

            // The command parameter reaches OnExecuteAreaCommand as-is, and that method resolves
            // it to a CommandDescriptor.
            ExecuteAreaCommand = new RelayAsyncCommand(OnExecuteAreaCommand);
        }

        public async Task InitializeAsync()
        {
            try
            {
                // The finally block clears IsBusy on every exit, including the early return when
                // the module is missing.
                IsBusy = true;
                // When no module has this id, the method returns before clearing the list or
                // dropping subscriptions, so earlier content stays shown.
                _intrusionModule = ExtensionManager.Instance.Modules.FirstOrDefault(x => x.ModuleId == new Guid("6373F1C2-6515-43DA-BA98-98F19490418C"));
                if (_intrusionModule == null)
                {
                    _logger.Warning("Could not get intrusion module");
                    return;
                }

                // Dropping the old subscriptions first means a reload does not receive each change
                // callback twice.
                await TerminateAsync();

                _listAreas.Clear();

                foreach (var provider in ExtensionManager.Instance.Modules
                    .Select(x => x.IntrusionAreasProvider)
                    .Where(x => x != null))
                {
                    // The subscription is made before the areas are read, so a change that arrives
                    // before its area is added finds no entry and is only logged as a warning.
                    _subscription = new CompositeAsyncDisposable(new[] { _subscription, await provider.SubscribeAsync(OnArmingStateChanged, OnIsReadyToArmChanged) }, false);

                    // Sorting happens per provider, so the list is ordered by provider first, then
                    // by panel name, then by area name.
                    var areas = from a in await provider.GetAllAsync()
                                orderby a.PanelName, a.AreaName
                                select a;

                    foreach (var area in areas)
                    {
                        var commands = (await _intrusionModule.CommandProvider.GetCommandsByDeviceId(area.Id)).ToList();

                        // The default command is computed once here and then recomputed only by
                        // the two change callbacks.
                        CommandDescriptor defaultCommand = GetDefaultCommandByState(commands, area.ArmingState, area.IsReadyToArm);

                        var alarmProcessingInfo = Mediator.AlarmProcessingContext.GetProcessingInfo(area.Id);

                        _listAreas.Add(new IntrusionAreaViewModel(area.Id, area.PanelId, area.PanelName, area.AreaNumber, area.AreaName,
                            area.ArmingState, area.IsReadyToArm, defaultCommand,
                            alarmProcessingInfo?.State ?? AlarmProcessingState.None, alarmProcessingInfo?.AlarmTitle ?? string.Empty));
                    }
                }

                // Queued onto the UI thread without waiting, so the "Areas" notification can
                // arrive after this method has returned.
                _wpfContext.BeginInvoke(() => { OnPropertyChanged("Areas"); });
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Runs synchronously. An unknown id returns false and leaves the current selection
        /// unchanged; otherwise exactly one area ends up selected.
        /// </summary>
        internal Task<bool> SelectAreaByAreaId(string areaId)
        {
            var area = _listAreas.FirstOrDefault(a => a.Id == areaId);
            if (area == null)
            {
                return Task.FromResult(false);
            }
            foreach (var areaViewModel in _listAreas)
            {
                areaViewModel.IsSelected = false;
            }
            area.IsSelected = true;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Disarmed, partial, unknown and test states map to the all-on-instant arm command, and
        /// fully armed states map to disarm. For example, PART_ON_DELAY yields the arm command only
        /// if that command is present with CanExecute true; otherwise, and for any unlisted state,
        /// the result is null.
        /// </summary>
        private CommandDescriptor GetDefaultCommandByState(List<CommandDescriptor> commands, AreaArmingStates armingState, bool isReadyToArm)
        {
            switch (armingState)
            {
                case AreaArmingStates.ALL_OFF:
                case AreaArmingStates.OUTDOOR_ON:
                case AreaArmingStates.UNKNOWN:
                case AreaArmingStates.IN_WALKTEST:
                case AreaArmingStates.INCONSISTENT_ARMING_STATE:
                case AreaArmingStates.RESTRICTED_BUT_UNSET:
                case AreaArmingStates.PARTIALIZED:
                case AreaArmingStates.PART_ON_DELAY:
                    return commands.FirstOrDefault(c => c.CanExecute && c.Id == CommandTypeConstants.CommandTypeId_AllOnInstant);
                case AreaArmingStates.ALL_ON_INSTANT:
                case AreaArmingStates.ALL_ON_DELAY:
                    return commands.FirstOrDefault(c => c.CanExecute && c.Id == CommandTypeConstants.CommandTypeId_DisarmArea);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Clearing the field after disposal makes a second call a no-op.
        /// </summary>
        public async Task TerminateAsync()
        {
            if (_subscription != null)
            {
                await _subscription.DisposeAsync();
                _subscription = null;
            }
        }

        public Task ReloadAsync()
        {
            return InitializeAsync();
        }

        internal async Task UpdateContextMenu()
        {
            // Clearing first empties the bound menu while the new one is built; it stays null when
            // nothing is selected or the module is missing.
            MenuItems = null;

            var selectedAreas = _listAreas
                .Where(a => a.IsSelected && !a.IsBusy)
                .ToArray();
            if (!selectedAreas.Any() || _intrusionModule == null)
            {
                return;
            }

            var listItems = new List<MenuItem>();

            try
            {
                IsBusy = true;

                foreach (var area in selectedAreas)
                {
                    // Marking the areas busy excludes them from the selection queries in this
                    // method and in OnExecuteAreaCommand until the menu is finished.
                    area.IsBusy = true;
                }

                var firstArea = selectedAreas.First();
                var intersectCommands = (await _intrusionModule.CommandProvider.GetCommandsByDeviceId(firstArea.Id)).ToArray();

                foreach (var area in selectedAreas)
                {
                    if (area.Id != firstArea.Id)
                    {
                        var commands = (await _intrusionModule.CommandProvider.GetCommandsByDeviceId(area.Id)).ToArray();
                        // Only commands offered by every selected area survive, in the first
                        // area's order, with equality as CommandDescriptor defines it. For
                        // example, {A,B,C} and {A,C} give {A,C}.
                        intersectCommands = intersectCommands.Intersect(commands).ToArray();
                    }
                }

                // The sentinel suppresses a separator before the first item. A null entry is a
                // separator, added whenever the group changes; groups X,X,Y give item, item, null,
                // item.
                string previousCommandGroup = "initial";
                foreach (var commandDescriptor in intersectCommands)
                {
                    if (previousCommandGroup != "initial" && commandDescriptor.Group != previousCommandGroup)
                    {
                        listItems.Add(null);
                    }
                    var menuItemCmd = new MenuItem(commandDescriptor.Name, commandDescriptor.CanExecute, $"{commandDescriptor.Description} {commandDescriptor.ReasonText}")
                    {
                        Command = new RelayAsyncCommand(() => OnExecuteAreaCommand(commandDescriptor), () => true)
                    };
                    listItems.Add(menuItemCmd);
                    previousCommandGroup = commandDescriptor.Group;
                }

                if (selectedAreas.Length == 1)
                {
                    // Navigation entries are offered only for a single selection and are keyed to
                    // SelectedArea rather than to the area found by the selection query.
                    var scenes = (await Mediator.GetScenesBySceneNodeIdsAsync(new[] { SelectedArea.Id }).ConfigureAwait(false)).ToArray();

                    // adding separator only when commands were added
                    if (listItems.Count > 0)
                    {
                        listItems.Add(null);
                    }
                    var menuItemNavigateToDevice = new MenuItem(Resources.ContextMenu_NavigateToDevice, true, "")
                    {
                        Command = new RelayAsyncCommand(() => NavigateToMapItemAsync(SelectedArea.Id))
                    };
                    listItems.Add(menuItemNavigateToDevice);
                    var menuItemNavigateToScene = new MenuItem(Resources.ContextMenuDevice_NavigateToScene, true, "");
                    // One child per scene that contains the area; the submenu is added even when
                    // the query returns no scenes.
                    foreach (var scene in scenes)
                    {
                        var menuItem = new MenuItem(scene.Name, true, "")
                        {
                            Command = new RelayAsyncCommand(() => NavigateToSceneAsync(scene.Id, SelectedArea.Id))
                        };
                        menuItemNavigateToScene.Children.Add(menuItem);
                    }
                    listItems.Add(menuItemNavigateToScene);
                }
            }
            catch (Exception ex)
            {
                // A failure is passed to the policy, and whatever items were collected before it
                // are still published below.
                await _policy.HandleAsync(ex, Resources.MsgErrorNoProviderToExecuteCommand);
            }
            finally
            {
                IsBusy = false;
            }

            // This runs after the catch, so the areas are released on the handled-failure path as
            // well.
            foreach (var area in selectedAreas)
            {
                area.IsBusy = false;
            }

            MenuItems = listItems;
        }

        /// <summary>
        /// Areas without processing info are reset to no state, an empty tooltip and not focused.
        /// </summary>
        public void HandleAlarmProcessingContext(AlarmProcessingContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            foreach (var area in _listAreas)
            {
                var alarmProcessingInfo = context.GetProcessingInfo(area.Id);
                area.AlarmProcessingState = alarmProcessingInfo?.State ?? AlarmProcessingState.None;
                area.AlarmProcessingStateToolTip = alarmProcessingInfo?.AlarmTitle ?? string.Empty;
                area.IsFocused = alarmProcessingInfo?.IsFocused ?? false;
            }
        }

        /// <summary>
        /// The descriptor is resolved in this order: the argument as a descriptor (menu item), then
        /// the argument area's default command, then the first selected area's default command. The
        /// chosen command always applies to all selected, non-busy areas; for example,
        /// double-clicking one of three selected areas applies that area's default command to all
        /// three.
        /// </summary>
        private async Task OnExecuteAreaCommand(object arg)
        {
            var selectedAreas = _listAreas
                .Where(a => a.IsSelected && !a.IsBusy)
                .ToArray();
            if (!selectedAreas.Any())
            {
                return;
            }

            try
            {
                IsBusy = true;
                var commandDescriptor = arg as CommandDescriptor;
                if (commandDescriptor == null && arg is IntrusionAreaViewModel)
                {
                    commandDescriptor = ((IntrusionAreaViewModel)arg).DefaultCommand;
                }
                if (commandDescriptor == null)
                {
                    // in case of calling area arming command from context menu or double click
                    commandDescriptor = selectedAreas.First().DefaultCommand;
                }
                if (commandDescriptor == null)
                {
                    _logger.Error("No command to execute");
                    return;
                }

                // Both paths end in ExecuteBulkCommand; the single-area path first looks the area
                // up again by id.
                if (selectedAreas.Length == 1)
                {
                    var area = selectedAreas.First();
                    _logger.Debug($"Executing command {commandDescriptor.Name} on area {area.AreaName}");
                    await ExecuteCommand(_intrusionModule, area.Id, commandDescriptor);
                }
                else
                {
                    _logger.Debug($"Executing command {commandDescriptor.Name} on multiple areas");
                    await ExecuteBulkCommand(_intrusionModule, selectedAreas, commandDescriptor);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private Task OnArmingStateChanged(string areaId, AreaArmingStates newState)
        {
            // The callback is marshalled to the UI thread, and the returned task lets the provider
            // await the update.
            return _wpfContext.InvokeAsync(() => UpdateAreaArmingState(areaId, newState));
        }

        private Task OnIsReadyToArmChanged(string areaId, bool isReadyToArm)
        {
            return _wpfContext.InvokeAsync(() => UpdateAreaIsReadyToArm(areaId, isReadyToArm));
        }

        private async Task UpdateAreaArmingState(string areaId, AreaArmingStates newState)
        {
            _logger.Debug($"Updating arming state for area {areaId}, new value is '{newState}'");
            IntrusionAreaViewModel area = _listAreas.FirstOrDefault(x => x.Id == areaId);
            if (area != null)
            {
                // Commands are fetched again because their CanExecute flags can differ in the new
                // state; the state is stored before the default command is recomputed so the
                // lookup uses the new value.
                var commands = (await _intrusionModule.CommandProvider.GetCommandsByDeviceId(area.Id)).ToList();

                area.ArmingState = newState;
                area.DefaultCommand = GetDefaultCommandByState(commands, area.ArmingState, area.IsReadyToArm);
            }
            else
            {
                _logger.Warning("Area " + areaId + " not  found");
            }
        }

        private async Task UpdateAreaIsReadyToArm(string areaId, bool newValue)
        {
            _logger.Debug($"Updating IsReadyToArm for area {areaId}, new value is '{newValue}'");
            IntrusionAreaViewModel area = _listAreas.FirstOrDefault(x => x.Id == areaId);
            if (area != null)
            {
                // The flag is stored before the default command is recomputed, mirroring
                // UpdateAreaArmingState.
                var commands = (await _intrusionModule.CommandProvider.GetCommandsByDeviceId(area.Id)).ToList();

                area.IsReadyToArm = newValue;
                area.DefaultCommand = GetDefaultCommandByState(commands, area.ArmingState, area.IsReadyToArm);
            }
            else
            {
                _logger.Warning("Area " + areaId + " not found");
            }
        }

        private async Task ExecuteCommand(IMapViewerModule module, string elementId, CommandDescriptor commandDescriptor)
        {
            IntrusionAreaViewModel area = _listAreas.FirstOrDefault(x => x.Id == elementId);
            if (area == null)
            {
                _logger.Error("Could not find area with id " + elementId);
                return;
            }

            await ExecuteBulkCommand(module, new[] { area }, commandDescriptor);
        }

        /// <summary>
        /// The areas stay busy during execution and for 300 ms per area afterwards; for example, 4
        /// areas give a 1.2 s pause before they become selectable for commands again. Names of
        /// areas not ready to arm are passed to the helper alongside the ids.
        /// </summary>
        private async Task ExecuteBulkCommand(IMapViewerModule module, IEnumerable<IntrusionAreaViewModel> areas, CommandDescriptor commandDescriptor)
        {
            var numAreas = areas.Count();
            var areaIds = areas.Select(a => a.Id).ToArray();
            foreach (var area in areas)
            {
                area.IsBusy = true;
            }
            var notReadyToArmAreas = areas
                .Where(a => !a.IsReadyToArm)
                .Select(a => a.AreaName)
                .ToArray();
            // Resuming on the captured context lets the busy flags below be reset on the same
            // context that set them.
            await IntrusionHelper.ExecArmingCommandBulkAsync(_policy, module, commandDescriptor, areaIds, notReadyToArmAreas).ConfigureAwait(true);
            await Task.Delay(numAreas * 300);
            foreach (var area in areas)
            {
                area.IsBusy = false;
            }
        }

        private async Task NavigateToMapItemAsync(string mapItemId)
        {
            // Does nothing while no mediator is assigned.
            if (Mediator != null)
            {
                await Mediator.SelectSceneNodeInHierarchyAsync(mapItemId).ConfigureAwait(false);
            }
        }

        private async Task NavigateToSceneAsync(int sceneId, string mapItemId)
        {
            if (Mediator != null)
            {
                // Does nothing while no mediator is assigned.
                await Mediator.NavigateToSceneAsync(sceneId, mapItemId).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A blank filter accepts every area. Otherwise an area is kept when its area name, panel
        /// name or state text contains the filter, ignoring case; for example, "gar" keeps an area
        /// named "Garage".
        /// </summary>
        private void AreasViewSource_Filter(object sender, FilterEventArgs e)
        {
            bool accepted = true;

            var item = (IntrusionAreaViewModel)e.Item;
            if (!string.IsNullOrWhiteSpace(Filter))
            {
                accepted = (item.AreaName.ToLower().Contains(Filter.ToLower()) ||
                            item.PanelName.ToLower().Contains(Filter.ToLower()) ||
                            item.StateText.ToLower().Contains(Filter.ToLower()));
            }

            e.Accepted = accepted;
        }

        public string Filter
        {
            get => _filter;
            set
            {
                // Setting the same value again does nothing, so the view is not refreshed.
                if (_filter != value)
                {
                    SetProperty(ref _filter, value);

                    // do not show ten thousands of elements during filtering
                    IsBusy = true;
                    // The list is hidden before the synchronous refresh so that the filtered items
                    // are not drawn one by one.
                    IsListVisible = false;

                    AreasViewSource.View.Refresh();

                    _wpfContext.Invoke(async () =>
                    {
                        // After a 20 ms pause the list is shown again and the busy flag is
                        // cleared.
                        await Task.Delay(20).ConfigureAwait(true);

                        IsListVisible = true;
                        IsBusy = false;
                    });
                }
            }
        }
    }
}
