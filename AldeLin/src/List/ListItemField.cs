/*
 * Tracks one field's current value in a list item, the text shown for it, and the value it had
 * before the user edited it. OriginalValue is non-null only while an edit is pending. ModifyValue
 * sets and clears it, UpdateValue replaces all three values from outside, and Modify and
 * ResetModification drop it. GetVisibleValue builds display text from Value through the field
 * value factory and caches it in VisibleValue, which edits clear so that it is rebuilt.
 */
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.Utils.ValueFormatter;

namespace AldeLin.List
{
    public class ListItemField
    {
        public string Value { get; private set; }

        public Field Field { get; private set; }

        public string VisibleValue { get; private set; }

        public string OriginalValue { get; private set; }

        public ListItemField(Field field, string value, string visibleValue, string originalValue)
        {
            this.Value = value;
            this.Field = field;
            this.VisibleValue = visibleValue;
            this.OriginalValue = originalValue;
        }

        public string GetVisibleValue(bool removeNewLines)
        {
            // A null Value is formatted on every call and the result is not cached.
            if (Value == null)
            {
                return FieldValueFactory.CreateWithRealValue(Field, Value).GetVisible(removeNewLines, false);
            }
            else
            {
                // After the first build the text is reused until ModifyValue or ResetModification
                // sets VisibleValue to null. The cached text keeps the removeNewLines flag of the
                // call that built it, and later calls can only strip more newlines.
                if (VisibleValue == null)
                {
                    IFieldValue fieldvalue = FieldValueFactory.CreateWithRealValue(Field, Value);
                    // For a lookup whose shown value differs from its stored key, the key is
                    // swapped for the lookup's visible value through the field's first relation.
                    if (Field.IsLookupWithDifferentVisible(Field.GetFirstRelation()))
                    {
                        fieldvalue = VisibleValueFormatter.GetLookupValue(fieldvalue, Field.GetFirstRelation(), null);
                    }
                    VisibleValue = fieldvalue.GetVisible(removeNewLines, false);
                }

                if (removeNewLines)
                {
                    return StringHelper.RemoveNewLine(VisibleValue);
                }
                else
                {
                    return VisibleValue;
                }
            }
        }

        public bool UpdateValue(string value, string visibleValue, string originalValue)
        {
            // The comparison has to read VisibleValue before it is overwritten.
            var visibleValueChanged = visibleValue != VisibleValue;
            Value = value;
            VisibleValue = visibleValue;
            var modified = OriginalValue;
            // A value equal to its original counts as unmodified, so no original is kept. The
            // result is true when the visible text or the kept original changed. Example: with "a"
            // kept, UpdateValue("b", ..., "b") clears it and returns true.
            if (value == originalValue)
            {
                OriginalValue = null;
            }
            else
            {
                OriginalValue = originalValue;
            }
            return visibleValueChanged || modified != OriginalValue;
        }

        /// <summary>
        /// Example: Value "a". ModifyValue("b") keeps "a" as the original, ModifyValue("c") still
        /// keeps "a", and ModifyValue("a") clears it. VisibleValue is cleared each time, so the
        /// next GetVisibleValue rebuilds it.
        /// </summary>
        public void ModifyValue(string modifiedValue)
        {
            // if same as current value, return
            if (modifiedValue == Value)
            {
                return;
            }
            // if original was null, set original
            if (OriginalValue == null)
            {
                OriginalValue = Value;
            }
            // if same as original again, remove original
            else if (modifiedValue == OriginalValue)
            {
                OriginalValue = null;
            }
            Value = modifiedValue;
            VisibleValue = null;
        }

        public bool IsModified
        {
            get
            {
                // The second check is needed because the constructor can store an original equal
                // to Value, which still counts as unmodified.
                return OriginalValue != null && OriginalValue != this.Value;
            }
        }

        public void ResetModification()
        {
            Value = OriginalValue;
            OriginalValue = null;
            VisibleValue = null;
        }

        public void Modify(string newValue)
        {
            // Uses the raw value as the shown text and forgets any pending edit, so the field
            // reads as unmodified.
            this.Value = newValue;
            this.VisibleValue = newValue;
            OriginalValue = null;
        }

        public override string ToString()
        {
            return $"{this.Field.Name}, {this.Value} ({this.OriginalValue})";
        }

    }
}
