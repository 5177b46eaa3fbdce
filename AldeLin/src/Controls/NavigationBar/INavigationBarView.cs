/*
 * Navigation bar view whose panel can be shown or hidden.
 */
namespace AldeLin.Controls.NavigationBar
{
    public interface INavigationBarView : IViewBase
    {
        void ShowHidePanel(bool show);
    }
}
