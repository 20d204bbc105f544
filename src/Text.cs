using System;
using System.Text.RegularExpressions;

namespace Cylatra.Http
{
    /// <summary>
    /// String helpers for reading values out of the translators' answers.
    /// </summary>
    public class Text
    {
        /// <summary>
        /// The text between the first start and the next end after it; "" when either is missing.
        /// </summary>
        public static string GetInsideStr(string text, string start, string end)
        {
            int startIndex = text.IndexOf(start, StringComparison.Ordinal);
            if (startIndex < 0)
            {
                return "";
            }
            startIndex += start.Length;
            int endIndex = text.IndexOf(end, startIndex, StringComparison.Ordinal);
            if (endIndex < 0)
            {
                return "";
            }
            return text.Substring(startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// The text with its HTML tags removed.
        /// </summary>
        public static string NoHTML(string html)
        {
            return Regex.Replace(html, "<[^>]*>", "");
        }
    }
}
