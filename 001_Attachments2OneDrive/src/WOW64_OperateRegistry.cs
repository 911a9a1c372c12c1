using Microsoft.Win32;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace IxviVex
{


    /// <summary>
    /// Provides access to the 32-Bit and 64-Bit registry views of a 64-Bit OS.
    /// <para />
    /// Can handle several value kinds.
    /// </summary>
    public class WOW64
    {


        /// <summary>
        /// Contains registry hive identifiers.
        /// </summary>
        public enum RegHive : uint
        {
            /// <summary>'HKEY_CLASSES_ROOT' registry hive.</summary>
            HKEY_CLASSES_ROOT = 0x80000000,
            /// <summary>'HKEY_CURRENT_USER' registry hive.</summary>
            HKEY_CURRENT_USER = 0x80000001,
            /// <summary>'HKEY_LOCAL_MACHINE' registry hive.</summary>
            HKEY_LOCAL_MACHINE = 0x80000002,
            /// <summary>'HKEY_USERS' registry hive.</summary>
            HKEY_USERS = 0x80000003,
            /// <summary>'HKEY_CURRENT_CONFIG' registry hive.</summary>
            HKEY_CURRENT_CONFIG = 0x80000005
        }

        /// <summary>
        /// Contains registry view identifiers.
        /// </summary>
        public enum RegView
        {
            /// <summary>Use the default view of the OS.</summary>
            Default = 0,
            /// <summary>'KEY_WOW64_32KEY' - The key is opened in the 32-bit registry view.</summary>
            KEY_WOW64_32KEY = 0x0200,
            /// <summary>'KEY_WOW64_64KEY' - The key is opened in the 64-bit registry view.</summary>
            KEY_WOW64_64KEY = 0x0100
        }

        private const int
        KEY_QUERY_VALUE = 1,
        KEY_SET_VALUE = 2,
        KEY_CREATE_SUB_KEY = 4,
        KEY_ENUMERATE_SUB_KEYS = 8,
        KEY_NOTIFY = 16,
        KEY_READ = 131097,
        KEY_WRITE = 131103,
        KEY_CREATE_LINK = 32;

        // --- P/Invoke of original WinAPI functions from advapi32.dll, unclassified entries.

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, uint options, int sam, out UIntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern int RegQueryInfoKey(UIntPtr hKey, StringBuilder lpClass, int[] lpcbClass, IntPtr lpReserved_MustBeZero, ref int lpcSubKeys, int[] lpcbMaxSubKeyLen, int[] lpcbMaxClassLen, ref int lpcValues, int[] lpcbMaxValueNameLen, int[] lpcbMaxValueLen, int[] lpcbSecurityDescriptor, int[] lpftLastWriteTime);

        // --- P/Invoke of original WinAPI functions from advapi32.dll, Get-/Set-Value functions, according to Microsoft API documentation.

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int RegEnumValue(UIntPtr hKey, int dwIndex, ref byte lpValueName, ref int lpcbValueName, int lpReserved, ref int lpType, ref byte lpData, ref int lpcbData);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto)]
        internal static extern int RegEnumKeyEx(UIntPtr hKey, int dwIndex, StringBuilder lpName, out int lpcbName, int[] lpReserved, StringBuilder lpClass, int[] lpcbClass, long[] lpftLastWriteTime);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RegSetValueEx(UIntPtr hKey, string lpSubKey, int reserved, int dwType, ref byte lpData, int cbData);

        /// <summary>
        /// These entry points all bind RegQueryValueEx. Each one gives the data buffer the managed
        /// type that one value kind needs.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_Binary(UIntPtr hKey, string lpValueName, int[] lpReserved, ref int lpType, [Out] byte[] lpData, ref int lpcbData);

        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_Unicode(UIntPtr hKey, string lpValueName, int[] lpReserved, ref int lpType, StringBuilder lpData, ref int lpcbData);

        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_Dword(UIntPtr hKey, string lpValueName, int[] lpReserved, ref int lpType, ref int lpData, ref int lpcbData);

        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_CharArr(UIntPtr hKey, string lpValueName, int[] lpReserved, ref int lpType, [Out] char[] lpData, ref int lpcbData);

        [DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Unicode)]
        internal static extern int RegQueryValueEx_QWord(UIntPtr hKey, string lpValueName, int[] lpReserved, ref int lpType, ref long lpData, ref int lpcbData);

        // --- Helper methods.

        /// <summary>
        /// Opens a registry key and returns a handle to it.
        /// </summary>
        /// <param name="hive">The registry hive containing the key.</param>
        /// <param name="view">Either 'Default', 'KEY_WOW64_32KEY' or 'KEY_WOW64_64KEY' flag, determining the WOW64 subsystem key view.</param>
        /// <param name="key">The name of the key.</param>
        /// <param name="writable">Determines whether key is writable or read only.</param>
        /// <returns>A handle to be used in calls to Reg* API functions.</returns>
        private static UIntPtr RegOpenKey(RegHive hive, RegView view, string key, bool writable)
        {
            UIntPtr hKey;
            int sam;
            // Write access is chosen instead of read access, not added to it.
            sam = writable ? KEY_WRITE : KEY_READ;
            // The view flag is ORed into the access mask. Default is 0 and leaves the mask as is,
            // so the process's own view is used.
            sam |= (int)view; // handle WOW64 view
            // The hive value goes through uint to UIntPtr. On failure the error code is dropped
            // and Zero is returned, which every caller treats as "not opened".
            if (RegOpenKeyEx((UIntPtr)(uint)hive, key, 0, sam, out hKey) != 0) return UIntPtr.Zero;
            else return hKey;
        }

        /// <summary>
        /// Returns the number of a registry key's subkeys.
        /// </summary>
        /// <param name="hKey">The registry key handle.</param>
        /// <returns>The number of subkeys, or -1 if the key could not be queried.</returns>
        private static int RegGetSubKeyCount(UIntPtr hKey)
        {
            int subKeyCount = 0;
            int maxRegKeyLength = 0;
            // The second ref argument receives the key's value count, which is discarded. Failure
            // returns -1.
            return (RegQueryInfoKey(hKey, null, null, IntPtr.Zero, ref subKeyCount, null, null, ref maxRegKeyLength, null, null, null, null) == 0 ? subKeyCount : -1);
        }

        /// <summary>
        /// Returns an array containing a registry key's subkey names.
        /// </summary>
        /// <param name="hKey">The registry key handle.</param>
        /// <returns>A string array containing the key's subkey names.</returns>
        private static string[] RegGetSubKeyNames(UIntPtr hKey)
        {
            int SubKeyCount = RegGetSubKeyCount(hKey);
            string[] res;
            // Both 0 and -1 subkeys give an empty array.
            if (SubKeyCount > 0)
            {
                res = new string[SubKeyCount];
                StringBuilder name = new StringBuilder(256);
                int retLen;
                for (int i = 0; i < SubKeyCount; i++)
                {
                    // The length is reset to the buffer's capacity before each call.
                    retLen = name.Capacity;
                    // Enumeration stops at the first failing index. Any slots after it stay null.
                    if (RegEnumKeyEx(hKey, i, name, out retLen, null, null, null, null) != 0) break;
                    res[i] = name.ToString();
                }
            }
            else res = new string[0];
            return res;
        }

        /// <summary>
        /// Returns an object containing a registry key's value.
        /// </summary>
        /// <param name="hKey">The registry key handle.</param>
        /// <param name="name">The value name.</param>
        /// <returns>An object containing the value's contents.</returns>
        private static object RegGetValue(UIntPtr hKey, string name)
        {
            int type = 0, size = 0, ret;
            // Determine type and size of registry value
            ret = RegQueryValueEx_Binary(hKey, name, null, ref type, null, ref size);
            // ERROR_MORE_DATA still carries a valid type and size, so it is treated like success
            // here. Any other error gives null.
            if (ret != 0 && ret != 234) return null; // 234 = ERROR_MORE_DATA
            switch (type)
            {
                case 1:   // REG_SZ
                    {
                        // Size is in bytes and UTF-16 uses two per char, so 12 bytes gives a
                        // capacity of 6.
                        var buffer = new StringBuilder(size / 2);
                        ret = RegQueryValueEx_Unicode(hKey, name, null, ref type, buffer, ref size);
                        return buffer.ToString();
                    }
                case 2:   // REG_EXPAND_SZ - environment variables are expanded
                    {
                        var buffer = new StringBuilder(size / 2);
                        ret = RegQueryValueEx_Unicode(hKey, name, null, ref type, buffer, ref size);
                        // Expansion uses the environment of the current process, not the one the
                        // value was written for.
                        return Environment.ExpandEnvironmentVariables(buffer.ToString());
                    }
                case 3:   // REG_BINARY
                // Big-endian DWORDs are returned as their raw bytes, with no conversion.
                case 5:   // REG_DWORD_BIG_ENDIAN
                    {
                        var buffer = new byte[size];
                        ret = RegQueryValueEx_Binary(hKey, name, null, ref type, buffer, ref size);
                        return buffer;
                    }
                case 4:  // REG_DWORD
                    // The DWORD is read into a signed int, so values above int.MaxValue come back
                    // negative.
                    int dwordval = 0;
                    ret = RegQueryValueEx_Dword(hKey, name, null, ref type, ref dwordval, ref size);
                    return dwordval;
                case 7:   // REG_MULTI_SZ
                    // REG_MULTI_SZ data is NUL-separated strings ending in an extra NUL. Size is
                    // halved from bytes to chars, e.g. "a\0b\0\0" is 10 bytes, 5 chars, and yields
                    // ["a","b"].
                    var chararr = new char[size / 2];
                    ret = RegQueryValueEx_CharArr(hKey, name, null, ref type, chararr, ref size);
                    var arrList = new ArrayList();
                    // If the second read fails, an empty array is returned, not null.
                    if (ret == 0)
                    {
                        int ai = 0, af = chararr.Length;
                        for (int i = 0; i < af; i++)
                        {
                            if (chararr[i] == 0)
                            {
                                // An empty string between two NULs is kept, except at the final
                                // char, where the NUL only ends the list.
                                if (i - ai > 0) arrList.Add(new string(chararr, ai, i - ai));
                                else if (i != af - 1) arrList.Add(string.Empty);
                                ai = i + 1;
                            }
                        }
                        // Trailing text with no closing NUL is still added as the last entry.
                        if (ai < af) arrList.Add(new string(chararr, ai, af - ai));
                    }
                    var arr = new string[arrList.Count];
                    arrList.CopyTo(arr, 0);
                    return arr;
                case 11:  // REG_QWORD
                    // The QWORD is read into a signed long, so the top bit shows as a negative
                    // value.
                    long qwordval = 0L;
                    ret = RegQueryValueEx_QWord(hKey, name, null, ref type, ref qwordval, ref size);
                    return qwordval;
                default: // REG_NONE, REG_LINK, hardware resource lists and undefined types
                    break;
            }
            // Unhandled types give null, the same result as a missing value or an unopened key.
            return null;
        }

        /// <summary>
        /// Tests whether a key exists.
        /// </summary>
        /// <param name="hive">The registry hive containing the key.</param>
        /// <param name="view">Either 'Default', 'KEY_WOW64_32KEY' or 'KEY_WOW64_64KEY' flag, determining the WOW64 subsystem key view.</param>
        /// <param name="key">The name of the key.</param>
        /// <param name="writable">Determines whether keys are to be opened with write privileges.</param>
        /// <returns>Whether the key exists and may be opened.</returns>
        public static bool RegCanOpenKey(RegHive hive, RegView view, string key, bool writable)
        {
            UIntPtr hKey = RegOpenKey(hive, view, key, writable);
            if (hKey != UIntPtr.Zero)
            {
                // The handle is closed at once. Only whether the key opens with the requested
                // access is tested.
                RegCloseKey(hKey);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Returns the value for a given registry key and value name.
        /// </summary>
        /// <param name="hive">The registry hive containing the key.</param>
        /// <param name="view">Either 'Default', 'KEY_WOW64_32KEY' or 'KEY_WOW64_64KEY' flag, determining the WOW64 subsystem key view.</param>
        /// <param name="key">The name of the key.</param>
        /// <param name="name">The name of the value.</param>
        /// <returns>An object containing the value's contents.<br />The contents may have different types depending on the value type. Possible value types are 'null' (REG_NONE, REG_LINK and other types), 
        /// 'string' (REG_SZ, REG_EXPAND_SZ), 'byte[]' (REG_BINARY, REG_DWORD_BIG_ENDIAN), 'int' (REG_DWORD), 
        /// 'string[]' (REG_MULTI_SZ) or 'long' (REG_QWORD).</returns>
        public static object RegGetValue(RegHive hive, RegView view, string key, string name)
        {
            object res;
            UIntPtr hKey = RegOpenKey(hive, view, key, false);
            if (hKey != UIntPtr.Zero)
            {
                // The private overload does not close the handle, so it is closed here after the
                // read.
                res = RegGetValue(hKey, name);
                RegCloseKey(hKey);
            }
            else res = null;
            return res;
        }

        /// <summary>
        /// Checks whether a registry key exists and returns an array containing the subkey names if available.
        /// </summary>
        /// <param name="hive">The registry hive containing the key.</param>
        /// <param name="view">Either 'Default', 'KEY_WOW64_32KEY' or 'KEY_WOW64_64KEY' flag, determining the WOW64 subsystem key view.</param>
        /// <param name="key">The name of the key.</param>
        /// <returns>An string array containing the key's subkey names if available. If the key does not exist, could not be opened for read access,
        /// does not contain subkeys or could not be queried for any other reason, an empty array is returned.</returns>
        public static string[] RegGetSubKeyNames(RegHive hive, RegView view, string key)
        {
            string[] res;
            UIntPtr hKey = RegOpenKey(hive, view, key, false);
            if (hKey != UIntPtr.Zero)
            {
                res = (string[])RegGetSubKeyNames(hKey);
                // The handle is closed after the names are read. The private overload leaves that
                // to its caller.
                RegCloseKey(hKey);
            }
            else res = new string[0];
            return res;
        }

    }

}
