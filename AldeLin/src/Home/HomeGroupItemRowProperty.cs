/*
 * Group-row properties listed per HomeRowId in the change maps that IHomeView.ShowRowChanges
 * receives.
 */
namespace AldeLin.Home
{
    public enum HomeGroupItemRowProperty
    {
        IsExpanded,
        IsFocused,
        BackgroundColor,
        NameColor,
        ItemChanged,
        IsVisible,
        IsHiddenOnPurpose,
        ExpandedImagePath,
        Title
    }
}
