/*
 * Models a blob field's value as presence only: RealObject is null when there is no blob and an
 * empty string when there is one. The three parsers (real, editable and server-filter text) all
 * map non-empty input to string.Empty, so the blob's content or name never enters this type. Every
 * output conversion returns an empty string. The operator-parsing flags turn off comparison,
 * equality, between and or parsing, so a filter on a blob field can only test presence.
 * Minimum-value handling is disabled.
 */
using System.Collections.Generic;
using AldeLin.Database;
using AldeLin.Model.Configuration;

namespace AldeLin.Card.FieldValues
{
    class BlobFieldValue : FieldValueBase<string>
    {
        public override SpaceRemovingType SpaceRemovingNeededDuringOperationParsing
        {
            get { return SpaceRemovingType.ReplaceAll; }
        }
        protected override bool ComparisonOperatorParsingNeeded
        {
            get { return false; }
        }
        protected override bool EqualsComparisonOperatorParsingNeeded
        {
            get { return false; }
        }

        protected override bool BeetwenOperatorParsingNeeded
        {
            get { return false; }
        }
        protected override bool OrOperatorParsingNeeded
        {
            get { return false; }
        }

        public override bool IsMinValue
        {
            get { return false; }
        }

        public override bool IsNotAvailableVisibleValueEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// A clone keeps whether a blob is present; every create returns a new empty instance.
        /// </summary>
        protected override FieldValueBase<string> CloneWithExpression(IList<IExpressionPart> expressionOriginalCloned, IList<IExpressionPart> expressionProcessedCloned)
        {
            // The expression parts passed in are dropped and no RealObject is set, so the returned
            // value is not tied to the source's filter expression.
            return new BlobFieldValue();
        }

        protected override FieldValueBase<string> CloneWithRealObject()
        {
            return new BlobFieldValue() { RealObject = RealObject };
        }

        public override string RealToObject(string realValue)
        {
            // Any non-empty text, such as a file name, becomes string.Empty and means present;
            // null or empty stays null and means absent.
            if (string.IsNullOrEmpty(realValue))
            {
                return null;
            }
            else
            {
                return string.Empty;
            }
        }

        protected override string EditableToObject(string editableValue, bool isFilter)
        {
            // Applies the same presence rule as RealToObject to typed input. isFilter does not
            // change the result.
            if (string.IsNullOrEmpty(editableValue))
            {
                return null;
            }
            else
            {
                return string.Empty;
            }
        }

        protected override string ServerFilterToObject(string serverFilterValue)
        {
            if (string.IsNullOrEmpty(serverFilterValue))
            {
                return null;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// returnNull is ignored, so even a null realObject gives an empty string rather than null.
        /// </summary>
        protected override string ObjectToRealValue(string realObject, bool returnNull)
        {
            return string.Empty;
        }

        protected override string ObjectToEditable(string realObject)
        {
            return string.Empty;
        }

        protected override string ObjectToVisible(string realObject, bool withoutNewLines)
        {
            return string.Empty;
        }

        protected override string ObjectToServerFilter(string realObject, bool isReport, bool isFilter)
        {
            return string.Empty;
        }

        /// <summary>
        /// Left empty because a presence-only value has no minimum, and IsMinValue stays false.
        /// </summary>
        public override void SetToMinValue()
        {
            // Nothing to to
        }

        /// <summary>
        /// The input is ignored. Unlike CloneWithRealObject, the new instance carries no presence.
        /// </summary>
        protected override FieldValueBase<string> CreateByEditable(string editableValue)
        {
            return new BlobFieldValue();
        }

        protected override FieldValueBase<string> CreateByReal(string realValue)
        {
            return new BlobFieldValue();
        }

        protected override FieldValueBase<string> CreateByServerFilter(string serverFilterValue)
        {
            return new BlobFieldValue();
        }

    }
}
