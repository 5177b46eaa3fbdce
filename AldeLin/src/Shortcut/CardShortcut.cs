/*
 * Card page actions that can be bound to shortcuts; Refresh is 0.
 */
namespace AldeLin.Shortcut
{
    public enum CardShortcut
    {
        Refresh,
        Delete,
        ShowHideFields,
        ShowHideNavBar,
        NavBarPrev,
        NavBarNext,
        NavBarFirst,
        NavBarLast,
        NavBarAdd
    }
}
