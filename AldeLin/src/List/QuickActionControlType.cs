/*
 * Quick-action control kinds by how many bool values they hold.
 */
namespace AldeLin.List
{
    public enum QuickActionControlType
    {
        None,
        OneBoolOnly,
        MoreOrNotBool
    }
}
