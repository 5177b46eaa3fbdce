/*
 * Splits filter expressions held as strings into value and operator parts: a single comparison
 * such as ">=5", a range such as "1..5", or a list split on "|". Quoted text is protected only in
 * SpaceRemovingType.Keep mode. There, GetApostrophes finds the index pair of each '...' span,
 * treating a doubled apostrophe as an escaped one, and IsBetweenAposthropes makes every parser
 * skip operator matches inside those spans. ReplaceSpaces normalises each extracted part, and in
 * ParseComparison the whole input first. RemoveAposthropes can later strip the quotes from a part.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Database
{
    public class ComparisonParts
    {
        /// <summary>
        /// The expression with only the matched operator removed; for example "&gt;= 5" in Trim
        /// mode gives "5".
        /// </summary>
        public string Value { get; set; }
        public string Operator { get; set; }
        /// <summary>
        /// Keeps the operator as matched, while Operator may be rewritten: for ".." Operator
        /// becomes "&lt;=" but this stays "..".
        /// </summary>
        public string OperatorOriginal { get; set; }
        /// <summary>
        /// True - value first, operator second
        /// </summary>
        public bool ValueOperatorOrder { get; set; }
    }

    /// <summary>
    /// Text before and after the first unquoted ".." found by ParseBetween; either side may be
    /// empty, as in "..5".
    /// </summary>
    public class BetweenParts
    {
        public string MinValue { get; set; }
        public string MaxValue { get; set; }
    }

    public class OrOperatorParts
    {
        /// <summary>
        /// Segments between unquoted "|" characters, in order; adjacent or trailing bars yield
        /// empty strings.
        /// </summary>
        public string[] Values { get; set; }
    }

    /// <summary>
    /// The class can parse comparison expressions into their parts. 
    /// The supported operators: =, <>, >, <, >=, <=, .., |. 
    /// </summary>
    public class ExpressionParser
    {
        /// <summary>
        /// Tries the operators in list order and returns parts for the first one found outside
        /// quotes, or null when none qualifies; only the first occurrence of each operator is
        /// examined. For example, "&gt;=5" matches "&gt;=" before "&gt;" or "=", giving Value "5",
        /// Operator "&gt;=" and ValueOperatorOrder false.
        /// </summary>
        public ComparisonParts ParseComparison(string exp, SpaceRemovingType removeSpaces, bool parseOnlyEquals)
        {
            exp = ReplaceSpaces(exp, removeSpaces);
            IList<KeyValuePair<int, int>> apostrophes = GetApostrophes(exp, removeSpaces);
            string[] operators = parseOnlyEquals ? EQUAL_OPERATORS : OPERATORS;
            foreach (string op in operators)
            {
                int opIndex = exp.IndexOf(op);
                if (opIndex >= 0 && !IsBetweenAposthropes(apostrophes, opIndex))
                {
                    // A ".." counts here only at either end, as in "..10" or "5..". One in the
                    // middle, such as "1..5" (index 1, length 4), is left for ParseBetween and the
                    // loop moves on.
                    if (op == OPERATOR_BETWEEN)
                    {
                        // With three dots the match shifts one place right, so the last two dots
                        // are taken as the operator.
                        if (opIndex > 0 && exp.Length > opIndex + 2 && exp[opIndex + 2] == OPERATOR_BETWEEN[1])
                        {
                            opIndex++;
                        }
                        if (opIndex > 0 && opIndex < exp.Length - op.Length)
                        {
                            continue;
                        }
                    }

                    // A "|" match yields no parts; since "|" is last in OPERATORS, the loop then
                    // ends and null is returned.
                    if (op != OPERATOR_OR)
                    {
                        ComparisonParts parts = new ComparisonParts();
                        // Any operator that does not start the expression means the value comes
                        // first; for example "5.." gives true.
                        parts.ValueOperatorOrder = opIndex > 0;
                        parts.Operator = parts.OperatorOriginal = op;
                        // Only the matched occurrence of the operator is removed.
                        parts.Value = ReplaceSpaces(exp.Remove(opIndex, op.Length), removeSpaces);
                        // An open range is stored as "<=": "..10" reads as the operator before the
                        // value 10, and "5.." as the value 5 before the operator.
                        if (op == OPERATOR_BETWEEN)
                        {
                            parts.Operator = OPERATOR_LESS_THEN_OR_EQUAL;
                        }
                        return parts;
                    }
                }
            }

            // Also reached when the only matches were a middle "..", a "|", or text inside quotes.
            return null;
        }

        /// <summary>
        /// Splits at the first ".." outside quotes, scanning every occurrence, and returns null if
        /// there is none. Only the two halves are normalised, not the input. For example, "1..5"
        /// gives MinValue "1" and MaxValue "5".
        /// </summary>
        public BetweenParts ParseBetween(string exp, SpaceRemovingType removeSpaces)
        {
            int opIndex = -1;
            IList<KeyValuePair<int, int>> apostrophes = GetApostrophes(exp, removeSpaces);
            while ((opIndex = exp.IndexOf(OPERATOR_BETWEEN, opIndex + 1)) > -1)
            {
                if (!IsBetweenAposthropes(apostrophes, opIndex))
                {
                    // For "1...5" the split moves to index 2, so MinValue is "1." and MaxValue is
                    // "5".
                    if (exp.Length > opIndex + 2 && exp[opIndex + 2] == OPERATOR_BETWEEN[0])
                    {
                        opIndex++;
                    }

                    BetweenParts parts = new BetweenParts
                    {
                        MinValue = ReplaceSpaces(exp.Substring(0, opIndex), removeSpaces),
                        MaxValue = ReplaceSpaces(exp.Substring(opIndex + OPERATOR_BETWEEN.Length), removeSpaces)
                    };
                    return parts;
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the index of each unquoted "|" first, then cuts out the text between
        /// consecutive indexes. For example, "a|b|c" yields indexes 1 and 3 and the values "a", "b"
        /// and "c".
        /// </summary>
        public OrOperatorParts ParseOr(string exp, SpaceRemovingType removeSpaces)
        {
            int opIndex = -1;
            IList<KeyValuePair<int, int>> apostrophes = GetApostrophes(exp, removeSpaces);
            List<int> orOperatorIndexes = new List<int>();
            while ((opIndex = exp.IndexOf(OPERATOR_OR, opIndex + 1)) > -1)
            {
                if (!IsBetweenAposthropes(apostrophes, opIndex))
                {
                    orOperatorIndexes.Add(opIndex);
                }
            }

            if (orOperatorIndexes.Count == 0)
            {
                return null;
            }

            OrOperatorParts parts = new OrOperatorParts();
            List<string> values = new List<string>();
            // Starting at -1 makes the first segment begin at index 0.
            int prevIndex = -1;
            string tmp;
            foreach (int orOpIndex in orOperatorIndexes)
            {
                tmp = exp.Substring(prevIndex + 1, orOpIndex - prevIndex - 1);
                tmp = ReplaceSpaces(tmp, removeSpaces);
                values.Add(tmp);
                prevIndex = orOpIndex;
            }
            // The text after the last bar is always added, so n bars give n+1 values.
            tmp = exp.Substring(prevIndex + 1);
            tmp = ReplaceSpaces(tmp, removeSpaces);
            values.Add(tmp);
            parts.Values = values.ToArray();
            return parts;
        }

        public const string OPERATOR_EQUAL = "=";
        public const string OPERATOR_NOT_EQUAL = "<>";
        public const string OPERATOR_BETWEEN = "..";
        public const string OPERATOR_GREATER_THEN = ">";
        public const string OPERATOR_GREATER_THEN_OR_EQUAL = ">=";
        public const string OPERATOR_LESS_THEN = "<";
        public const string OPERATOR_LESS_THEN_OR_EQUAL = "<=";
        public const string OPERATOR_OR = "|";
        public const char APOSTROPHE = '\'';
        /// <summary>
        /// Two-character operators come before their one-character prefixes so that "&lt;=" is not
        /// taken as "&lt;"; ".." is tried first and "|" last.
        /// </summary>
        private static readonly string[] OPERATORS = new string[]
            {OPERATOR_BETWEEN, OPERATOR_LESS_THEN_OR_EQUAL, OPERATOR_GREATER_THEN_OR_EQUAL, OPERATOR_NOT_EQUAL, OPERATOR_LESS_THEN,
             OPERATOR_GREATER_THEN, OPERATOR_EQUAL, OPERATOR_OR };
        /// <summary>
        /// Used when parseOnlyEquals is set; "&lt;&gt;" precedes "=" for the same reason.
        /// </summary>
        private static readonly string[] EQUAL_OPERATORS = new string[] { OPERATOR_NOT_EQUAL, OPERATOR_EQUAL };
        
        /// <summary>
        /// Null and empty input come back unchanged. ReplaceAll removes every space character and
        /// Trim trims whitespace at both ends. Keep trims an end only when nothing but whitespace
        /// lies between that end and the outermost quoted span. Any other mode returns the input as
        /// is.
        /// </summary>
        public static string ReplaceSpaces(string exp, SpaceRemovingType removeSpaces)
        {
            if (string.IsNullOrEmpty(exp))
            {
                return exp;
            }

            if (removeSpaces == SpaceRemovingType.ReplaceAll)
            {
                return exp.Replace(" ", string.Empty);
            }

            if (removeSpaces == SpaceRemovingType.Trim)
            {
                return exp.Trim();
            }

            if (removeSpaces == SpaceRemovingType.Keep)
            {
                //keep only the spaces between ' '
                IList<KeyValuePair<int, int>> apostrophes = GetApostrophes(exp, removeSpaces);
                // Without a quoted span, Keep mode changes nothing. Trimming the end first keeps
                // apostrophes.First().Key valid for the start check; for example "  'a b'  "
                // becomes "'a b'" with its inner space kept.
                if (apostrophes.Count > 0)
                {
                    if (exp.Substring(apostrophes.Last().Value + 1).Trim().Length == 0)
                    {
                        exp = exp.TrimEnd();
                    }
                    if (exp.Substring(0, apostrophes.First().Key).Trim().Length == 0)
                    {
                        exp = exp.TrimStart();
                    }
                }
            }
            return exp;
        }

        /// <summary>
        /// Returns the start and end index of each quoted span, in order; outside Keep mode the
        /// list is empty, so nothing counts as quoted. An apostrophe right after a candidate
        /// closing one marks an escaped pair and reopens the search. In "'it''s'" the apostrophes
        /// at 0, 3, 4 and 6 give the single span (0,6), while "'a' 'b'" gives (0,2) and (4,6).
        /// </summary>
        private static IList<KeyValuePair<int, int>> GetApostrophes(string exp, SpaceRemovingType removeSpaces)
        {
            IList<KeyValuePair<int, int>> retval = new List<KeyValuePair<int, int>>();

            if (removeSpaces != SpaceRemovingType.Keep)
            {
                return retval;
            }

            int apostropheIndex = -1;
            int? first = null;
            int? second = null;
            string apostropheStr = new string(new char[] { APOSTROPHE });
            while ((apostropheIndex = exp.IndexOf(apostropheStr, apostropheIndex + 1)) >= 0)
            {
                if (!first.HasValue)
                {
                    first = apostropheIndex;
                }
                else if (!second.HasValue)
                {
                    second = apostropheIndex;
                }
                else if (apostropheIndex != second.Value + 1)
                {
                    retval.Add(new KeyValuePair<int, int>(first.Value, second.Value));
                    first = apostropheIndex;
                    second = null;
                }
                else
                {
                    second = null;
                }
            }

            // A span that is closed when the scan ends is recorded here.
            if (first.HasValue && second.HasValue)
            {
                retval.Add(new KeyValuePair<int, int>(first.Value, second.Value));
                first = second = null;
                return retval;
            }

            // An unmatched final apostrophe with no apostrophe neighbour is accepted as plain
            // text, and earlier spans are kept; one that touches another apostrophe throws
            // FormatException. The checks run in an order that keeps every index read inside the
            // string.
            if (first.HasValue)
            {
                if (exp.Length == 1)
                {
                    return retval;
                }
                if (first.Value == 0 && exp[1] != APOSTROPHE)
                {
                    return retval;
                }
                if (first.Value == exp.Length - 1 && exp[exp.Length - 2] != APOSTROPHE)
                {
                    return retval;
                }
                if (first.Value > 0 && exp[first.Value - 1] != APOSTROPHE && exp[first.Value + 1] != APOSTROPHE)
                {
                    return retval;
                }
                throw new FormatException("Too many apostrophes");
            }
            return retval;
        }

        /// <summary>
        /// The range is inclusive, so the apostrophes themselves count as quoted; an empty list
        /// always gives false.
        /// </summary>
        private static bool IsBetweenAposthropes(IList<KeyValuePair<int, int>> apostrophes, int opIndex)
        {
            foreach (KeyValuePair<int, int> pair in apostrophes)
            {
                if (opIndex >= pair.Key && opIndex <= pair.Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Acts only in Keep mode and expects a non-null value. It strips the delimiting
        /// apostrophes of each quoted span, then turns every doubled apostrophe into one: "'it''s'"
        /// becomes "it''s" and then "it's". GetApostrophes' FormatException can surface here.
        /// </summary>
        public static string RemoveAposthropes(string value, SpaceRemovingType removeSpaces)
        {
            if (removeSpaces != SpaceRemovingType.Keep)
            {
                return value;
            }

            if (value.Length == 0)
            {
                return value;
            }

            IList<KeyValuePair<int, int>> apostrophes = GetApostrophes(value, removeSpaces);
            //iterate in reverse order
            for (int i = apostrophes.Count - 1; i >= 0; i--)
            {
                // Removing the closing index before the opening one, and later spans before
                // earlier ones, keeps the indexes still to be used valid.
                value = value.Remove(apostrophes[i].Value, 1);
                value = value.Remove(apostrophes[i].Key, 1);
            }
            value = value.Replace("" + APOSTROPHE + APOSTROPHE, "" + APOSTROPHE);
            return value;
        }

        /// <summary>
        /// Needs at least two characters, so a lone "'" is not treated as both ends; "''" counts as
        /// surrounded.
        /// </summary>
        public static bool IsSourroundedWithApostrophes(string value)
        {
            return value != null && value.Length > 1 && value[0] == APOSTROPHE && value[value.Length - 1] == APOSTROPHE;
        }
    }
}
