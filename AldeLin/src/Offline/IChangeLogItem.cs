/*
 * One offline change-log entry: the page, card id, change type and its modified values, with
 * read-only sync and dismissal status flags.
 */
using AldeLin.Card;

namespace AldeLin.Offline
{
    public interface IChangeLogItem<T> 
    {
        System.Collections.Generic.IList<T> ModifiedValues { get; set; }
        string PageName { get; set; }
        OfflineCardId CardId { get; set; }
        CLType Type { get; set; }

        bool IsStatusSynchronized { get; }
        bool IsStatusDismissed { get; }
    }
}
