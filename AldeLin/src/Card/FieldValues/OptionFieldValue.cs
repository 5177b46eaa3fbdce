/*
 * Represents a choice from a fixed list of options and stores as its real object the zero-based
 * position of the chosen Option in that list. Each text form maps to a different Option property:
 * real text to Value, editable and visible text to Caption, and server filter text to String or
 * Index, or to Caption for OData. Text that matches no option is kept in InvalidRealValue while
 * the position stays null, and the overloads that take invalidRealValue return that text
 * unchanged, so an unknown value survives a round trip. The options list is passed by reference to
 * every clone and Create* instance, and filters parse only the equals and or operators.
 */
using AldeLin.Database;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Card.FieldValues
{
    public class OptionFieldValue : FieldValueBase<int?>
    {
        /// <summary>
        /// Positions stored in RealObject index into this list, so reordering the list changes
        /// which option a stored value means.
        /// </summary>
        private IList<Option> _Options;
        private SpaceRemovingType _SpaceRemovingType;

        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing
        {
            get
            {
                return _SpaceRemovingType;
            }
        }

        protected override bool ComparisonOperatorParsingNeeded
        {
            get { return false; }
        }

        protected override bool EqualsComparisonOperatorParsingNeeded
        {
            get { return true; }
        }

        protected override bool BeetwenOperatorParsingNeeded
        {
            get { return false; }
        }

        protected override bool OrOperatorParsingNeeded
        {
            get { return true; }
        }

        public override bool IsMinValue
        {
            // Only position 0 counts as the minimum; null does not.
            get { return this.RealObject.HasValue && this.RealObject.Value == 0; }
        }

        public OptionFieldValue(IList<Option> options)
        {
            _Options = options;
            // Example: captions "A" and " B" give None because " B" is shorter after trimming;
            // when every caption is already trimmed the result is ReplaceAll.
            _SpaceRemovingType = _Options.Any(a => a.Caption.Trim().Length != a.Caption.Length)
                ? SpaceRemovingType.None
                : SpaceRemovingType.ReplaceAll;
        }

        public OptionFieldValue(int? realObject, IList<Option> options)
            : this(options)
        {
            this.RealObject = realObject;
        }

        public OptionFieldValue(IList<IExpressionPart> expressionOriginal, IList<IExpressionPart> expressionProcessed, IList<Option> options)
            : this(options)
        {
            this.ExpressionOriginal = expressionOriginal;
            this.ExpressionProcessed = expressionProcessed;
        }

        protected override FieldValueBase<int?> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            return new OptionFieldValue(expressionOriginalCloned, expressionProcessedCloned, _Options);
        }

        protected override FieldValueBase<int?> CloneWithRealObject()
        {
            return new OptionFieldValue(this.RealObject, _Options);
        }

        public override int? RealToObject(string realValue)
        {
            if (string.IsNullOrEmpty(realValue))
            {
                return null;
            }

            // Matches on Option.Value with ordinal string equality and takes the first match; the
            // result is that option's position in the list.
            Option option = _Options.FirstOrDefault(o => o.Value == realValue);
            if (option == null)
            {
                // Unmatched text is remembered instead of thrown, and a later successful match
                // clears it.
                this.InvalidRealValue = realValue;
                return null;
            }
            this.InvalidRealValue = null;
            return _Options.IndexOf(option);
        }

        protected override int? EditableToObject(string editableValue, bool isFilter, ValidationParameterBase validationParam)
        {
            if (string.IsNullOrEmpty(editableValue))
            {
                // Empty input yields null and leaves InvalidRealValue as it was.
                return null;
            }

            // Captions are compared by exact, case-sensitive equality, trying longer captions
            // first; options with equal caption lengths keep their list order because
            // OrderByDescending is stable.
            Option[] optionsOrderByCaptionLength = _Options.OrderByDescending(o => o.Caption.Length).ToArray();
            int optionsCount = optionsOrderByCaptionLength.Count();
            for (int i = 0; i < optionsCount; i++)
            {
                if (editableValue == optionsOrderByCaptionLength[i].Caption)
                {
                    this.InvalidRealValue = null;
                    return _Options.IndexOf(optionsOrderByCaptionLength[i]);
                }
            }
            this.InvalidRealValue = editableValue;
            return null;
        }

        protected override int? ServerFilterToObject(string serverFilterValue)
        {
            if (string.IsNullOrEmpty(serverFilterValue))
            {
                return null;
            }

            Option option;
            // The first option decides the lookup mode for the whole list, so the list must not be
            // empty. If that option has a String, the text is matched against String; otherwise
            // the text is parsed as an integer and matched against Index.
            if (_Options[0].String != null)
            {
                option = _Options.FirstOrDefault(o => o.String == serverFilterValue);
            }
            else
            {
                // Convert.ToInt32 throws FormatException for non-numeric text such as "abc".
                // Example: "3" finds the option whose Index is 3, and the position returned is
                // that option's place in the list, which need not be 3.
                int index = Convert.ToInt32(serverFilterValue);
                option = _Options.FirstOrDefault(o => o.Index == index);
            }

            if (option == null)
            {
                this.InvalidRealValue = serverFilterValue;
                return null;
            }

            this.InvalidRealValue = null;
            return _Options.IndexOf(option);
        }

        protected override string ObjectToRealValue(int? realObject, bool returnNull)
        {
            return ObjectToRealValue(realObject, null, returnNull);
        }

        protected override string ObjectToRealValue(int? realObject, string invalidRealValue, bool returnNull)
        {
            // Invalid text takes precedence over the position, so an unmatched real value is
            // written back exactly as it was received.
            if (invalidRealValue != null)
            {
                return invalidRealValue;
            }
            if (realObject.HasValue)
            {
                return _Options[realObject.Value].Value;
            }
            if (returnNull)
            {
                return null;
            }
            return string.Empty;
        }

        protected override string ObjectToEditable(int? realObject)
        {
            return ObjectToEditable(realObject, null);
        }

        protected override string ObjectToEditable(int? realObject, string invalidRealValue)
        {
            // Editable text is the caption, the same as the visible form with new lines kept.
            return ObjectToVisible(realObject, invalidRealValue, false);
        }

        protected override string ObjectToVisible(int? realObject, bool withoutNewLines)
        {
            return ObjectToVisible(realObject, null, withoutNewLines);
        }

        protected override string ObjectToVisible(int? realObject, string invalidRealValue, bool withoutNewLines)
        {
            if (invalidRealValue != null)
            {
                return invalidRealValue;
            }
            if (realObject.HasValue)
            {
                return _Options[realObject.Value].Caption;
            }
            return string.Empty;
        }

        protected override string ObjectToServerFilter(int? realObject, bool isReport, bool isFilter, bool isOData)
        {
            return ObjectToServerFilter(realObject, null, isReport, isFilter, isOData);
        }

        protected override string ObjectToServerFilter(int? realObject, string invalidRealValue, bool isReport, bool isFilter, bool isOData)
        {
            if(invalidRealValue != null)
            {
                return invalidRealValue;
            }
            // For OData the caption is sent; otherwise the option's String is sent, or its Index
            // as text when String is null. For example, an option with Index 2 and no String
            // yields "2".
            if (realObject.HasValue)
            {
                if (isOData)
                {
                    return _Options[realObject.Value].Caption;
                }
                else
                {
                    if (_Options[realObject.Value].String != null)
                    {
                        return _Options[realObject.Value].String;
                    }
                    else return _Options[realObject.Value].Index.ToString();
                }
            }
            return string.Empty;
        }

        protected override FieldValueBase<int?> CreateByEditable(string editableValue, ValidationParameterBase validationParam)
        {
            // Each new instance gets the same options list, so the parsed position refers to the
            // same entries as in this instance.
            var fieldValue = new OptionFieldValue(_Options);
            fieldValue.SetEditable(editableValue, false, validationParam);
            return fieldValue;
        }

        protected override FieldValueBase<int?> CreateByReal(string realValue)
        {
            var fieldValue = new OptionFieldValue(_Options);
            fieldValue.SetReal(realValue);
            return fieldValue;
        }

        protected override FieldValueBase<int?> CreateByServerFilter(string serverFilterValue, bool isOData)
        {
            var fieldValue = new OptionFieldValue(_Options);
            fieldValue.SetServerFilter(serverFilterValue, isOData);
            return fieldValue;
        }

        public override void SetToMinValue()
        {
            // Clears any invalid text first; with an empty list the position is left unchanged,
            // since 0 would name no option.
            this.InvalidRealValue = null;
            if (_Options.Count > 0)
            {
                this.RealObject = 0;
            }
        }
    }
}
