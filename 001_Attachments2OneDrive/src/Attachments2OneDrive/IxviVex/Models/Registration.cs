using System;
using Newtonsoft.Json;

namespace IxviVex.Models
{
    /// <summary>
    /// Used both as the request body and as the parsed reply. The value-type fields are nullable so
    /// they stay null, and are left out, when a request does not set them.
    /// </summary>
    public class Registration
    {
        public string emailAddress { get; set; }                 // must match the email address in the UI
        public string serialNumber { get; set; }                 // Product serial number
        public bool? hadTrial { get; set; }                      // Registry indication if trial had been used
        public DateTime? expiryDate { get; set; }                // Account expires on this date
        public string supportContact { get; set; }               // a support contact persons name displayed in the app
        public string supportCompany { get; set; }               // a support company name displayed in the app
        public string supportEmail { get; set; }                 // a support email contact displayed in the app
        public bool? isActive { get; set; }                      // account active?
        public DateTime? lastNotificationSentDate { get; set; }  // last date a notification was sent
        public string token { get; set; }                        // encrypted field returned in response so that the cliet can save to a file
        public string error { get; set; }                        // error info returned
   }

}
