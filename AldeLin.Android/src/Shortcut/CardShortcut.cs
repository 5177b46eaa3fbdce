/*
 * Card page shortcut commands: refresh, delete, toggling fields or the navigation bar, and
 * navigation bar moves and add.
 */
using AldeLin.Navigation;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Validation;
using AldeLin.Model;
using AldeLin.Controls.MobileGroups;
using AldeLin.Model.Card;
using AldeLin.Model.Configuration;
using AldeLin.MainDB;

namespace AldeLin.Shortcut
{
	public enum CardShortcut { Refresh, Delete, ShowHideFields, ShowHideNavBar, NavBarPrev, NavBarNext, NavBarFirst, 
		NavBarLast, NavBarAdd }
}
