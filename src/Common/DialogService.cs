/*
 * Implements IDialogService by passing info and error messages unchanged to the matching
 * MessageBoxes methods and returning their tasks.
 */
using System;
using System.Threading.Tasks;

namespace Ixdalin.MapView.Core.Desktop.Common
{
    public class DialogService : IDialogService
    {
        public Task DoInfoAsync(string message) => MessageBoxes.DoInfoAsync(message);

        public Task DoErrorAsync(string message, Exception exception) => MessageBoxes.DoErrorAsync(message, exception);
    }
}
