/*
 * Substring test with a chosen comparison; a null source yields false, because the lifted
 * comparison of null with 0 is false.
 */
using System;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
