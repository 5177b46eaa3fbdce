/*
 * Earlier change found when marking an item read: none, created or deleted.
 */
namespace AldeLin.List
{
    public enum SetToReadExistingChangeType
    {
        None,
        Created,
        Deleted
    }
}
