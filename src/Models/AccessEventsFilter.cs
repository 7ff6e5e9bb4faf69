/*
 * Names an access event filter, active by default, with a device id list that starts null.
 */
namespace Ixdalin.MapView.Core.Desktop.Models
{
    using System.Collections.Generic;

    public class AccessEventsFilter
    {
        public string Name { get; set; } = "Default";

        public bool IsActive { get; set; } = true;

        public IEnumerable<string> DeviceIds { get; set; } = null;
    }
}
