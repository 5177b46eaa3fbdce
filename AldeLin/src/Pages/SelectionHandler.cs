/*
 * Tracks which contiguous run of pages is shown and tells its owner, through two callbacks, which
 * pages to mark selected or clear. Pages are addressed by A indices into pageInfos.A and V indices
 * into pageInfos.V, converted with GetPageIndexAV and GetPageIndexVA after FillPageInfos.
 * SelectPageV moves focus and shifts the window to contain it. HandleSelectionChange moves the
 * window from a scroll position and may carry focus with it, and
 * CalculateNewLastVisiblePlaceIndexV derives that position from a navigation command.
 * SetVisiblePagesCount must run before paths that read VisiblePagesCount.Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.Model.Configuration;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.State;

namespace AldeLin.Pages
{
	#region internal

	/// <summary>
	/// Used internally by the PageManager.
	/// </summary>
	class SelectionHandler : FocusHandlerBase
	{
		/// <summary>
		/// Sets the currently selected page to un-selected.
		/// </summary>
		/// <param name="pageIndexA">the page index to un-select, in array</param>
		private Action<int> _RemoveSelection;

		/// <summary>
		/// Sets a specific page to be selected (true) or un-selected (false).
		/// </summary>
		/// <param name="pageIndexA">the page index to Select or un-select, in array</param>
		private Action<int, bool> _SetSelection;

        /// <summary>
        /// Inclusive bounds of the shown run, as A indices; IsPageSelectedA treats every page
        /// between them as selected.
        /// </summary>
        public int FirstVisiblePageIndexA { get; private set; }
        public int LastVisiblePageIndexA { get; private set; }
        /// <summary>
        /// Null until SetVisiblePagesCount is called, and most window calculations throw while it
        /// is null.
        /// </summary>
        public int? VisiblePagesCount { get; private set; }

        public SelectionHandler(Func<IList<PageInfo>> getPageInfos, Action<int> removeSelection, Action<int, bool> setSelection)
	        : base(getPageInfos)
	    {
	        _RemoveSelection = removeSelection;
	        _SetSelection = setSelection;
	    }

        public void SetVisiblePagesCount(int count)
        {
            VisiblePagesCount = count;
        }

		/// <summary>
		/// The page at indexA must have a V index, or .Value throws.
		/// </summary>
		public void SelectPageA(int indexA, PageInfoLists pageInfos)
		{
			SelectPageV(GetPageIndexVA(indexA, pageInfos, _GetPageInfos).Value, pageInfos);
		}

        public void SelectPageV(int indexV, PageInfoLists pageInfos)
        {
            SelectPageV(indexV, pageInfos, false);
        }

        /// <summary>
        /// If the page already has focus, this only recomputes the window when forced. Otherwise
        /// focus moves and the window is recomputed around it. With A and V in the same order,
        /// three pages visible, window 0–2 and target 5, the window becomes 3–5, and page 5 gets
        /// the true flag because it was not visible before.
        /// </summary>
        public void SelectPageV(int indexV, PageInfoLists pageInfos, bool forceCalcFirstAndLastVisibleIndices)
		{
			FillPageInfos(pageInfos, true);

			var pageIndexA = GetPageIndexAV(indexV, pageInfos, _GetPageInfos);

			if (_FocusedPageIndex.IsCurrentIndexSet && pageIndexA == _FocusedPageIndex.CurrentIndexA)
			{
			    if (forceCalcFirstAndLastVisibleIndices)
			    {
				    CalculateAndStoreNewFirstAndLastVisibleIndices(pageInfos);
			    }
				return;
			}

            // Captured before the window moves, and decides whether the new last visible page or
            // no page is flagged.
            var isNewPageCurrentlyVisible = pageIndexA >= FirstVisiblePageIndexA && pageIndexA <= LastVisiblePageIndexA;

			_FocusedPageIndex.CurrentIndexA = pageIndexA;
            _FocusedPageIndex.LastUserSetIndexA = pageIndexA;

			if (CalculateAndStoreNewFirstAndLastVisibleIndices(pageInfos))
			{
			    SetSelectionsA(pageInfos, isNewPageCurrentlyVisible ? (int?)null : LastVisiblePageIndexA);
			}
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="newLastVisiblePlaceIndexV"></param>
        /// <param name="pageInfos"></param>
        /// <returns>Whether the selection changed (due to a page scroll, for example)</returns>
        public bool HandleSelectionChange(int newLastVisiblePlaceIndexV, PageInfoLists pageInfos, bool isVisiblePagesCountChanged)
        {
            // The argument is the V index of the last shown place. Positions below
            // VisiblePagesCount - 1 or past the end reset to the first screen: with 10 pages and
            // three visible, both 1 and 12 give V 0–2.
            FillPageInfos(pageInfos, true);
            int newFirstVisiblePageIndexV = 0;
            int newLastVisiblePageIndexV = 0;

            bool recalcFirstAndLastIndices = false;

            if (newLastVisiblePlaceIndexV <= pageInfos.V.Count - 1)
            {
                newFirstVisiblePageIndexV = newLastVisiblePlaceIndexV - VisiblePagesCount.Value + 1;
                newLastVisiblePageIndexV = newLastVisiblePlaceIndexV;

                if (newFirstVisiblePageIndexV < 0)
                {
                    recalcFirstAndLastIndices = true;
                }
            }
            else
            {
                recalcFirstAndLastIndices = true;
            }

            if (recalcFirstAndLastIndices)
            {
                newFirstVisiblePageIndexV = 0;
                newLastVisiblePageIndexV = Math.Min(pageInfos.V.Count, VisiblePagesCount.Value) - 1;
            }

            var newFirstVisiblePageIndexA = GetPageIndexAV(newFirstVisiblePageIndexV, pageInfos);
            var newLastVisiblePageIndexA = GetPageIndexAV(newLastVisiblePageIndexV, pageInfos);

            if (newFirstVisiblePageIndexA == FirstVisiblePageIndexA && newLastVisiblePageIndexA == LastVisiblePageIndexA)
            {
                // the visible pages did not change
                return false;
            }

            // Only the last bound moved, as when the visible count changes, so the window is
            // stored and the flags are refreshed with no page marked.
            if (newFirstVisiblePageIndexA == FirstVisiblePageIndexA)
            {
                SetVisiblePageIndicesA(newFirstVisiblePageIndexA, newLastVisiblePageIndexA);
                SetSelectionsA(pageInfos, null);
                return true;
            }

        	int newCurrentIndexA;
			// After a backward scroll the focus candidate is the new first page, and after a
			// forward scroll the new last page. With window 3–5, three visible and position 8, the
			// window becomes 6–8 and the candidate is 8. A window that only shrank from the front
			// refreshes the flags without moving focus.
			if (newFirstVisiblePageIndexA < FirstVisiblePageIndexA)
			{
                newCurrentIndexA = newFirstVisiblePageIndexA;
			}
			else if (newLastVisiblePageIndexA > LastVisiblePageIndexA)
			{
                newCurrentIndexA = newLastVisiblePageIndexA;
			}
			else
			{
                SetVisiblePageIndicesA(newFirstVisiblePageIndexA, newLastVisiblePageIndexA);
                SetSelectionsA(pageInfos, null);
                return true;
			}

			SetVisiblePageIndicesA(newFirstVisiblePageIndexA, newLastVisiblePageIndexA);

            var isSelectionChanged = newCurrentIndexA != _FocusedPageIndex.CurrentIndexA;

            // non-user setting like device orientation change (we were looking at 30-70, but now it's only 50-70 - we
            // need to update the currently selected page to make sure at least 50-70 is shown
            if (!isVisiblePagesCountChanged || 
                _FocusedPageIndex.CurrentIndexA < newFirstVisiblePageIndexA || 
                _FocusedPageIndex.CurrentIndexA > newLastVisiblePageIndexA)
            {
                _FocusedPageIndex.CurrentIndexA = newCurrentIndexA;
            }

            // Flags are refreshed only when the candidate differs from the old focus, so a scroll
            // that keeps focus returns true without any callbacks.
            if (isSelectionChanged)
            {
                SetSelectionsA(pageInfos, null);
            }

            return true;
        }

        /// <summary>
        /// Returns null if calculated page info is invalid/empty.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="pageInfos"></param>
        /// <param name="newVisibleIndexV"></param>
        /// <returns></returns>
        public int? CalculateNewLastVisiblePlaceIndexV(PageNavigationType type, PageInfoLists pageInfos, out int? newVisibleIndexV)
        {
            // Returns a scroll position for HandleSelectionChange, and in newVisibleIndexV the
            // page that comes into view. It returns null when all pages fit or the window already
            // touches the end in that direction.
            newVisibleIndexV = null;

            FillPageInfos(pageInfos, true);

            if (VisiblePagesCount >= pageInfos.V.Count)
            {
                return null;
            }

            int firstIndexV;
            int lastIndexV;

            // Forward moves return the target itself as the new last place: Next uses the page
            // after the window, and Last uses the final page.
            if (type == PageNavigationType.Next || type == PageNavigationType.Last)
            {
                var lastIndexVN = GetPageIndexVA(LastVisiblePageIndexA, pageInfos);
                lastIndexV = lastIndexVN.Value;

                if (lastIndexV == pageInfos.V.Count - 1)
                {
                    return null;
                }

                if (type == PageNavigationType.Next)
                {
                    newVisibleIndexV = lastIndexV + 1;
                }
                else
                {
                    newVisibleIndexV = pageInfos.V.Count - 1;
                }

                return newVisibleIndexV;
            }

            // Any other type scrolls back, Prev to the page before the window and anything else to
            // V 0. The result is the last place of a window that starts at the target, so with
            // three visible and first V 4, Prev targets 3 and returns 5.
            var firstIndexVN = GetPageIndexVA(FirstVisiblePageIndexA, pageInfos);
            firstIndexV = firstIndexVN.Value;

            if (firstIndexV == 0)
            {
                return null;
            }
            if (type == PageNavigationType.Prev)
            {
                newVisibleIndexV = firstIndexV - 1;
            }
            else
            {
                newVisibleIndexV = 0;
            }

            if (newVisibleIndexV == null || VisiblePagesCount == null)
            {
                return null;
            }

            return newVisibleIndexV.Value + VisiblePagesCount.Value - 1;
        }

		/// <summary>
		/// 
		/// </summary>
        /// <param name="pageInfos"> </param>
        /// <returns>True if a change occurred, false if the visible index range is identical.</returns>
		private bool CalculateAndStoreNewFirstAndLastVisibleIndices(PageInfoLists pageInfos)
		{
            int newFirstIndexA, newLastIndexA;
            GetVisiblePageIndices(pageInfos, out newFirstIndexA, out newLastIndexA);

            // The bounds are stored either way; the result only tells the caller whether to fire
            // the callbacks.
            var change = (newFirstIndexA != FirstVisiblePageIndexA || newLastIndexA != LastVisiblePageIndexA);

			FirstVisiblePageIndexA = newFirstIndexA;
			LastVisiblePageIndexA = newLastIndexA;

            return change;
        }

        private void SetSelectionsA(PageInfoLists pageInfos, int? selectedIndexA)
		{
			// Pages in the window get _SetSelection, which is true only for selectedIndexA, and
			// all other A pages get _RemoveSelection.
			for (int indexA = 0;indexA < pageInfos.A.Count;indexA++)
			{
                if (indexA >= FirstVisiblePageIndexA && indexA <= LastVisiblePageIndexA)
				{
                    _SetSelection(indexA, selectedIndexA.HasValue && (indexA == selectedIndexA.Value));
				}
				else
				{
                    _RemoveSelection(indexA);
				}
			}
		}

	    private void SetVisiblePageIndicesV(int firstV, int lastV, PageInfoLists pageInfos)
		{
            FillPageInfos(pageInfos, true);
            SetVisiblePageIndicesA(GetPageIndexAV(firstV, pageInfos), GetPageIndexAV(lastV, pageInfos));
		}

		private void SetVisiblePageIndicesA(int firstA, int lastA)
		{
            FirstVisiblePageIndexA = firstA;
            LastVisiblePageIndexA = lastA;
		}

		/// <summary>
		/// Returns firstARef and lastARef to fit <see cref="_FocusedPageIndex.CurrentIndexA"/>
		/// </summary>
        private void GetVisiblePageIndices(PageInfoLists pageInfos, out int firstA, out int lastA)
		{
			// If there is just one page in deck, the first and last indexes should be the same than current index.
			if (VisiblePagesCount == 1)
			{
				firstA = _FocusedPageIndex.CurrentIndexA;
				lastA = _FocusedPageIndex.CurrentIndexA;
				return;
			}

			FillPageInfos(pageInfos, true);
			// The focused page must have a V index, or .Value throws.
			var currentIndexV = GetPageIndexVA(_FocusedPageIndex.CurrentIndexA, pageInfos).Value;

			int firstV, lastV;

			#region We something wrong (we are outside the normal length of the array), return result for first screen
			// Bounds past the end of pageInfos.A are rebuilt on the last screen unless focus lies
			// before it. With 6 V pages, three visible and focus at V 1, the end screen 3–5 misses
			// focus, so the window becomes 1–3.
			if (FirstVisiblePageIndexA > pageInfos.A.Count - 1 || LastVisiblePageIndexA > pageInfos.A.Count - 1)
			{
				lastV = pageInfos.V.Count - 1;
				firstV = lastV - (VisiblePagesCount.Value - 1);
				if (currentIndexV < firstV)
				{
					firstV = currentIndexV;
					lastV = currentIndexV + (VisiblePagesCount.Value - 1);
					if (lastV > pageInfos.V.Count - 1)
					{
						lastV = pageInfos.V.Count - 1;
					}
				}
				else
				{
					if (firstV < 0)
					{
						firstV = 0;
					}
				}

				firstA = GetPageIndexAV(firstV, pageInfos);
				lastA = GetPageIndexAV(lastV, pageInfos);
				return;
			}
			#endregion

			var firstIndex = GetPageIndexVA(FirstVisiblePageIndexA, pageInfos).Value;
			var lastIndex = GetPageIndexVA(LastVisiblePageIndexA, pageInfos).Value;
			
			// Calculate next screen that contains current index in _FocusedPageIndex.CurrentIndexA.
			if (currentIndexV >= firstIndex && currentIndexV <= lastIndex)
			{
				firstA = FirstVisiblePageIndexA;
				lastA = LastVisiblePageIndexA;
			}
			else
			{
				// Focus before the window becomes its first page, with the end clipped to the last
				// V index. Focus after the window becomes its last page, with the start clamped to
				// 0.
				if (currentIndexV < firstIndex)
				{
					firstV = currentIndexV;
					lastV = currentIndexV + (VisiblePagesCount.Value - 1);
					if (lastV > pageInfos.V.Count - 1)
					{
						lastV = pageInfos.V.Count - 1;
					}
				}
				else
				{
					lastV = currentIndexV;
					firstV = currentIndexV - (VisiblePagesCount.Value - 1);

					// Strange situation, just return the first demand.
					if (firstV < 0)
					{
						firstV = 0;
					}
				}

				firstA = GetPageIndexAV(firstV, pageInfos);
				lastA = GetPageIndexAV(lastV, pageInfos);
			}
		}

    	/// <summary>
    	/// VisiblePagesCount is not part of the snapshot, so it must be set again after SetState.
    	/// </summary>
    	public SelectionState GetState()
		{
			return new SelectionState
						{
						    PageFocusState = base.GetState(),
							FirstVisiblePageIndexA = FirstVisiblePageIndexA,
							LastVisiblePageIndexA = LastVisiblePageIndexA
						};
		}

		public void SetState(SelectionState state)
		{
		    // The base focus state is restored first, and the window bounds are then taken exactly
		    // as stored.
		    SetState(state.PageFocusState);
			FirstVisiblePageIndexA = state.FirstVisiblePageIndexA;
			LastVisiblePageIndexA = state.LastVisiblePageIndexA;
		}

		public void GetVisibleIndices(out int firstVisiblePageIndexA, out int lastVisiblePageIndexA)
		{
			firstVisiblePageIndexA = FirstVisiblePageIndexA;
			lastVisiblePageIndexA = LastVisiblePageIndexA;
		}

		public bool IsPageSelectedA(int indexA)
		{
			return (indexA >= FirstVisiblePageIndexA && indexA <= LastVisiblePageIndexA);
		}

		public override string ToString()
		{
			var tmp = new StringBuilder("[SEL " + base.ToString());
			// For window 3–5 with three visible this appends "| (3, 5)/3 ".
			tmp.AppendFormat("| ({0}, {1})/{2} ", FirstVisiblePageIndexA, LastVisiblePageIndexA, VisiblePagesCount);
			tmp.Append("]");

			return tmp.ToString();
		}

        /// <summary>
        /// With the callbacks released, no selection update may run after Destroy.
        /// </summary>
        public override void Destroy()
        {
            _RemoveSelection = null;
            _SetSelection = null;
            base.Destroy();
        }
	}

	#endregion
}
