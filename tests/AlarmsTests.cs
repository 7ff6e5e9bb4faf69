/*
 * Alarm jobs (issue 7): accept and complete through AlarmListViewModel against the Alarms stand-in,
 * the AlarmStatus reading of AlarmViewModel and the audit-trail filter. The list view model is
 * built with blank WPF-bound dependencies (WpfContext, SnackbarClient, policy), which the paths
 * tested here never touch. Delete and the notification path (OnAlarmAsync) load WPF types, and the
 * categories' event types come through ExtensionManager, which reads the Windows registry: they
 * get no test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DataService;
using DataService.Channels;
using Ixdalin.Alarms.Client.Models;
using Ixdalin.MapView.Core;
using Ixdalin.MapView.Core.Authorization;
using Ixdalin.MapView.Core.Desktop;
using Ixdalin.MapView.Core.Desktop.Authorization;
using Ixdalin.MapView.Core.Desktop.Common;
using Ixdalin.MapView.Core.Desktop.Dialogs;
using Ixdalin.MapView.Core.Desktop.Extensions;
using Ixdalin.MapView.Core.Desktop.Policies;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Ixdalin.MapView.Core.Events;
using Ixdalin.MapView.Core.Policies;
using Xunit;
using State = Ixdalin.MapView.Core.Desktop.ViewModels.AlarmViewModel.AlarmState;
using TrailCategory = Ixdalin.MapView.Core.Desktop.Dialogs.AlarmAuditTrailViewModel.AlarmCategory;

namespace Ixdalin.MapView.Tests
{
    [Collection("Session")]
    public class AlarmsTests : IAsyncLifetime
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test here starts with an admin
        /// session; FrameSession.LogonAsync ends any leftover session before signing on.
        /// </summary>
        public Task InitializeAsync() => FrameSession.LogonAsync("admin");

        public Task DisposeAsync()
        {
            // Ending the session after each test lets the next LogonAsync call Session.Begin,
            // which throws InvalidOperationException while another session is current (see
            // LogonTests).
            Session.End();
            return Task.CompletedTask;
        }

        [Fact]
        public async Task AcceptThenComplete_ChangesTheAlarmOnTheServerAndLeavesTheList()
        {
            // The commands below get a null parameter; the helper has put the raised alarm into
            // list.Alarms and set it as the list's selected item.
            var (list, item) = await ListWithSelectedAlarmAsync();

            // Casting to RelayAsyncCommand lets the test await the accept, so the assertions run
            // only after it has finished.
            await ((RelayAsyncCommand)list.AcceptCommand).ExecuteAsync(null);
            Assert.Equal(State.Accepted, item.State);
            // Reading the alarm back from the server and wrapping it in a fresh AlarmViewModel
            // checks the server's record, not only the local item; for the signed-on admin it must
            // read Accepted rather than AcceptedRemote.
            var accepted = await Session.Current.AlarmsClient.Alarms.GetAsync(item.AlarmId);
            Assert.Equal(State.Accepted, new AlarmViewModel(accepted, list).State);

            // With the alarm already accepted, AcceptOrDoneCommand is expected to complete it,
            // remove it from the list and leave the server status at Completed.
            await list.AcceptOrDoneCommand.ExecuteAsync(null);
            Assert.Empty(list.Alarms);
            Assert.Equal(AlarmStatus.Completed, (await Session.Current.AlarmsClient.Alarms.GetAsync(item.AlarmId)).AlarmStatus);
        }

        /// <summary>
        /// Rows: an alarm accepted by the signed-on user (admin) reads Accepted, one accepted by
        /// another user (guard) reads AcceptedRemote, and a Completed alarm reads New.
        /// </summary>
        [Theory]
        [InlineData(AlarmStatus.New, "@system@", State.New)]
        [InlineData(AlarmStatus.Accepted, "admin", State.Accepted)]
        [InlineData(AlarmStatus.Accepted, "guard", State.AcceptedRemote)]
        [InlineData(AlarmStatus.Completed, "admin", State.New)]
        public void StatusReading_GivesTheListState(AlarmStatus status, string lastUpdatedBy, State expected)
        {
            // Only AlarmStatus and LastUpdatedBy differ between the rows, so the expected state
            // depends on those two values alone.
            var model = new AlarmModel
            {
                Id = Guid.NewGuid(), AlarmStatus = status, LastUpdatedBy = lastUpdatedBy, AlarmDetails = new List<AlarmDetailModel>()
            };

            Assert.Equal(expected, new AlarmViewModel(model, NewList()).State);
        }

        /// <summary>
        /// Both window selections get the same period, all of today, so both rows expect the same
        /// events.
        /// </summary>
        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public async Task AuditTrailFilter_SelectsByPeriodOperatorAndCategory(int timeWindowSelection)
        {
            var alarms = Session.Current.AlarmsClient.Alarms;
            // Each unwanted alarm differs from the wanted one in exactly one criterion: one is
            // critical but not accepted, the other is accepted but a warning.
            var acceptedCritical = await RaiseAlarmAsync(AlarmCategory.Critical);
            var unacceptedCritical = await RaiseAlarmAsync(AlarmCategory.Critical);
            var acceptedWarning = await RaiseAlarmAsync(AlarmCategory.Warning);
            await alarms.AcceptAsync(null, new AcceptAlarmCommand(acceptedCritical.Id));
            await alarms.AcceptAsync(null, new AcceptAlarmCommand(acceptedWarning.Id));

            // The period runs from today at 00:00:00 to TimeUntil = today + 1 day − 1 s, which is
            // 23:59:59.
            var today = DateTime.Today;
            var vm = new AlarmAuditTrailViewModel
            {
                TimeWindowSelection = timeWindowSelection, Operator = "admin",
                DateFrom = today, TimeFrom = today, DateUntil = today, TimeUntil = today.AddDays(1).AddSeconds(-1)
            };
            // The audit trail uses its own category enum (TrailCategory), so the Critical entry is
            // picked from vm.Categories by its key; First throws if there is none.
            vm.SelectedCategory = vm.Categories.First(c => c.Key == TrailCategory.Critical);
            await vm.ApplyFilterCommand.ExecuteAsync(null);

            // Events are matched by Message against the alarm names, and each name is unique
            // because RaiseAlarmAsync adds a Guid.
            var names = vm.Events.Select(e => e.Message).ToList();
            Assert.Contains(acceptedCritical.Name, names);
            Assert.DoesNotContain(unacceptedCritical.Name, names);
            Assert.DoesNotContain(acceptedWarning.Name, names);

            // a window on the other half of today leaves the alarm out
            var otherHalf = DateTime.Now.Hour < 12 ? today.AddHours(12) : today;
            (vm.TimeFrom, vm.TimeUntil) = (otherHalf, otherHalf.AddHours(12).AddSeconds(-1));
            // At 10:00 the new window is 12:00:00 to 23:59:59, and at 15:00 it is 00:00:00 to
            // 11:59:59; either way the alarm raised a moment ago falls outside it.
            await vm.ApplyFilterCommand.ExecuteAsync(null);
            Assert.DoesNotContain(acceptedCritical.Name, vm.Events.Select(e => e.Message));
        }

        /// <summary>
        /// The trigger's event type id is the alarm's unique name, so only the rule given this
        /// trigger fires when that event is reported.
        /// </summary>
        private static List<AlarmEventTriggerModel> Triggers(string eventTypeId) =>
            new List<AlarmEventTriggerModel> { new AlarmEventTriggerModel { EventDomainId = "ACE", EventTypeId = eventTypeId } };

        /// <summary>
        /// Lets a device report an event type that the category's rule triggers on; the stand-in
        /// raises the alarm.
        /// </summary>
        private static async Task<AlarmModel> RaiseAlarmAsync(AlarmCategory category)
        {
            var client = Session.Current.AlarmsClient;
            var name = "alarm-" + Guid.NewGuid();
            // The first rule of the category is used; First throws if the rule set has no rule for
            // it.
            var rule = client.AlarmRules.GetAll().First(r => r.AlarmCategory == category);
            await client.AlarmRules.AddEventTriggerAsync(new AddEventTriggerCommand(rule.Id, Triggers(name)));
            // The alarm name serves as the event type, and the device id and device name are built
            // from it as well.
            DataStore.Instance.ReportEvent(name, "ACE", "device-" + name, "Device " + name, name);
            // Single fails the test unless exactly one active alarm carries the name, so a report
            // that raises no alarm, or more than one, is caught here.
            return (await client.Alarms.GetActiveAlarmsAsync(null, new AlarmQuery())).Single(a => a.Name == name);
        }

        private static async Task<(AlarmListViewModel, AlarmViewModel)> ListWithSelectedAlarmAsync()
        {
            var list = NewList();
            var item = new AlarmViewModel(await RaiseAlarmAsync(AlarmCategory.Critical), list);
            list.Alarms.Add(item);
            // Both sides of the selection are set: IsSelected on the item, and the list's private
            // field directly.
            item.IsSelected = true;
            // the view's selection; the property setter would navigate through the WPF dispatcher
            typeof(AlarmListViewModel).GetField("_selectedItem", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(list, item);
            return (list, item);
        }

        /// <summary>
        /// Only AlarmsNotificationChannel is a real object; the other three dependencies have no
        /// constructor run, so any tested path that used them would fail.
        /// </summary>
        private static AlarmListViewModel NewList() =>
            new AlarmListViewModel(Blank<WpfContext>(), Blank<SnackbarClient>(), new AlarmsNotificationChannel(), Blank<MapViewPolicy>());

        /// <summary>
        /// GetUninitializedObject creates the instance without running a constructor, so every
        /// field keeps its default value (null, 0 or false).
        /// </summary>
        private static T Blank<T>() => (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
    }
}
