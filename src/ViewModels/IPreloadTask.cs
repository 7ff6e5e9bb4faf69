using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    /// <summary>
    /// Interface for an asynchronous task marked as preload task of the scenes.
    /// </summary>
    public interface IPreloadTask
    {
        /// <summary>
        /// Displayname of the task shown as progress overlay text. If null, no overlay is shown.
        /// </summary>
        string ProgressText { get; }

        /// <summary>
        /// Method called when the task need to be executed.
        /// </summary>
        Task ExecuteAsync();
    }
}
