/*
 * Static, stateless text helpers: splitting on a multi-character delimiter, converting line
 * endings, backslash and quote escaping, minimal HTML encoding, a hex-digit check, truncation,
 * extracting digits, listing enum member names, and Base64 over UTF-8. The methods are independent
 * and share no state. Most call instance methods on their input and so throw on null.
 * SimpleHtmlEncode returns null for null input, and Truncate returns null or empty input
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AldeLin.Utils
{
    public static class StringHelper
    {
        /// <summary>
        /// Cuts at each delimiter in turn, e.g. "a::b" with "::" gives pos 1, adds "a", then keeps
        /// "b". Input "a,,b" with "," gives ["a","","b"], or ["a","b"] when skipEmpty is true.
        /// </summary>
        public static string[] Split(string value, string delimiter, bool skipEmpty)
        {
            List<string> splitted = new List<string>();
            string workingValue = value;

            int pos = workingValue.IndexOf(delimiter);

            while (pos >= 0)
            {
                splitted.Add(workingValue.Substring(0, pos));

                // The length argument is exactly what remains after the delimiter, so the rest of
                // the string is kept.
                workingValue = workingValue.Substring(pos + delimiter.Length, workingValue.Length - delimiter.Length - pos);

                pos = workingValue.IndexOf(delimiter);
            }

            // The piece after the last delimiter is always added, so a trailing delimiter yields a
            // trailing empty string.
            splitted.Add(workingValue);

            if (!skipEmpty) return splitted.ToArray();

            return splitted.Where(s => s.Length > 0).ToArray();
        }

        /// <summary>
        /// Puts '\r' before every '\n' not already preceded by one, e.g. "a\nb" becomes "a\r\nb". A
        /// '\n' at index 0 is left alone because of firstChar.
        /// </summary>
        public static string InsertCR(string value)
        {
            StringBuilder NewValue = new StringBuilder();
            char prevChar = '\0';
            bool firstChar = true;

            foreach (char nextChar in value)
            {
                if ((!firstChar) && (nextChar == '\n') && (prevChar != '\r'))
                    NewValue.Append('\r');

                NewValue.Append(nextChar);
                prevChar = nextChar;
                firstChar = false;
            }

            return NewValue.ToString();
        }

        public static string RemoveCR(string value)
        {
            // "\r\n" must be replaced first; otherwise it would turn into two '\n'.
            return value.Replace("\r\n", "\n").Replace("\r", "\n");
        }

        public static string RemoveNewLine(string value)
        {
            // Pairs are handled first, so "\r\n" becomes one space, not two.
            return value.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
        }

        public static string ReplaceNewLineWithEscaped(string value)
        {
            // Turns control characters into two-character text sequences, e.g. "\r\n" becomes the
            // four characters \r\n.
            return value.Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public static string ReplaceDoubleQuoteWithDoubleEscaped(string value)
        {
            return value.Replace(@"""", @"\""");
        }

        public static string ReplaceQuoteWithEscaped(string value)
        {
            return value.Replace(@"'", @"\'");
        }

        public static string ReplaceApostropheWithDoubleApostrophe(string value)
        {
            return value.Replace(@"'", @"''");
        }

        public static string ReplaceBackslashWithDoubleEscaped(string value)
        {
            // If combined with the helpers that add backslashes, run this one first, or their
            // added backslashes get doubled too.
            return value.Replace(@"\", @"\\");
        }

        public static string HtmlEncode(string value)
        {
            return SimpleHtmlEncode(value);
        }

        /// <summary>
        /// Only &lt;, &gt;, " and &amp; get named entities. Characters 128 to 159 pass through
        /// unchanged.
        /// </summary>
        private static string SimpleHtmlEncode(string value)
        {
            if (value == null)
                return null;

            var sb = new StringBuilder(value.Length);
            int len = value.Length;
            for (int i = 0; i < len; i++)
            {
                switch (value[i])
                {
                    case '<':
                        sb.Append("&lt;");
                        break;
                    case '>':
                        sb.Append("&gt;");
                        break;
                    case '"':
                        sb.Append("&quot;");
                        break;
                    case '&':
                        sb.Append("&amp;");
                        break;
                    default:
                        // A char above 159 becomes its UTF-16 code as a decimal entity, e.g. 'é'
                        // (233) becomes "&#233;".
                        if (value[i] > 159)
                        {
                            // decimal numeric entity
                            sb.Append("&#");
                            // Invariant culture keeps the digits plain. A character outside the
                            // BMP is two UTF-16 units, and each unit gets its own entity.
                            sb.Append(((int)value[i]).ToString(CultureInfo.InvariantCulture));
                            sb.Append(";");
                        }
                        else
                            sb.Append(value[i]);
                        break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Accepts 0-9, a-f and A-F; an empty sequence returns true.
        /// </summary>
        public static Boolean IsHex(IEnumerable<char> chars)
        {
            foreach (char c in chars)
            {
                bool isHex;
                if (((c >= '0' && c <= '9') ||
                     (c >= 'a' && c <= 'f') ||
                     (c >= 'A' && c <= 'F')))
                    isHex = true;
                else
                    isHex = false;

                if (!isHex)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Each listed character is replaced everywhere, in array order.
        /// </summary>
        public static string ReplaceCharacters(string value, char[] charsToReplace, char newChar)
        {
            StringBuilder sb = new StringBuilder(value);

            foreach (char c in charsToReplace)
            {
                sb.Replace(c, newChar);
            }

            return sb.ToString();
        }

        public static string Truncate(string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // "abcdef" with maxLength 3 gives "abc"; a larger maxLength returns the whole string;
            // a negative one throws.
            return value.Substring(0, Math.Min(value.Length, maxLength));
        }

        /// <summary>
        /// Get the first numeric part of a string.
        /// </summary>
        /// <param name="value">Example: "22S"</param>
        /// <returns>Example: "22"</returns>
        public static string GetNumber(string value)
        {
            // "ab12c34" gives "12"; with no digits, the failed Match yields an empty string.
            return Regex.Match(value, @"\d+").Value;
        }
        
        public static IEnumerable<String> GetEnumValues(Enum enumeration)
        {
            List<String> filters = new List<String>();

            // An enum type's public static fields are its members, so the argument is used only
            // for its type.
            foreach (System.Reflection.FieldInfo fieldInfo in enumeration.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                filters.Add(((Enum)fieldInfo.GetValue(enumeration)).ToString());
            }
            return filters;
        }

        public static string Base64Encode(string plainText)
        {
            // The text is encoded as UTF-8 before Base64, and Base64Decode reverses this.
            byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        public static string Base64Decode(string base64EncodedData)
        {
            // Invalid Base64 input throws FormatException.
            byte[] base64EncodedDataAsBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedDataAsBytes, 0, base64EncodedDataAsBytes.Count<byte>());
        }
    }
}
