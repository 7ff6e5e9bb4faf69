/*
 * Area jobs (issue 8), the parts that run without WPF: the arming-state texts the intrusion list
 * shows, the state texts of access areas, the checks on the areas the modules' providers hand
 * over, which arming commands IntrusionHelper confirms first, and the command equality on which
 * the context menu for several selected intrusion areas rests. The list view models themselves
 * (WpfContext, CollectionViewSource) and the arming path (IntrusionHelper's confirmation dialog)
 * load WPF and get no test here.
 */
using System;
using System.Linq;
using Ixdalin.MapView.Core.Areas;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Areas;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.Desktop.Mediator;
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

        [Fact]
        public void IntrusionAreaStateText_FollowsTheArmingStateTheModuleReports()
        {
            var area = new IntrusionAreaViewModel("area-" + Guid.NewGuid(), "panel", "Panel", 1, "Lobby", AreaArmingStates.AreaDisarmed, true,
                null, AlarmProcessingState.None, string.Empty);
            string changed = null;
            area.PropertyChanged += (_, e) => changed ??= e.PropertyName == nameof(area.StateText) ? e.PropertyName : null;

            area.ArmingState = AreaArmingStates.AllOnInstantArmed;

            Assert.Equal(Resources.ArmingState_AllOnInstantArmed, area.StateText);
            Assert.Equal(nameof(area.StateText), changed);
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

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void AccessArea_RefusesAMissingIdNameOrType(int missing)
        {
            string Arg(int index) => index == missing ? (missing % 2 == 0 ? null : string.Empty) : "x";

            Assert.Throws<ArgumentNullException>(() => new AccessArea(Arg(0), null, Arg(1), Arg(2), null, Array.Empty<string>(), 0, 0, false));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void IntrusionArea_RefusesAMissingIdPanelOrName(int missing)
        {
            string Arg(int index) => index == missing ? (missing % 2 == 0 ? null : string.Empty) : "x";

            Assert.Throws<ArgumentNullException>(() => new IntrusionArea(Arg(0), Arg(1), Arg(2), 1, Arg(3), AreaArmingStates.Unknown, true));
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

        /// <summary>
        /// The menu for several selected areas intersects their command lists: a command stays
        /// when it is offered in the same executable state for all of them, whatever its texts.
        /// </summary>
        [Fact]
        public void CommandsOfSeveralAreas_IntersectByCommandAndExecutableState()
        {
            CommandDescriptor Command(string id, bool canExecute, string reason) => new CommandDescriptor(id, id, "Arming", "desc " + reason, canExecute, reason);
            var disarmedArea = new[] { Command("Disarm", false, "already disarmed"), Command("AllOn", true, ""), Command("Bell", true, "") };
            var otherDisarmedArea = new[] { Command("Disarm", false, "area is off"), Command("AllOn", true, "") };
            var armedArea = new[] { Command("Disarm", true, ""), Command("AllOn", false, "armed") };

            Assert.Equal(new[] { "Disarm", "AllOn" }, disarmedArea.Intersect(otherDisarmedArea).Select(c => c.Id));
            Assert.Empty(disarmedArea.Intersect(otherDisarmedArea).Intersect(armedArea));
        }
    }
}
