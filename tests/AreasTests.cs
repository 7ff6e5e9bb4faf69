/*
 * Area jobs (issue 8), the parts that run without WPF: the arming-state texts the intrusion list
 * shows, the state texts of access areas and which arming commands IntrusionHelper confirms first.
 * The list view models themselves (WpfContext, CollectionViewSource) and the arming path
 * (IntrusionHelper's confirmation dialog) load WPF and get no test here.
 */
using System;
using Ixdalin.MapView.Core.Areas;
using Ixdalin.MapView.Core.Desktop.Areas;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Xunit;

namespace Ixdalin.MapView.Tests
{
    public class AreasTests
    {
        [Theory]
        [InlineData(AreaArmingStates.AreaDisarmed, nameof(Resources.ArmingState_AreaDisarmed))]
        [InlineData(AreaArmingStates.ALL_ON_INSTANT, nameof(Resources.ArmingState_AllOnInstantArmed))]
        [InlineData(AreaArmingStates.IN_WALKTEST, nameof(Resources.ArmingState_Unknown))]
        public void ArmingStateText_ComesFromTheResources(AreaArmingStates state, string resourceKey)
        {
            var expected = Resources.ResourceManager.GetString(resourceKey, Resources.Culture);

            Assert.False(string.IsNullOrEmpty(expected));
            Assert.Equal(expected, ArmingStatesHelper.ToString(state));
        }

        [Theory]
        [InlineData("Parking", 5, 5, false, nameof(Resources.AreaViewModel_UpdateState_Full))]
        [InlineData("Parking", 5, 0, false, nameof(Resources.AreaViewModel_UpdateState_Empty))]
        [InlineData("Parking", 5, 3, false, null)]
        [InlineData("Arming", 0, 0, true, nameof(Resources.AreaViewModel_State_Armed))]
        [InlineData("Default", 0, 0, true, null)]
        public void AccessAreaStateText_FollowsTypeCountAndArming(string typeName, int maxCount, int count, bool isArmed, string resourceKey)
        {
            var area = new AccessAreaViewModel("area-" + Guid.NewGuid(), "FF00", "Area", typeName, Array.Empty<string>(), maxCount, count, isArmed);

            Assert.Equal(resourceKey == null ? string.Empty : Resources.ResourceManager.GetString(resourceKey, Resources.Culture), area.StateText);
        }

        /// <summary>
        /// IntrusionHelper asks before arming an area that is not ready, for the all-on commands only.
        /// </summary>
        [Theory]
        [InlineData(CommandTypeConstants.CommandTypeId_AllOnInstant, true)]
        [InlineData(CommandTypeConstants.CommandTypeId_AllOnDelay, true)]
        [InlineData(CommandTypeConstants.CommandTypeId_PartOnInstant, false)]
        [InlineData(CommandTypeConstants.CommandTypeId_DisarmArea, false)]
        public void OnlyAllOnArming_IsConfirmedForAreasNotReady(string commandId, bool expected)
        {
            Assert.Equal(expected, CommandTypeConstants.IsAllOnArmingCommand(commandId));
        }
    }
}
