namespace IxviVex.UI.Act
{
    /// <summary>
    /// The texts of the settings program's messages.
    /// </summary>
    internal static class Resources
    {
        public const string ErrorSchedulingTask = "The scheduled task could not be created: ";
        public const string ERROR = "Error";
    }
}
