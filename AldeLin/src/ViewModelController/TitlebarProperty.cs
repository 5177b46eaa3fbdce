/*
 * Names each title bar property: text lines and their styles, left and right icon paths with
 * visibility and enabled flags, the full-screen button, offline and background-sync status, status
 * placement and button size.
 */
namespace AldeLin.ViewModelController
{
    public enum TitlebarProperty
    {
        FirstLine,
        SecondLine,
        LeftIconPath,
        RightIconPath,
        FirstLineStyle,
        SecondLineStyle,
        IsFullScreenButtonVisible,
        FullScreenButtonImagePath,
        IsOffline,
        IsBGSyncInProgress,
        IsBGSyncError,
        IsBGSyncWarning,
        IsStatusOnRight,
        StatusChange,
        IsLeftIconVisible,
        IsRightIconVisible,
        IsConnectionStatusShown,
        AreButtonsShown,
        ButtonSize,
        IsLeftIconEnabled,
        IsRightIconEnabled
    }
}
