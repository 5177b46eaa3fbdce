using AldeLin.Card;
using AldeLin.Model;
using AldeLin.Offline;
using System.Collections.Generic;
using Page = AldeLin.Model.Configuration.Page;
using Field = AldeLin.Model.Configuration.Field;

namespace AldeLin.Database
{
    /// <summary>
    /// Card tables, one per offline page: creation and upgrade of the tables, reading and writing
    /// the cards by offline card id or by key, and the last card id kept per page.
    /// </summary>
    public interface ICardDBManager<T> : ITransactionDBManager<T>
    {
        IList<string> GetTableNames();
        string CreateTable(Page page);
        void RemoveAutoIncrementColumn(Page page);
        void SetNullValuesToEmpty(Page page, Field field);
        void AddIndexToTable(Page page);
        string CreateLastCardIdTable();
        void FillLastCardId(Page page);

        /// <summary>
        /// With chunkCardIdCreation the card ids are reserved for the whole data at once.
        /// </summary>
        void InsertData(Page page, Data data, bool chunkCardIdCreation);
        void InsertDataItem(Page page, DataItem dataItem, OfflineCardId cardId);
        bool UpdateDataItem(Page page, DataItem dataItem, bool notDeletedOnly);
        bool UpdateDataItem(Page page, DataItem dataItem, OfflineCardId cardId);

        Data CreateCard(Page page, OfflineCardId cardId, string key, IEnumerable<ChangeLogModifiedValue> modifications, ParentInfo parentInfo);
        void CreateCardWithoutReturn(Page page, OfflineCardId cardId, string key, IEnumerable<ChangeLogModifiedValue> modifications, ParentInfo parentInfo);
        Data UpdateCard(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications);
        void UpdateCardWithoutReturn(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications);
        void UpdateCardWithoutReturn(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IEnumerable<ChangeLogModifiedValue> modifications);
        /// <summary>
        /// Throws when the card with this id does not exist in the page's table.
        /// </summary>
        void CheckCardExisting(Page page, OfflineCardId cardId, IEnumerable<ChangeLogModifiedValue> modifications);

        void UpdateKeyToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion);
        /// <summary>
        /// Replaces the key of the card whose key without version is oldKeyWithoutVersion; false
        /// when no such card is stored.
        /// </summary>
        bool UpdateKeyToCard(Page page, string key, ulong? rowVersion, string oldKeyWithoutVersion);
        void UpdateKeysToCard(Page page, OfflineCardId cardId, string key, ulong? rowVersion, IList<FilterCriteria> keyCriterias, bool checkCardExisting);
        string GetKey(Page page, OfflineCardId cardId);

        void MarkCardForDelete(Page page, OfflineCardId cardId);
        void MarkAllForDelete(Page page);
        void UnmarkCardForDelete(Page page, OfflineCardId cardId);
        void UnmarkCardForDelete(Page page, DataItem dataItem);
        void DeleteMarked(Page page);
        void DeleteAll(Page page);
        void DeleteCard(Page page, IList<FilterCriteria> keyFilters);
        void DeleteCard(Page page, OfflineCardId cardId);

        Data GetCard(Page page, OfflineCardId cardId, bool notDeletedOnly);
        OfflineCardId GetCardIdByKeys(Page page, DataItem dataItem, bool notDeletedOnly);
        Data GetData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, bool forListItem, int limit, string orderByClause, bool onlineOnly = false);
        Data GetData(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, ParentInfo parentInfo, int limit, string orderByClause, bool onlineOnly = false);
        /// <summary>
        /// Reads at most limit cards from minCardId upwards.
        /// </summary>
        Data GetData(Page page, OfflineCardId minCardId, int limit);
        Data GetDataMarkedForDelete(Page page);
        Data GetDataByKeys(Page page, DataItem dataItem);
        bool IsEmpty(Page page);

        OfflineCardId GetLastCardId(Page page);
        IDictionary<string, OfflineCardId> GetLastCardIds();
        void SetLastCardId(Page page, OfflineCardId cardId);
        void ResetLastCardIds(IDictionary<string, OfflineCardId> lastCardIds);
        /// <summary>
        /// Reserves countOfIds ids and returns the first one.
        /// </summary>
        OfflineCardId GetNextCardIds(Page page, bool fillIfDoesNotExist, int countOfIds);
    }
}
