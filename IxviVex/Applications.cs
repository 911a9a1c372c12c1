using System.Diagnostics;

namespace IxviVex
{
    /// <summary>
    /// Starts other programs for the user.
    /// </summary>
    public static class Applications
    {
        /// <summary>Opens a web page (or a mailto: link) with the program the system has for it.</summary>
        public static void OpenWebPage_InDefaultBrowser(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
