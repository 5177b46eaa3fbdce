/*
 * JavaScript change-log item kinds with explicit values 0 to 5.
 */
namespace AldeLin.Offline
{
    public enum JSChangeLogItemTypeEnum
    {
        Update = 0,
        Delete = 1,
        Insert = 2,
        ButtonPressed = 3,
        OnOpen = 4,
        OnClose = 5
    }
}
