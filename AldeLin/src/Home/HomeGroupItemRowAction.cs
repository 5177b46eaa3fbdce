/*
 * Actions on a home group row, passed as the nullable action to IHomeView.ShowRowChanges.
 */
namespace AldeLin.Home
{
    public enum HomeGroupItemRowAction
    {
        SetRowFocus,
        RemoveRowFocus,
        Expand,
        AddNewItem,
        RemoveItem
    }
}
