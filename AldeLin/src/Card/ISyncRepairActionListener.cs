/*
 * Actions on a change log item during sync repair: restart with modified values, revert, or
 * upload.
 */
using AldeLin.Offline;
using System.Collections.Generic;

namespace AldeLin.Card
{
    public interface ISyncRepairActionListener
    {
        void OnRestart(ChangeLogItem changeLogItem, IList<ChangeLogModifiedValue> modifiedValues, string onlineKey);
        void OnRevert(ChangeLogItem changeLogItem);
        void OnUpload();
    }
}
