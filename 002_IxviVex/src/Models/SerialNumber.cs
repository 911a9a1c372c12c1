/*
 * Plain record for a domain's serial number with expiry, month duration, creation date, active
 * flag and error text.
 */
using System;

namespace IxviVex.Models {
	public class SerialNumber {
		public string domain { get; set; }
		public string serialNumber { get; set; }
		public DateTime? expiryDate { get; set; }
		public int? durationMonths { get; set; }
		public DateTime? createDate { get; set; }
		public bool isActive { get; set; }
		public string error { get; set; }

        public SerialNumber() {
			this.isActive = false;
        }

	}
}
