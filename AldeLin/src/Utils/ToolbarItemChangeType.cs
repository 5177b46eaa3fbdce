/*
 * Marks a toolbar item as unchanged, changed, added or removed.
 */
namespace AldeLin.Utils
{
    public enum ToolbarItemChangeType
    {
        NotChanged,
        Changed,
        Added,
        Removed
    }
}
