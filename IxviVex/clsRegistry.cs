using Microsoft.Win32;

namespace IxviVex
{
    /// <summary>
    /// Reads values from the registry (ActLibrary.installpath).
    /// </summary>
    public class clsRegistry
    {
        /// <summary>
        /// Returns the text of the value <paramref name="valueName"/> of the key <paramref name="subKey"/> under <paramref name="root"/>,
        /// or null when the key or the value is missing.
        /// </summary>
        public string GetStringValue(RegistryKey root, string subKey, string valueName)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                return key?.GetValue(valueName) as string;
            }
        }
    }
}
