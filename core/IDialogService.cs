/*
 * Lets modules show a message to the user without knowing the host's windows.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core
{
    /// <summary>
    /// Shows informational and error messages; each task completes when the user closed the message.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows an informational message.
        /// </summary>
        Task DoInfoAsync(string message);

        /// <summary>
        /// Shows an error message for the exception.
        /// </summary>
        Task DoErrorAsync(string message, Exception exception);
    }
}
