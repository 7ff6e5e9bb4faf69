/*
 * Wraps an access event for display, exposing its creation time in local time, a bindable image
 * and text built from the credential holder's name, credential number, company and department.
 * Each text getter skips empty parts so no stray separators appear, and returns an empty string
 * when every part is missing.
 */
using System;
using System.Windows.Media;
using Ixdalin.MapView.Client.Models;

namespace Ixdalin.MapView.Core.Desktop.Models
{
    public class AccessEventVisual : BindableBase
    {
        public AccessEventVisual(AccessEvent accessEvent)
        {
            EventData = accessEvent ?? throw new ArgumentNullException(nameof(accessEvent));
        }

        public AccessEvent EventData { get; }

        public DateTimeOffset LocalCreationTime => EventData.CreationTime.ToLocalTime();

        /// <summary>
        /// Plain flag without change notification, unlike ImageData.
        /// </summary>
        public bool Added { get; set; }

        private ImageSource _imageData;
        public ImageSource ImageData
        {
            get => _imageData;
            // Set through the base class's SetProperty so bound views can see the new image.
            set => SetProperty(ref _imageData, value);
        }

        public string CredentialHolderName
        {
            get
            {
                if (string.IsNullOrEmpty(EventData.CredentialHolderFirstName) &&
                    string.IsNullOrEmpty(EventData.CredentialHolderLastName))
                {
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(EventData.CredentialHolderFirstName))
                {
                    return EventData.CredentialHolderLastName;
                }

                if (string.IsNullOrEmpty(EventData.CredentialHolderLastName))
                {
                    return EventData.CredentialHolderFirstName;
                }

                // Joins first and last name with one space; with first name "A" and an empty last
                // name the result is just "A".
                return EventData.CredentialHolderFirstName + " " + EventData.CredentialHolderLastName;
            }
        }

        /// <summary>
        /// Sixteen X characters; a credential number equal to this is treated as absent.
        /// </summary>
        private static readonly string _maskedValue = new string('X', 16);

        public string CredentialHolderInfo
        {
            get
            {
                if (string.IsNullOrEmpty(CredentialHolderName) && string.IsNullOrEmpty(EventData.CredentialNumber))
                {
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(CredentialHolderName))
                {
                    return EventData.CredentialNumber;
                }

                // An empty or masked number leaves just the name; name "A B" with number "123"
                // gives "A B (123)", and with no name the bare number is shown.
                if (string.IsNullOrEmpty(EventData.CredentialNumber) || EventData.CredentialNumber == _maskedValue)
                {
                    return CredentialHolderName;
                }

                return CredentialHolderName + " (" + EventData.CredentialNumber + ")";
            }
        }

        public string CredentialHolderExtraInfo
        {
            get
            {
                if (string.IsNullOrEmpty(EventData.CompanyName) && string.IsNullOrEmpty(EventData.Department))
                {
                    return string.Empty;
                }

                if (string.IsNullOrEmpty(EventData.CompanyName))
                {
                    return EventData.Department;
                }

                if (string.IsNullOrEmpty(EventData.Department))
                {
                    return EventData.CompanyName;
                }

                // Company "C" with department "D" gives "C - D"; either alone is returned as is.
                return EventData.CompanyName + " - " + EventData.Department;
            }
        }
    }
}
