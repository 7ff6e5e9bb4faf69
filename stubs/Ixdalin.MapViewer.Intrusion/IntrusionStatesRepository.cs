/*
 * Stand-in for the intrusion module, which talks to intrusion panels: the real-time states of the
 * panel and its areas, read from the intrusion system in memory. A model carries the main state
 * (for an area its arming state) and a visual for each state that the data file gives a look,
 * which is how readiness to arm and an active bell show. Subscribers hear of every state a command
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.States;

namespace Ixdalin.MapViewer.Intrusion
{
    internal sealed class IntrusionStatesRepository : IStatesRepository
    {
        private readonly IntrusionSystem _system;
        private readonly Dictionary<StateDescriptor, StateVisualSpecification> _specifications;
        private readonly List<Func<StateModel, Task>> _callbacks = new List<Func<StateModel, Task>>();

        public IntrusionStatesRepository(IntrusionSystem system)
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
        /// Passes the current states of the panel or an area to every subscriber.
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
            var states = _system.GetStates(sourceId);
            if (states == null)
                return null;

            var visuals = states
                .Where(s => _specifications.ContainsKey(s.State.GetDescriptor()))
                .Select(s => new StateVisual(s.ChangedAt, _specifications[s.State.GetDescriptor()]))
                .ToArray();
            return new StateModel(states[0].State, visuals);
        }
    }
}
