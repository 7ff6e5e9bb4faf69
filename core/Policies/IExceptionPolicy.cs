/*
 * Decides how a failure is treated: whether it can be handled, whether it is transient (the
 * backend is unreachable), and reports it to the user.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Policies
{
    /// <summary>
    /// Classifies and reports exceptions.
    /// </summary>
    public interface IExceptionPolicy
    {
        /// <summary>
        /// True when the policy handles the exception.
        /// </summary>
        bool CanHandle(Exception exception);

        /// <summary>
        /// True when the exception means the backend could not be reached, so a retry may work.
        /// </summary>
        bool IsTransientError(Exception exception);

        /// <summary>
        /// Reports the exception to the user with the message.
        /// </summary>
        Task HandleAsync(Exception exception, string userFriendlyMessage);

        /// <summary>
        /// Clears a pending logoff so failures are reported again.
        /// </summary>
        void Reset();
    }
}
