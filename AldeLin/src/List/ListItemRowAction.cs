/*
 * Names the actions for list rows. Members are numbered from zero in declaration order.
 */
namespace AldeLin.List
{
    /// <summary>
    /// Action applied to list rows.
    /// </summary>
    public enum ListItemRowAction
    {
        SetRowFocus,
        RemoveRowFocus,
        SetOpenedFocus,
        RemoveOpenedFocus,
        SetSelected,
        SelectAll,
        Update,
        /// <summary>
        /// Multi-select mode uses separate on and off members instead of one toggle.
        /// </summary>
        MultiSelectModeOn,
        MultiSelectModeOff,
        ShowQuickAction,
        HideQuickAction,
        ChangeIsReadState,
        OpenAllGroups
    }
}
