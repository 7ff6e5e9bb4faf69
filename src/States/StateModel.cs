/*
 * Wraps a client State together with the visuals attached to it. The source and type ids are read
 * through from the current State, so assigning a new State changes them too.
 */
using System.Collections.Generic;
using System.Linq;
using Ixdalin.MapView.Core.Annotations;
using Ixdalin.MapView.Client.Models;

namespace Ixdalin.MapView.Core.Desktop.States
{
  public class StateModel
  {
    public StateModel(State state, StateVisual[] visuals = null)
    {
      State = state ?? throw new System.ArgumentNullException(nameof(state));
      // The array is copied into a new list, so later additions do not touch the caller's array; a
      // null array gives an empty list.
      StateVisuals = visuals == null ? new List<StateVisual>() : visuals.ToList();
    }

    public State State { get; set; }

    [NotNull]
    public string SourceId => State.SourceId;

    [NotNull]
    public string StateTypeId => State.TypeId;

    [NotNull]
    public List<StateVisual> StateVisuals { get; }
  }
}
