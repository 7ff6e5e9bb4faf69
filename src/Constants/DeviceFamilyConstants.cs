/*
 * Holds the string identifiers for the intrusion area device family and for the access and
 * intrusion domain types.
 */
namespace Ixdalin.MapView.Core.Desktop.Constants
{
    public static class DeviceFamilyContants {
        /// <example>AreaFamilies.IAreas</example>
        public const string IntrusionArea = "AreaFamilies.IAreas";
    }
    public static class DomainTypeConstants {
        public const string Access    = "ACE";
        public const string Intrusion = "IP";
    }
}
