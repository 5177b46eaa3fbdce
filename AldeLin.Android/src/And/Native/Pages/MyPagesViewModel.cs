/*
 * Extends the shared pages view model so the Android layer hears about page changes. After the
 * base class adds or closes a page, the matching callback from the constructor is invoked, and
 * Destroy drops both callbacks.
 */
using System;

using GalaSoft.MvvmLight;
using AldeLin.Pages;
using AldeLin.ViewModelController;

namespace AldeLin.And.Native.Pages
{
    public class MyPagesViewModel : PagesViewModel
    {
        Action<PageControllerBase, bool> _AddPageAction;
        Action<int> _ClosePageAction;
        public MyPagesViewModel(int pageWidth, Action<string> delToolBarCommand, Action<int, bool> scrollToPage, Action<int> pageCountChanged, Action<PageControllerBase, bool> addPageAction, Action<int> closePageAction, Action<int> switchFullScreen) : base(pageWidth, delToolBarCommand, scrollToPage, pageCountChanged, switchFullScreen)
        {
            _ClosePageAction = closePageAction;
            _AddPageAction = addPageAction;
        }
        
        public override void AddPage(PageControllerBase controller, bool withScroll)
        {
            base.AddPage(controller, withScroll);
            _AddPageAction?.Invoke(controller, withScroll);
        }

        /// <summary>
        /// afterLast is true whenever index lies within Items before the close: with 3 pages, index
        /// 2 sets it and index 3 does not. The callback runs only after the base close, and never
        /// for index 0.
        /// </summary>
        public override void ClosePage(int index)
        {
            Boolean afterLast = false;
            for (int i = Items.Count - 1; i >= index; i--)
            {
                afterLast = true;
            }
            base.ClosePage(index);
            if (afterLast && index != 0)
            {
                _ClosePageAction?.Invoke(index);
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            _ClosePageAction = null;
            _AddPageAction = null;
        }
    }
}
