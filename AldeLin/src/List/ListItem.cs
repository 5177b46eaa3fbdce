/*
 * Holds one list row, its field values and the display texts made from them by replacing
 * placeholders in the page's text formats with visible values and field captions, as far as the
 * per-field visibility flags allow. Identity comes from a ListItemIdentifier that is built on
 * first use from the offline card id, the key-field values and the index, and dropped when the
 * card id changes. ==, Equals and GetHashCode all go through that identifier. Values can be
 * modified and reset; key lookups use the original value of a modified key field, so the row still
 * refers to its stored record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService.Parser;
using Page = AldeLin.Model.Configuration.Page;
using Field = AldeLin.Model.Configuration.Field;
using TextFormats = AldeLin.Model.Configuration.TextFormats;

namespace AldeLin.List
{
  public class ListItem : IListItemIdentifier, IListItemFilterData
  {
    protected string _FirstLine;
    protected string _SecondLine;
    string[,] _GridTexts;

    private int _Index;
    private OfflineCardId _OfflineCardId;
    
    private ListItemIdentifier _Identifier;

    public string Key { get; set; }    
    public virtual string FirstLine { get => _FirstLine; set => _FirstLine = value; }    
    public virtual string SecondLine { get => _SecondLine; set => _SecondLine = value; }

    public virtual string[,] GridTexts
    {
      // Without rendered grid texts, a new two-row, one-column grid made of the first and second
      // line is returned on each call.
      get => _GridTexts != null ? _GridTexts : new[,] { { FirstLine }, { SecondLine } };
      private set => _GridTexts = value;
    }
  
    public virtual string[,] CustomTextFormats => null;
    
    public int Index
    {
      get { return _Index; }
      // The new index is also pushed into an existing identifier, which resets its VisibleIndex to
      // the same value.
      set
      {
        _Index = value;
        if (_Identifier != null)
          _Identifier.Index = value;
      }
    }
    
    public IList<ListItemField> Values { get; private set; }

    /// <summary>
    /// Id of data cached in SQLite database
    /// </summary>
    public OfflineCardId OfflineCardId
    {
      get => _OfflineCardId;
      set
      {
        _OfflineCardId = value;
        // Dropping the identifier makes the next access rebuild it with the new card id.
        _Identifier = null;
      }
    }

    public FieldsControl FieldControl { get; set; }
    public List<ListItemFieldVisibility> ValueVisibilities { get; private set; }
    public bool IsManuallyAdded { get; set; }

    /// <summary>
    /// True - record with a value in isRead field was marked as read (has value in DateRead)
    /// false - record is unread (has no value in DateRead)
    /// null - isRead field not found
    /// </summary>
    public bool? IsRead { get; set; }

    public ListItem(int index, string key, IList<ListItemField> values, TextFormats textFormats, List<ListItemFieldVisibility> valueVisibilities, int? fieldControlFieldIndex)
      : this(index, key, values, textFormats, valueVisibilities, fieldControlFieldIndex, true)
    { }

    /// <summary>
    /// Values must be set before SetFieldControl and RefreshTexts, which both read them, and
    /// FieldControl must exist before rendering because FillFormat uses it for field captions.
    /// </summary>
    public ListItem(int index, string key, IList<ListItemField> values, TextFormats textFormats, List<ListItemFieldVisibility> valueVisibilities, int? fieldControlFieldIndex, bool refreshLines)
    {
      Key = key;
      Values = values;
      Index = index;
      ValueVisibilities = valueVisibilities;
      
      if (fieldControlFieldIndex != null)
      {
        SetFieldControl((int)fieldControlFieldIndex);
      }
            
      if (refreshLines)
      {
        RefreshTexts(textFormats);        
      }
    }

    public ListItem(int index, string key, IList<ListItemField> values, TextFormats textFormats, List<ListItemFieldVisibility> valueVisibilities, OfflineCardId offlineCardId, int? fieldControlFieldIndex, bool refreshLines)
      : this(index, key, values, textFormats, valueVisibilities, fieldControlFieldIndex, refreshLines)
    {
      // Setting the card id after the chained constructor also clears any cached identifier.
      OfflineCardId = offlineCardId;
    }

    /// <summary>
    /// Used for cloning: the texts are taken as given and not rendered again.
    /// </summary>
    protected ListItem(
            int index, string key, IList<ListItemField> values, OfflineCardId offlineCardId,
            string firstLine, string secondLine, string[,] gridTexts,
            List<ListItemFieldVisibility> valueVisibilities, FieldsControl fieldControl, bool isManuallyAdded, bool? isRead)
    {
      Key = key;
      Values = values;
      Index = index;

      FirstLine = firstLine;
      SecondLine = secondLine;
      GridTexts = gridTexts;
      OfflineCardId = offlineCardId;
      FieldControl = fieldControl;
      ValueVisibilities = valueVisibilities;
      IsManuallyAdded = isManuallyAdded;
      IsRead = isRead;    
    }
    
    public virtual ListItem Clone()
    {
      var newValues = PrepareCloning();
      
      // The clone shares ValueVisibilities, FieldControl and the grid array. Because the GridTexts
      // property is passed, an item with no grid texts gets the first/second-line fallback stored
      // as its grid in the clone. Setting VisibleIndex builds the clone's identifier from its card
      // id, keys and index.
      return new ListItem(Index, Key, newValues, OfflineCardId, FirstLine, SecondLine, GridTexts, ValueVisibilities, FieldControl, IsManuallyAdded, IsRead)
      {
        Identifier = {VisibleIndex = Identifier.VisibleIndex}
      };
    }
    
    /// <summary>
    /// Every ListItemField is recreated with its field, value, visible value and original value, so
    /// edits to the clone do not reach the source.
    /// </summary>
    protected List<ListItemField> PrepareCloning()
    {
      var newValues = new List<ListItemField>();
      foreach (var value in Values)
      {
        newValues.Add(new ListItemField(value.Field, value.Value, value.VisibleValue, value.OriginalValue));
      }

      return newValues;
    }

    public void SetFieldControl(int fieldControlFieldIndex)
    {
      // The current Value of the field-control field, not its original value, is parsed.
      FieldControl = new FieldsControlParser().Parse(Values[fieldControlFieldIndex].Value);
    }

    public void RefreshTexts(TextFormats textFormats)
    {
      string firstLine, secondLine;
      string[,] gridTexts;
      RefreshTexts(textFormats, out firstLine, out secondLine, out gridTexts);
      FirstLine = firstLine;
      SecondLine = secondLine;
      GridTexts = gridTexts;
    }

    protected virtual void RefreshTexts(TextFormats textFormats, out string firstLine, out string secondLine, out string[,] gridTexts)
    {
      firstLine = FillFormat(textFormats.FirstLine);
      secondLine = FillFormat(textFormats.SecondLine);
      if (textFormats.ListItemGridTexts != null)
      {
        // The rendered grid has the same dimensions as the format grid.
        gridTexts = new string[textFormats.ListItemGridTexts.GetLength(0), textFormats.ListItemGridTexts.GetLength(1)];
        for (int i = 0; i < textFormats.ListItemGridTexts.GetLength(0); i++)
        {
          for (int j = 0; j < textFormats.ListItemGridTexts.GetLength(1); j++)
          {
            gridTexts[i, j] = FillFormat(textFormats.ListItemGridTexts[i, j]);
          }
        }
      }
      else
      {
        gridTexts = null;
      }
    }

    /// <summary>
    /// ValueVisibilities needs an entry for every value. The visible value is asked for in
    /// single-line form when the platform does not show multiple lines on lists.
    /// </summary>
    protected string FillFormat(string format)
    {
      var formatValue = new StringBuilder(format);             
      for (int i = 0; i < Values.Count; i++)
      {
        var valueVisibility = ValueVisibilities[i];
        if (valueVisibility.IsVisible)
        {
          var value = Values[i];
          if (valueVisibility.IsValueVisible)
          {            
            string valueReplaceText = Page.GetLineFormatValueReplaceText(i);
            string visibleValue = value.GetVisibleValue(!MNPlatform.Inst.PlatformBehavior.MultilinesOnList);
            formatValue.Replace(valueReplaceText, visibleValue);
          }
          if (valueVisibility.IsNameVisible)
          {
            string fieldReplaceText = Page.GetLineFormatNameReplaceText(i);
            string fieldName = ListAndCardPageInfo.GetFieldCaptionByFC(FieldControl, value.Field);
            formatValue.Replace(fieldReplaceText, fieldName);
          }
        }
      }
      return formatValue.ToString();
    }
    
    public List<FilterCriteria> GetFilters()
    {
      var filters = new List<FilterCriteria>();
      foreach (var value in Values)
      {
        if (value.Field.IsKeyField)
        {
          // Only key fields become filters, in field order.
          filters.Add(new FilterCriteria(value.Field, GetFieldValueFromKeyListItemField(value)));
        }
      }
      return filters;
    }

    public List<string> GetKeys()
    {
      var keys = new List<string>();
      foreach (var listItemField in Values)
      {
        if (listItemField.Field.IsKeyField)
        {
          keys.Add(GetFieldValueFromKeyListItemField(listItemField).GetReal());
        }
      }

      return keys;
    }

    private IFieldValue GetFieldValueFromKeyListItemField(ListItemField listItemField)
    {
      var fieldValue = FieldValueFactory.Create(listItemField.Field);
      string value;
      // A modified key field supplies its original value, so filters and identity still point at
      // the record as stored.
      if (listItemField.IsModified)
        value = listItemField.OriginalValue;
      else
        value = listItemField.Value;
      fieldValue.SetReal(value);
      return fieldValue;
    }

    public ListItemField GetFieldByName(string fieldName)
    {
      int index;
      return GetFieldByName(fieldName, out index);
    }

    /// <summary>
    /// The search is linear and returns the first field whose name matches exactly; when none
    /// matches, it returns null and sets index to -1.
    /// </summary>
    public ListItemField GetFieldByName(string fieldName, out int index)
    {
      for (int i = 0; i < Values.Count; i++)
      {
        var listItemField = Values[i];
        if (listItemField.Field.Name == fieldName)
        {
          index = i;
          return listItemField;
        }
      }
      index = -1;
      return null;
    }

    #region IListItemIdentifier Members

    /// <summary>
    /// Object uniquely identifying the list item
    /// </summary>
    public virtual ListItemIdentifier Identifier
    {
      get
      {
        if (_Identifier == null)
        {
          // Built once and cached until OfflineCardId changes.
          _Identifier = new ListItemIdentifier(OfflineCardId, GetKeys(), Index);
        }
        return _Identifier;
      }
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }
      if (this == obj)
      {
        return true;
      }
      if (!(obj is ListItem))
      {
        return false;
      }
      return this == (ListItem)obj;
    }

    public override int GetHashCode()
    {
      // Equality compares the identifiers, so the identifier gives the hash.
      return Identifier.GetHashCode();
    }

    public bool IsMatch(OfflineCardId cardId, List<string> keys)
    {
      // The index of -1 does not matter, because identifier matching ignores indices.
      return Identifier == new ListItemIdentifier(cardId, keys, -1);
    }

    public static bool operator ==(ListItem x, ListItem y)
    {
      if ((object)x == null || (object)y == null)
      {
        return (object)x == null && (object)y == null;
      }

      if ((object)x == (object)y)
      {
        return true;
      }

      // Different instances are equal when their identifiers match, even if their values or texts
      // differ.
      return x.Identifier == y.Identifier;
    }

    public static bool operator !=(ListItem x, ListItem y)
    {
      return !(x == y);
    }

    #endregion

    #region Values modification

    public bool IsModified
    {
      // True if any field value has been modified.
      get { return Values.Any(lif => lif.IsModified); }
    }

    public void ResetModifications()
    {
      foreach (var valueToReset in Values)
      {
        if (valueToReset.IsModified)
          valueToReset.ResetModification();
      }
    }

    public void ResetModification(Field field)
    {
      var valueToReset = GetFieldByName(field.Name);
      if (valueToReset.IsModified)
        valueToReset.ResetModification();
    }

    public void ReplaceModifiedValues(IDictionary<string, IFieldValue> modifiedValues)
    {
      foreach (var newValueToSave in modifiedValues)
      {
        // Each dictionary key must name a field of this item; the new value is stored in its real
        // string form.
        GetFieldByName(newValueToSave.Key).ModifyValue(newValueToSave.Value.GetReal());
      }
    }

    #endregion

    #region Debug
#pragma warning disable 1591

    public override string ToString()
    {
      var outputText = new StringBuilder();
      outputText.AppendFormat("Index = {0}", Index);
      outputText.AppendLine();
      // Reading Identifier here builds and caches it if it does not exist yet.
      outputText.AppendFormat(" Visible Index = {0}", Identifier.VisibleIndex.HasValue ? Identifier.VisibleIndex.Value.ToString() : "null");
      outputText.AppendLine();
      outputText.AppendFormat(" Identifier: {0}", Identifier);
      outputText.AppendLine();

      if (FirstLine != null)
      {
        outputText.AppendFormat(" First line: {0}", FirstLine);
        outputText.AppendLine();
      }

      return outputText.ToString();
    }

#pragma warning restore 1591
    #endregion

    public void Destroy()
    {
      FieldControl = null;
      if (Values != null)
      {
        // This empties the list object that was passed to the constructor, not a copy.
        Values.Clear();
        Values = null;
      }
    }
  }
}
