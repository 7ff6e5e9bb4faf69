/*
 * Extension methods that find a loaded module by the text form of its id and return one of its
 * parts, or that fetch and subscribe to scene node visuals across modules. Every method throws
 * ArgumentNullException for a null manager. Lookups for an unknown id return null rather than
 * throwing.
 */
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop.Extensions
{
    internal static class ExtensionManagerExtensions
    {
        internal static IMapViewerModule GetModule(this IExtensionManager extensionManager, string moduleId)
        {
            if (extensionManager == null)
                throw new ArgumentNullException(nameof(extensionManager));

            // Compares ModuleId.ToString() with the given string by ordinal equality, so the
            // caller must pass that exact text; the first match wins, and no match gives null.
            return extensionManager.Modules.FirstOrDefault(e => e.ModuleId.ToString() == moduleId);
        }

        internal static ICommandBroker GetCommandBroker(this IExtensionManager extensionManager, string moduleId)
        {
            if (extensionManager == null)
                throw new ArgumentNullException(nameof(extensionManager));

            IMapViewerModule module = extensionManager.GetModule(moduleId);

            if (module == null)
                return null;

            return module.CommandBroker;
        }

        internal static ISceneNodeVisualProvider GetVisualProvider(this IExtensionManager extensionManager, string moduleId)
        {
            if (extensionManager == null)
                throw new ArgumentNullException(nameof(extensionManager));

            IMapViewerModule module = extensionManager.GetModule(moduleId);

            if (module == null)
                return null;

            return module.SceneNodeVisualProvider;
        }

        internal static IModuleViewModelFactory GetViewModelFactory(this IExtensionManager extensionManager, string moduleId)
        {
            if (extensionManager == null)
                throw new ArgumentNullException(nameof(extensionManager));

            IMapViewerModule module = extensionManager.GetModule(moduleId);

            if (module == null)
                return null;

            return module.SceneNodeViewModelFactory;
        }

        internal static async Task<SceneNodeVisual> GetSceneNodeVisualAsync(this IExtensionManager extensionManager, Core.SceneNodes.ISceneNode sceneNode)
        {
            if (extensionManager == null)
                throw new ArgumentNullException(nameof(extensionManager));

            if (sceneNode == null)
                throw new ArgumentNullException(nameof(sceneNode));

            IMapViewerModule module = extensionManager.GetModule(sceneNode.ModuleId);

            // Null when no module matches the node's ModuleId or the matched module has no visual
            // provider, so callers must handle a missing visual.
            if (module?.SceneNodeVisualProvider == null)
                return null;

            return await module.SceneNodeVisualProvider.GetAsync(sceneNode);
        }

        internal static async Task<IAsyncDisposable> SubscribeAsync(this IExtensionManager extensionManager, Func<SceneNodeVisual, Task> onChange)
        {
            if (extensionManager == null)
                throw new ArgumentNullException(nameof(extensionManager));

            if (onChange == null)
                throw new ArgumentNullException(nameof(onChange));

            // Modules without a visual provider are skipped; the query is lazy and is evaluated
            // once, by the loop below.
            IEnumerable<ISceneNodeVisualProvider> providers = extensionManager
                .Modules
                .Where(e => e.SceneNodeVisualProvider != null)
                .Select(e => e.SceneNodeVisualProvider);

            var subs = new List<IAsyncDisposable>();
            foreach (var provider in providers)
            {
                // Subscriptions are made one provider at a time, each awaited before the next, and
                // all of them share the same callback.
                subs.Add(await provider.SubscribeAsync(onChange));
            }
            // The collected subscriptions go together into one CompositeAsyncDisposable, which the
            // caller receives as the single returned handle.
            return new CompositeAsyncDisposable(subs, false);
        }


    }
}
