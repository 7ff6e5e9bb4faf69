/*
 * Keeps process-wide default property values, either global by property name or scoped to a type
 * id under the key "typeId@propName", and reads them back with the scoped entry taking precedence.
 */
using System.Collections.Generic;

namespace Ixdalin.MapView.Core.Desktop.Manager
{
    public static class DefaultPropertiesManager
    {
        public static void SetDefault<T>(string propName, T value)
        {
            _dictProps[propName] = new PropertyEntry<T>(value);
        }

        public static void SetDefault<T>(string typeId, string propName, T value)
        {
            string key = typeId + "@" + propName;
            _dictProps[key] = new PropertyEntry<T>(value);
        }

        public static T GetProperty<T>(string typeId, string propName)
        {
            string key = typeId + "@" + propName;
            // Scoped key first, then the bare name: after SetDefault("Color", a) and
            // SetDefault("Pin", "Color", b), GetProperty("Pin", "Color") gives b and
            // GetProperty("Door", "Color") gives a.
            if (!_dictProps.TryGetValue(key, out object entry) && !_dictProps.TryGetValue(propName, out entry))
            {
                throw new System.InvalidOperationException("Property " + key + " not found");
            }

            // The entry must have been stored with exactly the same T, so a value stored as int
            // cannot be read back as long.
            if (!(entry is PropertyEntry<T> memEntry))
            {
                throw new System.InvalidOperationException("Wrong property type for key " + key);
            }

            return memEntry.Value;
        }

        private class PropertyEntry<T>
        {
            private readonly T _value;

            public PropertyEntry(T value)
            {
                _value = value;
            }

            public T Value => _value;
        }

        private static readonly Dictionary<string, object> _dictProps = new Dictionary<string, object>();
    }
}
