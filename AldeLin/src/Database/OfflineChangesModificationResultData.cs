/*
 * Holds the results gathered when offline card modifications are processed. Each card gets one
 * entry with its data, page, card id, hierarchy item and the kinds of modification applied.
 * Entries are grouped as the current entry plus others, and ParentInfo fixes a parent reference.
 * Constructors create the lists and the current entry up front, so none starts null.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
    public class ModificationResultDataEntry
    {
        public Data Data { get; set; }
        public Page Page { get; set; }
        public OfflineCardId CardId { get; set; }
        /// <summary>
        /// The private setter means the list is created once per entry and filled in place.
        /// </summary>
        public IList<CardModificationType> Types { get; private set; }
        public ChangeLogHierarchyItem HierarchyItem { get; set; }
        public ModificationResultDataEntry()
        {
            this.Types = new List<CardModificationType>();
        }
    }

    public class ModificationResultData
    {
        public ModificationResultDataEntry Current { get; set; }
        public List<ModificationResultDataEntry> Others { get; private set; }
        public ModificationResultData()
        {
            this.Others = new List<ModificationResultDataEntry>();
            this.Current = new ModificationResultDataEntry();
        }
    }

    public class ParentInfo
    {
        public UnifiedCardId UnifiedCardId { get; private set; }
        public string FieldName { get; private set; }
        public int RelationNo { get; private set; }
        public string PageName { get; private set; }

        /// <summary>
        /// Copies the page name, card id, field name and relation number from the item, which must
        /// not be null; all four stay fixed afterwards.
        /// </summary>
        public ParentInfo(ChangeLogHierarchyItem hierarchyItem)
            : this(hierarchyItem.PageName, hierarchyItem.UnifiedCardId, hierarchyItem.FieldName, hierarchyItem.RelationNo)
        { }

        public ParentInfo(string pageName, UnifiedCardId unifiedCardId, string fieldName, int relationNo)
        {
            this.PageName = pageName;
            this.UnifiedCardId = unifiedCardId;
            this.FieldName = fieldName;
            this.RelationNo = relationNo;
        }
    }
}
