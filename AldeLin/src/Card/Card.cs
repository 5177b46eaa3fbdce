/*
 * Holds one record of a page as an ordered list of field items and keeps each item's lookup
 * relation in step with the current field values. Constructors copy the items, index them by field
 * name, resolve relations through GetRelationForField and then build the display line from the
 * page's first-line template, in that order. Edits go through PrepareCardForUpdating, which
 * recomputes relations and marks modified items as in flight. FinishUpdate or Replace then merge a
 * freshly loaded card into this one by item position. Filter lists built from key, named or report
 * fields let callers query related data.
 */
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.Utils.ValueFormatter;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace AldeLin.Card
{
    public class Card
    {
        /// <summary>
        /// Item order matters, because CalculateFirstLine placeholders, FinishUpdate and Replace
        /// all address items by index.
        /// </summary>
        private List<CardItem> _Items;
        /// <summary>
        /// Lookup index over _Items keyed by field name; ToDictionary throws on a duplicate key, so
        /// each field name may appear only once on a card.
        /// </summary>
        private Dictionary<string, CardItem> _ItemsByField;

        public AldeLin.Model.Configuration.Page Page { get; private set; }

        public AldeLin.Model.Configuration.Page ListPage { get; set; }

        public String FirstLine { get; private set; }

        public String Key { get; private set; }

        public OfflineCardId OfflineCardId { get; set; }

        public UnifiedCardId UnifiedCardId
        {
            get
            {
                return new UnifiedCardId(Page.Name, OfflineCardId, Key, Page.IsOffline);
            }
        }

        public IList<CardItem> Items
        {
            get
            {
                // Wraps the live list without copying it, so callers can read the items but cannot
                // add or remove any.
                return new ReadOnlyCollection<CardItem>(_Items);
            }
        }

        /// <summary>
        /// Short form: no offline id, relations and visible lookup values filled, and the first
        /// line calculated.
        /// </summary>
        public Card(Page page, Page listPage, IList<CardItem> items, string key)
            : this(page, listPage, items, key, null)
        {
        }

        public Card(Page page, Page listPage, IList<CardItem> items, string key, OfflineCardId offlineCardId)
            : this(page, listPage, items, key, offlineCardId, true, true)
        {
        }
        
        public Card(Page page, Page listPage, IList<CardItem> items, string key, OfflineCardId offlineCardId, bool fillRelatedVisibleValues, bool calculateFirstLine)
            : this(page, listPage, items, key, offlineCardId, fillRelatedVisibleValues ? FillRelatedVisibleValue.Yes : FillRelatedVisibleValue.No, calculateFirstLine)
        {
        }
        
        public Card(Page page, Page listPage, IList<CardItem> items, string key, OfflineCardId offlineCardId, FillRelatedVisibleValue fillRelatedVisibleValues, bool calculateFirstLine)
        {
            Page = page;
            ListPage = listPage;
            // The incoming list is copied, so later changes to the caller's list do not affect the
            // card.
            _Items = new List<CardItem>(items);
            _ItemsByField = _Items.ToDictionary(ci => ci.Field.Name, ci => ci);
            Key = key;
            OfflineCardId = offlineCardId;

            // Must run after _Items, Key and OfflineCardId are set, because relation matching
            // reads the items and CollectRelatedFilters receives this partly built card.
            SetRelations(fillRelatedVisibleValues);
            // When false, FirstLine stays null until FinishUpdate or Replace copies one from
            // another card.
            if (calculateFirstLine)
            {
                FirstLine = CalculateFirstLine();
            }
        }

        /// <summary>
        /// Items are cloned one by one and the offline id is rebuilt from its value, but relations
        /// are not recomputed and FirstLine is copied as is.
        /// </summary>
        public Card(Card card)
        {
            Page = card.Page;
            ListPage = card.ListPage;
            FirstLine = card.FirstLine;
            Key = card.Key;
            OfflineCardId = card.OfflineCardId == null ? null : new OfflineCardId(card.OfflineCardId.Value);

            _Items = new List<CardItem>();
            foreach (var item in card.Items)
            {
                _Items.Add(item.Clone());
            }

            _ItemsByField = _Items.ToDictionary(ci => ci.Field.Name, ci => ci);
        }

        public Card Clone()
        {
            return new Card(this);
        }

        /// <summary>
        /// Fills the page's first-line template, where "{i}" becomes the visible value of item i
        /// and "[i]" becomes its localized field name. For the template "{0} ([1])", with item 0
        /// showing A12 and item 1 named Group, the result is "A12 (Group)". A lookup with a
        /// separate visible value shows its modified text only while the item is modified; every
        /// other item shows its original value.
        /// </summary>
        private string CalculateFirstLine()
        {
            StringBuilder resultBuilder = new StringBuilder(Page.TextFormats.FirstLine);
            for (int i = 0; i < _Items.Count; i++)
            {
                String _Identifier = String.Format("{{{0}}}", i);
                // The check is made against the template, not against the partly replaced builder.
                if (Page.TextFormats.FirstLine.Contains(_Identifier))
                {
                    string replaceS;

                    if (_Items[i].IsLookupWithDifferentVisible)
                    {
                        if (_Items[i].IsModified)
                        {
                            replaceS = _Items[i].GetVisibleValue();
                        }
                        else
                        {
                            replaceS = _Items[i].GetOriginalVisibleValue();
                        }
                    }
                    else
                    {
                        replaceS = _Items[i].ValueOriginal.GetVisible(true, false);
                    }

                    resultBuilder.Replace(_Identifier, replaceS);
                }
                _Identifier = String.Format("[{0}]", i);
                resultBuilder.Replace(_Identifier, _Items[i].Field.LocalizedName);
            }
            return resultBuilder.ToString();
        }

        public Relation GetRelationForField(Field field, CardItemValueType valueType)
        {
            return GetRelationForField(field, valueType, false);
        }

        /// <summary>
        /// Returns the first relation of the field for which every condition matches the card. Each
        /// condition is compared with the first item that has the condition's source field, using
        /// the chosen modified or original value. Null and empty count as equal, and date-time
        /// values on both sides are normalised by ExtendRealValue. A condition whose source field
        /// is not on the card leaves match true, so a relation with no such conditions matches at
        /// once. Returns null when nothing matches.
        /// </summary>
        public Relation GetRelationForField(Field field, CardItemValueType valueType, bool withDisabledRelations)
        {
            foreach (var relation in field.GetRelations(withDisabledRelations))
            {
                bool match = true;
                foreach (var condition in relation.Conditions)
                {
                    foreach (var _Item in _Items)
                    {
                        if (condition.SourceField.Name == _Item.Field.Name)
                        {
                            string filterValue = condition.FilterValue;
                            string itemValue = _Item.GetValue(valueType).GetReal();
                            if (condition.SourceField.IsDateTime)
                            {
                                filterValue = DateTimeFieldValue.ExtendRealValue(filterValue);
                                itemValue = DateTimeFieldValue.ExtendRealValue(itemValue);
                            }
                            if ((filterValue ?? string.Empty) != (itemValue ?? string.Empty))
                            {
                                match = false;
                            }
                            // Only the first item with that field name is compared.
                            break;
                        }
                    }
                    if (!match)
                    {
                        break;
                    }
                }
                if (match)
                {
                    return relation;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects the original values of key fields in item order, including empty ones, which
        /// AllKeysFilled relies on.
        /// </summary>
        public List<string> GetKeys()
        {
            List<string> keys = new List<string>();
            foreach (CardItem _Item in _Items)
            {
                if (_Item.Field.IsKeyField)
                {
                    keys.Add(_Item.ValueOriginal.GetReal());
                }
            }
            return keys;
        }

        /// <summary>
        /// YesRelationAlreadySet reuses the relations the items already carry, and any other option
        /// recomputes both from the modified and original values. A related visible value is looked
        /// up only for Yes or YesRelationAlreadySet, and only for lookups whose visible value
        /// differs; otherwise null is passed on.
        /// </summary>
        private void SetRelations(FillRelatedVisibleValue fillRelatedVisibleValues)
        {
            foreach (CardItem cardItem in _Items)
            {
                Relation relation;
                Relation relationOriginal;
                if (fillRelatedVisibleValues == FillRelatedVisibleValue.YesRelationAlreadySet)
                {
                    relation = cardItem.Relation;
                    relationOriginal = cardItem.RelationOriginal;
                }
                else
                {
                    relation = GetRelationForField(cardItem.Field, CardItemValueType.Modified);
                    relationOriginal = GetRelationForField(cardItem.Field, CardItemValueType.Original);
                }
                IFieldValue relatedVisibleValue = null;
                if (relation != null)
                {
                    if (fillRelatedVisibleValues == FillRelatedVisibleValue.Yes || fillRelatedVisibleValues == FillRelatedVisibleValue.YesRelationAlreadySet)
                    {
                        if (Field.IsLookupWithDifferentVisible(relation))
                        {
                            relatedVisibleValue = VisibleValueFormatter.GetLookupValue(cardItem.ValueModified, relation, CardHierarchyBuilder.CollectRelatedFilters(this, cardItem, relation));
                        }
                    }
                }
                cardItem.SetRelation(relation, relationOriginal, relatedVisibleValue);
            }
        }

        /// <summary>
        /// Builds one filter per key field from a clone of its original value, so editing the
        /// filter leaves the item untouched.
        /// </summary>
        public IList<FilterCriteria> GetFilters()
        {
            List<FilterCriteria> filterCriteria = new List<FilterCriteria>();
            foreach (var _Item in _Items)
            {
                if (_Item.Field.IsKeyField)
                {
                    FilterCriteria fc = new FilterCriteria(_Item.Field, _Item.ValueOriginal.Clone());
                    filterCriteria.Add(fc);
                }
            }
            return filterCriteria;
        }

        /// <summary>
        /// Every name must belong to an item on this card, because GetCardItemByField returns null
        /// for any other name and the next line dereferences it.
        /// </summary>
        public IList<FilterCriteria> GetFilters(IEnumerable<string> fieldNames, CardItemValueType valueType)
        {
            List<FilterCriteria> filterCriteria = new List<FilterCriteria>();
            foreach (string fieldName in fieldNames)
            {
                var cardItem = GetCardItemByField(fieldName);
                FilterCriteria fc = new FilterCriteria(cardItem.Field, cardItem.GetValue(valueType).Clone());
                filterCriteria.Add(fc);
            }
            return filterCriteria;
        }

        /// <summary>
        /// A card with neither an offline id nor a server key has not been created yet.
        /// </summary>
        public bool IsInDelayedCreationPhase()
        {
            return OfflineCardId == null && String.IsNullOrEmpty(Key);
        }

        public bool IsUpdateInProgress
        {
            get
            {
                //We need to lock this object since we need those values to be in sync
                lock (this)
                {
                    return _Items.Any(i => i.IsUpdateInProgress);
                }
            }
        }

        /// <summary>
        /// Recomputes relations first. In the delayed creation phase it returns false as soon as a
        /// required-for-insert item has no filled modified value, before marking anything.
        /// Otherwise every modified item is flagged as in progress, and the result is true only if
        /// at least one was flagged, so an unmodified card also yields false.
        /// </summary>
        public Boolean PrepareCardForUpdating()
        {
            UpdateRelations();
            bool _DelayedCreationPhase = IsInDelayedCreationPhase();
            foreach (CardItem _Item in _Items)
            {
                if (_Item.Field.IsRequiredForInsert && _DelayedCreationPhase && (!_Item.ValueModified.IsFilled)) return false;
            }
            foreach (CardItem _Item in _Items.Where(i => i.IsModified))
            {
                _Item.IsUpdateInProgress = true;
            }
            return IsUpdateInProgress;
        }

        /// <summary>
        /// Merges a reloaded card into this one position by position, so newCard must list the same
        /// fields in the same order. An item whose original value changed remotely takes the new
        /// state. It is reported as a conflict when the user had changed it manually but that
        /// change was not part of this update. An unchanged item keeps its value, and if its own
        /// change was in flight, that change counts as accepted and its modification is reset.
        /// Returns the localized names of conflicting fields.
        /// </summary>
        public IList<String> FinishUpdate(Card newCard)
        {
            Key = newCard.Key;
            FirstLine = newCard.FirstLine;
            OfflineCardId = newCard.OfflineCardId;
            List<String> conflicts = new List<String>();
            for (int i = 0; i < _Items.Count; i++)
            {
                CardItem cardItem1 = _Items[i];
                CardItem cardItem2 = newCard.Items[i];
                if (!cardItem1.ValueOriginal.Equals(cardItem2.ValueOriginal))
                {
                    if (cardItem1.IsModified && cardItem1.ModificationType == CardItemModificationType.Manually && !cardItem1.IsUpdateInProgress)
                    {
                        conflicts.Add(cardItem2.Field.LocalizedName);
                    }
                    cardItem1.FinishUpdate(cardItem2);
                }
                else
                {
                    cardItem1.MergeRelatedVisibleValues(cardItem2);
                    if (cardItem1.IsUpdateInProgress)
                    {
                        cardItem1.ResetModification();
                    }
                }

                // Only the modified-value relation is swapped, and only when IsRelationChanged
                // finds a different related page.
                if (IsRelationChanged(cardItem1, cardItem2))
                {
                    cardItem1.Relation = cardItem2.Relation;
                }

                // Every item leaves this method not in progress and with manual modification type,
                // whichever branch it took.
                cardItem1.IsUpdateInProgress = false;
                cardItem1.ModificationType = CardItemModificationType.Manually;
            }
            return conflicts;
        }

        /// <summary>
        /// Same positional merge as FinishUpdate but without conflict detection; items still in
        /// progress keep their local state so a pending save is not overwritten.
        /// </summary>
        public void Replace(Card newCard)
        {
            Key = newCard.Key;
            FirstLine = newCard.FirstLine;
            OfflineCardId = newCard.OfflineCardId;
            for (int i = 0; i < _Items.Count; i++)
            {
                CardItem cardItem1 = _Items[i];
                CardItem cardItem2 = newCard.Items[i];
                if (!cardItem1.IsUpdateInProgress)
                {
                    cardItem1.FinishUpdate(cardItem2);
                }
            }
        }

        /// <summary>
        /// Recomputes relations only and leaves related visible values as they are.
        /// PrepareCardForUpdating calls this so the card's relations match the current values.
        /// </summary>
        public void UpdateRelations()
        {
            foreach (CardItem cardItem in _Items)
            {
                cardItem.Relation = GetRelationForField(cardItem.Field, CardItemValueType.Modified);
                cardItem.RelationOriginal = GetRelationForField(cardItem.Field, CardItemValueType.Original);
            }
        }

        /// <summary>
        /// Works like SetRelations with recomputation, but a lookup visible value is fetched only
        /// when the item has none yet, sparing repeated lookups.
        /// </summary>
        public void UpdateRelationsVisibleValues()
        {
            foreach (CardItem cardItem in _Items)
            {
                Relation relation = GetRelationForField(cardItem.Field, CardItemValueType.Modified);
                Relation relationOriginal = GetRelationForField(cardItem.Field, CardItemValueType.Original);
                IFieldValue relatedVisibleValue = null;
                if (relation != null && Field.IsLookupWithDifferentVisible(relation) && !cardItem.IsRelatedVisibleValueSet)
                {
                    relatedVisibleValue = VisibleValueFormatter.GetLookupValue(cardItem.ValueModified, relation, CardHierarchyBuilder.CollectRelatedFilters(this, cardItem, relation));
                }
                cardItem.SetRelation(relation, relationOriginal, relatedVisibleValue);
            }
        }

        /// <summary>
        /// Relations count as changed when exactly one side is null or their related pages have
        /// different names. Two relations to the same page count as unchanged even if their
        /// conditions differ.
        /// </summary>
        bool IsRelationChanged(CardItem originalItem, CardItem newItem)
        {
            // Both null
            if (originalItem.Relation == null && newItem.Relation == null)
            {
                return false;
            }
            if (!((originalItem.Relation == null) == (newItem.Relation == null)))
            {
                return true;
            }
            if (originalItem.Relation.RelatedPage.Name != newItem.Relation.RelatedPage.Name)
            {
                return true;
            }
            return false;
        }

        public CardItem GetCardItemByField(Field field)
        {
            return GetCardItemByField(field.Name);
        }

        /// <summary>
        /// Returns null when no item has that field name.
        /// </summary>
        public CardItem GetCardItemByField(string fieldName)
        {
            CardItem item;
            _ItemsByField.TryGetValue(fieldName, out item);
            return item;
        }

        public IList<CardItem> GetModifiedItems()
        {
            return _Items.Where(it => it.IsModified).ToList();
        }

        /// <summary>
        /// Report filters use modified values and each item's search type, skipping hidden fields,
        /// menu-display fields and function fields.
        /// </summary>
        public IList<FilterCriteria> GetFiltersForReport()
        {
            List<FilterCriteria> filterCriteria = new List<FilterCriteria>();
            foreach (var _Item in _Items)
            {
                if (_Item.Field.IsVisible && !_Item.Field.IsDisplayInMenu && !_Item.Field.IsFunction)
                {
                    FilterCriteria fc = new FilterCriteria(_Item.Field, _Item.ValueModified.Clone(), _Item.SearchType);
                    filterCriteria.Add(fc);
                }
            }
            return filterCriteria;
        }

        /// <summary>
        /// True when there are no key fields at all, since the loop then has nothing to reject.
        /// </summary>
        public Boolean AllKeysFilled
        {
            get
            {
                foreach (String _KeyValue in GetKeys())
                {
                    if (string.IsNullOrEmpty(_KeyValue)) return false;
                }
                return true;
            }
        }

        public Boolean KeyFilled
        {
            get
            {
                return (!String.IsNullOrEmpty(Key));
            }
        }

        /// <summary>
        /// Checks HasValue of the chosen value, whereas PrepareCardForUpdating checks IsFilled of
        /// the modified value.
        /// </summary>
        public Boolean AreAllRequiredItemsFilled(Boolean modified)
        {
            foreach (CardItem _Item in Items)
            {
                if (_Item.Field.IsRequiredForInsert)
                {
                    if (!_Item.GetValue(modified ? CardItemValueType.Modified : CardItemValueType.Original).HasValue)
                        return false;
                }
            }
            return true;
        }

        public void ReplaceKey(string key)
        {
            this.Key = key;
        }

        /// <summary>
        /// Insert is allowed through the list page, through the page itself, or for card and
        /// offline-card pages shown in the menu.
        /// </summary>
        public bool InsertAllowed
        {
            get
            {
                return InsertWithListAllowed || (Page.InsertAllowed || (Page.DisplayInMenu && (Page.Type == PageType.Card || Page.Type == PageType.OfflineCard)));
            }
        }

        public bool InsertWithListAllowed
        {
            get
            {
                return ListPage != null && ListPage.InsertAllowed;
            }
        }

        /// <summary>
        /// The first line holds the page name, followed by the offline id and " |" when one exists;
        /// then one line follows per item.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strB = new StringBuilder();
            strB.AppendFormat("{0}: {1}", Page.Name, OfflineCardId == null ? string.Empty : OfflineCardId.Value.ToString() + " |");
            strB.AppendLine();
            foreach (var item in Items)
            {
                strB.AppendFormat("{0} |", item.ToString());
                strB.AppendLine();
            }
            return strB.ToString();
        }
    }
}
