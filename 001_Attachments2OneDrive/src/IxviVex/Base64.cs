/*
 * Converts text to and from Base64 through ASCII bytes, with Decode reversing Encode. Each step
 * goes through an internal helper that passes values as object and casts them back.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;

using Act.Framework;

namespace IxviVex {
    public static class Base64 {
        // Encode plain text → Base64 string
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encode(string Text) {
            // Encoding.ASCII replaces non-ASCII characters with '?', so "é" comes back from Decode
            // as "?".
            return (string)ToBase64(GetBytes(GetAsciiEncoding(), Text));
        }

        // Decode Base64 string → plain text
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decode(string Base64Text) {
            // Input that is not valid Base64 throws FormatException here, before any text is
            // produced.
            byte[] bytes = (byte[])FromBase64(Base64Text);
            // Bytes above 127 decode as '?'.
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAsciiEncoding() {
            return System.Text.Encoding.ASCII;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetBytes(object encoding,object text) {
            return ((System.Text.Encoding)encoding).GetBytes(((string)text));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ToBase64(object bytes) {
            return Convert.ToBase64String(((byte[])bytes));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FromBase64(object text) {
            return Convert.FromBase64String(((string)text));
        }
    }
}
