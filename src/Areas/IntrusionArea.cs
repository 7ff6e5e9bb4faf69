/*
 * Immutable description of one intrusion area on a panel, with its arming state and readiness to
 * arm, checked once in the constructor.
 */
using System;
using Ixdalin.MapView.Core.Areas;

namespace Ixdalin.MapView.Core.Desktop.Areas
{
    public class IntrusionArea : IIntrusionArea
    {
        /// <summary>
        /// The four string arguments must be non-empty, and an empty string throws
        /// ArgumentNullException just as null does. areaNumber, armingState and isReadyToArm are
        /// stored as given, without any range check.
        /// </summary>
        public IntrusionArea(string id, string panelId, string panelName, int areaNumber, string areaName, AreaArmingStates armingState, bool isReadyToArm)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            if (string.IsNullOrEmpty(panelId))
            {
                throw new ArgumentNullException(nameof(panelId));
            }

            if (string.IsNullOrEmpty(panelName))
            {
                throw new ArgumentNullException(nameof(panelName));
            }

            if (string.IsNullOrEmpty(areaName))
            {
                throw new ArgumentNullException(nameof(areaName));
            }

            Id = id;
            PanelId = panelId;
            PanelName = panelName;
            AreaNumber = areaNumber;
            AreaName = areaName;
            ArmingState = armingState;
            IsReadyToArm = isReadyToArm;
        }

        /// <inheritdoc />
        public string Id { get; }

        /// <inheritdoc />
        public string PanelId { get; }

        /// <inheritdoc />
        public string PanelName { get; }

        /// <inheritdoc />
        public int AreaNumber { get; }

        /// <inheritdoc />
        public string AreaName { get; }

        /// <inheritdoc />
        public AreaArmingStates ArmingState { get; }

        /// <inheritdoc />
        public bool IsReadyToArm {get;}

        /// <inheritdoc />
        public override string ToString()
        {
            // Shows the name followed by the number; for example, AreaName "Lobby" and AreaNumber
            // 3 give "Lobby (3)".
            return $"{AreaName} ({AreaNumber})";
        }
    }
}
