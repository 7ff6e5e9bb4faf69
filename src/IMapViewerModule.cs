/*
 * A plugin contract: each module has an id, a display name and its own options. It supplies
 * providers for scene nodes, their visuals, view models, commands, events, and access and
 * intrusion areas. The host calls InitializeAsync only after the Data Service connection exists,
 * passing the options provider, policy, version repository, session provider, dialog service and
 * notification proxy. InitializeAsync reports success as a boolean. RefreshAsync re-checks the
 * connection. TerminateAsync runs while the connection is still valid, so a module can still use
 * the Data Service while shutting down.
 */
using Ixdalin.MapView.Core.Areas;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Events;
using Ixdalin.MapView.Core.Policies;
using Ixdalin.MapView.Core.SceneNodes;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Notifications;

namespace Ixdalin.MapView.Core.Desktop;

/// <summary>
/// Defines a plugin for the Ixdalin.MapView
/// </summary>
public interface IMapViewerModule
{
    /// <summary>
    /// The unique identifier of the module
    /// </summary>
    Guid ModuleId { get; }

    /// <summary>
    /// Display name of the module
    /// </summary>
    string ModuleName { get; }

    /// <summary>
    /// Overrides the default configuration having the module specific options
    /// </summary>
    IEnumerable<OptionDefinition> ModuleOptions { get; }

    /// <summary>
    /// An <see cref="IMapActionProvider"/> having the <see cref="IMapAction"/>s specifically targeting <see cref="ISceneNode"/>s 
    /// </summary>
    ISceneNodeProvider SceneNodeProvider { get; }

    /// <summary>
    /// Provider for <see cref="SceneNodeVisual"/>s
    /// </summary>
    ISceneNodeVisualProvider SceneNodeVisualProvider { get; }

    /// <summary>
    /// Factory for creating <see cref="ISceneNodeViewModel"/>s
    /// </summary>
    IModuleViewModelFactory SceneNodeViewModelFactory { get; }

    /// <summary>
    /// Provider for be called in context of <see cref="IMapAction"/>
    /// </summary>
    ICommandProvider CommandProvider { get; }

    ICommandBroker CommandBroker { get; }

    /// <summary>
    /// Provider for plugins to get access to the current state of event
    /// </summary>
    IEventsProvider EventsProvider { get; }

    /// <summary>
    /// These are separate providers for the access areas and the intrusion areas, one for each
    /// domain.
    /// </summary>
    IAccessAreasProvider AccessAreasProvider { get; }
    IIntrusionAreasProvider IntrusionAreasProvider { get; }
    
    /// <summary>
    /// Method for initializing the module.
    /// A valid connection to the Data Service is established already
    /// </summary>
    Task<bool> InitializeAsync(IModuleOptionsProvider optionsProvider, IMapViewPolicy policy, IVersionRepository versionRepository,
        ISessionProvider sessionProvider, IDialogService dialogService, INotificationProxy notificationProxy);

    /// <summary>
    /// Method for double checking the connection to the Data Service, and react.
    /// </summary>
    Task RefreshAsync();

    /// <summary>
    /// Method for terminating the module.
    /// </summary>
    /// <remarks>Connection to the Data Service is still valid at this point.</remarks>
    Task TerminateAsync();
}
