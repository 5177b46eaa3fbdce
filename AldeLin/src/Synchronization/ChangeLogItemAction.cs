/*
 * Actions reported for change-log rows; Update is the only member so far.
 */
namespace AldeLin.Synchronization
{
    public enum ChangeLogItemAction
    {
        Update
    }
}
