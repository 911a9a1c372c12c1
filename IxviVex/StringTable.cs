using System.Collections.Generic;

namespace eibMRcQ0Ks0IoRspGg
{
    /// <summary>
    /// String table of the obfuscated copies (Relationships, WebApi Address): each code maps to
    /// the text that the readable copies of the same lines write.
    /// </summary>
    internal static class e4C95TCrIaf4yGe7oL
    {
        private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
        {
            { 11700, ", " }, { 11706, ", " }, { 11712, ", " }, { 11718, ", " },
            { 49862, " " },
        };

        internal static string e6ehhpDAp(int code) => strings[code];
    }
}
