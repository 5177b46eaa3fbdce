/*
 * Holds a chunk of rows (DataItems) fetched for a page and turns them into card or list models.
 * Each row's Values are positional: index i belongs to page.Fields[i], so every conversion pairs
 * values with fields by index. The CreateCard overloads narrow to a single row, then build one
 * CardItem per non-last-modified field through FieldValueFactory, optionally substituting default
 * values. CreateListItemIds pulls only the key-field values for navigation, and GetErrorDesc
 * formats a row's keys and failing field into the text used in error messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.List;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Model {
    public class Data {
        /// <summary>
        /// Set only by the two-argument constructor; it stays null for a Data built empty.
        /// </summary>
        public string NextChunkInfo { get; private set; }

        /// <summary>
        /// Each get wraps the live list in a new read-only view, so callers see later AddItem calls
        /// but cannot change the list through it.
        /// </summary>
        public IList<DataItem> Items {
            get { return new ReadOnlyCollection<DataItem>(_Items); }
        }

        readonly List<DataItem> _Items = new List<DataItem>();

        public Data() {
        }

        public Data(IEnumerable<DataItem> items, string nextChunkInfo) {
            _Items.AddRange(items);
            NextChunkInfo = nextChunkInfo;
        }

        public void AddItem(DataItem item) {
            _Items.Add(item);
        }

        public void CreateItem(string key, int numberOfFields) {
            _Items.Add(new DataItem(key, numberOfFields));
        }

        /// <summary>
        /// Returns the first row whose value at position index equals key, or null when none
        /// matches; an index beyond a scanned row's Values throws IndexOutOfRangeException.
        /// </summary>
        public DataItem GetDataItemByKey(string key, int index) {
            foreach (var item in _Items) {
                if (item.Values[index] == key) {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Create card from data item at index 0
        /// </summary>
        public Card.Card CreateCard(Page page, Page listPage) {
            return CreateCard(page, listPage, null, false);
        }

        public IList<Card.Card> CreateCards(Page page) {
            return CreateCards(page, true);
        }

        /// <summary>
        /// Builds one card per row with no list page and no defaults; unlike the single-card path,
        /// any number of rows, including zero, is accepted.
        /// </summary>
        public IList<Card.Card> CreateCards(Page page, bool fillRelatedVisibleValues) {
            return Items.Select(item => CreateCard(item, page, null, null, false, fillRelatedVisibleValues)).ToList();
        }

        public Card.Card CreateCard(Page page, Page listPage, IDictionary<string, string> defaultValues, bool setDefaultToModified) {
			return CreateCard(page, listPage, defaultValues, setDefaultToModified, true);
        }

		/// <summary>
		/// Requires exactly one row: zero rows throw CardNotFoundException and two or more throw a
		/// general exception.
		/// </summary>
		public Card.Card CreateCard(Page page, Page listPage, IDictionary<string, string> defaultValues, bool setDefaultToModified, bool fillRelatedVisibleValues) {
			if (Items.Count == 0) {
				//There are no records in the table view.
				throw new CardNotFoundException();
			}

			if (Items.Count > 1) {
				throw new Exception(Strings.ERROR_MORE_THAN_1_CARD_IN_GETCARD);
			}

			return CreateCard(Items[0], page, listPage, defaultValues, setDefaultToModified, fillRelatedVisibleValues);
        }

        /// <summary>
        /// Walks values and page fields in parallel up to the shorter length, so surplus values or
        /// fields are ignored; for example, 5 values and 4 page fields yield at most 4 card items,
        /// one fewer if a last-modified field is among them.
        /// </summary>
        public Card.Card CreateCard(DataItem dataItem, Page page, Page listPage, IDictionary<string, string> defaultValues, bool setDefaultToModified, bool fillRelatedVisibleValues) {
            try {
                var cardItems = new List<CardItem>();
                for (int i = 0; i < Math.Min(dataItem.Values.Length, page.Fields.Count); i++) {
                    string realValue = dataItem.Values[i];
                    string defaultValue = null;

                    string fieldName = page.Fields[i].Name;
                    // The last-modified field gets no CardItem, so the card's item list can be
                    // shorter than the page's field list.
                    if (!page.IsLastModifiedField(page.Fields[i])) {
                        if (defaultValues != null && defaultValues.ContainsKey(fieldName)) {
                            defaultValue = defaultValues[fieldName];
                        }

                        Field field = page.GetFieldByName(fieldName);
                        CardItem cardItem;
                        IFieldValue fieldValue = FieldValueFactory.Create(field);
                        try {
                            // The stored value becomes the real value unless a default exists and
                            // setDefaultToModified is false; for stored "A" and default "B", false
                            // gives real "B", while true keeps real "A" and then applies "B" below
                            // through SetTextReal.
                            if ((defaultValue == null) || (defaultValue != null && setDefaultToModified)) {
                                fieldValue.SetReal(realValue, false);
                            }
                            else {
                                fieldValue.SetReal(defaultValue, false);
                            }
                        }
                        catch (FormatException exc) {
                            // A format failure is rethrown with the page, keys and failing field
                            // prepended, keeping the original as the inner exception.
                            throw new Exception(string.Format("{0}\n\n{1}", GetErrorDesc(page, dataItem, field), exc.Message), exc);
                        }

                        cardItem = new CardItem(fieldValue, field);

                        if (defaultValue != null && setDefaultToModified) {
                            cardItem.SetTextReal(defaultValue);
                        }

                        cardItems.Add(cardItem);
                    }
                }
                return new Card.Card(page, listPage, cardItems, dataItem.Key, dataItem.OfflineCardId, fillRelatedVisibleValues, true);
            }
            catch (Exception exc) {
                // Every failure, including the format error above, is wrapped again with the
                // configuration-mismatch message, so a format error carries both texts.
                throw new Exception(string.Format("{0}\n\n{1}", Strings.ERROR_CONFIGURATION_MISMATCH, exc.Message), exc);
            }
        }

        public IList<ListItemIdentifier> CreateListItemIds(Page page) {
            //We need the key fields to define navigation to the correct record on card page when clicked
            //Collect the indices of the Key fields in the dataitems since the other fields in dataitems might not be defined in the page definition
            List<ListItemIdentifier> result = new List<ListItemIdentifier>();
            List<int> keyFieldIndices = new List<int>();
            for (int i = 0; i < page.Fields.Count; i++) {
                if (page.Fields[i].IsKeyField) {
                    keyFieldIndices.Add(i);
                }
            }

            for (int i = 0; i < Items.Count; i++) {
                DataItem item = Items[i];
                var keyFields = new List<string>();
                foreach (var keyFieldIndex in keyFieldIndices) {
                    // Each row must have a value at every key-field index; a shorter row throws
                    // IndexOutOfRangeException.
                    keyFields.Add(item.Values[keyFieldIndex]);
                }

                // i records the row's position in Items alongside its key values and offline id.
                result.Add(new ListItemIdentifier(item.OfflineCardId, keyFields, i));
            }

            return result;
        }

        public static string GetErrorDesc(Page page, DataItem item, Field wrongField) {
            // Without a page there is no field list to pair with the values, so the description is
            // empty.
            if (page == null) {
                return string.Empty;
            }
            return GetErrorDesc(page, item, page.Fields, wrongField);
        }

        /// <summary>
        /// For callers that know the fields but not the page; the text then omits the "Page:" part.
        /// </summary>
        public static string GetErrorDesc(DataItem item, IList<Field> fields, Field wrongField) {
            return GetErrorDesc(null, item, fields, wrongField);
        }

        private static string GetErrorDesc(Page page, DataItem item, IList<Field> fields, Field wrongField) {
            try {
                var sb = new StringBuilder();
                if (page != null) {
                    sb.AppendFormat("Page: {0}.", page.Name);
                }
                sb.Append("Keys: ");
                var isFirst = true;
                // Pairs each value with the field at the same position; with key fields No = 10
                // and Line = 2 and wrong field Qty, the result reads "Page: X.Keys: No = 10, Line
                // = 2. Wrong field = Qty.".
                for (var i = 0; i < item.Values.Length; i++) {
                    var field = fields[i];
                    if (field.IsKeyField) {
                        if (isFirst) { isFirst = false; }
                        else { sb.Append(", "); }
                        sb.AppendFormat("{0} = {1}", field.Name, item.Values[i]);
                    }
                }
                sb.AppendFormat(". Wrong field = {0}.", wrongField.Name);

                return sb.ToString();
            }
            catch (Exception exc) {
                // A failure while describing is logged and yields an empty description rather than
                // propagating.
                Trace.LogError(exc);
                return string.Empty;
            }
        }
    }
}
