/*
 * Issue 3 (the plug-in modules). ExtensionManager cannot run here: its static Instance is built
 * with DefaultOptionsProvider, which reads the Windows registry, so the type fails to initialize
 * off Windows; the stand-in modules, StateVisualProcessor and SceneNodeVisualRepository all build
 * SceneNodeVisuals (System.Windows.Media colours and icons), which need PresentationCore. What
 * runs here are the rules beneath them: CommandDescriptor equality as the area bulk menu
 * intersects command lists, and the composite subscription that the visual repository holds over
 * every module's visual provider and releases on terminate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixdalin.MapView.Core;
using Ixdalin.MapView.Core.Commands;
using Xunit;

namespace Ixdalin.MapView.Tests
{
    public class ModulesTests
    {
        private sealed class Subscription : IAsyncDisposable
        {
            private readonly List<string> _log;
            private readonly string _name;

            public Subscription(List<string> log, string name)
            {
                _log = log;
                _name = name;
            }

            public ValueTask DisposeAsync()
            {
                _log.Add(_name);
                return ValueTask.CompletedTask;
            }
        }

        [Fact]
        public void CommandLists_Intersect_KeepTheCommandsAllAreasOfferInTheSameState()
        {
            // As IntrusionAreaListViewModel builds the menu for several selected areas.
            var first = new[]
            {
                new CommandDescriptor("arm", "Arm", "Arming", "Arm area 1", true, ""),
                new CommandDescriptor("disarm", "Disarm", "Arming", "Disarm area 1", false, "Already disarmed"),
                new CommandDescriptor("silence", "Silence", "Alarm", "", true, "")
            };
            var second = new[]
            {
                new CommandDescriptor("silence", "Silence", "Alarm", "Silence area 2", true, "Sounding"),
                new CommandDescriptor("disarm", "Disarm", "Arming", "Disarm area 2", true, ""),
                new CommandDescriptor("arm", "Arm", "Arming", "Arm area 2", true, "Ready")
            };

            var menu = first.Intersect(second).ToArray();

            Assert.Equal(new[] { "arm", "silence" }, menu.Select(c => c.Id));
            Assert.Same(first[0], menu[0]);
        }

        [Fact]
        public async Task ModuleSubscriptions_AreReleasedTogetherAndOnlyOnce()
        {
            // ExtensionManagerExtensions.SubscribeAsync joins the visual providers' subscriptions this way;
            // SceneNodeVisualRepository.TerminateAsync disposes it, and again when it is initialized anew.
            var log = new List<string>();
            var composite = new CompositeAsyncDisposable(new IAsyncDisposable[] { new Subscription(log, "access"), null, new Subscription(log, "intrusion") }, false);

            await composite.DisposeAsync();
            await composite.DisposeAsync();

            Assert.Equal(new[] { "access", "intrusion" }, log);
        }
    }
}
