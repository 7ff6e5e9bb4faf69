/*
 * Immutable pairing of a visual specification with the time that visual last changed.
 */
using System;
using Ixdalin.MapView.Core.Annotations;

namespace Ixdalin.MapView.Core.Desktop.States
{
  public class StateVisual
  {
    public StateVisual(DateTimeOffset lastChanged, StateVisualSpecification specification)
    {
      LastChanged = lastChanged;
      Specification = specification;
    }

    public DateTimeOffset LastChanged { get; }

    [NotNull]
    public StateVisualSpecification Specification { get; }
  }
}
