/*
 * Flattens a ChangeLogHierarchyItem into plain settable properties: id, card identity, page and
 * list page names, field name, relation number and parent hierarchy id. The parameterless
 * constructor leaves all of them at their defaults so they can be filled through the setters.
 */
using AldeLin.Card;

namespace AldeLin.State
{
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

            // CardId is set only when both UnifiedCardId and its CardId are present, and Key stays
            // null when UnifiedCardId is missing.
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

        public ParentHierarchyItemState()
        {

        }
    }
}
