/*
 * Holds the outcome of a card modification. Current describes the edited card's data, page, id,
 * hierarchy item and modification types, and Others collects further affected cards. The
 * constructors create the Types list, the Others list and the Current entry up front, so callers
 * can add to them without null checks.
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
        public IList<CardModificationType> Types { get; private set; }

        public ChangeLogHierarchyItem HierarchyItem { get; set; }

        public ModificationResultDataEntry()
        {
            Types = new List<CardModificationType>();
        }
    }

    public class ModificationResultData
    {
        public ModificationResultDataEntry Current { get; set; }
        public List<ModificationResultDataEntry> Others { get; private set; }

        public ModificationResultData()
        {
            Others = new List<ModificationResultDataEntry>();
            Current = new ModificationResultDataEntry();
        }
    }
}
