/*
 * Issue 5 (the map), through the paths that load no WPF. The map items, MapView and SceneViewModel
 * (a WpfContext, WPF colours and points) cannot run here; the rules beneath them are tested: the
 * values PropertiesHelper reads from a scene node's stored properties, their fallbacks, and
 * DefaultPropertiesManager's lookup order.
 */
using System;
using System.Collections.Generic;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Xunit;

namespace Ixdalin.MapView.Tests
{
    public class MapTests
    {
        [Theory]
        [InlineData(null, "fallback", null)]
        [InlineData("", "fallback", null)]
        [InlineData("{\"Angle\":\"90\"}", "fallback", null)]
        [InlineData("{\"IconName\":\"Expand\",\"ReferencedSceneId\":\"2\"}", "Expand", "2")]
        public void IconNameAndLinkTarget_ComeFromTheStoredPropertiesOrFallBack(string json, string iconName, string sceneId)
        {
            Assert.Equal(iconName, PropertiesHelper.GetIconName(json, "fallback"));
            Assert.Equal(sceneId, PropertiesHelper.GetReferencedSceneId(PropertiesHelper.GetProperties(new SceneNodeInfo { JsonProperties = json })));
        }

        [Theory]
        [InlineData("abc", 7)]
        [InlineData("", 7)]
        [InlineData("-30", -30)]
        public void Angle_FallsBackWhenNotANumber(string stored, int expected)
        {
            Assert.Equal(expected, PropertiesHelper.GetAngle(new Dictionary<string, string> { ["Angle"] = stored }, 7));
        }

        [Fact]
        public void Defaults_PreferTheTypesOwnThenTheGeneralOne()
        {
            var prop = "Prop" + Guid.NewGuid();
            DefaultPropertiesManager.SetDefault(prop, 1);
            // As SavePropertiesAsDefault stores an item's look for its type only.
            DefaultPropertiesManager.SetDefault("TypeA", prop, 2);

            Assert.Equal(2, DefaultPropertiesManager.GetProperty<int>("TypeA", prop));
            Assert.Equal(1, DefaultPropertiesManager.GetProperty<int>("TypeB", prop));
            Assert.Throws<InvalidOperationException>(() => DefaultPropertiesManager.GetProperty<string>("TypeA", prop));
            Assert.Throws<InvalidOperationException>(() => DefaultPropertiesManager.GetProperty<int>("TypeA", "Missing" + prop));
        }
    }
}
