/*
 * Finds module types in a fixed list of extension assemblies, creates them, and then takes them
 * through initialization, refresh and termination in list order. All lifecycle methods share one
 * module list, so LoadModulesAsync must run before the others have anything to act on, and
 * TerminateModulesAsync empties the list again. The options and session providers given at
 * construction are handed to every module during initialization. ThrowOnModuleLoadFailure decides
 * whether load failures propagate or are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ixdalin.MapView.Core;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Serilog;
using Ixdalin.MapView.Core.Policies;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Notifications;

namespace Ixdalin.MapView.Core.Desktop.Extensions
{
    public class ExtensionManager : IExtensionManager
    {
        private static readonly Serilog.ILogger _logger = Log.ForContext<ExtensionManager>();

        //Default InstanceIs defined here, to make sure other than desktop using is not disturbed.
        public static IExtensionManager Instance { get; set; } = new ExtensionManager(ExtensionManagerOptions.Default,
            DefaultOptionsProvider.Instance, new DefaultSessionProvider());


        public IReadOnlyCollection<IMapViewerModule> Modules => _modules;

        private readonly ExtensionManagerOptions _extensionManagerOptions;
        private readonly IModuleOptionsProvider _optionsProvider;
        private readonly ISessionProvider _sessionProvider;
        private readonly List<IMapViewerModule> _modules;

        /// <summary>
        /// The constructor is private, so instances come only from the static Instance initializer;
        /// the property setter can swap in another implementation.
        /// </summary>
        private ExtensionManager(ExtensionManagerOptions extensionManagerOptions, IModuleOptionsProvider optionsProvider, ISessionProvider sessionProvider)
        {
            _extensionManagerOptions = extensionManagerOptions;
            _optionsProvider = optionsProvider;
            _sessionProvider = sessionProvider;
            _modules = new List<IMapViewerModule>();
        }

        public Task LoadModulesAsync()
        {
            // Clearing first means a repeated load replaces the module list rather than appending
            // to it.
            _modules.Clear();

            // Only the first scan directory is used, and each file name below is joined to it with
            // a backslash.
            string directory = _extensionManagerOptions.ScanDirectories.FirstOrDefault();
            try
            {
                List<string> extensionsFiles = new List<string>()
                {
                    "Ixdalin.MapViewer.Access.dll",
                    "Ixdalin.MapViewer.Intrusion.dll",
                };
                foreach (var item in extensionsFiles)
                {
                    var assemblyName = AssemblyName.GetAssemblyName(directory + "\\" + item);
                    _logger.Verbose($"Searching assembly '{assemblyName}' for implementations of IMapViewerModule...");
                    Type moduleInterface = typeof(IMapViewerModule);
                    // Picks every type in the assembly that is assignable to IMapViewerModule,
                    // apart from the interface itself.
                    List<Type> exportedTypes = Assembly.Load(assemblyName).GetTypes().Where(t => t != moduleInterface && moduleInterface.IsAssignableFrom(t)).ToList();
                    foreach (Type type in exportedTypes)
                    {
                        _logger.Verbose($"Creating instance of '{type}'...");
                        try
                        {
                            // Each module type needs a constructor that accepts the logger; a
                            // missing or failing constructor throws into the catch below.
                            IMapViewerModule moduleInstance = Activator.CreateInstance(type, _logger) as IMapViewerModule;
                            if (moduleInstance == null)
                                continue;
                            _modules.Add(moduleInstance);

                        }
                        catch (Exception ex)
                        {
                            _logger.Error(ex, $"Creating instance of '{type}' failed");

                            // When rethrown, the exception also reaches the outer handler, which
                            // logs it a second time and rethrows it.
                            if (_extensionManagerOptions.ThrowOnModuleLoadFailure)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This handler wraps the whole file loop, so a failure on one assembly skips any
                // files after it, while modules already added stay in the list.
                _logger.Error(ex, $"Loading extension modules from '{directory}' failed");

                if (_extensionManagerOptions.ThrowOnModuleLoadFailure)
                {
                    throw;
                }
            }

            return Task.CompletedTask;
        }

        public async Task InitializeModulesAsync(IMapViewPolicy policy, IVersionRepository versionRepository, IDialogService dialogService, INotificationProxy notificationProxy)
        {
            foreach (IMapViewerModule module in _modules)
            {
                _logger.Verbose($"Initializing module: {module.ModuleName}...");
                // Modules are initialized one at a time; the first one that reports false stops
                // the loop with an exception, and later modules stay uninitialized.
                bool initialized = await module.InitializeAsync(_optionsProvider, policy, versionRepository, _sessionProvider, dialogService, notificationProxy);
                if (!initialized)
                    throw new Exception($"{module.ModuleName} failed to initialize.");
                _logger.Verbose($"Module '{module.ModuleName}' initialized successfully.");
            }
        }

        public async Task RefreshModulesAsync()
        {
            foreach (var module in _modules)
            {
                _logger.Verbose($"Refreshing module: {module.ModuleName}...");
                // There is no handler here, so an exception from any module ends the refresh and
                // reaches the caller.
                await module.RefreshAsync();
                _logger.Verbose($"Module '{module.ModuleName}' refreshed successfully.");
            }
        }

        public async Task TerminateModulesAsync()
        {
            foreach (IMapViewerModule module in _modules)
            {
                _logger.Verbose($"Terminating module: {module.ModuleName}...");

                try
                {
                    // Failures are logged as warnings and swallowed, so every module still gets
                    // its termination call.
                    await module.TerminateAsync();
                }
                catch (Exception ex)
                {
                    _logger.Warning(ex, $"Error when terminating module {module.ModuleName}");
                }
            }

            // The list is emptied even if some terminations failed; LoadModulesAsync must run
            // again before any modules exist.
            _modules.Clear();
        }
    }
}
