/*
 * Access events (issue 9), the part that runs without WPF: how a list entry names the credential
 * holder. AccessEventsListViewModel itself (WpfContext, Visibility, BitmapImage) and the device
 * filter tree (MapElement) load WPF and get no test here.
 */
using Ixdalin.MapView.Client.Models;
using Ixdalin.MapView.Core.Desktop.Models;
using Xunit;

namespace Ixdalin.MapView.Tests
{
    public class AccessEventsTests
    {
        [Theory]
        [InlineData("Ann", "Lee", "4711", "Ann Lee (4711)")]
        [InlineData(null, "Lee", "XXXXXXXXXXXXXXXX", "Lee")]
        [InlineData("", null, "4711", "4711")]
        [InlineData(null, null, null, "")]
        public void EventEntry_NamesTheHolderAndHidesAMaskedCardNumber(string firstName, string lastName, string cardNumber, string expected)
        {
            var entry = new AccessEventVisual(new AccessEvent
            {
                CredentialHolderFirstName = firstName, CredentialHolderLastName = lastName, CredentialNumber = cardNumber
            });

            Assert.Equal(expected, entry.CredentialHolderInfo);
        }
    }
}
