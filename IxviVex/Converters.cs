using System;

namespace IxviVex
{
    /// <summary>
    /// Text and value conversions shared by the Act! helper classes and the settings.
    /// </summary>
    public static partial class Converters
    {
        /// <summary>
        /// Splits a value such as "30days" into its leading number (30) and the words after it ("days").
        /// </summary>
        public static void SeparateDigitsAndWords(string text, out int number, out string words)
        {
            int i = 0;
            while (i < text.Length && char.IsDigit(text[i])) i++;
            int.TryParse(text.Substring(0, i), out number);
            words = text.Substring(i).Trim();
        }
    }
}
