/*
 * Stands in for the Xceed WPF toolkit's PropertyGrid. It lists the properties of SelectedObject
 * that PropertyDefinitions name (all browsable properties when there are no definitions), grouped
 * by category and ordered by DisplayOrder, each with an editor: the ITypeEditor of an [Editor]
 * attribute, a combo box for [ItemsSource] properties and enums, a check box for bool and a text
 * box (through the type's TypeConverter) for the rest. Properties marked [Browsable(false)] are
 * not shown. Changes the object reports through INotifyPropertyChanged are shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Xceed.Wpf.Toolkit.PropertyGrid.Editors;

namespace Xceed.Wpf.Toolkit.PropertyGrid
{
    /// <summary>
    /// Lists the selected object's properties as label and editor rows in a two-column Grid, which
    /// OnApplyTemplate puts into the template's PART_Scroll. Setting SelectedObject or
    /// PropertyDefinitions clears and rebuilds all rows, creating one PropertyItem per shown
    /// property and choosing its editor. Edits go through the PropertyItem's Value to the object
    /// and come back as PropertyValueChanged. Property changes the object reports from any thread
    /// are marshalled to the dispatcher. They refresh the matching items, or all of that object's
    /// items when the property name is empty.
    /// </summary>
    public delegate void PropertyValueChangedEventHandler(object sender, PropertyValueChangedEventArgs e);

    public class PropertyValueChangedEventArgs : RoutedEventArgs
    {
        public PropertyValueChangedEventArgs(RoutedEvent routedEvent, object source, object oldValue, object newValue)
            : base(routedEvent, source)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }

    public class PropertyGrid : Control
    {
        private readonly Grid _rows = new Grid();
        private readonly List<PropertyItem> _items = new List<PropertyItem>();

        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(
            nameof(SelectedObject), typeof(object), typeof(PropertyGrid), new PropertyMetadata(null, OnSelectedObjectChanged));

        /// <summary>
        /// Any non-null collection here limits the grid to the properties it names. With
        /// AutoGenerateProperties at its default of true, the library still lists every property
        /// and only adjusts the ones the definitions name.
        /// </summary>
        public static readonly DependencyProperty PropertyDefinitionsProperty = DependencyProperty.Register(
            nameof(PropertyDefinitions), typeof(PropertyDefinitionCollection), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, _) => ((PropertyGrid)d).Rebuild()));

        public static readonly RoutedEvent SelectedObjectChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(SelectedObjectChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(PropertyGrid));

        public static readonly RoutedEvent PropertyValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(PropertyValueChanged), RoutingStrategy.Bubble, typeof(PropertyValueChangedEventHandler), typeof(PropertyGrid));

        static PropertyGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PropertyGrid), new FrameworkPropertyMetadata(typeof(PropertyGrid)));
        }

        public PropertyGrid()
        {
            _rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _rows.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
        }

        /// <summary>
        /// The object whose properties are shown and edited.
        /// </summary>
        public object SelectedObject
        {
            get => GetValue(SelectedObjectProperty);
            set => SetValue(SelectedObjectProperty, value);
        }

        /// <summary>
        /// The properties shown; null shows every browsable property.
        /// </summary>
        public PropertyDefinitionCollection PropertyDefinitions
        {
            get => (PropertyDefinitionCollection)GetValue(PropertyDefinitionsProperty);
            set => SetValue(PropertyDefinitionsProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<object> SelectedObjectChanged
        {
            add => AddHandler(SelectedObjectChangedEvent, value);
            remove => RemoveHandler(SelectedObjectChangedEvent, value);
        }

        /// <summary>
        /// Raised after an edited value has been written to the selected object.
        /// </summary>
        public event PropertyValueChangedEventHandler PropertyValueChanged
        {
            add => AddHandler(PropertyValueChangedEvent, value);
            remove => RemoveHandler(PropertyValueChangedEvent, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_Scroll") is ScrollViewer scrollViewer)
                scrollViewer.Content = _rows;
        }

        internal void RaisePropertyValueChanged(PropertyItem item, object oldValue, object newValue)
        {
            RaiseEvent(new PropertyValueChangedEventArgs(PropertyValueChangedEvent, item, oldValue, newValue));
        }

        private static void OnSelectedObjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var grid = (PropertyGrid)d;
            if (e.OldValue is INotifyPropertyChanged oldObject)
                oldObject.PropertyChanged -= grid.OnObjectPropertyChanged;
            if (e.NewValue is INotifyPropertyChanged newObject)
                newObject.PropertyChanged += grid.OnObjectPropertyChanged;

            grid.Rebuild();
            grid.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, SelectedObjectChangedEvent));
        }

        private void OnObjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnObjectPropertyChanged(sender, e)));
                return;
            }

            foreach (var item in _items.Where(i => i.Instance == sender
                && (string.IsNullOrEmpty(e.PropertyName) || i.Descriptor.Name == e.PropertyName)))
            {
                item.Refresh();
            }
        }

        private void Rebuild()
        {
            _items.Clear();
            _rows.Children.Clear();
            _rows.RowDefinitions.Clear();

            var selectedObject = SelectedObject;
            if (selectedObject == null)
            {
                return;
            }

            var descriptors = TypeDescriptor.GetProperties(selectedObject);
            // Categories sort by name only, where the library also honours CategoryOrder
            // attributes. TargetProperties entries match exact property names only, where the
            // library also accepts types and names with a * wildcard.
            var rows = PropertyDefinitions == null
                ? descriptors.Cast<PropertyDescriptor>()
                    .Where(p => p.IsBrowsable)
                    .OrderBy(p => p.Category).ThenBy(p => p.DisplayName)
                    .Select(p => (Descriptor: p, Category: p.Category, DisplayName: p.DisplayName))
                : PropertyDefinitions
                    .OrderBy(def => def.Category).ThenBy(def => def.DisplayOrder ?? int.MaxValue)
                    .SelectMany(def => (def.TargetProperties ?? new string[0]).OfType<string>()
                        .Select(name => descriptors[name])
                        .Where(p => p != null && p.IsBrowsable)
                        .Select(p => (Descriptor: p, Category: def.Category ?? p.Category, DisplayName: def.DisplayName ?? p.DisplayName)));

            string category = null;
            foreach (var row in rows)
            {
                if (row.Category != category)
                {
                    category = row.Category;
                    AddRow(new Border
                    {
                        Background = Brushes.LightGray,
                        Padding = new Thickness(4, 2, 4, 2),
                        Child = new TextBlock { Text = category, FontWeight = FontWeights.Bold },
                    }, null);
                }

                var item = new PropertyItem(this, selectedObject, row.Descriptor);
                _items.Add(item);
                AddRow(new TextBlock
                {
                    Text = row.DisplayName,
                    Margin = new Thickness(4, 2, 4, 2),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                }, CreateEditor(item));
            }
        }

        /// <summary>
        /// Adds a row; a row without an editor spans both columns.
        /// </summary>
        private void AddRow(FrameworkElement label, FrameworkElement editor)
        {
            var rowIndex = _rows.RowDefinitions.Count;
            _rows.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetRow(label, rowIndex);
            Grid.SetColumnSpan(label, editor == null ? 2 : 1);
            _rows.Children.Add(label);

            if (editor != null)
            {
                editor.Margin = new Thickness(2);
                Grid.SetRow(editor, rowIndex);
                Grid.SetColumn(editor, 1);
                _rows.Children.Add(editor);
            }
        }

        private static FrameworkElement CreateEditor(PropertyItem item)
        {
            var typeEditor = item.Descriptor.Attributes.OfType<EditorAttribute>()
                .Select(a => Type.GetType(a.EditorTypeName))
                .FirstOrDefault(t => t != null && typeof(ITypeEditor).IsAssignableFrom(t));
            if (typeEditor != null)
            {
                return ((ITypeEditor)Activator.CreateInstance(typeEditor)).ResolveEditor(item);
            }

            var mode = item.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay;
            var itemsSource = item.Descriptor.Attributes.OfType<ItemsSourceAttribute>().FirstOrDefault();
            if (itemsSource != null)
            {
                var choices = ((IItemsSource)Activator.CreateInstance(itemsSource.Type)).GetValues();
                var comboBox = new ComboBox
                {
                    ItemsSource = choices,
                    DisplayMemberPath = nameof(Item.DisplayName),
                    SelectedValuePath = nameof(Item.Value),
                    IsEnabled = !item.IsReadOnly,
                };
                comboBox.SetBinding(Selector.SelectedValueProperty, new Binding(nameof(PropertyItem.Value))
                {
                    Source = item,
                    Mode = mode,
                    Converter = new ChoiceValueConverter(item, choices),
                });
                return comboBox;
            }

            if (item.ValueType.IsEnum)
            {
                var comboBox = new ComboBox
                {
                    ItemsSource = Enum.GetValues(item.ValueType),
                    IsEnabled = !item.IsReadOnly,
                };
                comboBox.SetBinding(Selector.SelectedItemProperty, new Binding(nameof(PropertyItem.Value)) { Source = item, Mode = mode });
                return comboBox;
            }

            if (item.ValueType == typeof(bool))
            {
                var checkBox = new PropertyGridEditorCheckBox { IsEnabled = !item.IsReadOnly };
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(PropertyItem.Value)) { Source = item, Mode = mode });
                return checkBox;
            }

            var textBox = new TextBox { IsReadOnly = item.IsReadOnly };
            textBox.SetBinding(TextBox.TextProperty, new Binding(nameof(PropertyItem.Value))
            {
                Source = item,
                Mode = mode,
                Converter = new TextValueConverter(item),
                ValidatesOnExceptions = true,
            });
            // Enter commits the text like leaving the box does.
            textBox.KeyDown += (_, e) =>
            {
                if (e.Key == Key.Enter)
                    textBox.GetBindingExpression(TextBox.TextProperty)?.UpdateSource();
            };
            return textBox;
        }

        /// <summary>
        /// Shows a value as text and parses edited text, both through the property type's
        /// TypeConverter; an empty text gives null for types that allow it.
        /// </summary>
        private class TextValueConverter : IValueConverter
        {
            private readonly PropertyItem _item;

            public TextValueConverter(PropertyItem item)
            {
                _item = item;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value == null ? string.Empty : TypeDescriptor.GetConverter(_item.ValueType).ConvertToString(null, culture, value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var text = (string)value;
                if (_item.ValueType == typeof(string))
                {
                    return text;
                }

                if (string.IsNullOrEmpty(text) && (!_item.Descriptor.PropertyType.IsValueType || _item.ValueType != _item.Descriptor.PropertyType))
                {
                    return null;
                }

                return TypeDescriptor.GetConverter(_item.ValueType).ConvertFromString(null, culture, text);
            }
        }

        /// <summary>
        /// Maps a property value to the choice whose value equals it (also when the types differ,
        /// e.g. an int choice for a string property), and a chosen value back to the property type.
        /// </summary>
        private class ChoiceValueConverter : IValueConverter
        {
            private readonly PropertyItem _item;
            private readonly IList<Item> _choices;

            public ChoiceValueConverter(PropertyItem item, IList<Item> choices)
            {
                _item = item;
                _choices = choices;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var text = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                return _choices.FirstOrDefault(c => Equals(c.Value, value)
                    || System.Convert.ToString(c.Value, CultureInfo.InvariantCulture) == text)?.Value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return _item.ConvertToPropertyType(value);
            }
        }
    }
}
