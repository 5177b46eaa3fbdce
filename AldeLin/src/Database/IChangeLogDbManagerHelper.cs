using AldeLin.Card;
using AldeLin.GPSTracking;
using AldeLin.Offline;
using System;
using System.Collections.Generic;

namespace AldeLin.Database
{
    /// <summary>
    /// The raw row access that ChangeLogDbManagerHelper builds the change log on; each platform's
    /// change log manager implements it over its own database.
    /// </summary>
    public interface IChangeLogDbManagerHelper
    {
        /// <summary>
        /// Inserts one change log row and returns its id (changeLogId when given).
        /// </summary>
        int InsertChangeLog(int? changeLogId, OfflineCardId cardId, string pageName, CLStatus status, CLType type, string errorText, CLErrorType errorType, int hierarchyId,
            int childHierarchyId, DateTime creationTime, bool uploadNeeded, string key, ulong modifiedTime, string firstLine, string secondLine, Guid? groupId, string parentKey, OfflineCardId parentCardId, string parentPageName,
            GPSTrackingPosition gps, RFIDGroupInfo rfidGroupInfo, bool isInitiatedByOnClose);
        void UpdateChangeLog(int changeLogId, CLStatus status, CLErrorType errorType, string errorText, ulong modifiedTime, string key, string firstLine, string secondLine);
        IList<ChangeLogItem> GetChangeLogItems(ulong modifiedTime, bool newerThanModifiedTime);
        List<ChangeLogItem> GetChangeLogItems();

        void InsertModifiedValue(int changeLogId, string fieldName, string fieldCaption, string oriValue,
            string oriVisibleValue, string newValue, string newVisibleValue, int order, bool uploadNeeded);
        void UpdateModifiedValue(int changeLogId, ChangeLogModifiedValue modifiedValue);
        List<ChangeLogModifiedValue> GetModifiedValues();

        /// <summary>
        /// Stores the hierarchy chain and returns the id of its first item; with existing, the
        /// items already stored are kept.
        /// </summary>
        int InsertHierarchy(ChangeLogHierarchyItem hierarchyItem, bool existing);
        void InsertHierarchy(ChangeLogHierarchyItem hierarchyItem);
        ChangeLogHierarchyItem GetHierarchyItem(int hierachyItemId);
        List<ChangeLogHierarchyItem> GetHierarchyItems();
        void DeleteHierarchyItem(int hierachyItemId);

        void InsertListRefreshFilter(int changeLogId, string fieldName, bool isPredefined, string value, int searchType, int filterType);
        void UpdateListRefreshFilter(int changeLogId, string fieldName, string value);
        void GetListRefreshFilters(out IList<ChangeLogListRefreshFilter> predefinedFilters, out IList<ChangeLogListRefreshFilter> configuredFilters);

        void ExecuteNonQuery(string sql);
    }
}
