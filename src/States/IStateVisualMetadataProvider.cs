using System.Threading.Tasks;
using Ixdalin.MapView.Core.Desktop.SceneNodes;
using Ixdalin.MapView.Core.Desktop.States;

namespace Ixdalin.MapView.Core.Desktop.States
{
    /// <summary>
    /// Provides more information about state graphical representation
    /// </summary>
    public interface IStateVisualMetadataProvider
    {
        /// <summary>
        /// Gets the visual metadata for a given state - meant to be asynchronous in case of additiona input from a configuration source
        /// </summary>
        /// <param name="descriptor">The state</param>
        /// <returns>Visual metadata containing the color and the blinking configuration</returns>
        Task<StateVisualSpecification> GetSpecificationAsync(StateDescriptor descriptor);
    }
}
