/*
 * Condenses alarm entries into one entry per device, keeping for each device the entry with the
 * highest processing state, and answers lookups by device id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixdalin.MapView.Core.Desktop.ViewModels;

namespace Ixdalin.MapView.Core.Desktop.Mediator
{
    public class AlarmProcessingContext
    {
        public AlarmProcessingContext(IEnumerable<AlarmProcessingInfo> alarmDeviceStates)
        {
            if (alarmDeviceStates is null)
            {
                throw new ArgumentNullException(nameof(alarmDeviceStates));
            }

            // Per device, the first entry in input order whose State equals the group's maximum
            // wins, so two entries tied at the top resolve to the earlier one.
            var deviceInfoMaxState = alarmDeviceStates.GroupBy(info => info.DeviceId, info => info,
                (devId, infos) => new
                {
                    Key = devId,
                    MaxState = infos.First(x => x.State == infos.Max(i => i.State))
                });
            DevicesAlarmProcessingInfo = deviceInfoMaxState.ToDictionary(x => x.Key, e => e.MaxState);
        }

        public AlarmProcessingInfo GetProcessingInfo(string deviceId)
        {
            if (deviceId is not null && DevicesAlarmProcessingInfo.TryGetValue(deviceId, out var info))
            {
                return info;
            }

            // Null ids and devices without entries both give null.
            return null;
        }

        private Dictionary<string, AlarmProcessingInfo> DevicesAlarmProcessingInfo { get; }
    }
}
