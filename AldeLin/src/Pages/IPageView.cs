/*
 * Base page view: titlebar setup and updates, page focus, and a write-only PageWidth that the
 * presenter pushes in.
 */
using AldeLin.ViewModelController;
using System.Collections.Generic;

namespace AldeLin.Pages
{   
    public interface IPageView : IViewBase
    {
        void SetTitlebarDescriptor(TitlebarDescriptor titlebarDescriptor);
        void ShowTitlebarChanges(IList<TitlebarProperty> titleBarChanges);
        int PageWidth { set; }
        void SetPageFocus();
        void RemovePageFocus();
    }
}
