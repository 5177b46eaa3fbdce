/*
 * Identifies a list item by its offline card id when it has one, and otherwise by its key values
 * in order; Index and VisibleIndex are carried along but never compared. When the left side has a
 * card id, only card ids are compared; when it has none, only the key lists are compared, whatever
 * the right side holds. GetHashCode follows the same split, so identifiers that are equal by card
 * id or by key values hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Card;
using AldeLin.Model;
using AldeLin.State;
using Page = AldeLin.Model.Configuration.Page;

namespace AldeLin.List
{

  public class ListItemIdentifier
  {
    public OfflineCardId OfflineCardId { get; private set; }
    public List<string> KeyValues { get; private set; } //empty for new items

    private int _Index;
    public int Index
    {
      get { return _Index; }
      set
      {
        // Setting Index also resets VisibleIndex to the same number.
        _Index = value;
        VisibleIndex = _Index;
      }
    }
    
    public int? VisibleIndex { get; set; }
        
    public ListItemIdentifier(OfflineCardId offlineCardId, List<string> keyValues, int index)
    {
      this.OfflineCardId = offlineCardId;
      this.KeyValues = keyValues;
      this.Index = index;
    }

    /// <summary>
    /// Rebuilds an identifier from saved state, with no card id when the state has none.
    /// </summary>
    public ListItemIdentifier(ListItemIdState state)
      : this(!state.OfflineCardId.HasValue ? null : new OfflineCardId(state.OfflineCardId.Value),
             state.KeyValues == null ? null : state.KeyValues,
             state.Index)
    {
    }

    public static bool operator ==(ListItemIdentifier x, ListItemIdentifier y)
    {
      if ((object)x == null || (object)y == null)
      {
        return (object)x == null && (object)y == null;
      }

      if ((object)x == (object)y)
      {
        return true;
      }

      return IsMatch(x.OfflineCardId, x.KeyValues, y.OfflineCardId, y.KeyValues);
    }

    public static bool operator !=(ListItemIdentifier x, ListItemIdentifier y)
    {
      return !(x == y);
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
      if (!(obj is ListItemIdentifier))
      {
        return false;
      }
      return this == (ListItemIdentifier)obj;
    }

    public ListItemIdentifier Clone()
    {
      // The key list is copied so the clone and the source do not share it.
      return new ListItemIdentifier(OfflineCardId, KeyValues == null ? null : new List<string>(KeyValues), _Index)
             {
               VisibleIndex = VisibleIndex
             };
    }

    public override int GetHashCode()
    {
      // A card id alone decides the match, so it alone gives the hash.
      if (OfflineCardId != null)
        return OfflineCardId.Value;
      // The hash is the sum of the key hashes, so it does not depend on key order while equality
      // does, which keeps equal identifiers hashing alike; null keys give 0.
      int hash = 0;
      if (KeyValues != null)
      {
        foreach (var keyValue in KeyValues)
        {
          hash += keyValue.GetHashCode();
        }
      }

      return hash;
    }

    #region Matching
    private static bool IsMatch(OfflineCardId cardIdA, IList<string> keysForA, OfflineCardId cardIdB, IList<string> keysForB)
    {
      if (cardIdA != null)
      {
        if (cardIdA == cardIdB)
          return true;
      }
      else
      {
        // Two null key lists match; a null list never matches a non-null one.
        if (keysForA == null && keysForB == null)
          return true;
        if (keysForA == null || keysForB == null)
          return false;
        if (keysForA.Count != keysForB.Count)
          return false;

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

    public bool IsEqualsWithListItem(ListItem listItem)
    {
      // With a card id, only a card-id match counts; an item without a card id does not match.
      if (OfflineCardId != null)
      {
        if (listItem.OfflineCardId != null && listItem.OfflineCardId == OfflineCardId)
          return true;
        return false;
      }
      else
      {
        if (KeyValues == null)
          return false;
        // Without a card id, the item's current key values (original values for modified key
        // fields) must equal KeyValues one by one; a null KeyValues matches nothing.
        var keys = listItem.GetKeys();
        if (KeyValues.Count != keys.Count)
          return false;
        for (int i = 0; i < keys.Count; i++)
        {
          if (keys[i] != KeyValues[i])
            return false;
        }
        return true;
      }
    }
    #endregion

    #region Debug
#pragma warning disable 1591

    public override string ToString()
    {
      var debug = new StringBuilder();
      if (OfflineCardId != null)
      {
        debug.AppendFormat("Card Id = {0}", OfflineCardId.Value);
      }
      if (KeyValues != null)
      {
        debug.Append(" Key values: ");
        foreach (var keyValue in KeyValues)
        {
          debug.AppendFormat("{0}, ", keyValue);
        }
      }
      return debug.ToString();
    }

#pragma warning restore 1591
    #endregion
  }
}
