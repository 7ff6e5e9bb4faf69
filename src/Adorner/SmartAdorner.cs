/*
 * Adorner that shows the content of a DataTemplate over an element while the attached Visible
 * property of the element is true. The content gets the element's DataContext. The adorner is
 * added to the element's adorner layer when Visible turns true or the element loads, and removed
 * when Visible turns false or the element unloads.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace Ixdalin.MapView.Core.Desktop.Adorner
{
    public class SmartAdorner : System.Windows.Documents.Adorner
    {
        /// <summary>
        /// Shows the adorner while true.
        /// </summary>
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.RegisterAttached(
            "Visible", typeof(bool), typeof(SmartAdorner), new PropertyMetadata(false, OnVisibleChanged));

        /// <summary>
        /// Template of the content shown over the element.
        /// </summary>
        public static readonly DependencyProperty TemplateProperty = DependencyProperty.RegisterAttached(
            "Template", typeof(DataTemplate), typeof(SmartAdorner));

        /// <summary>
        /// The adorner currently shown for an element.
        /// </summary>
        private static readonly DependencyProperty _instanceProperty = DependencyProperty.RegisterAttached(
            "Instance", typeof(SmartAdorner), typeof(SmartAdorner));

        private readonly FrameworkElement _content;

        private SmartAdorner(FrameworkElement adornedElement, DataTemplate template) : base(adornedElement)
        {
            _content = (FrameworkElement)template.LoadContent();
            _content.SetBinding(DataContextProperty, new Binding(nameof(DataContext)) { Source = adornedElement });
            AddVisualChild(_content);
        }

        public static bool GetVisible(DependencyObject element) => (bool)element.GetValue(VisibleProperty);

        public static void SetVisible(DependencyObject element, bool value) => element.SetValue(VisibleProperty, value);

        public static DataTemplate GetTemplate(DependencyObject element) => (DataTemplate)element.GetValue(TemplateProperty);

        public static void SetTemplate(DependencyObject element, DataTemplate value) => element.SetValue(TemplateProperty, value);

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _content;

        protected override Size ArrangeOverride(Size finalSize)
        {
            _content.Arrange(new Rect(finalSize));
            return finalSize;
        }

        private static void OnVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element)
            {
                return;
            }

            element.Loaded -= Element_LoadedOrUnloaded;
            element.Unloaded -= Element_LoadedOrUnloaded;
            element.Loaded += Element_LoadedOrUnloaded;
            element.Unloaded += Element_LoadedOrUnloaded;
            Update(element);
        }

        private static void Element_LoadedOrUnloaded(object sender, RoutedEventArgs e)
        {
            Update((FrameworkElement)sender);
        }

        /// <summary>
        /// Removes the shown adorner, then adds a new one if the element is loaded and Visible.
        /// </summary>
        private static void Update(FrameworkElement element)
        {
            if (element.GetValue(_instanceProperty) is SmartAdorner shown)
            {
                (VisualTreeHelper.GetParent(shown) as AdornerLayer)?.Remove(shown);
                element.ClearValue(_instanceProperty);
            }

            var template = GetTemplate(element);
            if (!GetVisible(element) || !element.IsLoaded || template == null)
            {
                return;
            }

            var layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
            {
                return;
            }

            var adorner = new SmartAdorner(element, template);
            layer.Add(adorner);
            element.SetValue(_instanceProperty, adorner);
        }
    }
}
