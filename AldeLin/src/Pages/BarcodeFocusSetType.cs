/*
 * Reason a barcode focus change is requested; Unknown is 3, not 0, so the default value is
 * NextFieldAfterScan.
 */
namespace AldeLin.Pages
{
    public enum BarcodeFocusSetType
    {
        NextFieldAfterScan,
        RowFocus,
        CardItemSelected,
        Unknown,
        CardUpdated,
        FieldControl,
        CardAdded,
        ExtraAction,
        PageSelect,
        HideField,
        CardDelayedCreationFinished,
        SetToList,
        FocusMove
    }
}
