/*
 * Holds a user's sign-in and registration details for binding in the setup UI, and derives display
 * text from them. Each setter returns early when the value is unchanged. Otherwise it raises
 * change notifications for the property itself and for every computed property that reads it, so
 * bound labels refresh together. The registration status text is rebuilt on each read by
 * decrypting the stored registration token.
 */
using Microsoft.Graph;
using System;
using System.Security.AccessControl;

namespace IxviVex.UI
{
    public class UserCredentials : BaseViewModel
    {
        public string emailAddress
        {
            get => _emailAddress;
            set
            {
                if (string.Equals(_emailAddress, value)) return;
                _emailAddress = value;
                // registrationStatus compares the token's email with this address, so an email
                // change must refresh it too.
                OnPropertyChanged(nameof(registrationStatus));
                OnPropertyChanged(nameof(emailAddress));
            }
        }
        public DateTimeOffset? lastActDbSyncDate
        {
            get
            {
                return _lastActDbSyncDate;
            }
            set
            {
                if (Nullable.Equals(lastActDbSyncDate, value)) return;
                _lastActDbSyncDate = value;
                OnPropertyChanged(nameof(lastActDbSyncDate));
            }
        }
        /// <summary>
        /// isAuthorised and authoriseLabel are computed from this token, so they are notified along
        /// with it.
        /// </summary>
        public string accessToken { get => _accessToken; set { if (string.Equals(_accessToken, value)) return; _accessToken = value; OnPropertyChanged(nameof(isAuthorised)); OnPropertyChanged(nameof(authoriseLabel)); OnPropertyChanged(nameof(accessToken)); } }
        public bool isAuthorised => string.IsNullOrEmpty(accessToken) == false;
        public string authoriseLabel => (isAuthorised) ? "Authorised" : "Not authorised";
        public string registrationToken
        {

            get { return _registrationToken; }
            // Changing the token changes the decrypted status, hence the extra notification.
            set { if (string.Equals(_registrationToken, value)) return; _registrationToken = value; OnPropertyChanged(nameof(registrationStatus)); OnPropertyChanged(nameof(registrationToken)); }
        }
        public string registrationStatus
        {
            get
            {
                return GetRegistrationStatus();
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins: blank token, failed decryption,
        /// email mismatch, past expiry, missing expiry, blank serial, then fully OK.
        /// </summary>
        private string GetRegistrationStatus()
        {
            if (string.IsNullOrWhiteSpace(this.registrationToken)) return "";
            Token token = Token.DecryptToken(this.registrationToken);
            if (token == null) return $"Serial number: not registered\nEmail address: not registered";
            if (string.IsNullOrWhiteSpace(token.emailAddress) == false && token.emailAddress.Equals(this.emailAddress) == false) return $"Serial number: registered and OK\nEmail address: registered to another address";
            if (token.expiryDate.HasValue && (token.expiryDate.Value < DateTime.Today)) return $"Serial number: registered and OK\nEmail address: registered but expired {token.expiryDate.Value:dd-MMM-yyyy hh:mm}";
            // Later messages read expiryDate.Value, so a token without an expiry returns empty
            // text first.
            if (token.expiryDate.HasValue == false) return "";
            if (string.IsNullOrWhiteSpace(token.serialNumber) == true) return $"Serial number: not registered\nEmail address: registered and OK (expires {token.expiryDate.Value:dd-MMM-yyyy hh:mm})";
            return $"Serial number: registered and OK\nEmail address: registered and OK (expires {token.expiryDate.Value:dd-MMM-yyyy hh:mm})";
        }
        private string _emailAddress;
        private DateTimeOffset? _lastActDbSyncDate;
        private string _accessToken;
        private string _registrationToken;
    }
}
