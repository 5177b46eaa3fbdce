/*
 * A flat, serializable copy of a hierarchy item's ids, card key, page and field names and relation
 * number. One constructor copies from the live item and an empty one is kept for deserialization.
 */
using AldeLin.Card;

namespace AldeLin.State
{
  /// <summary>
  /// Represent ChangeLogHierarchyItem as state that can be serialized.
  /// </summary>
  public class ParentHierarchyItemState
  {
    public int Id { get; set; }
    public int? CardId { get; set; }
    public string Key { get; set; }
    public string PageName { get; set; }
    public string ListPageName { get; set; }
    public string FieldName { get; set; }
    public int RelationNo { get; set; }
    public int ParentHierarchyId { get; set; }

    public ParentHierarchyItemState(ChangeLogHierarchyItem hierarchy)
    {
      Id = hierarchy.Id;
      // Without a unified card id, both CardId and Key stay null. CardId is copied only when it
      // has a value, while Key is copied whenever the unified id exists.
      if (hierarchy.UnifiedCardId != null)
      {
        if (hierarchy.UnifiedCardId.CardId != null)
        {
          CardId = hierarchy.UnifiedCardId.CardId.Value;
        }
        Key = hierarchy.UnifiedCardId.Key;
      }
      PageName = hierarchy.PageName;
      ListPageName = hierarchy.ListPageName;
      FieldName = hierarchy.FieldName;
      RelationNo = hierarchy.RelationNo;
      ParentHierarchyId = hierarchy.ParentHierarchyId;
    }

    /// <summary>
    /// XmlSerializer needs a public parameterless constructor to rebuild the object.
    /// </summary>
    public ParentHierarchyItemState()
    {
    }
  }
}
