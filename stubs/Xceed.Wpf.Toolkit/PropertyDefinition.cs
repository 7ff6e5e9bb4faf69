/*
 * Stands in for the Xceed WPF toolkit's property definitions: which properties of the selected
 * object a PropertyGrid shows, under which category and name, and in which order.
 */
using System.Collections;
using System.Collections.ObjectModel;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyDefinition
    {
        /// <summary>
        /// Names of the properties this definition applies to.
        /// </summary>
        public IList TargetProperties { get; set; }

        public string Category { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        /// Position within the category; definitions without one come last.
        /// </summary>
        public int? DisplayOrder { get; set; }
    }

    public class PropertyDefinitionCollection : Collection<PropertyDefinition>
    {
    }
}
