/*
 * Describes one change-log hierarchy entry: its card, page, field and relation, linked to its
 * parent both by ParentHierarchyId and by object; both numbers start at -1.
 */
namespace AldeLin.Card
{
    public class ChangeLogHierarchyItem
    {
        public int Id { get; set; }
        public UnifiedCardId UnifiedCardId { get; set; }
        public string PageName { get; set; }
        public string ListPageName { get; set; }
        public string FieldName { get; set; }
        public int RelationNo { get; set; }
        public int ParentHierarchyId { get; set; }
        public ChangeLogHierarchyItem ParentHierarchy { get; set; }

        public ChangeLogHierarchyItem()
        {
            RelationNo = -1;
            ParentHierarchyId = -1;
        }
    }
}
