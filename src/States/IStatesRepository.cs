using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop.States
{
    /// <summary>
    /// Repository for dealing with States
    /// </summary>
    public interface IStatesRepository
    {
        /// <summary>
        /// Get the register state of a given source ID (sceneNode)
        /// </summary>
        /// <param name="sourceId">The source id (sceneNode)</param>
        /// <returns>The real-time state</returns>
        /// <returns><see langword="null"/> if the source has not emited any state yet</returns>
        Task<StateModel> GetAsync(string sourceId);

        /// <summary>
        /// Subscribe a callback to new state arrival
        /// </summary>
        /// <param name="stateCallback">The state callback</param>
        /// <returns>The un-subscription disposable </returns>
        Task<IAsyncDisposable> SubscribeAsync(Func<StateModel, Task> stateCallback);
    }
}
