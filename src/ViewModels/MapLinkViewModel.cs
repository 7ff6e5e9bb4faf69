/*
 * Describes one kind of map link offered in the editor: its id prefix, display name, icon size and
 * icon set.
 */
namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    using System.Windows.Media;
    using Ixdalin.MapView.Core.Desktop.SceneNodes;

    public class MapLinkViewModel : BaseEditorViewModel
    {
        public string IdPrefix { get; set; }

        public string Name { get; set; }

        public int IconSize { get; set; }

        public IconSet IconSet { get; set; }

        /// <summary>
        /// The image is always requested at 32 regardless of IconSize, and is null while no IconSet
        /// is assigned.
        /// </summary>
        public ImageSource ImageSource => IconSet?.GetImageSource(32.0, false);
    }
}
