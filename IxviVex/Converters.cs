using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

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

        /// <summary>
        /// Plain text of Act! details: RTF and HTML lose their markup (ActLibrary.clean_Details), plain text stays.
        /// </summary>
        public static string ToPlainText(string text)
        {
            return ActLibrary.clean_Details(text);
        }

        /// <summary>
        /// Plain text of an RTF document: paragraphs and line breaks become new lines, control words and
        /// groups such as the font and colour tables are removed, \'hh characters are decoded.
        /// </summary>
        public static string RTFToPlainText(string rtf)
        {
            var sb = new StringBuilder();
            var skip = new System.Collections.Generic.Stack<bool>();
            bool skipping = false;
            foreach (Match m in Regex.Matches(rtf, @"\\([a-z]{1,32})(-?\d{1,10})?[ ]?|\\'([0-9a-f]{2})|\\([^a-z])|([{}])|[\r\n]+|(.)", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                string word = m.Groups[1].Value, hex = m.Groups[3].Value, symbol = m.Groups[4].Value, brace = m.Groups[5].Value;
                if (brace == "{") { skip.Push(skipping); continue; }
                if (brace == "}") { skipping = skip.Count > 0 && skip.Pop(); continue; }
                if (symbol == "*" || new[] { "fonttbl", "colortbl", "stylesheet", "info", "pict", "header", "footer" }.Contains(word)) { skipping = true; continue; }
                if (skipping) continue;
                if (word == "par" || word == "line") sb.AppendLine();
                else if (word == "tab") sb.Append('\t');
                else if (hex.Length > 0) sb.Append(Encoding.Default.GetString(new[] { Convert.ToByte(hex, 16) }));
                else if (symbol.Length > 0) sb.Append(symbol == "~" ? " " : symbol);
                else if (m.Groups[6].Success) sb.Append(m.Groups[6].Value);
            }
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Plain text of an HTML document: scripts and styles are dropped, block ends and line breaks become
        /// new lines, tags are removed and entities decoded.
        /// </summary>
        public static string HTMLToPlainText(string html)
        {
            string text = Regex.Replace(html, @"<(script|style|head)[^>]*>.*?</\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<br\s*/?>|</(p|div|li|tr|h[1-6])>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return string.Join("\n", text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        /// <summary>
        /// The time in the time zone given (the time stays as it is without one).
        /// </summary>
        public static DateTime ChangeTimezone(DateTime time, TimeZoneInfo timeZone)
        {
            return timeZone == null ? time : TimeZoneInfo.ConvertTime(time, timeZone);
        }

        /// <summary>
        /// The first letter of each word, in capitals ("Eastern Standard Time" gives "EST").
        /// </summary>
        public static string ToInitials(string text)
        {
            return string.Concat((text ?? "").Split(new[] { ' ', '-' }, StringSplitOptions.RemoveEmptyEntries).Select(w => char.ToUpper(w[0])));
        }
    }
}
