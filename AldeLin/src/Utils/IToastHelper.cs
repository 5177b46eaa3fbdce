namespace AldeLin.Utils
{
    /// <summary>
    /// Shows toast text with an optional int interval and sound flag, plus ShowWithForce.
    /// </summary>
    public interface IToastHelper
    {
        void Show(string text, int interval);
        void Show(string text);
        void Show(string text, bool withSound);
        void Show(string text, int interval, bool withSound);
        void ShowWithForce(string text);
    }
}
