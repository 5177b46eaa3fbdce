/*
 * Names the row properties a view may redraw. Members are numbered from zero in declaration order,
 * so inserting a member shifts every later value.
 */
namespace AldeLin.List
{
    /// <summary>
    /// Row properties a view may need to redraw.
    /// </summary>
    public enum ListItemRowProperty
    {
        Selected,
        IsUpdateInProgress,
        IsModified,
        IsFocused,
        BackgroundColor,
        BorderColor,
        FirstLineColor,
        SecondLineColor,
        IsOpen,
        HasQuickAction,
        ShowQuickAction,
        OneBoolQuickAction,
        QuickActionResult,
        QuickActionIcon,
        FirstLine,
        SecondLine,
        RFIDStatus,
        RFIDRSSI,
        /// <summary>
        /// Six separate colour members cover the top, middle and bottom positions on each side of a
        /// row.
        /// </summary>
        TopLeftColor,
        MiddleLeftColor,
        BottomLeftColor,
        TopRightColor,
        MiddleRightColor,
        BottomRightColor,
        RFIDNewIndicatorColor,
        IsRead,
        MultiSelect,
        BackgroundImage,
        QuickActionBool,
        QuickEditBoolValue
    }
}
