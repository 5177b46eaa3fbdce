/*
 * Holds one record of a page as an ordered list of items, each pairing a field with original and
 * modified values, plus an index of those items by field name. Construction copies the items,
 * assigns each item a relation by matching relation conditions against the card's own values, and
 * then renders the first-line summary from the page's format. An update cycle calls
 * PrepareCardForUpdating to refresh relations, check required fields and flag modified items.
 * FinishUpdate or Replace then merges a newly received card into this one, pairing items by
 * position. Static helpers read or strip a version segment in key strings.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Card.FieldValues;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.Utils.ValueFormatter;

#endregion

namespace AldeLin.Card
{
  public class Card
  {
    #region Fields

    /// <summary>
    /// Order matters: CalculateFirstLine maps placeholder indexes to positions here, and
    /// FinishUpdate and Replace pair items with newCard.Items by index.
    /// </summary>
    private List<CardItem> _Items;
    /// <summary>
    /// Built with ToDictionary, so two items with the same field name make the constructor throw.
    /// </summary>
    private Dictionary<string, CardItem> _ItemsByField;
    #endregion

    #region Properties

    public Page Page { get; private set; }
    public Page ListPage { get; private set; }
    public String FirstLine { get; private set; }
    public String Key { get; private set; }
    public OfflineCardId OfflineCardId { get; set; }
    /// <summary>
    /// Built anew on every read from the page name, offline id, key and the page's offline flag.
    /// </summary>
    public UnifiedCardId UnifiedCardId
    {
      get
      {
        return new UnifiedCardId(Page.Name, OfflineCardId, Key, Page.IsOffline);
      }
    }
    /// <summary>
    /// The wrapper blocks adding or removing items, but the CardItem objects themselves stay
    /// mutable.
    /// </summary>
    public IList<CardItem> Items
    {
      get
      {
        return _Items.AsReadOnly();
      }
    }

    #endregion

    #region Constructor

    public Card(Page page, Page listPage, IList<CardItem> items, String key)
      : this(page, listPage, items, key, null, true)
    {
    }

    public Card(Page page, Page listPage, IList<CardItem> items, String key, OfflineCardId offlineCardId)
      : this(page, listPage, items, key, offlineCardId, true)
    {
    }

    /// <summary>
    /// The list is copied but the CardItem objects are shared with the caller. SetRelations runs
    /// before CalculateFirstLine because the first line reads each lookup item's Relation.
    /// </summary>
    public Card(Page page, Page listPage, IList<CardItem> items, String key, OfflineCardId offlineCardId, bool fillRelatedVisibleValues)
    {
      Page = page;
      ListPage = listPage;

      _Items = new List<CardItem>(items);
      _ItemsByField = _Items.ToDictionary(ci => ci.Field.Name, ci => ci);

      Key = key;
      OfflineCardId = offlineCardId;

      // Set each CardItem's relationship.
      SetRelations(fillRelatedVisibleValues);

      FirstLine = CalculateFirstLine();
    }

    /// <summary>
    /// Deep copy: items are cloned and a new OfflineCardId is made. FirstLine is copied rather than
    /// recalculated, and SetRelations is not called.
    /// </summary>
    public Card(Card card)
    {
      Page = card.Page;
      ListPage = card.ListPage;
      FirstLine = card.FirstLine;
      Key = card.Key;
      OfflineCardId = card.OfflineCardId == null ? null : new OfflineCardId(card.OfflineCardId.Value);

      _Items = new List<CardItem>();
      foreach (CardItem ci in card.Items)
        _Items.Add(ci.Clone());
      _ItemsByField = _Items.ToDictionary(ci => ci.Field.Name, ci => ci);
    }

    #endregion

    #region Methods

    public Card Clone()
    {
      return new Card(this);
    }

    /// <summary>
    /// "{i}" becomes item i's visible value and "[i]" becomes its localized field name, e.g. format
    /// "{0} - [1]: {1}" with item 0 = "A1" and item 1 named "Name" holding "Bob" gives "A1 - Name:
    /// Bob". Because the braces are part of the token, replacing "{1}" does not touch "{10}".
    /// </summary>
    private String CalculateFirstLine()
    {
      StringBuilder firstLine = new StringBuilder(Page.FirstLineFormat);
      for (int i = 0; i < _Items.Count; i++)
      {
        string keyPlaceholderFormatted = String.Format("{{{0}}}", i);
        IFieldValue value;
        // Lookup items show the looked-up value, resolved with no predefined filters.
        if (_Items[i].IsLookupWithDifferentVisible)
          value = VisibleValueFormatter.GetLookupValue(_Items[i].ValueOriginal, _Items[i].Relation, null);
        else
          value = _Items[i].ValueOriginal;
        firstLine.Replace(keyPlaceholderFormatted, value.GetVisible(true, false));
        keyPlaceholderFormatted = String.Format("[{0}]", i);
        firstLine.Replace(keyPlaceholderFormatted, _Items[i].Field.LocalizedName);
      }
      return firstLine.ToString();
    }

    public Relation GetRelationForField(Field field, CardItemValueType valueType)
    {
      return GetRelationForField(field, valueType, false);
    }

    /// <summary>
    /// Returns the first relation of the field whose every condition matches this card's values of
    /// the chosen type, or null. A condition whose source field has no item on this card is skipped
    /// and does not block the match, so a relation with no matching conditions is accepted.
    /// </summary>
    public Relation GetRelationForField(Field field, CardItemValueType valueType, bool withDisabledRelations)
    {
      // Check if there is an exact relation match in all CardItems inside this Card.
      foreach (Relation r in field.GetRelations(withDisabledRelations))
      {
        bool relationIsOk = true;
        foreach (Condition c in r.Conditions)
        {
          foreach (CardItem i in _Items)
          {
            if (c.SourceField.Name == i.Field.Name)
            {
              string filterValue = c.FilterValue;
              string tableValue = i.GetValue(valueType).GetReal();

              // Both sides of a date condition are extended to the same form so that equal dates
              // written differently still compare equal.
              if (c.SourceField.IsDateTime)
              {
                filterValue = DateTimeFieldValue.ExtendRealValue(filterValue);
                tableValue = DateTimeFieldValue.ExtendRealValue(tableValue);
              }

              // Null and empty compare as equal here.
              if ((filterValue ?? String.Empty) != (tableValue ?? String.Empty))
              {
                relationIsOk = false;
                break;
              }
            }
          }
          if (!relationIsOk)
            break;
        }
        if (relationIsOk)
          return r;
      }
      // No exact match found, return no relation.
      return null;
    }

    /// <summary>
    /// Key values are the real original values, in item order.
    /// </summary>
    public IList<String> GetKeys()
    {
      List<String> keys = new List<String>();
      foreach (CardItem ci in _Items)
      {
        if (ci.Field.IsKeyField)
          keys.Add(ci.ValueOriginal.GetReal());
      }
      return keys;
    }

    /// <summary>
    /// Each CardItems gets a relationship it gets assigned to.
    /// This method is called on the Card construction so you
    /// don't have to call it explicitly.
    /// </summary>
    private void SetRelations(bool fillRelatedVisibleValues)
    {
      // The visible value is only looked up for the modified relation, and only when requested and
      // the relation shows a different visible field. Otherwise null is passed on.
      foreach (CardItem ci in _Items)
      {
        Relation modifiedRelation = GetRelationForField(ci.Field, CardItemValueType.Modified);
        Relation originalRelation = GetRelationForField(ci.Field, CardItemValueType.Original);
        IFieldValue visibleValue = null;

        if (modifiedRelation != null)
        {
          if (fillRelatedVisibleValues && Field.IsLookupWithDifferentVisible(modifiedRelation))
            visibleValue = VisibleValueFormatter.GetLookupValue(ci.ValueModified,
              modifiedRelation, FilterHelper.GetCardPredefinedFilters(this, modifiedRelation));
        }

        ci.SetRelation(modifiedRelation, originalRelation, visibleValue);
      }
    }

    /// <summary>
    /// Get all PK fields and set values as filter criteria.
    /// </summary>
    public IList<FilterCriteria> GetFilters()
    {
      // Identifies the record by its original key values, not by any edited ones.
      List<FilterCriteria> filters = new List<FilterCriteria>();
      foreach (CardItem ci in _Items)
        if (ci.Field.IsKeyField)
        {
          FilterCriteria criteria = new FilterCriteria(ci.Field, ci.ValueOriginal.Clone());
          filters.Add(criteria);
        }
      return filters;
    }

    /// <summary>
    /// Each name must belong to an item on this card. An unknown name yields a null item and the
    /// Field access throws.
    /// </summary>
    public IList<FilterCriteria> GetFilters(IEnumerable<String> fieldNames, CardItemValueType valueType)
    {
      List<FilterCriteria> filters = new List<FilterCriteria>();
      foreach (String fieldName in fieldNames)
      {
        CardItem cardItem = GetCardItemByField(fieldName);
        FilterCriteria criteria = new FilterCriteria(cardItem.Field, cardItem.GetValue(valueType).Clone());
        filters.Add(criteria);
      }
      return filters;
    }

    /// <summary>
    /// True when the card has neither an offline id nor a server key.
    /// </summary>
    public bool IsInDelayedCreationPhase()
    {
      return OfflineCardId == null && String.IsNullOrEmpty(Key);
    }

    public bool IsUpdateInProgress
    {
      get
      {
        // Only this getter locks on the card; the setters that flag items do not take the lock.
        lock (this)
        {
          return _Items.Any(i => i.IsUpdateInProgress);
        }
      }
    }

    /// <summary>
    /// Returns false only for a card in delayed creation whose required field has no modified
    /// value; required fields are not checked otherwise. Otherwise the result is true when any item
    /// is flagged, including items already flagged by an earlier call.
    /// </summary>
    public bool PrepareCardForUpdating()
    {
      // Set relations for current modified card items
      // Necessary when cards are updated from data
      // retrieved by query
      UpdateRelations();

      bool isInDelayedCreationPhase = IsInDelayedCreationPhase();
      // Check if all REQUIRED fields are filled
      foreach (CardItem ci in _Items)
      {
        if (ci.Field.IsRequiredForInsert)
        {
          if (isInDelayedCreationPhase && !ci.ValueModified.IsFilled)
            return false;
        }
      }

      // Only modified items are marked, so FinishUpdate can tell the values this round sent from
      // later edits.
      foreach (CardItem ci in _Items.Where(i => i.IsModified))
        ci.IsUpdateInProgress = true;

      return IsUpdateInProgress;
    }

    /// <summary>
    /// Called when the card has changed after LE -> Req.
    /// </summary>
    public IList<String> FinishUpdate(Card newCard)
    {
      // Assumes newCard has at least as many items in the same order. Returns the localized names
      // of items whose incoming original value differs while they hold an automatic modification
      // that was not part of this update.
      Key = newCard.Key;
      FirstLine = newCard.FirstLine;
      OfflineCardId = newCard.OfflineCardId;
      List<String> postponedFields = new List<string>();
      for (int i = 0; i < _Items.Count; i++)
      {
        CardItem mobItem = _Items[i];
        CardItem netItem = newCard.Items[i];
        if (!mobItem.ValueOriginal.Equals(netItem.ValueOriginal))
        {
          // Such an item was changed automatically after the update was sent, so its name is
          // reported to the caller before the incoming value is applied.
          if (mobItem.IsModified &&
            mobItem.ModificationType == CardItemModificationType.Automatically &&
            !mobItem.IsUpdateInProgress)

            postponedFields.Add(netItem.Field.LocalizedName);
          mobItem.FinishUpdate(netItem);
        }
        else if (mobItem.IsUpdateInProgress)
        {
          // The server value is unchanged and this item's edit was part of the update, so the
          // pending modification is dropped.
          mobItem.ResetModification();
        }

        // Update relations as well.
        if (IsRelationChanged(mobItem, netItem))
          mobItem.Relation = netItem.Relation;

        // Every item leaves the update with its flag cleared and its modification type reset to
        // Manually.
        mobItem.IsUpdateInProgress = false;
        mobItem.ModificationType = CardItemModificationType.Manually;
      }

      return postponedFields;
    }

    /// <summary>
    /// Replaces whole item with new one.
    /// </summary>
    /// <param name="newCard">The new item.</param>
    public void Replace(Card newCard)
    {
      // Items still in an update keep their local state; their flags are not cleared here.
      Key = newCard.Key;
      FirstLine = newCard.FirstLine;
      OfflineCardId = newCard.OfflineCardId;
      for (int i = 0; i < _Items.Count; i++)
      {
        CardItem mobItem = _Items[i];
        CardItem netItem = newCard.Items[i];
        if (mobItem.IsUpdateInProgress)
          continue;
        mobItem.FinishUpdate(netItem);
      }
    }

    /// <summary>
    /// Manually update card items relations when the card has not changed after LE -> Req
    /// </summary>
    public void UpdateRelations()
    {
      // Unlike SetRelations and UpdateRelationsVisibleValues, this leaves visible values
      // untouched.
      foreach (CardItem ci in _Items)
      {
        ci.Relation = GetRelationForField(ci.Field, CardItemValueType.Modified);
        ci.RelationOriginal = GetRelationForField(ci.Field, CardItemValueType.Original);
      }
    }

    /// <summary>
    /// Manually update card items related visible values when the card has not changed after LE -> Req
    /// </summary>
    public void UpdateRelationsVisibleValues()
    {
      foreach (CardItem ci in _Items)
      {
        Relation modifiedRelation = GetRelationForField(ci.Field, CardItemValueType.Modified);
        Relation originalRelation = GetRelationForField(ci.Field, CardItemValueType.Original);
        IFieldValue visibleValue = null;

        // An item whose related visible value is already set is not looked up again.
        if (modifiedRelation != null &&
          Field.IsLookupWithDifferentVisible(modifiedRelation) && !ci.IsRelatedVisibleValueSet)
        {
            visibleValue = VisibleValueFormatter.GetLookupValue(ci.ValueModified,
              modifiedRelation, FilterHelper.GetCardPredefinedFilters(this, modifiedRelation));
        }

        ci.SetRelation(modifiedRelation, originalRelation, visibleValue);
      }
    }

    /// <summary>
    /// Null on both sides counts as unchanged. Otherwise only the related page name is compared, so
    /// two relations to the same page count as equal.
    /// </summary>
    private bool IsRelationChanged(CardItem originalItem, CardItem newItem)
    {
      if (originalItem.Relation == null && newItem.Relation != null)
        return true;
      else if (originalItem.Relation != null && newItem.Relation == null)
        return true;
      else if (originalItem.Relation == null && newItem.Relation == null)
        return false;
      if (originalItem.Relation.RelatedPage.Name != newItem.Relation.RelatedPage.Name)
        return true;

      return false;
    }

    public CardItem GetCardItemByField(Field field)
    {
      return GetCardItemByField(field.Name);
    }

    /// <summary>
    /// Returns null for an unknown name instead of throwing.
    /// </summary>
    public CardItem GetCardItemByField(string fieldName)
    {
      CardItem result = null;
      _ItemsByField.TryGetValue(fieldName, out result);

      return result;
    }

    public IList<CardItem> GetModifiedItems()
    {
      return _Items.Where(it => it.IsModified).ToList();
    }

    /// <summary>
    /// Uses modified values and each item's search type, covering visible fields that are neither
    /// menu entries nor functions.
    /// </summary>
    public IList<FilterCriteria> GetFiltersForReport()
    {
      List<FilterCriteria> filters = new List<FilterCriteria>();
      foreach (CardItem ci in _Items)
        if (ci.Field.IsVisible && !ci.Field.IsDisplayInMenu && !ci.Field.IsFunction)
        {
          FilterCriteria criteria = new FilterCriteria(ci.Field, ci.ValueModified.Clone(),
            ci.SearchType);
          filters.Add(criteria);
        }
      return filters;
    }

    /// <summary>
    /// Also true when the card has no key fields.
    /// </summary>
    public bool AllKeysFilled
    {
      get
      {
        foreach (String key in GetKeys())
          if (String.IsNullOrEmpty(key))
            return false;
        return true;
      }
    }

    public bool KeyFilled
    {
      get
      {
        return !String.IsNullOrEmpty(Key);
      }
    }

    /// <summary>
    /// Uses HasValue, while PrepareCardForUpdating tests IsFilled.
    /// </summary>
    public bool AreAllRequiredItemsFilled(Boolean modified)
    {
      foreach (CardItem item in Items)
      {
        if (item.Field.IsRequiredForInsert)
        {
          IFieldValue fv = item.GetValue(modified ? CardItemValueType.Modified : CardItemValueType.Original);
          if (!fv.HasValue)
            return false;
        }
      }
      return true;
    }

    public void ReplaceKey(String key)
    {
      Key = key;
    }

    public bool InsertAllowed
    {
      get
      {
        // Insert is allowed through the list page, through the page itself, or for a menu page of
        // card or offline card type.
        return InsertWithListAllowed ||
          Page.InsertAllowed ||
          (Page.DisplayInMenu && (Page.Type == PageType.Card || Page.Type == PageType.OfflineCard));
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
    /// Reads the next-to-last segment of the key split on ";". A key with fewer than two segments
    /// or a non-numeric segment throws.
    /// </summary>
    public static ulong GetVersionFromKey(string key)
    {
      string[] keys = StringHelper.Split(key, ";", false);
      return Convert.ToUInt64(keys[keys.Length-2]);
    }

    /// <summary>
    /// The key starts with a length prefix before the first ";", and that many characters are kept
    /// after it, e.g. "3;abc;17" gives semicolon 1 and length 3, so the result is "3;abc".
    /// </summary>
    public static String RemoveVersionFromKey(String key)
    {
      if (String.IsNullOrEmpty(key))
        return key;
      int semicolon = key.IndexOf(";");
      int tempLen = Convert.ToInt32(key.Substring(0, semicolon));
      return key.Substring(0, semicolon+1+tempLen);
    }

    public override string ToString()
    {
      StringBuilder s = new StringBuilder();
      // The offline id, followed by "|", is printed only when it is set.
      s.AppendFormat("{0}: {1}", Page.Name, OfflineCardId == null ? String.Empty : OfflineCardId.Value + " |");
      s.AppendLine();
      foreach (CardItem ci in Items)
      {
        s.AppendFormat("{0} |", ci.ToString());
        s.AppendLine();
      }
      return s.ToString();
    }
    #endregion
  }
}
