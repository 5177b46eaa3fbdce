namespace AldeLin.Shortcut
{
    /// <summary>
    /// Values are explicit so a stored shortcut keeps its meaning; Own is never persisted.
    /// </summary>
    public enum ListShortcut
    {
        // Standard Actions
        Add = 0,
        Own = 1, // this shold not be saved and loaded
        Filter = 2,
        Sort = 3,
        Refresh = 4,

        QuickAction = 5,
        MultiSelectOnOff = 6,
        MultiSelectSelectAll = 7,

        ShowHideFilter = 8,
        FullScreen = 9,
    }
}
