using System.Globalization;
using System.Runtime.InteropServices;

namespace IxviVex
{
    public class SystemSettings
    {
        /// <summary>
        /// Host for local windows API
        /// </summary>
        /// <returns></returns>
        [DllImport("kernel32.dll", EntryPoint = "GetSystemDefaultLCID")]
        private static extern uint GetSystemDefaultLCID();

        /// <summary>
        /// returns the current system regional settings as a .NET culture info property
        /// </summary>
        /// <returns></returns>
        public static CultureInfo getSystemRegionalSettings()
        {
            // This uses the system default locale, not the current user's. CultureInfo throws
            // CultureNotFoundException for an unsupported LCID.
            return new CultureInfo((int)GetSystemDefaultLCID());
        }
    }
}
