// Stand-in for the ERP server's web services: evaluates the filter criteria the client sends in
// ReadMultiple (A|B, A&B, A..B, <>A, <A, <=A, >A, >=A, =A, '' for blank, 'quoted' values,
// @ for case-insensitive and * / ? wildcards), typed by the page field the filter names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ErpServer
{
    public static class NavFilter
    {
        private static readonly string[] DATE_FORMATS = { "MM-dd-yyyy", "yyyy-MM-dd", "MM/dd/yyyy", "MMddyy", "MMddyyyy" };
        private static readonly string[] DATE_TIME_FORMATS =
        {
            "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fff'Z'", "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss",
            "MM-dd-yyyy HH:mm:ss.fff", "MM-dd-yyyy HH:mm:ss", "MM-dd-yyyy HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "MM-dd-yyyy", "yyyy-MM-dd"
        };
        private static readonly string[] TIME_FORMATS = { "HH:mm:ss.FFFFFFF", "HH:mm:ss", "HH:mm" };

        public static bool Matches(string criteria, string value, FieldDef field)
        {
            value = value ?? string.Empty;
            foreach (var orPart in SplitTopLevel(criteria, '|'))
            {
                if (SplitTopLevel(orPart, '&').All(andPart => MatchesAtom(andPart.Trim(), value, field)))
                    return true;
            }
            return false;
        }

        /// <summary>Two stored values of the field in its type's order (a key's sort).</summary>
        public static int Compare(string value, string other, FieldDef field)
        {
            return Compare(value ?? string.Empty, new FilterLiteral { Text = other ?? string.Empty }, field);
        }

        private static bool MatchesAtom(string atom, string value, FieldDef field)
        {
            if (atom.Length > 1 && atom[0] == '(' && atom[atom.Length - 1] == ')')
                return Matches(atom.Substring(1, atom.Length - 2), value, field);

            int range = IndexOfTopLevel(atom, "..");
            if (range >= 0)
            {
                var low = atom.Substring(0, range).Trim();
                var high = atom.Substring(range + 2).Trim();
                return (low.Length == 0 || Compare(value, Literal(low), field) >= 0)
                    && (high.Length == 0 || Compare(value, Literal(high), field) <= 0);
            }

            foreach (var op in new[] { "<>", "<=", ">=", "<", ">", "=" })
            {
                if (atom.StartsWith(op, StringComparison.Ordinal))
                {
                    var literal = Literal(atom.Substring(op.Length).Trim());
                    if (op == "<>")
                        return !Equal(value, literal, field);
                    if (op == "=")
                        return Equal(value, literal, field);
                    int c = Compare(value, literal, field);
                    switch (op)
                    {
                        case "<=": return c <= 0;
                        case ">=": return c >= 0;
                        case "<": return c < 0;
                        default: return c > 0;
                    }
                }
            }
            return Equal(value, Literal(atom), field);
        }

        private class FilterLiteral
        {
            public string Text;
            public bool IgnoreCase;
            public bool Wildcard;
        }

        /// <summary>
        /// '@' asks for a case-insensitive match; a quoted value is taken literally ('' inside
        /// quotes is one apostrophe), an unquoted one may hold * and ? wildcards.
        /// </summary>
        private static FilterLiteral Literal(string text)
        {
            var result = new FilterLiteral();
            if (text.StartsWith("@"))
            {
                result.IgnoreCase = true;
                text = text.Substring(1);
            }
            if (text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
            {
                result.Text = text.Substring(1, text.Length - 2).Replace("''", "'");
            }
            else
            {
                result.Text = text;
                result.Wildcard = text.IndexOf('*') >= 0 || text.IndexOf('?') >= 0;
            }
            return result;
        }

        private static bool Equal(string value, FilterLiteral literal, FieldDef field)
        {
            if (literal.Wildcard)
            {
                var pattern = "^" + Regex.Escape(literal.Text).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                var options = literal.IgnoreCase || IsCode(field) ? RegexOptions.IgnoreCase | RegexOptions.Singleline : RegexOptions.Singleline;
                return Regex.IsMatch(value, pattern, options);
            }
            return Compare(value, literal, field) == 0;
        }

        private static bool IsCode(FieldDef field)
        {
            return field != null && string.Equals(field.Type, "Code", StringComparison.OrdinalIgnoreCase);
        }

        private static int Compare(string value, FilterLiteral literal, FieldDef field)
        {
            var type = field == null ? "Text" : (field.Type ?? "Text").Replace("_", "");
            switch (type.ToLowerInvariant())
            {
                case "integer":
                case "decimal":
                    return ToNumber(value).CompareTo(ToNumber(literal.Text));
                case "boolean":
                    return ToBoolean(value).CompareTo(ToBoolean(literal.Text));
                // Only literal values in the listed formats are read, through DateTime.ParseExact.
                // Date words such as TODAY, WORKDATE or T are accepted by the server's own
                // filters, but here they throw a FormatException.
                case "date":
                    return ToDate(value, DATE_FORMATS).CompareTo(ToDate(literal.Text, DATE_FORMATS));
                case "datetime":
                    return ToDate(value, DATE_TIME_FORMATS).CompareTo(ToDate(literal.Text, DATE_TIME_FORMATS));
                case "time":
                    return ToDate(value, TIME_FORMATS).CompareTo(ToDate(literal.Text, TIME_FORMATS));
                case "option":
                    return ToOptionIndex(value, field).CompareTo(ToOptionIndex(literal.Text, field));
                case "code":
                    return string.Compare(value, literal.Text, StringComparison.OrdinalIgnoreCase);
                default:
                    return string.Compare(value, literal.Text, literal.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
            }
        }

        private static double ToNumber(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return 0;
            return double.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static bool ToBoolean(string text)
        {
            switch ((text ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "true":
                case "1":
                case "yes":
                    return true;
                default:
                    return false;
            }
        }

        private static DateTime ToDate(string text, string[] formats)
        {
            if (string.IsNullOrWhiteSpace(text))
                return DateTime.MinValue;
            return DateTime.ParseExact(text.Trim(), formats, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal | DateTimeStyles.AllowWhiteSpaces);
        }

        /// <summary>
        /// A stored option value or a filter value (option string, caption, value or index) as the
        /// option's index.
        /// </summary>
        private static int ToOptionIndex(string text, FieldDef field)
        {
            text = text ?? string.Empty;
            foreach (var list in new[] { field.OptionValues, field.OptionStrings, field.OptionCaptions })
            {
                if (list == null)
                    continue;
                int index = Array.IndexOf(list, text);
                if (index >= 0)
                    return index;
            }
            int number;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number;
            // Text that names no option and is no number gives -1, so it matches no stored value.
            // The server instead rejects such a filter as an invalid option value.
            return text.Length == 0 ? 0 : -1;
        }

        private static List<string> SplitTopLevel(string text, char separator)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            int depth = 0;
            foreach (var c in text)
            {
                if (c == '\'')
                    quoted = !quoted;
                else if (!quoted && c == '(')
                    depth++;
                else if (!quoted && c == ')')
                    depth--;
                if (c == separator && !quoted && depth == 0)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            parts.Add(current.ToString());
            return parts;
        }

        private static int IndexOfTopLevel(string text, string token)
        {
            bool quoted = false;
            for (int i = 0; i + token.Length <= text.Length; i++)
            {
                if (text[i] == '\'')
                    quoted = !quoted;
                else if (!quoted && string.CompareOrdinal(text, i, token, 0, token.Length) == 0)
                    return i;
            }
            return -1;
        }
    }
}
