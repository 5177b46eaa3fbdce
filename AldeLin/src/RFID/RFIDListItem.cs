/*
 * List row that keeps RFID scan state inside its regular field values, with RFIDFieldIndices
 * saying which value holds the status, RSSI, text, hexa and failure reason. Text, hexa and failure
 * reason fall back to private fields when their index is negative, so they stay on the row without
 * being written to a field. Status and RSSI are always read from fields, so those two indices must
 * point at existing values. When the status is Failed the row replaces its usual texts: the first
 * line shows the failure reason, the second shows the tag text or hexa, and the grid shows only
 * those two lines.
 */
using AldeLin.Card;
using AldeLin.List;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using System.Collections.Generic;

namespace AldeLin.RFID
{
    public class RFIDListItem : ListItem, IRFIDListItemFilterData
    {
        public RFIDFieldIndices RFIDFieldIndices { get; private set; }

        /// <summary>
        /// Fallbacks used when the matching field index is negative. Clone copies them.
        /// </summary>
        string _NotPersistedHexa;
        string _NotPersistedText;
        string _NotPersistedFailedReason;

        public bool HasFailedReasonField { get { return RFIDFieldIndices.FailedReason >= 0; } }
        public bool HasTextField { get { return RFIDFieldIndices.Text >= 0; } }
        public bool HasHexaField { get { return RFIDFieldIndices.Hexa >= 0; } }

        public RFIDItemStatus RFIDStatus { get { return GetRFIDStatus(); } }
        public int RFIDRSSI { get { return GetRFIDRSSI(); } }

        public override string FirstLine
        {
            get
            {
                // A failed row shows its failure reason, which is cached in _FirstLine until
                // SetRFIDFailedReason clears it. Without a persisted reason field, the private
                // reason is used instead.
                if (string.IsNullOrEmpty(_FirstLine) && GetRFIDStatus() == RFIDItemStatus.Failed && HasFailedReasonField)
                {
                    _FirstLine = GetRFIDFailedReason();
                    return _FirstLine;
                }

                if (GetRFIDStatus() == RFIDItemStatus.Failed && !string.IsNullOrEmpty(_NotPersistedFailedReason))
                {
                    _FirstLine = _NotPersistedFailedReason;
                    return _FirstLine;
                }

                return base.FirstLine;
            }
            set
            {
                base.FirstLine = value;
            }
        }

        public override string SecondLine
        {
            get
            {
                // The text is preferred and the hexa is the fallback. For example, empty text and
                // hexa ABC give "Hexa: ABC". If both are empty, the cached line stays empty and is
                // rebuilt on the next read.
                if (string.IsNullOrEmpty(_SecondLine) && GetRFIDStatus() == RFIDItemStatus.Failed)
                {
                    _SecondLine = GetRFIDText();
                    if (!string.IsNullOrEmpty(_SecondLine))
                    {
                        _SecondLine = "Text: " + _SecondLine;
                    }
                    else
                    {
                        _SecondLine = GetRFIDHexa();
                        if (!string.IsNullOrEmpty(_SecondLine))
                        {
                            _SecondLine = "Hexa: " + _SecondLine;
                        }
                    }

                    return _SecondLine;
                }

                return base.SecondLine;
            }
            set
            {
                base.SecondLine = value;
            }
        }

        public override string[,] GridTexts
        {
            get
            {
                // Failed rows use a one-column grid of the two computed lines instead of the
                // formatted field values.
                if (GetRFIDStatus() == RFIDItemStatus.Failed)
                {
                    return new string[,]
                    {
                        { FirstLine },
                        { SecondLine }
                    };
                }
                else
                {
                    return base.GridTexts;
                }
            }
        }

        public override string[,] CustomTextFormats
        {
            get
            {
                // For failed rows, returns a format array with the same two-row, one-column shape
                // as GridTexts.
                if (GetRFIDStatus() == RFIDItemStatus.Failed)
                {
                    return new string[,]
                    {
                        { " " },
                        { " " }
                    };
                }
                else
                {
                    return base.CustomTextFormats;
                }
            }
        }

        public RFIDListItem(int index, string key, IList<ListItemField> values,
            TextFormats textFormats, List<ListItemFieldVisibility> valueVisibilities,
            OfflineCardId offlineCardId, int? fieldControlFieldIndex, RFIDFieldIndices rfidFieldIndices)
            : base(index, key, values, textFormats, valueVisibilities, offlineCardId, fieldControlFieldIndex, false)
        {
            // Must be assigned before RefreshTexts, because the override reads the status through
            // these indices.
            RFIDFieldIndices = rfidFieldIndices;
            RefreshTexts(textFormats);
        }

        /// <summary>
        /// Takes texts that are already computed, so cloning does not run RefreshTexts again.
        /// </summary>
        protected RFIDListItem(int index, string key, IList<ListItemField> values, OfflineCardId offlineCardId,
            string firstLine, string secondLine, string[,] gridTexts, List<ListItemFieldVisibility> valueVisibilities,
            FieldsControl fieldControl, bool isManuallyAdded, RFIDFieldIndices rfidFieldIndices)
                : base(index, key, values, offlineCardId, firstLine, secondLine, gridTexts, valueVisibilities, fieldControl, isManuallyAdded, null)
        {
            RFIDFieldIndices = rfidFieldIndices;
        }

        /// <summary>
        /// The clone gets the same field indices and the private fallbacks, so text, hexa and
        /// failure reason survive on rows without persisted fields.
        /// </summary>
        public override ListItem Clone()
        {
            var clonedValues = PrepareCloning();

            var clone = new RFIDListItem(Index, Key, clonedValues, OfflineCardId,
                FirstLine, SecondLine, GridTexts, ValueVisibilities, FieldControl, IsManuallyAdded, RFIDFieldIndices);

            clone._NotPersistedFailedReason = _NotPersistedFailedReason;
            clone.IsRead = IsRead;
            clone._NotPersistedHexa = _NotPersistedHexa;
            clone._NotPersistedText = _NotPersistedText;

            return clone;
        }

        protected override void RefreshTexts(TextFormats textFormats, out string firstLine, out string secondLine, out string[,] gridTexts)
        {
            // Failed rows get null texts here, so the FirstLine and SecondLine getters build them
            // from the RFID values instead.
            if (GetRFIDStatus() == RFIDItemStatus.Failed)
            {
                firstLine = null;
                secondLine = null;
                gridTexts = null;
            }
            else
            {
                base.RefreshTexts(textFormats, out firstLine, out secondLine, out gridTexts);
            }
        }

        public RFIDItemStatus GetRFIDStatus()
        {
            return ConvertTextToRFIDStatus(Values[RFIDFieldIndices.Status].Value);
        }

        public RFIDItemStatus GetRFIDStatusOriginal()
        {
            return ConvertTextToRFIDStatus(Values[RFIDFieldIndices.Status].OriginalValue);
        }

        /// <summary>
        /// Lets callers tell an empty original status from a stored Expected, since
        /// GetRFIDStatusOriginal returns Expected for both.
        /// </summary>
        public bool HasRFIDStatusOriginal()
        {
            return !string.IsNullOrEmpty(Values[RFIDFieldIndices.Status].OriginalValue);
        }

        /// <summary>
        /// Parsing ignores case, so "found" and "Found" both give Found. An empty or null value
        /// means Expected, and text that is not a status name makes Enum.Parse throw.
        /// </summary>
        static RFIDItemStatus ConvertTextToRFIDStatus(string statusValue)
        {
            if (!string.IsNullOrEmpty(statusValue))
            {
                return (RFIDItemStatus)System.Enum.Parse(typeof(RFIDItemStatus), statusValue, true);
            }

            return RFIDItemStatus.Expected;
        }

        public void SetRFIDStatus(RFIDItemStatus status)
        {
            Values[RFIDFieldIndices.Status].ModifyValue(status.ToString());
        }

        /// <summary>
        /// Convert.ToInt16 returns 0 for a null value and throws for text that is not a number in
        /// the short range.
        /// </summary>
        public short GetRFIDRSSI()
        {
            return System.Convert.ToInt16(Values[RFIDFieldIndices.RSSI].Value);
        }

        public void SetRFIDRSSI(short value)
        {
            Values[RFIDFieldIndices.RSSI].ModifyValue(value.ToString());
        }

        /// <summary>
        /// Reads the Text field when the row has one, otherwise the private fallback. SetRFIDText
        /// writes to the same place.
        /// </summary>
        public string GetRFIDText()
        {
            if (HasTextField)
            {
                return Values[RFIDFieldIndices.Text].Value;
            }

            return _NotPersistedText;
        }

        public void SetRFIDText(string text)
        {
            if (HasTextField)
            {
                Values[RFIDFieldIndices.Text].ModifyValue(text);
            }
            else
            {
                _NotPersistedText = text;
            }
        }

        public string GetRFIDHexa()
        {
            if (HasHexaField)
            {
                return Values[RFIDFieldIndices.Hexa].Value;
            }

            return _NotPersistedHexa;
        }

        public void SetRFIDHexa(string hexa)
        {
            if (HasHexaField)
            {
                Values[RFIDFieldIndices.Hexa].ModifyValue(hexa);
            }
            else
            {
                _NotPersistedHexa = hexa;
            }
        }

        public string GetRFIDFailedReason()
        {
            if (HasFailedReasonField)
            {
                return Values[RFIDFieldIndices.FailedReason].Value;
            }

            return _NotPersistedFailedReason;
        }

        public void SetRFIDFailedReason(string failedReason)
        {
            // Clearing the cached lines makes the getters rebuild them with the new reason.
            _FirstLine = null;
            _SecondLine = null;

            if (HasFailedReasonField)
            {
                var failedReasonField = Values[RFIDFieldIndices.FailedReason];
                // A positive DataLength caps the stored reason: with DataLength 20, a 30-character
                // reason keeps its first 20 characters. Zero or less means no limit.
                if (failedReasonField.Field.DataLength > 0 && failedReason.Length > failedReasonField.Field.DataLength)
                {
                    failedReason = failedReason.Substring(0, failedReasonField.Field.DataLength);
                }
                failedReasonField.ModifyValue(failedReason);
            }
            else
            {
                _NotPersistedFailedReason = failedReason;
            }
        }
    }
}
