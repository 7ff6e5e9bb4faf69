/*
 * Reads typed item settings out of string dictionaries, falling back to a caller-supplied default
 * when a key is missing or its integer text does not parse. It also moves whole dictionaries to
 * and from a scene node's JSON property text. GetProperties and the string overload of GetIconName
 * go through DeserializeProperties, which treats null or empty JSON as an empty dictionary.
 * SetProperties writes the item's current GetProperties result as JSON before telling the map
 * element to update.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Desktop.SceneNodes;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    public static class PropertiesHelper
    {
        public static double GetAngle(IDictionary<string, string> properties, int defaultValue)
        {
            if (properties.TryGetValue("Angle", out string value))
            {
                // The value is parsed as an integer and widened to double, so "45" gives 45.0,
                // while "45.5" fails TryParse and yields the default.
                return PropertiesHelper.ParseInt(value, defaultValue);
            }
            return defaultValue;
        }

        public static Color GetBackgroundColor(IDictionary<string, string> properties, Color defaultValue)
        {
            if (properties.TryGetValue("BackgroundColor", out string value))
            {
                return PropertiesHelper.ParseColor(value, defaultValue);
            }
            return defaultValue;
        }

        public static Color GetColor(IDictionary<string, string> properties, string key, Color defaultValue)
        {
            if (properties.TryGetValue(key, out string value))
            {
                return PropertiesHelper.ParseColor(value, defaultValue);
            }
            return defaultValue;
        }

        internal static Edge GetTiltEdge(IDictionary<string, string> properties, Edge defaultValue)
        {
            if (properties.TryGetValue("TitleEdge", out string value))
            {
                // The parsed integer is cast straight to the enum, so any number that parses is
                // returned whether or not it names a defined member.
                return (Edge)PropertiesHelper.ParseInt(value, (int)defaultValue);
            }
            
            return defaultValue;
        }

        internal static IconSize GetIconSize(IDictionary<string, string> properties, IconSize defaultValue)
        {
            if (properties.TryGetValue("IconSize", out string value))
            {
                return (IconSize)PropertiesHelper.ParseInt(value, (int)defaultValue);
            }

            return defaultValue;
        }

        internal static string GetIconName(string properties, string defaultValue)
        {
            return GetIconName(DeserializeProperties(properties), defaultValue);
        }

        internal static string GetIconName(IDictionary<string, string> properties, string defaultValue)
        {
            if (properties.TryGetValue("IconName", out string iconName))
            {
                return iconName;
            }
            return defaultValue;
        }

        internal static Point GetPosition(IDictionary<string, string> properties, Point defaultValue)
        {
            if (properties.TryGetValue("Position", out string value))
            {
                // Expects "x;y", e.g. "120;45" gives (120, 45). A value without exactly two parts
                // returns the whole default, while one bad coordinate falls back only for that
                // axis, using the default truncated to int.
                var values = value.Split(';');
                if (values.Length != 2)
                {
                    return defaultValue;
                }
                var x = PropertiesHelper.ParseInt(values[0], (int)defaultValue.X);
                var y = PropertiesHelper.ParseInt(values[1], (int)defaultValue.Y);
                return new Point(x, y);
            }
            return defaultValue;
        }

        internal static string GetReferencedSceneId(IDictionary<string, string> properties)
        {
            // Returns null when the key is absent.
            properties.TryGetValue("ReferencedSceneId", out string sceneId);
            return sceneId;
        }

        internal static void SetProperties(MapItemViewModel mapItem, SceneNodeInfo sceneNodeInfo)
        {
            sceneNodeInfo.JsonProperties = Newtonsoft.Json.JsonConvert.SerializeObject(mapItem.GetProperties());
            mapItem.MapElement.UpdateProperties();
        }

        internal static IDictionary<string, string> GetProperties(SceneNodeInfo sceneNodeInfo)
        {
            return DeserializeProperties(sceneNodeInfo.JsonProperties);
        }

        private static IDictionary<string, string> DeserializeProperties(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<IDictionary<string, string>>(json);
            }
            return new Dictionary<string, string>();
        }

        public static int ParseInt(string value, int defaultValue)
        {
            // Null or empty text returns the default without parsing; otherwise int.TryParse with
            // the current culture decides, and any failure also gives the default.
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            if (!int.TryParse(value, out var result))
            {
                return defaultValue;
            }
            return result;
        }

        public static Color ParseColor(string value, Color defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            // Unlike ParseInt, only null or empty text falls back. Text the converter cannot read,
            // such as an unknown color name, raises its exception to the caller; names like "Red"
            // and #-prefixed hex forms are accepted.
            return (Color)ColorConverter.ConvertFromString(value);
        }
    }
}
