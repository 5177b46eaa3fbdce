/*
 * Receives main menu item clicks by id, and close clicks.
 */
namespace AldeLin.Pages
{
    public interface IMenuActionListener
    {
        void OnMainMenuItemClicked(string menuItemID);

        void OnCloseClicked();
    }
}
