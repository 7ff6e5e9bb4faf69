/*
 * Issue 5 (the map), through the paths that load no WPF. The map items, MapView and SceneViewModel
 * (a WpfContext, WPF colours and points) cannot run here; the rules beneath them are tested: how a
 * scene node's stored properties come back through PropertiesHelper after saving to the stand-in,
 * the fallbacks of the values read from them, and DefaultPropertiesManager's lookup order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Desktop.Manager;
using Ixdalin.MapView.Core.Desktop.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace Ixdalin.MapView.Tests
{
    [Collection("Session")]
    public class MapTests
    {
        /// <summary>
        /// Calls an internal PropertiesHelper method.
        /// </summary>
        private static T Helper<T>(string name, Type[] types, params object[] args) =>
            (T)typeof(PropertiesHelper).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static, null, types, null)!.Invoke(null, args);

        private static IDictionary<string, string> StoredProperties(SceneNodeInfo node) =>
            Helper<IDictionary<string, string>>("GetProperties", new[] { typeof(SceneNodeInfo) }, node);

        [Fact]
        public async Task SavedSymbolLink_ComesBackWithItsIconTargetAndAngle()
        {
            var client = (await FrameSession.LogonAsync("admin")).MapViewClient;
            // As SceneViewModel.AddMapItemAsync and UpdateMapItemAsync store an item's GetProperties().
            string Json(string icon) => JsonConvert.SerializeObject(new Dictionary<string, string>
            {
                ["Angle"] = "45", ["Position"] = "10;20", ["ReferencedSceneId"] = "2", ["IconName"] = icon
            });
            var node = await client.SceneNodes.CreateAsync(client.Id, new SceneNodeInfo
            {
                SceneId = 1, ModuleId = "Internal", ModuleNodeId = "ExternalLink:" + Guid.NewGuid(), Name = "map test",
                JsonProperties = Json("ChevronUp")
            });
            node.JsonProperties = Json("SearchPlus");
            await client.SceneNodes.UpdateAsync(node.Id, client.Id, node);

            var stored = (await client.SceneNodes.QueryAsync(1)).SceneNodes.Single(n => n.Id == node.Id);
            var properties = StoredProperties(stored);
            Assert.Equal("SearchPlus", Helper<string>("GetIconName", new[] { typeof(string), typeof(string) }, stored.JsonProperties, stored.ModuleNodeId));
            Assert.Equal("2", Helper<string>("GetReferencedSceneId", new[] { typeof(IDictionary<string, string>) }, properties));
            Assert.Equal(45, PropertiesHelper.GetAngle(properties, 0));

            await client.SceneNodes.DeleteAsync(node.Id, client.Id);
            Assert.DoesNotContain((await client.SceneNodes.QueryAsync(1)).SceneNodes, n => n.Id == node.Id);
        }

        [Theory]
        [InlineData(null, "fallback")]
        [InlineData("", "fallback")]
        [InlineData("{\"Angle\":\"90\"}", "fallback")]
        [InlineData("{\"IconName\":\"Expand\"}", "Expand")]
        public void IconName_FallsBackWhenNotStored(string json, string expected)
        {
            var node = new SceneNodeInfo { JsonProperties = json };
            Assert.Equal(expected, Helper<string>("GetIconName", new[] { typeof(string), typeof(string) }, json, "fallback"));
            Assert.Null(Helper<string>("GetReferencedSceneId", new[] { typeof(IDictionary<string, string>) }, StoredProperties(node)));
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
