using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.Models;
using Ixdalin.MapView.Core.Policies;
using System.Threading.Tasks;
using System.Collections.Generic;
using Ixdalin.MapView.Core.Desktop.Common;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public class DeviceMapItemViewModel : MapItemViewModel
    {
        public DeviceMapItemViewModel(ISceneNodeVisualRepository repository, IMapViewPolicy policy, MapRenderContext renderContext, MapElement mapElement)
            : base(repository, policy, renderContext, mapElement)
        {
        }

        public override async Task UpdateContextMenu()
        {
            // Add empty context menu, to dont loose in 50ms delay
            MenuItems = new List<MenuItem>();

            // Delay actions to prevent stuttering whilst navigating through devices
            // It causes to delay serverside commands before availability check via IsCommandAvailable
            // Is okay, because user has to push a context menu item by mouse in addition
            await Task.Delay(50);

            await base.UpdateContextMenu();
            var menuItems = new List<MenuItem>();

            // Add free command menu entries
            string previousGroup = "initial";
            foreach (var commandDescriptor in MapElement.Commands)
            {
                if (previousGroup != "initial" && commandDescriptor.Group != previousGroup)
                {
                    // set empty entry to separate groups
                    menuItems.Add(null);
                }
                var menuItem = new MenuItem(commandDescriptor.Name, commandDescriptor.CanExecute, $"{commandDescriptor.Description} {commandDescriptor.ReasonText}")
                {
                    Command = new RelayAsyncCommand(() => ExecuteCommand(MapElement, commandDescriptor), () => true)
                };
                menuItems.Add(menuItem);
                previousGroup = commandDescriptor.Group;
            }

            // Add empty entry to separate free commands from special commands
            if (menuItems.Count > 0)
            {
                menuItems.Add(null);
            }

            var navigateTo = new MenuItem(Resources.ContextMenu_NavigateToDevice, true)
            {
                Command = new RelayAsyncCommand(NavigateToDevice)
            };
            menuItems.Add(navigateTo);

            MenuItems = menuItems;
        }

        private Task NavigateToDevice()
        {
            return SceneListViewModel.Instance.Mediator.SelectSceneNodeInHierarchyAsync(MapElement.Id);
        }
    }
}
