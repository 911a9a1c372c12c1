/*
 * Plain registration record holding identity, trial, expiry, support contact, token and error
 * fields, with no logic.
 */
using System;
using System.Web.Mail;

namespace IxviVex.Models {

	public class Registration {
		public string emailAddress { get; set; }
		public string serialNumber { get; set; }
		public bool? hadTrial { get; set; }
		public DateTime? expiryDate { get; set; }
		public string supportContact { get; set; }
		public string supportCompany { get; set; }
		public string supportEmail { get; set; }
		public bool isActive { get; set; }
		public DateTime? lastNotificationSentDate { get; set; }
		public string token { get; set; }
		public string error { get; set; }

		/// <summary>
		/// New records start inactive until isActive is assigned.
		/// </summary>
		public Registration() {
			this.isActive = false;
        }

	}
}
