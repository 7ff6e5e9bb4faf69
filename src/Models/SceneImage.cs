/*
 * Holds the bytes of a scene image together with their content type.
 */
namespace Ixdalin.MapView.Core.Desktop.Models
{
    public class SceneImage
    {
        public string ContentType { get; set; }
        public byte[] Image { get; set; }
    }
}
