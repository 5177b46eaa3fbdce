/*
 * Listener for main menu item clicks, identified by an id string, and for close.
 */
using AldeLin.Infrastructure;

namespace AldeLin.Pages
{
	public interface IMenuActionListener
	{
		void OnMainMenuItemClicked(string menuItemID);
		void OnCloseClicked();
	}
}
