/*
 * Reads the Windows registry through advapi32 calls, with the caller choosing the 32-bit or 64-bit
 * registry view rather than the process's own. Every public entry point opens a key with
 * RegOpenKey, does one read through a private helper that takes the raw handle, and closes the
 * handle before returning. Failures do not throw: opening returns UIntPtr.Zero, and the callers
 * turn that into false, null or an empty array. Values are read by asking once for their type and
 * size, then reading again into a buffer that matches the type.
 */
using System;
using System.Collections;
using System.Text;
using System.Runtime.InteropServices;

namespace IxviVex
{
    public class WOW64 {
        /////////////////////////////////////////////////////////////////
        // native declarations

        #region Win32 Registry API Declarations

        public enum RegHive : uint
        {
            /// <summary>
            /// Each member holds the predefined root-key handle value that RegOpenKey casts to
            /// UIntPtr and passes as the parent key.
            /// </summary>
            HKEY_CLASSES_ROOT = 0x80000000u,
            HKEY_CURRENT_USER = 0x80000001u,
            HKEY_LOCAL_MACHINE = 0x80000002u,
            HKEY_USERS = 0x80000003u,
            HKEY_CURRENT_CONFIG = 0x80000005u,
        }

        public enum RegView : int
        {
            /// <summary>
            /// These flags are ORed into the access mask; Default adds no flag, so the process's
            /// own view is used.
            /// </summary>
            Default = 0,
            KEY_WOW64_32KEY = 0x0200,
            KEY_WOW64_64KEY = 0x0100,
        }

        const int KEY_QUERY_VALUE = 0x0001;
        const int KEY_SET_VALUE = 0x0002;
        const int KEY_CREATE_SUB_KEY = 0x0004;
        const int KEY_ENUMERATE_SUB_KEYS = 0x0008;
        const int KEY_NOTIFY = 0x0010;
        const int KEY_READ = 131097;
        const int KEY_WRITE = 131103;
        const int KEY_CREATE_LINK = 0x20;

        [DllImport("advapi32.dll", CharSet=CharSet.Unicode)]
        static extern int RegOpenKeyEx(UIntPtr hKey, string subKey, uint options, int sam, out UIntPtr phkResult);

        [DllImport("advapi32.dll", CharSet=CharSet.Unicode)]
        public static extern int RegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll", CharSet=CharSet.Auto)]
        internal static extern int RegQueryInfoKey(
            UIntPtr hKey,
            StringBuilder lpClass,
            int[] lpcbClass,
            IntPtr lpReserved_MustBeZero,
            ref int lpcSubKeys,
            int[] lpcbMaxSubKeyLen,
            int[] lpcbMaxClassLen,
            ref int lpcValues,
            int[] lpcbMaxValueNameLen,
            int[] lpcbMaxValueLen,
            int[] lpcbSecurityDescriptor,
            int[] lpftLastWriteTime);

        [DllImport("advapi32.dll", CharSet=CharSet.Unicode)]
        internal static extern int RegEnumValue(
            UIntPtr hKey,
            int dwIndex,
            ref byte lpValueName,
            ref int lpcbValueName,
            int lpReserved,
            ref int lpType,
            ref byte lpData,
            ref int lpcbData);

        [DllImport("advapi32.dll", CharSet=CharSet.Auto)]
        internal static extern int RegEnumKeyEx(
            UIntPtr hKey,
            int dwIndex,
            StringBuilder lpName,
            out int lpcbName,
            int[] lpReserved,
            StringBuilder lpClass,
            int[] lpcbClass,
            long[] lpftLastWriteTime);

        [DllImport("advapi32.dll", CharSet=CharSet.Unicode)]
        public static extern int RegSetValueEx(
            UIntPtr hKey,
            string lpSubKey,
            int reserved,
            Int32 dwType,
            ref byte lpData,
            Int32 cbData);

        [DllImport("advapi32.dll", EntryPoint="RegQueryValueEx", CharSet=CharSet.Unicode)]
        internal static extern int RegQueryValueEx_Binary(
            UIntPtr hKey,
            string lpValueName,
            int[] lpReserved,
            ref int lpType, // RegValueType
            [Out] byte[] lpData,
            ref int lpcbData);

        [DllImport("advapi32.dll", EntryPoint="RegQueryValueEx", CharSet=CharSet.Unicode)]
        internal static extern int RegQueryValueEx_Unicode(
            UIntPtr hKey,
            string lpValueName,
            int[] lpReserved,
            ref int lpType, // RegValueType
            StringBuilder lpData,
            ref int lpcbData);

        [DllImport("advapi32.dll", EntryPoint="RegQueryValueEx", CharSet=CharSet.Unicode)]
        internal static extern int RegQueryValueEx_Dword(
            UIntPtr hKey,
            string lpValueName,
            int[] lpReserved,
            ref int lpType, // RegValueType
            ref int lpData,
            ref int lpcbData);

        [DllImport("advapi32.dll", EntryPoint="RegQueryValueEx", CharSet=CharSet.Unicode)]
        internal static extern int RegQueryValueEx_CharArr(
            UIntPtr hKey,
            string lpValueName,
            int[] lpReserved,
            ref int lpType, // RegValueType
            [Out] char[] lpData,
            ref int lpcbData);

        [DllImport("advapi32.dll", EntryPoint="RegQueryValueEx", CharSet=CharSet.Unicode)]
        internal static extern int RegQueryValueEx_QWord(
            UIntPtr hKey,
            string lpValueName,
            int[] lpReserved,
            ref int lpType, // RegValueType
            ref Int64 lpData,
            ref int lpcbData);

        #endregion

        /////////////////////////////////////////////////////////////////
        // .NET wrapper

        #region Wrapper

        static UIntPtr RegOpenKey(RegHive hive, RegView view, string key, bool writable)
        {
            UIntPtr hKey;

            // Read access is always requested for non-writable opens, and the view flag is then
            // merged into the same mask.
            int sam = writable ? KEY_WRITE : KEY_READ;
            sam |= (int)view;

            // Any nonzero status, such as a missing key or denied access, yields UIntPtr.Zero,
            // which callers treat as failure; a returned handle must be released with RegCloseKey.
            if (RegOpenKeyEx((UIntPtr)(uint)hive, key, 0, sam, out hKey) == 0)
                return hKey;

            return UIntPtr.Zero;
        }

        static int RegGetSubKeyCount(UIntPtr hKey)
        {
            // Only the sub-key count is used; valueCount is filled because the call needs a
            // reference for it.
            int subKeyCount = 0, valueCount = 0;
            int r = RegQueryInfoKey(
                hKey,
                null,
                null,
                IntPtr.Zero,
                ref subKeyCount,
                null,
                null,
                ref valueCount,
                null,
                null,
                null,
                null);

            // -1 signals that the key could not be queried, as distinct from a key with zero
            // sub-keys.
            return (r == 0) ? subKeyCount : -1;
        }

        static string[] RegGetSubKeyNames(UIntPtr hKey)
        {
            int subKeyCount = RegGetSubKeyCount(hKey);
            string[] names;

            if (subKeyCount == -1)
            {
                // A failed count gives an empty array, so callers never get null.
                names = new string[0];
            }
            else
            {
                // The array is sized from the count taken before enumerating; if enumeration stops
                // early, the remaining entries stay null.
                names = new string[subKeyCount];

                // The one builder is reused for every index.
                StringBuilder lpName = new StringBuilder(256);
                for (int i = 0; i < subKeyCount; ++i)
                {
                    int lpcbName = lpName.Capacity;
                    if (RegEnumKeyEx(hKey, i, lpName, out lpcbName, null, null, null, null) != 0)
                        break;

                    names[i] = lpName.ToString();
                }
            }

            return names;
        }

        static object RegGetValue(UIntPtr hKey, string name)
        {
            object ret = null;
            int type = 0, len = 0;

            const int ERROR_SUCCESS = 0, ERROR_MORE_DATA = 234;
            // This first call passes no buffer and a length of 0, so it only reports the value's
            // type and its size in bytes into len; ERROR_MORE_DATA is accepted because it still
            // fills both.
            int r = RegQueryValueEx_Binary(hKey, name, null, ref type, null, ref len);
            if (r != ERROR_SUCCESS && r != ERROR_MORE_DATA)
                return ret;

            switch (type)
            {
                // These types have no conversion here, so the method returns null for them.
                case 0: // REG_NONE
                case 6: // REG_LINK (Symbolic Link)
                case 8: // REG_RESOURCE_LIST
                case 9: // REG_FULL_RESOURCE_DESCRIPTOR
                case 10: // REG_RESOURCE_REQUIREMENTS_LIST
                            break;

                case 1: // REG_SZ (WinApi)
                            // len is in bytes, so dividing by the size of char gives the capacity
                            // in UTF-16 units; for example, 12 bytes give room for 6 chars.
                            StringBuilder lpData = new StringBuilder(len / sizeof(char));
                            r = RegQueryValueEx_Unicode(hKey, name, null, ref type, lpData, ref len);
                            return lpData.ToString();

                case 2: // REG_EXPAND_SZ
                            // Environment variables expansion:
                            StringBuilder out1 = new StringBuilder(len / sizeof(char));
                            r = RegQueryValueEx_Unicode(hKey, name, null, ref type, out1, ref len);
                            // Environment-variable references in the stored text are expanded
                            // before returning, so the caller never sees the raw form.
                            return Environment.ExpandEnvironmentVariables(out1.ToString());

                case 3: // REG_BINARY
                // Big-endian DWORDs are returned as raw bytes in stored order, with no conversion
                // to int.
                case 5: // REG_DWORD_BIG_ENDIAN
                            byte[] arr = new byte[len];
                            r = RegQueryValueEx_Binary(hKey, name, null, ref type, arr, ref len);
                            return arr;

                case 4: // REG_DWORD (WinApi)
                            int dw = 0;
                            r = RegQueryValueEx_Dword(hKey, name, null, ref type, ref dw, ref len);
                            return dw;

                case 7: // REG_MULTI_SZ
                            IList list = new ArrayList();
                            // The buffer holds the whole double-null-terminated list, sized in
                            // chars from the byte length.
                            char[] pch = new char[len / sizeof(char)];
                            r = RegQueryValueEx_CharArr(hKey, name, null, ref type, pch, ref len);

                            if (r == ERROR_SUCCESS)
                            {
                                int j, pchLen = pch.Length;
                                // Each pass scans from i to the next NUL at j and then continues
                                // after it. For the chars "a\0b\0\0" this adds "a" and "b" and
                                // skips the final terminator. For "a\0\0b\0\0" the NUL in the
                                // middle adds an empty string, because it is not the last char. A
                                // tail with no terminator is still added.
                                for (int i = 0; i < pchLen; i = j + 1)
                                {
                                    for (j = i; j < pchLen && pch[j] != 0; ++j);
                                    if (j >= pchLen || j - i > 0)
                                        list.Add(new string(pch, i, j - i));
                                    else if (j != pchLen - 1)
                                        list.Add(string.Empty);
                                }
                            }

                            // The list is copied out as string[], so the caller gets an array even
                            // when the list is empty.
                            string[] strs = new string[list.Count];
                            list.CopyTo(strs, 0);
                            return strs;

                case 11: // REG_QWORD (WinApi)
                            Int64 qw = 0;
                            r = RegQueryValueEx_QWord(hKey, name, null, ref type, ref qw, ref len);
                            return qw;
            }

            // Reached only for type codes that none of the cases handle, and for the types that
            // break above.
            return ret;
        }
        #endregion

        #region Consumer Codes

        /// <summary>
        /// Determine if we can open the requested key with the specified disposition. 
        /// </summary>
        public static bool RegCanOpenKey(RegHive hive, RegView view, string key, bool writable)
        {
            // The handle is opened only to test the access and is closed at once; any failure to
            // open returns false.
            UIntPtr hKey = RegOpenKey(hive, view, key, writable);
            if (hKey == UIntPtr.Zero)
                return false;
            RegCloseKey(hKey);
            return true;
        }

        /// <summary>
        /// Retrieves the registry value or null if not possible.
        /// </summary>
        /// <param name="name">The value name or string.empty for the default value</param>
        public static object RegGetValue(RegHive hive, RegView view, string key, string name)
        {
            object ret = null;
            // The key is always opened read-only, and null is returned both for a key that cannot
            // be opened and for a value that cannot be read.
            UIntPtr hKey = RegOpenKey(hive, view, key, false);
            if (hKey != UIntPtr.Zero)
            {
                // The handle is closed right after the read, so the returned object never depends
                // on it.
                ret = RegGetValue(hKey, name);
                RegCloseKey(hKey);
            }
            return ret;
        }

        /// <summary>
        /// Retrieves the registry sub-keys or an empty array if not possible.
        /// </summary>
        public static string[] RegGetSubKeyNames(RegHive hive, RegView view, string key)
        {
            // Starts from an empty array so that a key that cannot be opened still yields a
            // non-null result.
            string[] ret = new string[0];
            UIntPtr hKey = RegOpenKey(hive, view, key, false);
            if (hKey != UIntPtr.Zero) {
                ret = RegGetSubKeyNames(hKey);
                RegCloseKey(hKey);
            }
            return ret;
        }
        #endregion
    }
}
