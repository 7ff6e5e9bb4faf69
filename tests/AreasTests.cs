/*
 * Area jobs (issue 8), the parts that run without WPF: the arming-state texts the intrusion list
 * shows, the state texts of access areas, their order in the list and which arming commands
 * IntrusionHelper confirms first. The lists' loading (WpfContext, CollectionViewSource, the
 * registry-bound ExtensionManager) and the arming path (IntrusionHelper's confirmation dialog)
 * load WPF or the registry and get no test here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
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
        /// The access-area list (InitializeAsync sorts what the providers give) places a nested
        /// area under its parent, also when the parent's own parent id sorts after the area's.
        /// </summary>
        [Fact]
        public void AccessAreaList_PlacesNestedAreasUnderTheirParents()
        {
            AccessAreaViewModel Area(string id, string parentId) => new AccessAreaViewModel(id, parentId, id, "Default", Array.Empty<string>(), 0, 0, false);
            var site = Area("S1", "FF00");
            var building = Area("B1", "S1");
            var room = Area("A1", "B1");

            var sortAreas = typeof(AccessAreaListViewModel).GetMethod("SortAreas", BindingFlags.NonPublic | BindingFlags.Static);
            var sorted = (List<AccessAreaViewModel>)sortAreas.Invoke(null, new object[] { new List<AccessAreaViewModel> { room, building, site } });

            Assert.Equal(new[] { site, building, room }, sorted);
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
