/*
 * Names the row properties that ShowRowChanges can report as changed.
 */
namespace AldeLin.Synchronization
{
    public enum ChangeLogItemRowProperty
    {
        FirstLine,
        SecondLine,
        ErrorText,
        Status,
        IsErrorOrWarning,
        IconPath
    }
}
