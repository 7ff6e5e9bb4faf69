/*
 * Stands in for the Xceed WPF toolkit's items-source attribute: a property marked with it is
 * edited in a PropertyGrid by a combo box of the values the named IItemsSource gives.
 */
using System;
using System.Collections.Generic;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ItemsSourceAttribute : Attribute
    {
        public ItemsSourceAttribute(Type type)
        {
            Type = type;
        }

        /// <summary>
        /// A type implementing <see cref="IItemsSource"/> with a parameterless constructor.
        /// </summary>
        public Type Type { get; }
    }

    public interface IItemsSource
    {
        ItemCollection GetValues();
    }

    /// <summary>
    /// A choice: the value stored in the property and the text shown for it.
    /// </summary>
    public class Item
    {
        public object Value { get; set; }

        public string DisplayName { get; set; }
    }

    public class ItemCollection : List<Item>
    {
        public void Add(object value, string displayName)
        {
            Add(new Item { Value = value, DisplayName = displayName });
        }
    }
}
