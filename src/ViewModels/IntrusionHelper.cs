/*
 * Runs an intrusion command on one element or on several, after asking the user to confirm when an
 * all-on arming command targets something not ready to arm. Confirmation uses a ConfirmationDialog
 * shown on the dialog host named by MainWindowDialogHost. Only an explicit false answer stops the
 * command. Both methods then hand the broker call and the backend-offline message to
 * policy.ExecuteAsync.
 */
using System;
using System.Threading.Tasks;
using Ixdalin.MapView.Core.Commands;
using Ixdalin.MapView.Core.Desktop.Constants;
using Ixdalin.MapView.Core.Desktop.Dialogs;
using Ixdalin.MapView.Core.Desktop.Properties;
using Ixdalin.MapView.Core.Policies;
using MaterialDesignThemes.Wpf;

namespace Ixdalin.MapView.Core.Desktop.ViewModels
{
    internal sealed class IntrusionHelper
    {
        /// <summary>
        /// Identifier passed to DialogHost.Show; it must match the Identifier of a DialogHost that
        /// is loaded when a confirmation is shown.
        /// </summary>
        private const string MainWindowDialogHost = "MainWindowDialogHost";

        /// <summary>
        /// isReadyToArm is supplied by the caller and only affects commands that
        /// IsAllOnArmingCommand accepts; other commands run without a prompt.
        /// </summary>
        internal static async Task ExecArmingCommandAsync(IMapViewPolicy policy, IMapViewerModule provider, CommandDescriptor commandDescriptor,
            string elementId, bool isReadyToArm)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            if (policy == null)
                throw new ArgumentNullException(nameof(policy));

            if (commandDescriptor == null)
                throw new ArgumentNullException(nameof(commandDescriptor));

            if (CommandTypeConstants.IsAllOnArmingCommand(commandDescriptor.Id) &&
                !isReadyToArm)
            {
                var messageText = Resources.AlarmListViewModel_MsgQueryFmtConfirmArmOnNotReadyToArm;

                var confirmationDialog = new ConfirmationDialog
                {
                    MessageText = messageText
                };

                var result = await DialogHost.Show(confirmationDialog, MainWindowDialogHost);
                // Only a boolean false cancels; a null result, such as a dialog closed without a
                // value, or any other value lets the command run.
                if (result is bool && ((bool) result == false))
                {
                    return;
                }
            }

            var errMsg = Resources.MsgErrorBackendOffline;

            // ConfigureAwait(true) resumes on the captured context, so code after the await in the
            // caller continues on the UI thread.
            await policy.ExecuteAsync(() => { return provider.CommandBroker.ExecuteAsync(commandDescriptor.Id, elementId); }, errMsg)
                .ConfigureAwait(true);
        }

        internal static async Task ExecArmingCommandBulkAsync(IMapViewPolicy policy, IMapViewerModule provider, CommandDescriptor commandDescriptor,
            string[] elementIds, string[] areaNamesNotReadyToArm)
        {
            if (provider == null)
                throw new ArgumentNullException(nameof(provider));

            if (policy == null)
                throw new ArgumentNullException(nameof(policy));

            if (commandDescriptor == null)
                throw new ArgumentNullException(nameof(commandDescriptor));

            // The prompt appears only when at least one area name is listed and the command is an
            // all-on arming command; with an empty array the command runs directly.
            if (areaNamesNotReadyToArm.Length > 0 && CommandTypeConstants.IsAllOnArmingCommand(commandDescriptor.Id))
            {
                var messageText = Resources.AlarmListViewModel_MsgQueryFmtConfirmArmOnMultipleNotReadyToArm;
                // Format argument {0} is a newline, {1} the comma-joined names (for example "A,
                // B") and {2} the fixed text "are not".
                var messageTextFinal = string.Format(messageText, Environment.NewLine, string.Join(", ", areaNamesNotReadyToArm), "are not");

                var confirmationDialog = new ConfirmationDialog
                {
                    MessageText = messageTextFinal
                };

                var result = await DialogHost.Show(confirmationDialog, MainWindowDialogHost);
                if (result is bool && ((bool)result == false))
                {
                    return;
                }
            }

            var errMsg = Resources.MsgErrorBackendOffline;

            // The whole elementIds array goes to the broker's bulk call at once rather than
            // element by element.
            await policy.ExecuteAsync(() => { return provider.CommandBroker.ExecuteBulkAsync(commandDescriptor.Id, elementIds); }, errMsg)
                .ConfigureAwait(true);
        }
    }
}
