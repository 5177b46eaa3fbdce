/*
 * Tracks which page index is in focus, on top of the page-info lookup its base provides, keeping
 * the current index and the last user-set index in one FocusedPageIndex. Callers query it through
 * GetFocusedPageIndexA and IsFocusOnPage, while GetState and SetState copy all four values to and
 * from a PageFocusState.
 */
using AldeLin.Common;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using AldeLin.State;
using System;
using System.Collections.Generic;

namespace AldeLin.Pages
{
    /// <summary>
    /// Serves as the basis for handling the NAV Page Focus, i.e. which page we are currently on.
    /// Retains some knowledge of the NAV Page Stack.
    /// </summary>
    class FocusHandlerBase : PageInfoHandlerBase
    {
        protected FocusedPageIndex _FocusedPageIndex;

        public FocusHandlerBase(Func<IList<PageInfo>> getPageInfos) : base(getPageInfos)
        {
            _FocusedPageIndex = new FocusedPageIndex();
        }

        #region public API

        public int? GetFocusedPageIndexA()
        {
            // An unset index returns null instead of its -1 starting value.
            if (!_FocusedPageIndex.IsCurrentIndexSet)
                return null;

            return _FocusedPageIndex.CurrentIndexA;
        }

        public bool IsFocusOnPage(int indexA)
        {
            // The set flag is checked first, so an unset index of -1 never matches an indexA of
            // -1.
            return _FocusedPageIndex.IsCurrentIndexSet && indexA == _FocusedPageIndex.CurrentIndexA;
        }

        public PageFocusState GetState()
        {
            return new PageFocusState
            {
                CurrentFocusedPageIndexA = _FocusedPageIndex.CurrentIndexA,
                LastUserSetFocusedPageIndexA = _FocusedPageIndex.LastUserSetIndexA,
                IsCurrentFocusedPageIndexSet = _FocusedPageIndex.IsCurrentIndexSet,
                IsLastUserSetFocusedPageIndexSet = _FocusedPageIndex.IsLastUserSetIndexSet
            };
        }

        public void SetState(PageFocusState state)
        {
            _FocusedPageIndex.CurrentIndexA = state.CurrentFocusedPageIndexA;
            _FocusedPageIndex.LastUserSetIndexA = state.LastUserSetFocusedPageIndexA;
            // The flags must be assigned after the indices, because the index setters force both
            // flags to true.
            _FocusedPageIndex.IsCurrentIndexSet = state.IsCurrentFocusedPageIndexSet;
            _FocusedPageIndex.IsLastUserSetIndexSet = state.IsLastUserSetFocusedPageIndexSet;
        }

        public override string ToString()
        {
            return _FocusedPageIndex.ToString();
        }
        #endregion
    }
}
