/*
 * Reserves a block of consecutive ids for a table and key through a stored last-id record, so
 * several records inserted in one transaction get distinct ids. GetNextIds reads the last id,
 * returns the first id of the block and writes the block's last id back; reservations of more than
 * one id are traced.
 */
using AldeLin.Utils;

namespace AldeLin.Database
{
    public class LastCardIdHelper
    {
        private ILastCardDbManager _LastCardDbManager;

        public LastCardIdHelper(ILastCardDbManager lastCardDbManager)
        {
            _LastCardDbManager = lastCardDbManager;
        }

        /// <summary>
        /// Returns starting id for batch when there are more records update in one transaction
        /// </summary>
        public int? GetNextIds(string tableName, string key, bool fillIfDoesNotExist, int countOfIds)
        {
            var lastId = _LastCardDbManager.GetLastId(tableName, key);

            if (!lastId.HasValue)
            {
                // With no stored record and fill requested, the block starts at 1 and countOfIds
                // is stored as the last id; without fill, null is returned and nothing is stored.
                if (fillIfDoesNotExist)
                {
                    lastId = 1;
                    var newLastId = countOfIds;
                    if (countOfIds > 1)
                    {
                        Trace.LogInfo("GetNextIds {0},  {1} = {2}, newLastId = {3}", tableName, key, lastId.ToString(), newLastId.ToString());
                    }
                    _LastCardDbManager.InsertLastId(tableName, key, newLastId);
                }
                return lastId;
            }


            // With a stored last id of 10 and countOfIds 3, 11 is returned and 13 is stored,
            // reserving ids 11 to 13.
            var returnLastId = lastId + 1;
            var newIds = lastId.Value + countOfIds;
            if (countOfIds > 1)
            {
                Trace.LogInfo("GetNextIds {0},  {1} = {2}, newLastId = {3}", tableName, key, returnLastId.ToString(), newIds.ToString());
            }
            _LastCardDbManager.SetLastId(tableName, key, newIds);
            return returnLastId;
        }
    }
}
