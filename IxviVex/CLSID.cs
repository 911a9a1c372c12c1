namespace IxviVex
{
    /// <summary>
    /// Class ids of the COM objects the program creates.
    /// </summary>
    internal static class CLSID
    {
        /// <summary>Windows Script Host shell object (WScript.Shell).</summary>
        public const string Wsh = "72C24DD5-D70A-438B-8A42-98424B88AFB8";
    }
}
