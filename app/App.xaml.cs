/*
 * The start of the map viewer: configures Serilog, creates the library's real classes in the order
 * they need each other, and shows the logon screen. After logon and the preload tasks the window
 * switches to the editor; logging off terminates every part and returns to the logon screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using DataService.Channels;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Authorization.Policies;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.Mediator;
using Ixdalin.MapView.Core.Desktop.Policies;
using Texts = Ixdalin.MapView.Core.Desktop.Properties.Resources;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.Desktop.Views;
using Ixdalin.MapView.Core.Policies;
using MaterialDesignThemes.Wpf;
using Serilog;

namespace Ixdalin.MapView.App
{
    public partial class App : Application
    {
        private MainWindow _window;
        private LogonView _logonView;
        private EditorView _editorView;
        private MapViewPolicy _policy;
        private SceneNodeVisualRepository _repository;
        private SceneListViewModel _sceneList;
        private SceneNodesViewModel _sceneNodes;
        private AlarmListViewModel _alarms;
        private AccessAreaListViewModel _accessAreas;
        private IntrusionAreaListViewModel _intrusionAreas;
        private AccessEventsListViewModel _accessEvents;
        private EditorViewModel _editor;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // Debug and higher go to daily rolling files in an Ixdalin.MapView folder under the
            // temp path; Serilog inserts the date before the extension, so each day gets its own
            // mapview- file.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(Path.Combine(Path.GetTempPath(), "Ixdalin.MapView", "mapview-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();

            // One WpfContext is shared by the repository and the view models, and it is handed to
            // MessageBoxes here, before any of them is created.
            var wpf = new WpfContext();
            MessageBoxes.WpfContext = wpf;

            var authorizationPolicies = new List<IAuthorizationPolicy>
            {
                new AlarmsAuthorizationPolicy(),
                new CanHandleAlarmsAuthorizationPolicy(),
                new CanChangeMapsAuthorizationPolicy(),
                new CanViewMapsAuthorizationPolicy(),
                new ConfigAlarmAuthorizationPolicy(),
                new DivisionsAuthorizationPolicy(),
                new OnlineSwipeAuthorizationPolicy(),
                new ViewAlarmsChangeLogAuthorizationPolicy()
            };
            // The policy reports failures from any thread; the forced logoff touches the window, so it runs on the UI thread.
            var exceptionPolicy = new MapViewExceptionPolicy(() => Dispatcher.InvokeAsync(LogoffAsync).Task.Unwrap());
            // The same policy object goes to the factory, to most view models, to logon and to
            // module initialization, so they all use one set of authorization rules and one
            // exception policy.
            _policy = new MapViewPolicy(exceptionPolicy, authorizationPolicies);

            var snackbarQueue = new SnackbarMessageQueue();
            var snackbar = new SnackbarClient(snackbarQueue);

            var extensions = ExtensionManager.Instance;
            // The repository and factory are built before the view models because the scene list,
            // scene nodes, map and event configuration take them in their constructors.
            _repository = new SceneNodeVisualRepository(extensions, wpf);
            var factory = new SceneNodeViewModelFactory(extensions, _policy, _repository);

            // The notification channels identify this client by the session's access token.
            var notificationProxy = new NotificationProxy(() => Session.Current?.GetAccessTokenAsync() ?? Task.FromResult<string>(null));
            var loginClient = new AmsLoginClient();

            // Construction follows dependencies: the scene list before the map, the event
            // configuration before the access events list, and the editor last since it takes
            // seven of them.
            _sceneList = new SceneListViewModel(_policy, factory, notificationProxy.Map, wpf);
            _sceneNodes = new SceneNodesViewModel(_policy, _repository);
            var map = new MapViewModel(_sceneList, _policy, factory, snackbarQueue);
            _alarms = new AlarmListViewModel(wpf, snackbar, notificationProxy.Alarms, _policy);
            _accessAreas = new AccessAreaListViewModel();
            _intrusionAreas = new IntrusionAreaListViewModel(_policy);
            var eventConfig = new AccessEventsDeviceConfigViewModel(_repository);
            _accessEvents = new AccessEventsListViewModel(eventConfig, wpf, snackbar, notificationProxy.AccessEvents, _policy);
            _editor = new EditorViewModel(_sceneList, _sceneNodes, map, _alarms, _accessAreas, _intrusionAreas, _accessEvents);

            // The mediator needs the editor and three lists in its constructor, so it cannot be
            // passed to them; it is set through their Mediator properties afterwards, and it is in
            // place before logon runs any InitializeAsync.
            var mediator = new MapViewMediator(_editor, _sceneList, _sceneNodes, _intrusionAreas);
            _sceneList.Mediator = mediator;
            _sceneNodes.Mediator = mediator;
            map.Mediator = mediator;
            _alarms.Mediator = mediator;
            _accessAreas.Mediator = mediator;
            _intrusionAreas.Mediator = mediator;
            _accessEvents.Mediator = mediator;

            // Each task shows the same logon text. Module loading is listed before module
            // initialization, and the repository before the view models that were given it. Alarms
            // are absent: they start in OnLogonCompletedAsync.
            var preloadTasks = new List<IPreloadTask>
            {
                new PreloadTask(extensions.LoadModulesAsync, Texts.LogonDoLogonText),
                new PreloadTask(() => extensions.InitializeModulesAsync(_policy, VersionManager.Instance, new DialogService(), notificationProxy), Texts.LogonDoLogonText),
                new PreloadTask(_repository.InitializeAsync, Texts.LogonDoLogonText),
                new PreloadTask(_sceneList.InitializeAsync, Texts.LogonDoLogonText),
                new PreloadTask(_sceneNodes.ReloadAsync, Texts.LogonDoLogonText),
                new PreloadTask(_intrusionAreas.InitializeAsync, Texts.LogonDoLogonText),
                new PreloadTask(_accessAreas.InitializeAsync, Texts.LogonDoLogonText),
                new PreloadTask(_accessEvents.InitializeAsync, Texts.LogonDoLogonText),
                new PreloadTask(_editor.InitializeAsync, Texts.LogonDoLogonText)
            };

            // The logon view model gets the preload tasks and OnLogonCompletedAsync as its
            // completion callback.
            var logon = new LogonViewModel(preloadTasks, OnLogonCompletedAsync, _policy, loginClient, DefaultOptionsProvider.Instance);
            _logonView = new LogonView { DataContext = logon };
            // The manual logoff button and the forced logoff of the exception policy both run
            // LogoffAsync.
            _editorView = new EditorView { DataContext = _editor, LogoffCommand = new RelayAsyncCommand(LogoffAsync) };

            _window = new MainWindow();
            // The window opens on the logon view, which is kept in a field so a logoff can show
            // the same instance again.
            _window.MainContent.Content = _logonView;
            MainWindow = _window;
            _window.Show();
        }

        private async Task OnLogonCompletedAsync()
        {
            _policy.Reset();
            // The editor is already visible when the alarms start, so the unhandled-alarms dialog
            // opens over it.
            _window.MainContent.Content = _editorView;
            // Run here rather than as a preload task: it may open the unhandled-alarms dialog.
            await _alarms.InitializeAsync();
        }

        /// <summary>
        /// The logoff sequence; also the forced logoff of the exception policy after a backend outage.
        /// </summary>
        private async Task LogoffAsync()
        {
            var session = Session.Current;
            // With no session, or when a BeforeLogoffEvent handler vetoes (even on a forced
            // logoff), nothing is terminated and the current view stays.
            if (session == null || !await session.CanLogoffAsync())
            {
                return;
            }

            // Edit mode is left, both on the editor and globally, before anything is torn down.
            _editor.InEditMode = false;
            EditModeManager.EditMode = EditMode.NoEdit;

            // The view models and the repository are terminated while the session is still logged
            // on. Modules are terminated after them, and the session's logoff and Session.End come
            // last.
            await _accessEvents.TerminateAsync();
            await _alarms.TerminateAsync();
            await _intrusionAreas.TerminateAsync();
            await _accessAreas.TerminateAsync();
            await _sceneList.TerminateAsync();
            await _repository.TerminateAsync();
            await ExtensionManager.Instance.TerminateModulesAsync();
            await session.LogoffAsync();
            Session.End();

            // The logon view and its view model are reused, with the same preload tasks, for the
            // next logon.
            _window.MainContent.Content = _logonView;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Ends any session still open when the program closes without a logoff, then flushes
            // the log file.
            Session.End();
            Log.CloseAndFlush();
            base.OnExit(e);
        }
    }
}
