/*
 * Looks up a resource by key from the element's resource scope and returns it when it is of type
 * T; otherwise it logs a warning and returns the caller's default.
 */
using System.Windows;

namespace Ixdalin.MapView.Core.Desktop.Extensions
{
    using Serilog;

    internal static class FrameworkElementExtensions
    {
        internal static T GetValueFromRes<T>(this FrameworkElement fe, string name, T defaultValue)
        {
            var res = fe.TryFindResource(name);
            if (res is T)
            {
                return (T)res;
            }

            _logger?.Warning("Could not find resource " + name + ", using default");
            return defaultValue;
        }

        private static readonly ILogger _logger = Log.ForContext(typeof(FrameworkElementExtensions));
    }
}
