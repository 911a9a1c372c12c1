/*
 * Converts between plain text and Base64 through ASCII bytes, so only 7-bit text survives a round
 * trip.
 */
namespace IxviVex {
    using System;
    using System.Runtime.CompilerServices;

    public static class Base64 {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Decode(string Base64Text)
        {
            // Invalid Base64 throws FormatException.
            byte[] bytes = Convert.FromBase64String(Base64Text);
            return System.Text.Encoding.ASCII.GetString(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Encode(string Text)
        {
            // Characters outside ASCII become '?' before encoding.
            return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(Text));
        }
    }
}
