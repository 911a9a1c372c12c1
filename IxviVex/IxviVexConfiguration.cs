namespace IxviVex
{
    /// <summary>How GraphAPI asks for Outlook data.</summary>
    public static class IxviVexConfiguration
    {
        /// <summary>Page size of message and contact requests.</summary>
        public static int MaxInboxRequests { get; set; } = 25;

        /// <summary>Whether Outlook items are identified by immutable ids.</summary>
        public static bool UseImmutableID { get; set; } = true;
    }
}
