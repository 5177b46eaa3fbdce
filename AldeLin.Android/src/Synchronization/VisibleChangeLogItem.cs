/*
 * Wraps a change-log entry for display. The constructor copies the source item's fields one by one
 * and adds view state of its own: the parent hierarchy entry, a filled flag and a deferred-save
 * flag.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Offline;

namespace AldeLin.Synchronization
{
    public class VisibleChangeLogItem : ChangeLogItem
    {
        public ChangeLogHierarchyItem ParentHierarchy { get; set; }
        public bool Filled { get; set; }
        public bool DeferredSaveNeeded { get; set; }

        public bool IsError
        {
            // An item counts as failed when ErrorText has content; null and an empty string both
            // mean no error.
            get { return !string.IsNullOrEmpty(ErrorText); }
        }

        public VisibleChangeLogItem(ChangeLogItem changeLogItem)
        {
            // Every new wrapper starts as not filled, whatever the source item holds.
            this.Filled = false;

            this.Id = changeLogItem.Id;
            PageName = changeLogItem.PageName;
            CardId = changeLogItem.CardId;
            Status = changeLogItem.Status;
            Type = changeLogItem.Type;
            this.ErrorText = changeLogItem.ErrorText;
            ErrorType = changeLogItem.ErrorType;
            this.HierarchyId = changeLogItem.HierarchyId;
            this.CreationTime = changeLogItem.CreationTime;
            ModifiedTime = changeLogItem.ModifiedTime;
            IsUploadNeeded = changeLogItem.IsUploadNeeded;
            CardKey = changeLogItem.CardKey;
            FirstLine = changeLogItem.FirstLine;
            SecondLine = changeLogItem.SecondLine;
            ParentCardKey = changeLogItem.ParentCardKey;
            ParentCardId = changeLogItem.ParentCardId;
            ParentPageName = changeLogItem.ParentPageName;
            GroupId = changeLogItem.GroupId;

            // The wrapper gets a new list holding the same elements, so adding to or removing from
            // one list leaves the other unchanged, while the value objects themselves stay shared;
            // a null source list makes the List constructor throw.
            this.ModifiedValues = new List<ChangeLogModifiedValue>(changeLogItem.ModifiedValues);
        }
    }
}
