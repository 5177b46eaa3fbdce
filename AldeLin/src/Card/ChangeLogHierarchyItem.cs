/*
 * Describes one link of a change-log card hierarchy, with a reference to its parent link and a
 * copy method.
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
            // A value of -1 marks RelationNo and ParentHierarchyId as unset until they are
            // assigned.
            RelationNo = -1;
            ParentHierarchyId = -1;
        }

        /// <summary>
        /// This is a shallow copy: ParentHierarchy is the same object as in the source, so the
        /// parent chain is not duplicated.
        /// </summary>
        public ChangeLogHierarchyItem Clone()
        {
            return new ChangeLogHierarchyItem{Id = Id,
											UnifiedCardId = UnifiedCardId,
											PageName = PageName,
											ListPageName = ListPageName,
											FieldName = FieldName,
											RelationNo = RelationNo,
											ParentHierarchyId = ParentHierarchyId,
											ParentHierarchy = ParentHierarchy };
        }
    }
}
