/*
 * Extends a change log item with display and processing data: parent and child hierarchy entries,
 * a filled flag, a deferred-save flag, and an error flag derived from the error text. Its
 * constructor builds a fresh instance and copies the listed members from another ChangeLogItem.
 */
using System.Collections.Generic;
using AldeLin.Card;
using AldeLin.Offline;

namespace AldeLin.Synchronization
{
    // Contains copy constructor which handle most of the properties
    public class VisibleChangeLogItem : ChangeLogItem
    {
        public ChangeLogHierarchyItem ParentHierarchy { get; set; }
        public ChangeLogHierarchyItem ChildParentHierarchy { get; set; }
        public bool Filled { get; set; }
        public bool DeferredSaveNeeded { get; set; }
        public bool IsError
        {
            get
            {
                // ErrorText that is null or empty means no error.
                return !string.IsNullOrEmpty(ErrorText);
            }
        }

        /// <summary>
        /// The new item starts unfilled and with no hierarchy entries. Only the base members
        /// assigned below carry over, so a member added to ChangeLogItem needs its own line here to
        /// be copied.
        /// </summary>
        public VisibleChangeLogItem(ChangeLogItem changeLogItem) : base()
        {
            Filled = false;
            Id = changeLogItem.Id;
            PageName = changeLogItem.PageName;
            CardId = changeLogItem.CardId;
            Status = changeLogItem.Status;
            Type = changeLogItem.Type;
            ErrorText = changeLogItem.ErrorText;
            ErrorType = changeLogItem.ErrorType;
            HierarchyId = changeLogItem.HierarchyId;
            ChildHierarchyId = changeLogItem.ChildHierarchyId;
            CreationTime = changeLogItem.CreationTime;
            ModifiedTime = changeLogItem.ModifiedTime;
            IsUploadNeeded = changeLogItem.IsUploadNeeded;
            CardKey = changeLogItem.CardKey;
            FirstLine = changeLogItem.FirstLine;
            SecondLine = changeLogItem.SecondLine;
            ParentCardKey = changeLogItem.ParentCardKey;
            ParentCardId = changeLogItem.ParentCardId;
            ParentPageName = changeLogItem.ParentPageName;
            GroupId = changeLogItem.GroupId;
            GPSPosition = changeLogItem.GPSPosition;
            RFIDGroupInfo = changeLogItem.RFIDGroupInfo;
            // ModifiedValues gets a new list, so adding or removing entries does not touch the
            // source item's list. The source list must not be null, because the List constructor
            // throws on null; the filters below stay null instead.
            ModifiedValues = new List<ChangeLogModifiedValue>(changeLogItem.ModifiedValues);
            ConfiguredFilters = changeLogItem.ConfiguredFilters == null ? null : 
                new List<ChangeLogListRefreshFilter>(changeLogItem.ConfiguredFilters);
            PredefinedFilters = changeLogItem.PredefinedFilters == null ? null : new List<ChangeLogListRefreshFilter>(changeLogItem.PredefinedFilters);
        } 
    }
}
