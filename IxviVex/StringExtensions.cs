using System.Collections.Generic;

namespace IxviVex
{
    /// <summary>
    /// The obfuscated message texts of 001 GraphAPI.cs: each code maps to the text that the readable copy of the
    /// same line writes (002 graphapi.cs writes "JSON: " before a failed response's text).
    /// </summary>
    internal static class StringExtensions
    {
        private static readonly Dictionary<int, string> messages = new Dictionary<int, string>
        {
            { 61772, "JSON: " },
        };

        internal static string CustomizeMessage(this string text, int code) => text + messages[code];
    }
}
