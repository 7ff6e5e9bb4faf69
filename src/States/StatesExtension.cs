/*
 * Converts a client State into a StateDescriptor built from its type id and value.
 */
using System;
using Ixdalin.MapView.Client.Models;

namespace Ixdalin.MapView.Core.Desktop.States
{
  public static class StatesExtension
  {
    public static StateDescriptor GetDescriptor(this State state)
    {
      if (state == null)
      {
        throw new ArgumentNullException(nameof(state));
      }

      // Checking here turns a missing type id or value into an ArgumentException, rather than the
      // ArgumentNullException the StateDescriptor constructor would throw.
      if (string.IsNullOrEmpty(state.TypeId) || string.IsNullOrEmpty(state.Value))
      {
        throw new ArgumentException("State is missing required properties");
      }

      return new StateDescriptor(state.TypeId, state.Value);
    }
  }
}
