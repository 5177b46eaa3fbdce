/*
 * Holds rows of raw string values returned by the web service and turns them into Card objects for
 * a page. Rows are added through AddItem or CreateItem and read back through a read-only view.
 * Each row's values are matched to the page's fields by position, and the last-modified field is
 * skipped. A value can be combined with a default value. Any failure while building a card from a
 * row is rethrown as a configuration-mismatch error.
 */
using System.Collections.Generic;
using AldeLin.WebService.Exceptions;
using System.Collections.ObjectModel;
using AldeLin.Resources.Strings;
using AldeLin.Model.Configuration;
using System.Linq;
using AldeLin.Card;
using AldeLin.Card.FieldValues;

namespace AldeLin.Model
{
    /// <summary>
    /// Create a read-only data (from WebService) itself.
    /// </summary>
    public class Data
    {
        /// <summary>
        /// Each read wraps the private list in a new ReadOnlyCollection, which is a live view, so
        /// callers cannot add or remove rows through it; rows change only through AddItem and
        /// CreateItem.
        /// </summary>
        public IList<DataItem> Items
        {
            get { return
                new ReadOnlyCollection<DataItem>(_Items);
            }
        }
        private List<DataItem> _Items = new List<DataItem>();

        public Data()
        {
        }

        public void AddItem(DataItem item)
        {
            _Items.Add(item);
        }

        public void CreateItem(string key, int numberOfFields)
        {
            _Items.Add(new DataItem(key, numberOfFields));
        }

        /// <summary>
        /// Linear scan that returns the first row whose value at the given position equals key by
        /// ordinal string comparison, or null when none matches; a row with fewer values than index
        /// + 1 throws.
        /// </summary>
        public DataItem GetDataItemByKey(string key, int index)
        {
            foreach (DataItem item in _Items)
            {
                if (item.Values[index] == key)
                    return item;
            }
            return null;
        }

        public AldeLin.Card.Card CreateCard(Page page, Page listPage)
        {
            return CreateCard(page, listPage, null, false);
        }

        public IList<AldeLin.Card.Card> CreateCards(Page page)
        {
            return CreateCards(page, true);
        }

        /// <summary>
        /// Builds one card per row in row order, with no list page and no defaults; an empty Data
        /// yields an empty list rather than CardNotFoundException.
        /// </summary>
        public IList<AldeLin.Card.Card> CreateCards(Page page, bool fillRelatedVisibleValues)
        {
			return Items.Select(item => CreateCard(item, page, null, null, false, fillRelatedVisibleValues)).ToList();
        }

        public AldeLin.Card.Card CreateCard(Page page, Page listPage, IDictionary<string, string> defaultValues, bool setDefaultToModified)
        {
            return CreateCard(page, listPage, defaultValues, setDefaultToModified, true);
        }

        public Card.Card CreateCard(Page page, Page listPage, IDictionary<string, string> defaultValues, bool setDefaultToModified,
            bool fillRelatedVisibleValues)
        {
            // Exactly one row is required: zero rows throw CardNotFoundException and two or more
            // throw a generic exception, both outside the mismatch wrapper of the row overload
            // below.
            if (Items.Count == 0)
            {
                throw new CardNotFoundException();
            }
            else if (Items.Count > 1)
            {
                throw new System.Exception(Strings.ERROR_MORE_THAN_1_CARD_IN_GETCARD);
            }
            else
            {
                return CreateCard(Items[0], page, listPage, defaultValues, setDefaultToModified, fillRelatedVisibleValues);
            }
        }

        public Card.Card CreateCard(DataItem dataItem, Page page, Page listPage, IDictionary<string, string> defaultValues, bool setDefaultToModified,
            bool fillRelatedVisibleValues) 
        {
            try
            {
                List<CardItem> cardItems = new List<CardItem>();

                // Values and fields are paired by position up to the shorter length, so with 5
                // values and 7 fields only fields 0 to 4 are filled; extra values or fields are
                // ignored.
                for (int i = 0; i < System.Math.Min(dataItem.Values.Length, page.Fields.Count); i++)
                {
                    string value = dataItem.Values[i];
                    string defaultValue = null;

                    string fieldName = page.Fields[i].Name;

                    // The last-modified field gets no CardItem, so the card's item list can be one
                    // shorter than the number of positions processed.
                    if (!page.IsLastModifiedField(page.Fields[i]))
                    {
                        if (defaultValues != null && defaultValues.ContainsKey(fieldName))
                        {
                            defaultValue = defaultValues[fieldName];
                        }

                        // The field is looked up again by name rather than taken from
                        // page.Fields[i], and that Field decides which IFieldValue
                        // FieldValueFactory builds.
                        Field field = page.GetFieldByName(fieldName);

                        IFieldValue fieldValue =
                            FieldValueFactory.Create(field);

                        // Worked cases: with no default, the data value is set; with a default and
                        // setDefaultToModified false, the default becomes the real value; with a
                        // default and true, the data value stays real and the default is applied
                        // afterwards through SetTextReal.
                        if (defaultValue == null || (defaultValue != null && setDefaultToModified != false))
                        {
                            fieldValue.SetReal(value, false);
                        }
                        else // no last modified date, editable, but has default value, should not set to modified
                        {
                            fieldValue.SetReal(defaultValue, false);
                        }

                        var cardItem = new CardItem(fieldValue, field);

                        if (defaultValue != null)
                        {
                            if (setDefaultToModified)
                            {
                                cardItem.SetTextReal(defaultValue);
                            }
                        }

                        cardItems.Add(cardItem);
                    }
                }

                // Key and OfflineCardId come from the row, so the card keeps the identity of the
                // data it was built from.
                return new AldeLin.Card.Card(page, listPage, cardItems, dataItem.Key, dataItem.OfflineCardId, 
                    fillRelatedVisibleValues);
            }
            catch (System.Exception ex)
            {
                // Any failure in the loop or the Card constructor is rethrown with the
                // configuration-mismatch text, a blank line and the original message, and the
                // original is kept as the inner exception.
                throw new System.Exception(string.Format("{0}\n\n{1}", Strings.ERROR_CONFIGURATION_MISMATCH, ex.Message), ex);
            }
        }
    }
}
