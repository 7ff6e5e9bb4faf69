/*
 * Immutable key and value pair that names one state and compares by value, so it can serve as a
 * dictionary key or set member. The constructor rejects a null or empty key or value, so both
 * properties are always non-empty. Equals and GetHashCode both use only the two strings, with
 * ordinal string comparison, so equal descriptors always share a hash code.
 */
using System;
using Ixdalin.MapView.Core.Annotations;

namespace Ixdalin.MapView.Core.Desktop.States
{
  public class StateDescriptor : IEquatable<StateDescriptor>
  {
    public StateDescriptor(string stateKey, string stateValue)
    {
      // An empty string also raises ArgumentNullException, not ArgumentException.
      if (string.IsNullOrEmpty(stateKey))
      {
        throw new ArgumentNullException(nameof(stateKey));
      }

      if (string.IsNullOrEmpty(stateValue))
      {
        throw new ArgumentNullException(nameof(stateValue));
      }

      StateKey = stateKey;
      StateValue = stateValue;
    }

    [NotNull]
    public string StateKey { get; }

    [NotNull]
    public string StateValue { get; }

    public bool Equals(StateDescriptor other)
    {
      if (other == null)
      {
        return false;
      }

      if (ReferenceEquals(this, other))
      {
        return true;
      }

      return string.Equals(StateKey, other.StateKey) &&
          string.Equals(StateValue, other.StateValue);
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }

      if (ReferenceEquals(this, obj))
      {
        return true;
      }

      // The exact type check means a subclass instance never equals a base instance, which keeps
      // equality symmetric.
      if (obj.GetType() != GetType())
      {
        return false;
      }

      return Equals((StateDescriptor)obj);
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // Multiplying the key hash by 397 before the XOR stops swapped pairs such as (a, b) and
        // (b, a) from always colliding. Unchecked lets the product wrap instead of throwing.
        return (StateKey.GetHashCode() * 397) ^ StateValue.GetHashCode();
      }
    }

    public override string ToString()
    {
      return $"[{StateKey}, {StateValue}]";
    }
  }
}
