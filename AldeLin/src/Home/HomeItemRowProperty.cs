/*
 * Item-row properties listed per HomeRowId in the ShowRowChanges maps.
 */
namespace AldeLin.Home
{
    public enum HomeItemRowProperty
    {
        Selected,
        IsFocused,
        BackgroundColor,
        NameColor,
        UnreadCount,
        IsUnreadCountVisible,
        Title
    }
}
