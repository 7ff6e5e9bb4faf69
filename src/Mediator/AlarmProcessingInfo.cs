/*
 * Captures one device's alarm for processing: the device id, alarm title and focus flag, plus a
 * processing state translated from the view model's alarm state.
 */
using System;
using static Ixdalin.MapView.Core.Desktop.ViewModels.AlarmViewModel;

namespace Ixdalin.MapView.Core.Desktop.Mediator
{
    public class AlarmProcessingInfo
    {
        public AlarmProcessingInfo(string deviceId, string alarmTitle, AlarmState state, bool isFocused)
        {
            // Both id and title are required; null for either throws before any state is set.
            DeviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
            AlarmTitle = alarmTitle ?? throw new ArgumentNullException(nameof(alarmTitle));
            IsFocused = isFocused;
            // New maps to not accepted, Accepted to accepted locally and AcceptedRemote to
            // accepted remotely; any other alarm state becomes None.
            switch (state)
            {
                case AlarmState.New:
                    State = AlarmProcessingState.AlarmNotAccepted;
                    break;

                case AlarmState.Accepted:
                    State = AlarmProcessingState.AlarmAcceptedLocal;
                    break;

                case AlarmState.AcceptedRemote:
                    State = AlarmProcessingState.AlarmAcceptedRemote;
                    break;

                default:
                    State = AlarmProcessingState.None;
                    break;
            }
        }

        public string DeviceId { get; }

        public bool IsFocused { get; }

        public AlarmProcessingState State { get; }

        public string AlarmTitle { get; }

        /// <summary>
        /// Gives "deviceId: State", for example "D1: AlarmAcceptedLocal".
        /// </summary>
        public override string ToString()
        {
            return $"{DeviceId}: {State}";
        }
    }
}
