/*
 * Outcomes of a field control step; Nothing is 0, so default(FieldControlResult) means no
 * follow-up.
 */
namespace AldeLin.ListAndCard.ActionProcessing
{
    public enum FieldControlResult
    {
        Nothing,
        Error,
        New,
        Next,
        Close,
        OpenNext,
        OpenReplaced,
        EditField, 
        RefreshCurrent, 
        MessageBox,
        CloseParent,
        CloseAndOpen,
        CloseChild,
        CloseAndOpenLast
    }
}
