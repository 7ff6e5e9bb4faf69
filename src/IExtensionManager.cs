/*
 * Holds the loaded plugin modules as a read-only collection. It loads, initializes, refreshes and
 * terminates them asynchronously, and initialization hands every module the shared policy, version
 * repository, dialog service and notification proxy.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Notifications;
using Ixdalin.MapView.Core.Policies;

namespace Ixdalin.MapView.Core.Desktop;

public interface IExtensionManager
{
    IReadOnlyCollection<IMapViewerModule> Modules { get; }
    Task LoadModulesAsync();
    Task InitializeModulesAsync(IMapViewPolicy policy, IVersionRepository versionRepository, IDialogService dialogService, INotificationProxy notificationProxy);
    Task RefreshModulesAsync();
    Task TerminateModulesAsync();
}
