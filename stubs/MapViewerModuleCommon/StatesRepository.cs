/*
 * Part of the plug-in module stand-ins (access-control and intrusion modules): the real-time states
 * of a module's sources, read from its system in memory. A model carries the main state and a visual
 * for each state that the data file gives a look. Subscribers hear of every state a command changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Ixdalin.MapView.Core.Desktop.States;

namespace Ixdalin.MapViewer.Common
{
    internal sealed class StatesRepository : IStatesRepository
    {
        private readonly ModuleSystem _system;
        private readonly Dictionary<StateDescriptor, StateVisualSpecification> _specifications;
        private readonly CallbackList<Func<StateModel, Task>> _callbacks = new CallbackList<Func<StateModel, Task>>();

        public StatesRepository(ModuleSystem system)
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
            return Task.FromResult(_callbacks.Add(stateCallback));
        }

        /// <summary>
        /// Passes the current states of each source to every subscriber.
        /// </summary>
        public async Task NotifyAsync(IEnumerable<string> sourceIds)
        {
            foreach (string sourceId in sourceIds)
            {
                await _callbacks.InvokeAsync(callback => callback(CreateModel(sourceId)));
            }
        }

        /// <summary>
        /// Drops every subscription.
        /// </summary>
        public void Release()
        {
            _callbacks.Clear();
        }

        private StateModel CreateModel(string sourceId)
        {
            var states = _system.GetStates(sourceId);
            if (states == null)
            {
                return null;
            }

            var visuals = states
                .Where(s => _specifications.ContainsKey(s.State.GetDescriptor()))
                .Select(s => new StateVisual(s.ChangedAt, _specifications[s.State.GetDescriptor()]))
                .ToArray();
            return new StateModel(states[0].State, visuals);
        }
    }
}
