/*
 * Stand-in for the access-control module, which talks to access devices: the real-time states of
 * its devices, read from the access system in memory, each with the visual its data file gives
 * that state. Subscribers hear of every state a command changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.States;

namespace Ixdalin.MapViewer.Access
{
    internal sealed class AccessStatesRepository : IStatesRepository
    {
        private readonly AccessSystem _system;
        private readonly Dictionary<StateDescriptor, StateVisualSpecification> _specifications;
        private readonly List<Func<StateModel, Task>> _callbacks = new List<Func<StateModel, Task>>();

        public AccessStatesRepository(AccessSystem system)
        {
            _system = system;
            _specifications = system.StateVisuals.ToDictionary(
                v => new StateDescriptor(v.TypeId, v.Value),
                v =>
                {
                    var color = (Color)ColorConverter.ConvertFromString(v.Color);
                    return new StateVisualSpecification(new StateDescriptor(v.TypeId, v.Value), PlaceholderIcons.Get(color),
                        v.Style, v.Anchor, null, v.Priority, color) { LocalizedName = v.Name };
                });
        }

        public Task<StateModel> GetAsync(string sourceId)
        {
            return Task.FromResult(CreateModel(sourceId));
        }

        public Task<IAsyncDisposable> SubscribeAsync(Func<StateModel, Task> stateCallback)
        {
            return Task.FromResult<IAsyncDisposable>(new Subscription<Func<StateModel, Task>>(_callbacks, stateCallback));
        }

        /// <summary>
        /// Passes the current state of a device to every subscriber.
        /// </summary>
        public async Task NotifyAsync(string sourceId)
        {
            foreach (var callback in Subscription<Func<StateModel, Task>>.Snapshot(_callbacks))
            {
                await callback(CreateModel(sourceId));
            }
        }

        /// <summary>
        /// Drops every subscription.
        /// </summary>
        public void Release()
        {
            lock (_callbacks)
            {
                _callbacks.Clear();
            }
        }

        private StateModel CreateModel(string sourceId)
        {
            var state = _system.GetState(sourceId);
            if (state == null)
                return null;

            var visuals = _specifications.TryGetValue(state.Value.State.GetDescriptor(), out StateVisualSpecification specification)
                ? new[] { new StateVisual(state.Value.ChangedAt, specification) }
                : null;
            return new StateModel(state.Value.State, visuals);
        }
    }
}
