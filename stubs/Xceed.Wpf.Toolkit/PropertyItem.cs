/*
 * Stands in for the Xceed WPF toolkit's PropertyItem: one row of a PropertyGrid. Its Value is a
 * dependency property that editors bind to; a value set on it (other than by a refresh from the
 * object) is written to the object's property, and the grid then reports the change.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    public class PropertyItem : DependencyObject
    {
        private readonly PropertyGrid _grid;
        private bool _refreshing;
        private bool _loaded;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(PropertyItem), new PropertyMetadata(null, OnValueChanged));

        internal PropertyItem(PropertyGrid grid, object instance, PropertyDescriptor descriptor)
        {
            _grid = grid;
            Instance = instance;
            Descriptor = descriptor;
            Refresh();
            _loaded = true;
        }

        /// <summary>
        /// True when the property has no setter.
        /// </summary>
        public bool IsReadOnly => Descriptor.IsReadOnly;

        /// <summary>
        /// The property's value; setting it writes the object's property.
        /// </summary>
        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        internal object Instance { get; }

        internal PropertyDescriptor Descriptor { get; }

        /// <summary>
        /// The property type without a Nullable wrapper.
        /// </summary>
        internal Type ValueType => Nullable.GetUnderlyingType(Descriptor.PropertyType) ?? Descriptor.PropertyType;

        /// <summary>
        /// Reads the value from the object without writing it back. A getter that throws shows
        /// no value, as a binding to the property would.
        /// </summary>
        internal void Refresh()
        {
            _refreshing = true;
            try
            {
                object value;
                try
                {
                    value = Descriptor.GetValue(Instance);
                }
                catch (Exception)
                {
                    value = null;
                }

                Value = value;
            }
            finally
            {
                _refreshing = false;
            }
        }

        /// <summary>
        /// Converts a value of another type (e.g. an int choice for a string property) to the
        /// property type.
        /// </summary>
        internal object ConvertToPropertyType(object value)
        {
            if (value == null || ValueType.IsInstanceOfType(value))
            {
                return value;
            }

            var converter = TypeDescriptor.GetConverter(ValueType);
            return converter.CanConvertFrom(value.GetType())
                ? converter.ConvertFrom(null, CultureInfo.InvariantCulture, value)
                : converter.ConvertFromInvariantString(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (PropertyItem)d;
            // A change the object itself reports is announced too, without writing it back.
            if (item._refreshing)
            {
                if (item._loaded)
                    item._grid.RaisePropertyValueChanged(item, e.OldValue, e.NewValue);
                return;
            }

            if (item.IsReadOnly)
            {
                return;
            }

            item.Descriptor.SetValue(item.Instance, item.ConvertToPropertyType(e.NewValue));
            item._grid.RaisePropertyValueChanged(item, e.OldValue, e.NewValue);
        }
    }
}
