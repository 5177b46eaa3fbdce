/*
 * Toolbar view told about orientation changes, its font style and icon size.
 */
using AldeLin.Style;

namespace AldeLin.ViewModelController
{
    public interface IToolbarView
    {
        void OnOrientationChanged(MNOrientation orientation);
        void SetToolbarFontStyle(FontStyle fontStyle, int toolbarIconSize);
    }
}
