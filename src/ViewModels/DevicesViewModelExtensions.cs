namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
  using System.Collections.Generic;

  /// <summary>
  /// Provides a static method to return all descendants of a device view model.
  /// </summary>
  public static class DevicesViewModelExtensions
  {
    /// <summary>
    /// Returns the given device view model and all of its descendants.
    /// </summary>
    /// <param name="root">Root device view model.</param>
    /// <returns>Returns an enumerable of device view models.</returns>
    public static IEnumerable<DeviceViewModel> Descendants(this DeviceViewModel root)
    {
      var nodes = new Stack<DeviceViewModel>(new[] { root });
      while (nodes.Count > 0)
      {
        var node = nodes.Pop();
        yield return node;

        foreach (var n in node.Children)
        {
          nodes.Push(n);
        }
      }
    }
  }
}
