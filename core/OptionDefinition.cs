/*
 * Describes one option a module brings along: its name and the value it has until it is set.
 */
using System;

namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// A module specific option.
    /// </summary>
    public class OptionDefinition
    {
        public OptionDefinition(string name, string defaultValue)
        {
            Name = string.IsNullOrEmpty(name) ? throw new ArgumentNullException(nameof(name)) : name;
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// The option's name, the key used with <see cref="IModuleOptionsProvider"/>.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The value used while the option is not set.
        /// </summary>
        public string DefaultValue { get; }
    }
}
