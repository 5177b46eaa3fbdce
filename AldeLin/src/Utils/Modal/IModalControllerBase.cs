using AldeLin.ViewModelController;

namespace AldeLin.Utils.Modal
{
    /// <summary>
    /// What a modal host reads from its controller: background color, full-screen, title and button
    /// bar visibility, title icon, and a button-pressed callback taking an int and MNRect.
    /// </summary>
    public interface IModalControllerBase
    {
        void SetModalButtonPressed(System.Action<int, MNRect> pressed);
        
        MNColor BackgroundColor { get; }

        bool IsFullScreen { get; }

        bool IsTitleBarVisible { get; }
        
        bool IsButtonBarVisible { get; }

        string TitleIconPath { get; }
    }
}
