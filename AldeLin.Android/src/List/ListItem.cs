/*
 * Holds one list row: its key, its field values, two display lines built from format strings, and
 * an optional offline card id. The display lines are built by replacing "{i}" with the visible
 * value of field i and "[i]" with that field's localized name. Key-field values drive filters,
 * hashing and matching. Two rows are equal when their offline card ids match, or, when the first
 * row has no card id, when their key-field values match in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model;

namespace AldeLin.List
{
    public class ListItem
    {
        private string _FirstLine;
        private string _SecondLine;

        public string Key { get; private set; }

        public string FirstLine
        {
            get { return _FirstLine; }
            set { _FirstLine = value; }
        }

        public string SecondLine
        {
            get { return _SecondLine; }
            set { _SecondLine = value; }
        }

        public int Index { get; set; }

        public IList<ListItemField> Values { get; private set; }

        public OfflineCardId OfflineCardId { get; set; }

        public bool IsOpen { get; set; }

        /// <summary>
        /// Assigns Values before computing the lines because RefreshLines iterates it. Both formats
        /// must be non-null whenever Values is non-empty, since Contains is called on them.
        /// </summary>
        public ListItem(string key, IList<ListItemField> values, string firstLineFormat, string secondLineFormat)
        {
            Key = key;
            Values = values;
            RefreshLines(firstLineFormat, secondLineFormat);
        }

        /// <summary>
        /// Chains to the other constructor, so the lines are built before OfflineCardId is set;
        /// line building does not read it.
        /// </summary>
        public ListItem(string key, IList<ListItemField> values, string firstLineFormat, string secondLineFormat, OfflineCardId offlineCardId) 
            : this(key, values, firstLineFormat, secondLineFormat)
        {
            OfflineCardId = offlineCardId;
        }

        /// <summary>
        /// Used only by Clone: it takes already-built lines and skips token substitution.
        /// </summary>
        private ListItem(string key, IList<ListItemField> values, OfflineCardId offlineCardId, string firstLine, string secondLine)
        {
            Key = key;
            Values = values;
            FirstLine = firstLine;
            SecondLine = secondLine;
            OfflineCardId = offlineCardId;
        }

        /// <summary>
        /// Each field is copied into a new ListItemField with null as the third argument, so later
        /// edits to the clone's list do not touch this row's list. Index and IsOpen are not carried
        /// over, so the clone starts with 0 and false.
        /// </summary>
        public ListItem Clone()
        {
            var listItemFields = new List<ListItemField>();
            foreach (var value in Values)
                listItemFields.Add(new ListItemField(value.Field, value.Value, null, value.IsVisible));

            return new ListItem(Key, listItemFields, OfflineCardId, FirstLine, SecondLine);
        }

        public void RefreshLines(string firstLineFormat, string secondLineFormat)
        {
            string firstLine;
            string secondLine;
            RefreshLines(firstLineFormat, secondLineFormat, out firstLine, out secondLine);
            FirstLine = firstLine;
            SecondLine = secondLine;
        }

        /// <summary>
        /// Example: with two fields and the format "{0} ([1])", the result is the first field's
        /// visible value followed by the second field's localized name in brackets. Tokens whose
        /// index is Values.Count or higher stay in the text unchanged.
        /// </summary>
        private void RefreshLines(string firstLineFormat, string secondLineFormat, out string firstLine, out string secondLine)
        {
            var firstLineStringBuilder = new StringBuilder(firstLineFormat);
            var secondLineStringBuilder = new StringBuilder(secondLineFormat);

            for (int i = 0; i < Values.Count; i++)
            {
                string valueToken = string.Format("{{{0}}}", i);
                string captionToken = string.Format("[{0}]", i);

                var listItemField = Values[i];
                
                string visibleValue = string.Empty;

                // Skips computing the visible value when neither format uses this token; the empty
                // string then replaces nothing.
                if (firstLineFormat.Contains(valueToken) || secondLineFormat.Contains(valueToken))
                {
                    visibleValue = listItemField.GetVisibleValue(!Utils.MNPlatform.Inst.PlatformBehavior.MultilinesOnList);
                }

                // Replacement is done in place, so inserted text containing a token for a later
                // index, such as "{1}", is replaced again on that later pass.
                firstLineStringBuilder.Replace(valueToken, visibleValue);
                secondLineStringBuilder.Replace(valueToken, visibleValue);

                firstLineStringBuilder.Replace(captionToken, listItemField.Field.LocalizedName);
                secondLineStringBuilder.Replace(captionToken, listItemField.Field.LocalizedName);
            }

            firstLine = firstLineStringBuilder.ToString();
            secondLine = secondLineStringBuilder.ToString();
        }

        /// <summary>
        /// Builds one criterion per key field, in Values order, by converting the stored string
        /// through a field value from the factory.
        /// </summary>
        public List<FilterCriteria> GetFilters()
        {
            var filters = new List<FilterCriteria>();

            foreach (var pair in Values)
            {
                if (pair.Field.IsKeyField)
                {
                    IFieldValue fieldValue = FieldValueFactory.Create(pair.Field);
                    fieldValue.SetReal(pair.Value, false);
                    filters.Add(new FilterCriteria(pair.Field, fieldValue));
                }
            }

            return filters;
        }

        /// <summary>
        /// The order follows Values. Matching compares these lists position by position, so the
        /// order matters.
        /// </summary>
        public IList<string> GetKeys()
        {
            var keys = new List<string>();
            foreach (var pair in Values)
            {
                if (pair.Field.IsKeyField)
                {
                    keys.Add(pair.Value);
                }
            }
            return keys;
        }

        /// <summary>
        /// Returns the first field whose name equals p by ordinal string comparison, or null if
        /// there is none.
        /// </summary>
        public ListItemField GetFieldByName(string p)
        {
            foreach (ListItemField v in Values)
            {
                if (v.Field.Name == p)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Falls through to the == operator after the null, reference and type checks.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (Object.ReferenceEquals(this, obj))
                return true;

            if (!(obj is ListItem))
                return false;

            return this == (ListItem)obj;
        }

        /// <summary>
        /// A row with a card id hashes by that id alone. Otherwise it hashes its key values with
        /// the 17/31 scheme. For example, keys ["a"] give 17*31 + "a".GetHashCode(). A null key
        /// adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            if (OfflineCardId != null)
                return OfflineCardId.Value.GetHashCode();

            int hash = 17;
            foreach (var key in GetKeys())
                hash = unchecked(hash * 31 + (key == null ? 0 : key.GetHashCode()));
            return hash;
        }

        public bool IsMatch(OfflineCardId cardId, IList<string> keys)
        {
            return IsMatch(cardId, keys, OfflineCardId, GetKeys());
        }

        /// <summary>
        /// When A has a card id, only the ids are compared and the keys are ignored. When A has
        /// none, the keys decide, whatever B's id is.
        /// </summary>
        private static bool IsMatch(OfflineCardId cardIdA, IList<string> keysForA, OfflineCardId cardIdB, IList<string> keysForB)
        {
            if (cardIdA != null)
            {
                if (cardIdA == cardIdB)
                    return true;
            }
            else
            {
                if (keysForA.Count != keysForB.Count)
                {
                    return false;
                }

                for (int i = 0; i < keysForB.Count; i++)
                {
                    if (keysForA[i] != keysForB[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Two nulls are equal. A null and a non-null row are never equal.
        /// </summary>
        public static bool operator ==(ListItem x, ListItem y)
        {
            if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
                return Object.ReferenceEquals(x, null) && Object.ReferenceEquals(y, null);

            if (Object.ReferenceEquals(x, y))
                return true;

            return IsMatch(x.OfflineCardId, x.GetKeys(), y.OfflineCardId, y.GetKeys());
        }

        public static bool operator !=(ListItem x, ListItem y)
        {
            return !(x == y);
        }
    }
}
