/*
 * Actions on a single home item row, including setting the unread count.
 */
namespace AldeLin.Home
{
    public enum HomeItemRowAction
    {
        SetRowFocus,
        RemoveRowFocus,
        SetOpenedFocus,
        RemoveOpenedFocus,
        SetUnreadCount
    }
}
