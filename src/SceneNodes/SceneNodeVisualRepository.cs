/*
 * Caches scene node visuals by module and node id, fetching misses from the extension manager and
 * merging the change notifications it pushes into the cached instances. Cached objects are updated
 * in place, so anything holding a visual from GetAsync sees later changes through property
 * notifications rather than getting a new object. One semaphore serializes every read and write of
 * the dictionary. InitializeAsync runs TerminateAsync first, so initializing again drops the prior
 * subscription and cache before subscribing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Serilog;

using Ixdalin.MapView.Core.Desktop.Extensions;

namespace Ixdalin.MapView.Core.Desktop.SceneNodes
{
    public class SceneNodeVisualRepository : ISceneNodeVisualRepository, IModuleService
    {
        #region private members

        static readonly ILogger _logger = Log.ForContext<SceneNodeVisualRepository>();

        readonly IExtensionManager _extensionManager;
        readonly IWpfContext _wpfContext;
        readonly Dictionary<string, SceneNodeVisual> _sceneNodeVisuals;
        /// <summary>
        /// Held across awaits, which a lock statement cannot do; it is not reentrant, so code
        /// holding it must not call anything that waits on it again.
        /// </summary>
        readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        IAsyncDisposable _changeSubscription;
        #endregion

        #region constructor

        public SceneNodeVisualRepository(IExtensionManager extensionManager, IWpfContext wpfContext)
        {
            _extensionManager = extensionManager ?? throw new ArgumentNullException(nameof(extensionManager));
            _wpfContext = wpfContext ?? throw new ArgumentNullException(nameof(wpfContext));
            _sceneNodeVisuals = new Dictionary<string, SceneNodeVisual>();
        }
        #endregion

        #region IModuleService interface

        public async Task InitializeAsync()
        {
            _logger.Verbose("Initializing scene node visual repository...");

            // Disposes any previous subscription and clears cached visuals so a second call does
            // not leave two subscriptions feeding OnChange.
            await TerminateAsync();

            _changeSubscription = await _extensionManager.SubscribeAsync(OnChange);
        }

        public async Task TerminateAsync()
        {
            if (_changeSubscription != null)
            {
                _logger.Verbose("Terminating scene node visual repository...");

                await _changeSubscription.DisposeAsync();
            }

            await _lock.WaitAsync();
            try
            {
                _sceneNodeVisuals.Clear();
            }
            finally
            {
                _lock.Release();
            }
        }
        #endregion

        #region ISceneNodeVisualRepository interface

        public async Task<SceneNodeVisual> GetAsync(SceneNode sceneNode)
        {
            await _lock.WaitAsync();
            try
            {
                // Must match the key built in OnChange from ModuleId and SceneNodeId; module "M1"
                // with node "7" gives "M1-7".
                string sceneNodeKey = sceneNode.ModuleId + "-" + sceneNode.Id;

                if (!_sceneNodeVisuals.TryGetValue(sceneNodeKey, out SceneNodeVisual sceneNodeVisual))
                {
                    // Runs while the lock is held, so concurrent lookups wait; a null result is
                    // not cached, so the next call asks again.
                    sceneNodeVisual = await _extensionManager.GetSceneNodeVisualAsync(sceneNode);

                    if (sceneNodeVisual != null)
                    {
                        _sceneNodeVisuals.Add(sceneNodeKey, sceneNodeVisual);
                    }
                }

                return sceneNodeVisual;
            }
            finally
            {
                _lock.Release();
            }
        }
        #endregion

        #region extensions

        private async Task OnChange(SceneNodeVisual sceneNodeVisual)
        {
            SceneNodeVisual existingVisual;

            await _lock.WaitAsync();
            try
            {
                string sceneNodeKey = sceneNodeVisual.ModuleId + "-" + sceneNodeVisual.SceneNodeId;
                if (!_sceneNodeVisuals.TryGetValue(sceneNodeKey, out existingVisual))
                {
                    _sceneNodeVisuals.Add(sceneNodeKey, sceneNodeVisual);
                    return;
                }
            }
            finally
            {
                _lock.Release();
            }

            // The lock is released before this call because UpdateVisual takes the same
            // non-reentrant semaphore; awaiting it while still holding the lock would never
            // complete.
            await _wpfContext.InvokeAsync(() => UpdateVisual(existingVisual, sceneNodeVisual));
        }

        private async Task UpdateVisual(SceneNodeVisual oldVisual, SceneNodeVisual newVisual)
        {
            _logger.Verbose($"Merging: {oldVisual} >>> {newVisual}");

            await _lock.WaitAsync();
            try
            {
                // Update the existing scene node with the latest icon and overlays
                oldVisual.IconSet = newVisual.IconSet;

                // Assigning a fresh collection through the Overlays setter raises notifications
                // for Overlays, IconSet and IconSetOverride, and keeps the two visuals from
                // sharing one collection.
                var overlayCollection = new System.Collections.ObjectModel.ObservableCollection<SceneNodeOverlay>();
                foreach (SceneNodeOverlay overlay in newVisual.Overlays)
                {
                    overlayCollection.Add(overlay);
                }
                oldVisual.Overlays = overlayCollection;

                // Update the existing scene node with the color and tooltip
                oldVisual.BackgroundColor = newVisual.BackgroundColor;
                oldVisual.Tooltip = newVisual.Tooltip;

                // Update the existing scene node states
                foreach (var state in newVisual.States)
                {
                    // Keys from the new visual overwrite existing ones; states the new visual
                    // lacks keep their old values.
                    oldVisual.UpdateState(state.Key, state.Value);
                }
            }
            finally
            {
                _lock.Release();
            }
        }
        #endregion
    }
}
