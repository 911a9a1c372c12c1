namespace IxviVex.Services
{
    /// <summary>
    /// Values that the REST calls share.
    /// </summary>
    internal static class Constants
    {
        public const string CONTENTTYPEJSON = "application/json";
        public const string SortableDateTimeFormat = "s";
    }
}
