/*
 * Plain data holder for one registration: identity, product, trial and expiry state, support
 * contact details, a token and an error text, with no behaviour of its own.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using IxviVex.Models;

namespace IxviVex {
	public class Registration {
		public string emailAddress { get; set; }
		public string serialNumber { get; set; }
		public string productId { get; set; }
		public bool? hadTrial { get; set; }
		public DateTime? expiryDate { get; set; }
		public string supportContact { get; set; }
		public string supportCompany { get; set; }
		public string supportEmail { get; set; }
		/// <summary>
		/// Nullable, so an unset state stays distinct from false.
		/// </summary>
		public bool? isActive { get; set; }
		public DateTime? lastNotificationSentDate { get; set; }
		public string token { get; set; }
		public string error { get; set; }
    }
}
