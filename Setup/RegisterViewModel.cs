namespace IxviVex.UI
{
    /// <summary>
    /// What RegisterForm registers or starts a trial for, and the token the licensing server gave back.
    /// </summary>
    public class RegisterViewModel : BaseViewModel
    {
        public string emailAddress { get; set; }
        public string newSerialNumber { get; set; }
        public string productId { get; set; }
        public Token currentRegistration { get; set; }
        public string newRegistrationToken { get; set; }

        /// <summary>A current registration without a serial number is a trial.</summary>
        public bool isInTrial => currentRegistration != null && string.IsNullOrWhiteSpace(currentRegistration.serialNumber);
    }
}
