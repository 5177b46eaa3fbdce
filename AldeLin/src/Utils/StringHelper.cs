/*
 * Static string helpers for splitting, converting line endings, escaping quotes, backslashes and
 * HTML, checking for hex digits, truncating, Base64 and a few small conversions. No method keeps
 * state between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Net;

namespace AldeLin.Utils
{
    public static class StringHelper
    {
        /// <summary>
        /// Cuts at each occurrence of the delimiter from left to right, and the rest after the last
        /// one is always added. For example, "a,,b" with "," gives ["a","","b"], or ["a","b"] when
        /// skipEmpty is set; "a," gives ["a",""].
        /// </summary>
        public static string[] Split(string value, string delimiter, bool skipEmpty)
        {
            int pos;
            string s = value;
            List<string> matches = new List<string>();
            while ((pos = s.IndexOf(delimiter)) >= 0)
            {
                matches.Add(s.Substring(0, pos));
                // The length argument equals what is left of the string after the delimiter.
                s = s.Substring(pos + delimiter.Length, s.Length - delimiter.Length - pos);
            }
            matches.Add(s);

            if (!skipEmpty) return matches.ToArray();
            return matches.Where(m => m.Length > 0).ToArray();
        }

        /// <summary>
        /// Adds a CR before each LF that is not already preceded by one, except an LF in the first
        /// position: "a\nb" becomes "a\r\nb", and "\nb" stays unchanged.
        /// </summary>
        public static String InsertCR(String value)
        {
            StringBuilder sb = new StringBuilder();
            char prevCh = '\0';
            bool isFirst = true;
            foreach (char ch in value)
            {
                if (!isFirst && (ch == '\n') && (prevCh != '\r'))
                    sb.Append((char)13); // ch == LF => append CR before
                sb.Append(ch);
                prevCh = ch;
                isFirst = false;
            }
            return sb.ToString();
        }

        public static String RemoveCR(String value)
        {
            return RemoveCR(value, false);
        }

        public static String RemoveCR(String value, bool handleWrongAlso)
        {
            // CRLF is replaced first so that it becomes a single LF, not two. With
            // handleWrongAlso, literal backslash-r and backslash-n text sequences are converted as
            // well.
            var res = value.Replace("\r\n", "\n").Replace("\r", "\n");
            if (handleWrongAlso)
            {
                res = res.Replace("\\r\\n", "\n").Replace("\\r", "\n");
            }
            return res;
        }

        public static String RemoveNewLine(this String value)
        {
            // CRLF is handled first so that it becomes a single space.
            return value.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
        }

        public static String ReplaceNewLineWithEscaped(this String value)
        {
            return value.Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public static String ReplaceDoubleQuoteWithDoubleEscaped(this String value)
        {
            return value.Replace("\"", "\\\"");
        }

        public static String ReplaceQuoteWithEscaped(String value)
        {
            return value.Replace("'", "\\'");
        }

        public static String ReplaceApostropheWithDoubleApostrophe(String value)
        {
            // Doubles each apostrophe, in the way SQL string literals escape one.
            return value.Replace("'", "''");
        }

        public static String ReplaceBackslashWithDoubleEscaped(this String value)
        {
            return value.Replace(@"\", @"\\");
        }

        public static string HtmlEncode(string value)
        {
            return WebUtility.HtmlEncode(value);
        }

        /// <summary>
        /// Escapes &lt;, &gt;, " and &amp; as named entities and writes characters above 159 as
        /// decimal references, so 'é' (233) becomes "&amp;#233;"; the apostrophe passes through
        /// unchanged.
        /// </summary>
        private static string SimpleHtmlEncode(string value)
        {
            if (value == null)
                return null;

            StringBuilder builder = new StringBuilder(value.Length);
            int cnt = value.Length;
            for (int i = 0; i < cnt; i++)
            {
                switch (value[i])
                {
                    case '<':
                        builder.Append("&lt;");
                        continue;
                    case '>':
                        builder.Append("&gt;");
                        continue;
                    case '"':
                        builder.Append("&quot;");
                        continue;
                    case '&':
                        builder.Append("&amp;");
                        continue;
                }
                if (value[i] > 159)
                {
                    builder.Append("&#");
                    builder.Append(((int)value[i]).ToString(CultureInfo.InvariantCulture));
                    builder.Append(";");
                }
                else
                    builder.Append(value[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// An empty sequence counts as hex.
        /// </summary>
        public static bool IsHex(IEnumerable<char> chars)
        {
            foreach (char c in chars)
            {
                if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F')))
                    return false;
            }
            return true;
        }

        public static String ReplaceCharacters(String value, char[] charsToReplace, char newChar)
        {
            var sb = new StringBuilder(value);
            foreach (var charToReplace in charsToReplace)
            {
                sb.Replace(charToReplace, newChar);
            }
            return sb.ToString();
        }

        public static String Truncate(String value, int maxLength)
        {
            // Null or empty input comes back unchanged, and a maxLength at or above the length
            // returns the whole string.
            if (String.IsNullOrEmpty(value)) return value;
            return value.Substring(0, Math.Min(value.Length, maxLength));
        }

        public static String GetNumber(String value)
        {
            // Returns the first run of digits, so "Item42x7" gives "42"; with no digits the result
            // is an empty string.
            return Regex.Match(value, @"\d+").Value;
        }

        public static IEnumerable<String> GetEnumValues(Enum enumeration)
        {
            // Returns every name of the value's enum type, not the name of the given value.
            return Enum.GetNames(enumeration.GetType());
        }

        public static String Base64Encode(String plainText)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        public static String Base64Decode(String base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(base64EncodedBytes, 0, base64EncodedBytes.Count());
        }

        public static byte[] Base64DecodeArray(String base64EncodedData)
        {
            var base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
            return base64EncodedBytes;
        }

        /// <summary>
        /// Adds linesCount - 1 line breaks so that the text spans linesCount lines: 3 gives two
        /// breaks, and 0 or 1 gives an empty string.
        /// </summary>
        public static string CreateXLinesString(int linesCount)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < linesCount - 1; i++)
            {
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public static string ToLowerInvariant(string s)
        {
            return s.ToLowerInvariant();
        }
    }
}
