/*
 * Stands in for the Xceed WPF toolkit's editor types: a property marked with
 * [Editor(typeof(T), typeof(T))] where T is an ITypeEditor is edited in a PropertyGrid by the
 * element T creates.
 */
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Editors
{
    public interface ITypeEditor
    {
        /// <summary>
        /// Creates the element that edits <paramref name="propertyItem"/>'s Value.
        /// </summary>
        FrameworkElement ResolveEditor(PropertyItem propertyItem);
    }

    /// <summary>
    /// The check box a PropertyGrid edits bool properties with.
    /// </summary>
    public class PropertyGridEditorCheckBox : CheckBox
    {
    }
}
