/*
 * Captures a key press for the named shortcut and reports its int code.
 */
namespace AldeLin.Settings
{
    using System;

    public interface IButtonPressView : IViewBase
    {
        void SetKeyPressed(Action<int> keyPressed);
        void Init(string shortcutName);
    }
}
