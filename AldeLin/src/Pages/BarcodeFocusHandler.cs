/*
 * Tracks which page in the ribbon receives barcode input and, on card pages in single-field mode,
 * which field. It reports every move to the view through a remove-focus callback followed by a
 * set-focus callback. Public handlers for page, list and card events feed into SetFocusToList or
 * the full SetFocusToCard overload. These check whether focusing is enabled and whether the page
 * can take barcodes, then record the current and last user-set page in the inherited
 * _FocusedPageIndex. Field choices per page live in a dictionary that GetState and SetState
 * flatten into parallel lists. MoveFocusIfNeeded picks a page when the visible range changes, and
 * storeOnly paths record a choice without calling the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using AldeLin.Barcode;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.State;
using AldeLin.Model.Configuration;
using AldeLin.Settings;
using AldeLin.Utils;
using AldeLin.Card;

namespace AldeLin.Pages
{
    class BarcodeFocusHandler : FocusHandlerBase
    {
        /// <summary>
        /// Called with page index, the field name that held focus (null for lists or page-level
        /// focus) and the reason, always before focus is placed somewhere else.
        /// </summary>
        private Action<int, string, BarcodeFocusSetType> _RemoveFocus;
        /// <summary>
        /// Called with page index, field name or null, whether the view should scroll to it, and
        /// the reason; list focus always passes a null name and no scrolling.
        /// </summary>
        private Action<int, string, bool, BarcodeFocusSetType> _SetFocus;
        /// <summary>
        /// Last focused field per card page, keyed by page index; entries stay for pages that lost
        /// focus, so SetFocusToCard can return to the same field later unless the page was just
        /// added.
        /// </summary>
        private Dictionary<int, BarcodeFocusedFieldInfo> _FocusedFieldByPageIndexA = new Dictionary<int, BarcodeFocusedFieldInfo>();

        /// <summary>
        /// Initializes a new instance of the <see cref="AldeLin.Pages.BarcodeFocusHandler"/> class.
        /// </summary>
        /// <param name="removeFocus">Remove focus from field</param>
        /// <param name="setFocus">Set focus to field</param>
        /// <remarks>First parameter is the page's index in ribbon; second is the field's name; third is whether the scrolling is needed.</remarks>
        public BarcodeFocusHandler(Func<IList<PageInfo>> getPageInfos, Action<int, string, BarcodeFocusSetType> removeFocus, Action<int, string, bool, BarcodeFocusSetType> setFocus) : base(getPageInfos)
        {
            _RemoveFocus = removeFocus;
            _SetFocus = setFocus;
        }

        /// <summary>
        /// Handles when page is closed by user or the back button is pressed.
        /// </summary>
        /// <returns>Typeof parameter as BarcodeFocusSetResult.</returns>
        public BarcodeFocusSetResult HandlePageClosed(PageInfoLists currentPageInfos, int indexA, int firstVisiblePageIndexA, int lastVisiblePageIndexA)
        {
            // The keys are copied with ToList because removing entries while enumerating Keys
            // would throw; every key at or above the closed index is dropped, e.g. closing index 2
            // with entries {0, 2, 3} leaves only {0}.
            foreach (int barcodeFieldKey in _FocusedFieldByPageIndexA.Keys.Where(k => k >= indexA).ToList())
            {
                _FocusedFieldByPageIndexA.Remove(barcodeFieldKey);
            }

            // The dictionary cleanup above runs first, so stale entries are removed even when
            // focusing is off.
            if (!IsBarcodeFocusingEnabled(currentPageInfos))
            {
                return BarcodeFocusSetResult.TurnedOff;
            }

            return MoveFocusIfNeeded(currentPageInfos, firstVisiblePageIndexA, lastVisiblePageIndexA, BarcodeFocusSetType.PageSelect);
        }

        /// <summary>
        /// Handles when page is selected.
        /// </summary>
        public void HandlePageSelected(PageInfo pageInfo, PageInfoLists pageInfos)
        {
            // Passing true marks the page as the last user-set one, which MoveFocusIfNeeded
            // prefers whenever it is still visible.
            SetFocusToPage(pageInfo, true, pageInfos, BarcodeFocusSetType.PageSelect);
        }

        /// <summary>
        /// Handles when the selection (selected page) changes because of the user navigated back
        /// or opened a new page (thus navigated forward).
        /// </summary>
        public void HandleSelectionChange(int firstVisiblePageIndexA, int lastVisiblePageIndexA, PageInfoLists pageInfos)
        {
            if (!IsBarcodeFocusingEnabled(pageInfos))
            {
                return;
            }

            MoveFocusIfNeeded(pageInfos, firstVisiblePageIndexA, lastVisiblePageIndexA, BarcodeFocusSetType.PageSelect);
        }

        public void SetFocusToPageV(int indexV, bool isLastUserSet, PageInfoLists pageInfos, BarcodeFocusSetType setType)
        {
            // Unlike the other callers this passes true to FillPageInfos, then translates the V
            // index into an A index with the shared page info helper before delegating.
            FillPageInfos(pageInfos, true);
            int indexA = PageInfoHandlerBase.GetPageIndexAV(indexV, pageInfos, _GetPageInfos);
            SetFocusToPageA(indexA, isLastUserSet, pageInfos, setType);
        }

        public void SetFocusToPageA(int indexA, bool isLastUserSet, PageInfoLists pageInfos, BarcodeFocusSetType setType)
        {
            FillPageInfos(pageInfos, false);
            // pageInfos.A is indexed directly, so indexA must lie inside the filled list.
            SetFocusToPage(pageInfos.A[indexA], isLastUserSet, pageInfos, setType);
        }

        /// <summary>
        /// Combines the base page-focus state with one entry per dictionary pair, written at the
        /// same position in three parallel lists; the set type is stored as its enum name so
        /// SetState can parse it back.
        /// </summary>
        public BarcodeFocusIndexState GetState()
        {
            BarcodeFocusIndexState state = new BarcodeFocusIndexState();
            state.PageFocusState = base.GetState();

            foreach (KeyValuePair<int, BarcodeFocusedFieldInfo> pair in _FocusedFieldByPageIndexA)
            {
                state.CardPageIndices.Add(pair.Key);
                state.CardPageFocusedFieldsNames.Add(pair.Value.FieldName);
                state.CardPageFocusedSetTypes.Add(pair.Value.SetType.ToString());
            }

            return state;
        }

        public void SetState(BarcodeFocusIndexState state)
        {
            // A null state leaves the handler unchanged.
            if (state == null)
            {
                return;
            }

            // Base state is restored before the field entries; entries are written per key, so
            // dictionary keys absent from the state keep their current values.
            SetState(state.PageFocusState);
            for (int i = 0; i < state.CardPageIndices.Count; i++)
            {
                // The three lists are read at the same position i and must be at least as long as
                // CardPageIndices; Enum.Parse ignores case and throws on a name that is not a
                // BarcodeFocusSetType member.
                _FocusedFieldByPageIndexA[state.CardPageIndices[i]] = new BarcodeFocusedFieldInfo
                {
                    FieldName = state.CardPageFocusedFieldsNames[i],
                    SetType = (BarcodeFocusSetType)Enum.Parse(typeof(BarcodeFocusSetType), state.CardPageFocusedSetTypes[i], true)
                };
            }
        }

        public void GetPageInfoA(int indexA, out bool hasBarcodeFocus, out string barcodeFocusFieldName, out BarcodeFocusSetType barcodeFocusSetType)
        {
            // Whether the page holds focus comes from the base; the field name and set type come
            // from the dictionary and fall back to null and Unknown when no entry exists.
            hasBarcodeFocus = IsFocusOnPage(indexA);
            BarcodeFocusedFieldInfo barcodeFocusedField;
            if (!_FocusedFieldByPageIndexA.TryGetValue(indexA, out barcodeFocusedField) || (barcodeFocusedField == null))
            {
                barcodeFocusFieldName = null;
                barcodeFocusSetType = BarcodeFocusSetType.Unknown;
            }
            else
            {
                barcodeFocusFieldName = barcodeFocusedField.FieldName;
                barcodeFocusSetType = barcodeFocusedField.SetType;
            }
        }

        #region Private helper methods
        /// <summary>
        /// Returns null outside camera mode when the focus mode is neither SingleFocus nor
        /// PageFocus, which callers turn into None; in camera mode a click on an unfocused field or
        /// page yields None and only a click on what already holds focus yields Camera.
        /// </summary>
        private BarcodeClickResult? CalculateBarcodeClickResult(int pageIndex, string fieldName)
        {
            BarcodeClickResult? result = null;
            if (BarcodeManager.IsCameraMode)
            {
                // For example, with SingleFocusWithCamera a first tap on field B while A is
                // focused returns None (the caller then moves focus to B); a second tap on B
                // returns Camera.
                if ((BarcodeManager.FocusMode == BarcodeFocusMode.SingleFocusWithCamera) && (!IsSameFieldFocused(pageIndex, fieldName) || !IsFocusOnPage(pageIndex)))
                {
                    result = BarcodeClickResult.None;
                }
                else if ((BarcodeManager.FocusMode == BarcodeFocusMode.PageFocusWithCamera) && !IsFocusOnPage(pageIndex))
                {
                    result = BarcodeClickResult.None;
                }
                else
                {
                    result = BarcodeClickResult.Camera;
                }
            }
            else if (BarcodeManager.FocusMode == BarcodeFocusMode.SingleFocus)
            {
                result = BarcodeClickResult.Device;
            }
            else if (BarcodeManager.FocusMode == BarcodeFocusMode.PageFocus)
            {
                result = BarcodeClickResult.None;
            }

            return result;
        }

        private bool IsSameFieldFocused(int pageIndex, string fieldName)
        {
            // With no entry for the page, a null or empty name counts as the same field, which is
            // how list clicks (passed a null name) match.
            return !_FocusedFieldByPageIndexA.ContainsKey(pageIndex) ?
                string.IsNullOrEmpty(fieldName) :
                (_FocusedFieldByPageIndexA[pageIndex].FieldName == fieldName);
        }

        /// <summary>
        /// Lists qualify when they have barcode fields and are not read-only; cards qualify when
        /// they have at least one barcodable field and are of Normal or Report type; every other
        /// page type never qualifies.
        /// </summary>
        private static bool IsPageBarcodeable(PageInfo pageInfo)
        {
            ListPageInfo listPageInfo = pageInfo as ListPageInfo;
            if (listPageInfo != null)
            {
                return listPageInfo.HasBarcodeFields && !listPageInfo.ReadOnly;
            }

            CardPageInfo cardPageInfo = pageInfo as CardPageInfo;
            if (cardPageInfo != null)
            {
                return (cardPageInfo.BarcodableFields.Count() > 0) &&
                    ((cardPageInfo.Type == CardControllerType.Normal) ||
                    (cardPageInfo.Type == CardControllerType.Report));
            }

            return false;
        }

        /// <summary>
        /// The enabled check comes first; list and card pages are then routed to their own paths,
        /// and any other page type yields NotSet.
        /// </summary>
        private BarcodeFocusSetResult SetFocusToPage(PageInfo pageInfo, bool isLastUserSet, PageInfoLists pageInfos, BarcodeFocusSetType setType)
        {
            if (!IsBarcodeFocusingEnabled(pageInfos))
            {
                return BarcodeFocusSetResult.TurnedOff;
            }

            if (pageInfo is ListPageInfo)
            {
                return SetFocusToList((ListPageInfo)pageInfo, isLastUserSet, pageInfos);
            }
            if (pageInfo is CardPageInfo)
            {
                return SetFocusToCard((CardPageInfo)pageInfo, isLastUserSet, setType);
            }
            return BarcodeFocusSetResult.NotSet;
        }

        /// <summary>
        /// Tries in order: keep or restore the last user-set page if it is visible and barcodeable;
        /// keep any visible barcodeable page that already has focus; otherwise focus the first
        /// visible page that accepts focus, searching toward the last user-set page.
        /// </summary>
        private BarcodeFocusSetResult MoveFocusIfNeeded(PageInfoLists pageInfos, int firstVisiblePageIndexA, int lastVisiblePageIndexA, BarcodeFocusSetType setType)
        {
            Trace.LogInfo("BarcodeFocusManager::MoveFocusIfNeeded: first index = " + firstVisiblePageIndexA.ToString() + ", last index = " + lastVisiblePageIndexA.ToString());
            // Drops indices that point past the end of the page list, e.g. a current index of 4
            // when only 3 pages (0 to 2) remain.
            if (_FocusedPageIndex.IsCurrentIndexSet && (_FocusedPageIndex.CurrentIndexA > pageInfos.A.Count - 1))
            {
                _FocusedPageIndex.IsCurrentIndexSet = false;
            }
            if (_FocusedPageIndex.LastUserSetIndexA > pageInfos.A.Count - 1)
            {
                _FocusedPageIndex.IsLastUserSetIndexSet = false;
            }
            // Page infos are filled after the index checks above, which read pageInfos.A.Count
            // directly.
            FillPageInfos(pageInfos, false);

            // The last user-set page wins only when it lies inside the visible range, exists in
            // the list and can take barcodes; if it already holds focus nothing changes and NotSet
            // is returned.
            if (_FocusedPageIndex.IsLastUserSetIndexSet &&
                (firstVisiblePageIndexA <= _FocusedPageIndex.LastUserSetIndexA) &&
                (_FocusedPageIndex.LastUserSetIndexA <= lastVisiblePageIndexA) &&
                (pageInfos.A.Count > _FocusedPageIndex.LastUserSetIndexA) &&
                IsPageBarcodeable(pageInfos.A[_FocusedPageIndex.LastUserSetIndexA]))
            {
                if (!IsFocusOnPage(_FocusedPageIndex.LastUserSetIndexA))
                {
                    return SetFocusToPage(pageInfos.A[_FocusedPageIndex.LastUserSetIndexA], false, pageInfos, setType);
                }
                return BarcodeFocusSetResult.NotSet;
            }

            // The upper bound is clamped to the list end, so a visible range reaching past the
            // last page does not index out of range.
            for (int i = firstVisiblePageIndexA; i <= Math.Min(lastVisiblePageIndexA, pageInfos.A.Count - 1); i++)
            {
                PageInfo pageInfo = pageInfos.A[i];
                if (pageInfo.IsVisible)
                {
                    if (IsFocusOnPage(i) && IsPageBarcodeable(pageInfo))
                    {
                        return BarcodeFocusSetResult.NotSet;
                    }
                }
            }

            // Search direction starts from the side nearest the last user-set page: with last
            // user-set 1 and visible 3..5 the order is 3, 4, 5; with last user-set 7 and visible
            // 3..5 it is 5, 4, 3.
            if (firstVisiblePageIndexA > _FocusedPageIndex.LastUserSetIndexA)
            {
                for (int i = firstVisiblePageIndexA; i <= Math.Min(lastVisiblePageIndexA, pageInfos.A.Count - 1); i++)
                {
                    PageInfo pageInfo = pageInfos.A[i];
                    if (pageInfo.IsVisible && (SetFocusToPage(pageInfo, false, pageInfos, setType) == BarcodeFocusSetResult.Set))
                    {
                        return BarcodeFocusSetResult.Set;
                    }
                }
            }
            else
            {
                // This descending loop has no clamp in its bounds, so the check below skips
                // indices beyond the list end.
                for (int i = lastVisiblePageIndexA; i >= firstVisiblePageIndexA; i--)
                {
                    if (i < pageInfos.A.Count)
                    {
                        PageInfo pageInfo = pageInfos.A[i];
                        if (pageInfo.IsVisible && (SetFocusToPage(pageInfo, false, pageInfos, setType) == BarcodeFocusSetResult.Set))
                        {
                            return BarcodeFocusSetResult.Set;
                        }
                    }
                }
            }

            // NotSet here means no visible page in the range accepted focus.
            return BarcodeFocusSetResult.NotSet;
        }

        private bool IsBarcodeFocusingEnabled(PageInfoLists pageInfos)
        {
            // Pages are filled before the first page is inspected.
            FillPageInfos(pageInfos, false);

            // Focusing is off in NoFocus mode, or when the first page is a sync page and other
            // pages follow it; a single page of any type does not turn focusing off.
            return ((BarcodeManager.FocusMode != BarcodeFocusMode.NoFocus) && (pageInfos.A.Count() == 1 || !(pageInfos.A[0] is SyncPageInfo)));
        }
        #endregion

        #region Event handlers

        /// <summary>
        /// setFocusToPage is inverted into storeOnly; on the list path storeOnly only runs the
        /// checks and returns Set without calling the view or changing indices.
        /// </summary>
        public BarcodeFocusSetResult HandleListAdded(ListPageInfo listPageInfo, bool setFocusToPage, PageInfoLists pageInfos)
        {
            return SetFocusToList(listPageInfo, true, !setFocusToPage, pageInfos);
        }

        public BarcodeClickResult HandleListBarcodeClicked(ListPageInfo listPageInfo, PageInfoLists pageInfos)
        {
            // List clicks pass a null field name, so in SingleFocusWithCamera the same-field test
            // matches a list with no stored entry.
            BarcodeClickResult? bcResult = CalculateBarcodeClickResult(listPageInfo.Index, null);
            if (bcResult.HasValue)
            {
                // Lookup lists return the click result without moving barcode focus.
                if (listPageInfo.IsLookup)
                {
                    return bcResult.Value;
                }
                if (BarcodeManager.FocusMode != BarcodeFocusMode.NoFocus)
                {
                    SetFocusToList(listPageInfo, true, pageInfos);
                }
                return bcResult.Value;
            }
            return BarcodeClickResult.None;
        }

        public void HandleListItemClicked(ListPageInfo listPageInfo, PageInfoLists pageInfos)
        {
            SetFocusToList(listPageInfo, true, pageInfos);
        }

        public void HandleListLookupOpen(ListPageInfo listPageInfo, PageInfoLists pageInfos)
        {
            SetFocusToList(listPageInfo, true, pageInfos);
        }

        /// <returns>Whether the usual show/hide filters business logic should be canceled.</returns>
        public bool HandleListShowHideFilters(ListPageInfo listPageInfo, Field oldBarcodeField, Field newBarcodeField, int firstVisiblePageIndexA,
            int lastVisiblePageIndexA, PageInfoLists pageInfos)
        {
            if (BarcodeManager.FocusMode == BarcodeFocusMode.NoFocus)
            {
                return false;
            }
            // No change in whether a barcode field exists, so focus stays where it is.
            if ((oldBarcodeField == null && newBarcodeField == null) || (oldBarcodeField != null && newBarcodeField != null))
            {
                return false;
            }
            // The barcode field was hidden: if focus sits on another page nothing moves; if it
            // sits on this list it is cleared and removed, then another visible page may take it.
            if (oldBarcodeField != null && newBarcodeField == null)
            {
                if (_FocusedPageIndex.IsCurrentIndexSet)
                {
                    if (_FocusedPageIndex.CurrentIndexA != listPageInfo.Index)
                    {
                        return false;
                    }
                    else
                    {
                        _FocusedPageIndex.IsCurrentIndexSet = false;
                        _RemoveFocus(_FocusedPageIndex.CurrentIndexA, null, BarcodeFocusSetType.HideField);
                    }
                }
                MoveFocusIfNeeded(pageInfos, firstVisiblePageIndexA, lastVisiblePageIndexA, BarcodeFocusSetType.HideField);
                return false;
            }
            if (oldBarcodeField == null && newBarcodeField != null)
            {
                SetFocusToList(listPageInfo, true, pageInfos);
            }
            return true;
        }

        private BarcodeFocusSetResult SetFocusToList(ListPageInfo listPageInfo, bool isLastUserSet, PageInfoLists pageInfos)
        {
            return SetFocusToList(listPageInfo, isLastUserSet, false, pageInfos);
        }

        /// <summary>
        /// storeOnly skips all index updates and view callbacks but still returns Set once the
        /// checks pass.
        /// </summary>
        private BarcodeFocusSetResult SetFocusToList(ListPageInfo listPageInfo, bool isLastUserSet, bool storeOnly, PageInfoLists pageInfos)
        {
            if (!IsBarcodeFocusingEnabled(pageInfos))
            {
                return BarcodeFocusSetResult.TurnedOff;
            }

            if (!IsPageBarcodeable(listPageInfo))
            {
                return BarcodeFocusSetResult.NotSet;
            }

            if (!storeOnly)
            {
                // The last user-set index is updated before the already-focused check, so clicking
                // the focused list still makes it the preferred page.
                if (isLastUserSet)
                {
                    _FocusedPageIndex.LastUserSetIndexA = listPageInfo.Index;
                }
                if (_FocusedPageIndex.IsCurrentIndexSet)
                {
                    if (listPageInfo.Index == _FocusedPageIndex.CurrentIndexA)
                    {
                        return BarcodeFocusSetResult.NotSet;
                    }
                    else
                    {
                        BarcodeFocusedFieldInfo barcodeFocusedField;
                        // The previous page's stored field name, if any, is handed to the remove
                        // callback so a focused card field can be cleared.
                        _FocusedFieldByPageIndexA.TryGetValue(_FocusedPageIndex.CurrentIndexA, out barcodeFocusedField);
                        _RemoveFocus(_FocusedPageIndex.CurrentIndexA, barcodeFocusedField == null ? null : barcodeFocusedField.FieldName,
                            BarcodeFocusSetType.SetToList);
                    }
                }
                _SetFocus(listPageInfo.Index, null, false, BarcodeFocusSetType.SetToList);
                _FocusedPageIndex.CurrentIndexA = listPageInfo.Index;
            }

            return BarcodeFocusSetResult.Set;
        }

        /// <summary>
        /// A field requested through a field control is tried first; only when that yields NotSet
        /// does the card receive its default focus with the CardAdded reason.
        /// </summary>
        public BarcodeFocusSetResult HandleCardAdded(CardPageInfo cardPageInfo, PageInfo currentProcessedPageInfo,
            IList<BarcodeFocusToSetResultItem> barcodeFocusesToSet, PageInfoLists pageInfos, bool setFocusToPage, out string barcodeFocusFieldName)
        {
            Field barcodeField;
            BarcodeFocusSetResult result = HandleCardFocusSetByFieldControl(currentProcessedPageInfo, cardPageInfo, barcodeFocusesToSet, pageInfos, !setFocusToPage, out barcodeField);
            if (result == BarcodeFocusSetResult.NotSet)
            {
                result = SetFocusToCard(cardPageInfo, true, !setFocusToPage, BarcodeFocusSetType.CardAdded);
            }
            barcodeFocusFieldName = null;
            // The returned name is the stored field in single-field mode, and otherwise the card's
            // first barcodable field, or null if it has none.
            if (result == BarcodeFocusSetResult.Set)
            {
                if (BarcodeManager.IsSingleFocusVisible)
                {
                    // An entry for this page exists here because the single-field branch of
                    // SetFocusToCard stores one whenever it returns Set, including in storeOnly
                    // mode.
                    barcodeFocusFieldName = _FocusedFieldByPageIndexA[cardPageInfo.Index].FieldName;
                }
                else
                {
                    Field firstBarcodableField = cardPageInfo.BarcodableFields.FirstOrDefault();
                    barcodeFocusFieldName = firstBarcodableField == null ? null : firstBarcodableField.Name;
                }
            }
            return result;
        }

        public BarcodeFocusSetResult HandleCardFocusSetByFieldControl(PageInfo currentProcessedPageInfo, CardPageInfo currentCardPageInfo, IList<BarcodeFocusToSetResultItem> barcodeFocusesToSet,
            PageInfoLists pageInfos, bool storeOnly, out Field newBarcodeField)
        {
            newBarcodeField = null;
            if (!IsBarcodeFocusingEnabled(pageInfos))
            {
                return BarcodeFocusSetResult.TurnedOff;
            }
            if ((barcodeFocusesToSet == null) || (barcodeFocusesToSet.Count() == 0))
            {
                return BarcodeFocusSetResult.NotSet;
            }

            // Only the last requested item counts, and only when it belongs to the page being
            // processed and names a barcodable field of this card.
            BarcodeFocusToSetResultItem bfResult = barcodeFocusesToSet.Last();
            if ((currentProcessedPageInfo == bfResult.CardPageInfo) && currentCardPageInfo.BarcodableFields.Any(f => f.Name == bfResult.Field.Name))
            {
                BarcodeFocusSetResult result = SetFocusToCardByFieldControl(currentCardPageInfo, bfResult.Field, storeOnly);
                if (result == BarcodeFocusSetResult.Set)
                {
                    newBarcodeField = bfResult.Field;
                }
                return result;
            }
            return BarcodeFocusSetResult.NotSet;
        }

        public BarcodeFocusSetResult HandleCardModifiedByBarcoding(CardPageInfo currentCardPageInfo, PageInfoLists pageInfos, out Field newBarcodeField)
        {
            newBarcodeField = null;
            if (!IsBarcodeFocusingEnabled(pageInfos))
            {
                return BarcodeFocusSetResult.NotSet;
            }
            // Focus advances only on a card that holds focus, was just edited by a scan, shows
            // single-field focus and has the NextFieldAfterScan setting.
            if (IsFocusOnPage(currentCardPageInfo.Index) && currentCardPageInfo.EditedByBarcodeScan)
            {
                if (BarcodeManager.IsSingleFocusVisible && (BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.NextFieldAfterScan))
                {
                    return SetFocusOnCardToNext(currentCardPageInfo, out newBarcodeField);
                }
            }
            return BarcodeFocusSetResult.NotSet;
        }

        public BarcodeFocusSetResult HandleCardDelayedCreationFinished(CardPageInfo currentCardPageInfo, PageInfoLists pageInfos)
        {
            if (!IsBarcodeFocusingEnabled(pageInfos))
            {
                return BarcodeFocusSetResult.TurnedOff;
            }
            // Acts only on the transition out of delayed creation: the original card was still in
            // that phase and the current one is not.
            if (currentCardPageInfo.OriginalCard.IsInDelayedCreationPhase() && !currentCardPageInfo.Card.IsInDelayedCreationPhase())
            {
                return SetFocusToCard(currentCardPageInfo, true, BarcodeFocusSetType.CardDelayedCreationFinished);
            }
            return BarcodeFocusSetResult.NotSet;
        }

        /// <summary>
        /// Returns the field the caller should now treat as barcode-focused, or null when there is
        /// no field change to report.
        /// </summary>
        public Field HandleCardUpdated(CardPageInfo cardPageInfo, int firstVisiblePageIndexA, int lastVisiblePageIndexA, bool setFocusToPage, PageInfoLists pageInfos)
        {
            if (BarcodeManager.FocusMode == BarcodeFocusMode.NoFocus)
            {
                return null;
            }
            Field oldBarcodeField = null, newBarcodeField = null;

            // In single-field mode the stored field is looked up on the updated page and then
            // re-evaluated; in page mode a page that gained its first barcodable fields simply
            // receives focus.
            if (BarcodeManager.IsSingleFocusVisible)
            {
                BarcodeFocusedFieldInfo barcodeFocusedField;
                if (_FocusedFieldByPageIndexA.TryGetValue(cardPageInfo.Index, out barcodeFocusedField) && (barcodeFocusedField != null) && (barcodeFocusedField.FieldName != null))
                {
                    oldBarcodeField = cardPageInfo.Page.GetFieldByName(barcodeFocusedField.FieldName);
                    newBarcodeField = FindBarcodeFieldOnCard(oldBarcodeField, cardPageInfo, false);
                }
                else
                {
                    newBarcodeField = FindBarcodeFieldOnCard(null, cardPageInfo, false);
                }
            }
            else if (IsPageBecameBarcodable(cardPageInfo))
            {
                SetFocusToCard(cardPageInfo, true, BarcodeFocusSetType.CardUpdated);
                return null;
            }

            // No barcode field before or after: in page mode a focused page is re-evaluated, since
            // MoveFocusIfNeeded will keep focus only on a page that can still take barcodes.
            if ((oldBarcodeField == null) && (newBarcodeField == null))
            {
                if (BarcodeManager.IsPageFocusVisible && IsFocusOnPage(cardPageInfo.Index))
                {
                    MoveFocusIfNeeded(pageInfos, firstVisiblePageIndexA, lastVisiblePageIndexA, BarcodeFocusSetType.CardUpdated);
                }
                return null;
            }

            // The focused field disappeared: its entry is dropped and, if this page held focus and
            // no visible page accepts it, the current index is cleared.
            if ((oldBarcodeField != null) && (newBarcodeField == null))
            {
                _FocusedFieldByPageIndexA.Remove(cardPageInfo.Index);
                if ((_FocusedPageIndex.CurrentIndexA == cardPageInfo.Index) &&
                    (MoveFocusIfNeeded(pageInfos, firstVisiblePageIndexA, lastVisiblePageIndexA, BarcodeFocusSetType.CardUpdated) == BarcodeFocusSetResult.NotSet))
                {
                    _FocusedPageIndex.IsCurrentIndexSet = false;
                }
                return null;
            }
            else
            {
                if ((oldBarcodeField == null) && (newBarcodeField != null))
                {
                    // A barcode field appeared: focus moves to it when the caller asks in
                    // single-field mode, or in page mode when this page does not hold focus yet.
                    if ((setFocusToPage && BarcodeManager.IsSingleFocusVisible) ||
                        (BarcodeManager.IsPageFocusVisible && !IsFocusOnPage(cardPageInfo.Index)))
                    {
                        SetFocusToCard(cardPageInfo, true, BarcodeFocusSetType.CardUpdated);
                        return newBarcodeField;
                    }
                    return null;
                }
                else // (oldBarcodeField != null) && (newBarcodeField != null)
                {
                    // A different field now qualifies; it is stored without any view callback and
                    // returned so the caller can apply it.
                    if (oldBarcodeField.Name != newBarcodeField.Name)
                    {
                        StoreBarcodeField(cardPageInfo, newBarcodeField, BarcodeFocusSetType.CardUpdated);
                        return newBarcodeField;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        public void HandleCardExtraActionClicked(CardPageInfo cardPageInfo, Field field)
        {
            // A barcodable field clicked in single-field mode receives focus directly; any other
            // click focuses the card as a whole with the ExtraAction reason.
            if (BarcodeManager.IsSingleFocusVisible && cardPageInfo.BarcodableFields.Contains(field))
            {
                SetFocusToCard(cardPageInfo, true, field, false, BarcodeFocusSetType.CardItemSelected);
            }
            else
            {
                SetFocusToCard(cardPageInfo, true, BarcodeFocusSetType.ExtraAction);
            }
        }

        public void HandleCardFlowFieldListClicked(CardPageInfo cardPageInfo)
        {
            SetFocusToCard(cardPageInfo, true, BarcodeFocusSetType.ExtraAction);
        }

        public BarcodeClickResult HandleCardBarcodeClicked(CardPageInfo cardPageInfo, Field field)
        {
            // The click result is computed before focus moves, so in camera modes the first click
            // on an unfocused field returns None and only moves focus, without scrolling.
            BarcodeClickResult? bcResult = CalculateBarcodeClickResult(cardPageInfo.Index, field.Name);
            if (bcResult.HasValue)
            {
                SetFocusToCard(cardPageInfo, true, field, false, false, BarcodeFocusSetType.CardItemSelected);
                return bcResult.Value;
            }
            return BarcodeClickResult.None;
        }

        public BarcodeScannedByDeviceResultOnCard HandleCardBarcodeScanningByDevice(int pageIndexA, PageInfoLists pageInfos)
        {
            FillPageInfos(pageInfos, false);
            // In single-field mode this reads the stored field for the page, so the page must be a
            // card with a dictionary entry; in page mode no field is returned.
            return new BarcodeScannedByDeviceResultOnCard
            {
                IsSingleFocus = BarcodeManager.IsSingleFocusVisible,
                BarcodeField = BarcodeManager.IsSingleFocusVisible ?
                    ((CardPageInfo)pageInfos.A[pageIndexA]).Card.Page.GetFieldByName(_FocusedFieldByPageIndexA[pageIndexA].FieldName) : null
            };
        }

        public void HandleReportCardChanged(CardPageInfo cardPageInfo, PageInfoLists pageInfos)
        {
            if (!IsBarcodeFocusingEnabled(pageInfos))
            {
                return;
            }

            // Focus moves to the next barcodable field after a report card changes; the result is
            // not used.
            SetFocusOnCardToNext(cardPageInfo);
        }

        public Field HandleCardSameBarcodeScanned(CardPageInfo cardPageInfo)
        {
            // Returns null unless single-field focus is visible and the setting moves to the next
            // field after a scan.
            if (!BarcodeManager.IsSingleFocusVisible || BarcodeSettingsManager.Instance.Settings.FocusBehavior != BarcodeFocusBehavior.NextFieldAfterScan)
            {
                return null;
            }

            return GetNextBarcodeFocusedField(cardPageInfo);
        }

        /// <summary>
        /// Returns the new field only when focus actually moved; otherwise null.
        /// </summary>
        private Field GetNextBarcodeFocusedField(CardPageInfo cardPageInfo)
        {
            Field newBarcodeField;
            if (SetFocusOnCardToNext(cardPageInfo, out newBarcodeField) == BarcodeFocusSetResult.Set)
            {
                return newBarcodeField;
            }
            return null;
        }

        public Field HandleCardNextBarcodeFieldPushed(CardPageInfo cardPageInfo)
        {
            // Pushing the next-field button has no effect outside single-field mode.
            if (!BarcodeManager.IsSingleFocusVisible)
            {
                return null;
            }
            return GetNextBarcodeFocusedField(cardPageInfo);
        }

        public void HandleCardItemClicked(CardPageInfo cardPageInfo, Field field)
        {
            SetFocusToRow(cardPageInfo, field, BarcodeFocusSetType.CardItemSelected);
        }

        public void HandleCardRowFocusMoved(CardPageInfo cardPageInfo, Field field)
        {
            SetFocusToRow(cardPageInfo, field, BarcodeFocusSetType.RowFocus);
        }

        /// <summary>
        /// Only barcodable fields take focus from a click or row move, and the view is told not to
        /// scroll.
        /// </summary>
        private void SetFocusToRow(CardPageInfo cardPageInfo, Field field, BarcodeFocusSetType setType)
        {
            if (cardPageInfo.BarcodableFields.Contains(field))
            {
                SetFocusToCard(cardPageInfo, true, field, false, true, setType);
            }
        }
        #endregion

        #region Private base methods for setting focus

        /// <summary>
        /// Card focus without a specific field, without advancing, with scrolling and an explicit
        /// storeOnly choice.
        /// </summary>
        private BarcodeFocusSetResult SetFocusToCard(CardPageInfo cardPageInfo, bool isLastUserSet, bool storeOnly, BarcodeFocusSetType setType)
        {
            return SetFocusToCard(cardPageInfo, isLastUserSet, storeOnly, null, false, true, setType);
        }

        /// <summary>
        /// Same as above, but always notifies the view.
        /// </summary>
        private BarcodeFocusSetResult SetFocusToCard(CardPageInfo cardPageInfo, bool isLastUserSet, BarcodeFocusSetType setType)
        {
            return SetFocusToCard(cardPageInfo, isLastUserSet, false, null, false, true, setType);
        }

        /// <summary>
        /// Focuses the field named by a field control, always marking the page as last user-set.
        /// </summary>
        private BarcodeFocusSetResult SetFocusToCardByFieldControl(CardPageInfo cardPageInfo, Field barcodeField, bool storeOnly)
        {
            return SetFocusToCard(cardPageInfo, true, storeOnly, barcodeField, false, true, BarcodeFocusSetType.FieldControl);
        }

        /// <summary>
        /// Advances to the next barcodable field after the stored one, notifying the view and
        /// scrolling.
        /// </summary>
        private BarcodeFocusSetResult SetFocusOnCardToNext(CardPageInfo cardPageInfo)
        {
            return SetFocusToCard(cardPageInfo, true, null, true, true, BarcodeFocusSetType.NextFieldAfterScan);
        }

        private BarcodeFocusSetResult SetFocusOnCardToNext(CardPageInfo cardPageInfo, out Field newBarcodeField)
        {
            return SetFocusToCard(cardPageInfo, true, false, null, true, true, BarcodeFocusSetType.NextFieldAfterScan, out newBarcodeField);
        }

        /// <summary>
        /// Specific field with scrolling and view notification.
        /// </summary>
        private BarcodeFocusSetResult SetFocusToCard(CardPageInfo cardPageInfo, bool isLastUserSet, Field barcodeField, bool moveNext, BarcodeFocusSetType setType)
        {
            return SetFocusToCard(cardPageInfo, isLastUserSet, barcodeField, moveNext, true, setType);
        }

        private BarcodeFocusSetResult SetFocusToCard(CardPageInfo cardPageInfo, bool isLastUserSet, bool storeOnly, Field barcodeField,
            bool moveNext, bool scrollNeeded, BarcodeFocusSetType setType)
        {
            Field newBarcodeField;
            return SetFocusToCard(cardPageInfo, isLastUserSet, storeOnly, barcodeField, moveNext, scrollNeeded, setType, out newBarcodeField);
        }

        private BarcodeFocusSetResult SetFocusToCard(CardPageInfo cardPageInfo, bool isLastUserSet, Field barcodeField,
            bool moveNext, bool scrollNeeded, BarcodeFocusSetType setType)
        {
            Field newBarcodeField;
            return SetFocusToCard(cardPageInfo, isLastUserSet, false, barcodeField, moveNext, scrollNeeded, setType, out newBarcodeField);
        }

        /// <summary>
        /// Returns TurnedOff for a page that cannot take barcodes (the list path returns NotSet for
        /// the same case), NotSet for a hidden page, and Camera when no focus is shown; otherwise
        /// it picks a field, removes old focus, sets new focus and records it.
        /// </summary>
        private BarcodeFocusSetResult SetFocusToCard(CardPageInfo cardPageInfo, bool isLastUserSet, bool storeOnly, Field barcodeField,
            bool moveNext, bool scrollNeeded, BarcodeFocusSetType setType, out Field newBarcodeField)
        {
            newBarcodeField = null;

            if (!IsPageBarcodeable(cardPageInfo))
            {
                return BarcodeFocusSetResult.TurnedOff;
            }
            if (!cardPageInfo.IsVisible)
            {
                return BarcodeFocusSetResult.NotSet;
            }
            if (!BarcodeManager.IsFocusVisible)
            {
                return BarcodeFocusSetResult.Camera;
            }
            // Without an explicit field in single-field mode, the stored field is reused unless
            // the page was just added; moveNext advances from it, and a page with no stored entry
            // starts at its first (or next) barcodable field.
            if (BarcodeManager.IsSingleFocusVisible && (barcodeField == null))
            {
                BarcodeFocusedFieldInfo barcodeFocusedField;
                if ((cardPageInfo.ModificationType != PageModificationType.Added) && _FocusedFieldByPageIndexA.TryGetValue(cardPageInfo.Index, out barcodeFocusedField) && (barcodeFocusedField != null))
                {
                    barcodeField = cardPageInfo.Page.GetFieldByName(barcodeFocusedField.FieldName);
                    if ((barcodeField != null) && moveNext)
                    {
                        barcodeField = FindBarcodeFieldOnCard(barcodeField, cardPageInfo, moveNext);
                    }
                }
                else
                {
                    barcodeField = FindBarcodeFieldOnCard(null, cardPageInfo, moveNext);
                }
                if (barcodeField == null)
                {
                    return BarcodeFocusSetResult.NotSet;
                }
                // Without moveNext, a card that already holds focus keeps its field and nothing is
                // sent to the view.
                if (!moveNext && _FocusedPageIndex.IsCurrentIndexSet && (_FocusedPageIndex.CurrentIndexA == cardPageInfo.Index))
                {
                    return BarcodeFocusSetResult.NotSet;
                }
            }
            // The previous focus is removed even when it is on this same card, so moving to
            // another field on one card sends a remove followed by a set.
            if (!storeOnly && _FocusedPageIndex.IsCurrentIndexSet)
            {
                BarcodeFocusedFieldInfo barcodeFocusedField;
                _FocusedFieldByPageIndexA.TryGetValue(_FocusedPageIndex.CurrentIndexA, out barcodeFocusedField);
                _RemoveFocus(_FocusedPageIndex.CurrentIndexA, barcodeFocusedField == null ? null : barcodeFocusedField.FieldName, setType);
            }

            if (BarcodeManager.IsSingleFocusVisible)
            {
                if (!storeOnly)
                {
                    // barcodeField is set on this path, since the single-field branch above
                    // returns NotSet when no field was found or an explicit field was passed.
                    _SetFocus(cardPageInfo.Index, barcodeField.Name, scrollNeeded, setType);
                }
                StoreBarcodeField(cardPageInfo, barcodeField, setType);
                newBarcodeField = barcodeField;
            }
            else
            {
                if (!storeOnly)
                {
                    _SetFocus(cardPageInfo.Index, null, false, setType);
                }
                // In page mode the entry is stored with a null field name, recording only the set
                // reason.
                StoreBarcodeField(cardPageInfo, null, setType);
            }
            // Page indices change only when the view was notified, so storeOnly calls leave the
            // current and last user-set pages as they were.
            if (!storeOnly)
            {
                _FocusedPageIndex.CurrentIndexA = cardPageInfo.Index;
                if (isLastUserSet)
                {
                    _FocusedPageIndex.LastUserSetIndexA = cardPageInfo.Index;
                }
            }

            return BarcodeFocusSetResult.Set;
        }
        #endregion

        #region Private helper methods for setting focus on card

        /// <summary>
        /// Overwrites any earlier entry for the page; a null field stores a null name.
        /// </summary>
        private void StoreBarcodeField(PageInfo pageInfo, Field field, BarcodeFocusSetType setType)
        {
            _FocusedFieldByPageIndexA[pageInfo.Index] = new BarcodeFocusedFieldInfo
            {
                FieldName = field == null ? null : field.Name,
                SetType = setType
            };
        }

        /// <summary>
        /// With no current field it returns the first barcodable field; otherwise a newly appeared
        /// field wins, then the current field if still barcodable and not advancing, then the next
        /// field by Index with wrap-around.
        /// </summary>
        private static Field FindBarcodeFieldOnCard(Field currentBarcodeField, CardPageInfo cardPageInfo, bool findNext)
        {
            if (currentBarcodeField == null)
            {
                return cardPageInfo.BarcodableFields.FirstOrDefault();
            }
            else
            {
                Field newBarcodeField = GetNewlyAppearedBarcodeField(cardPageInfo);
                if (newBarcodeField != null)
                {
                    return newBarcodeField;
                }

                if (!findNext)
                {
                    if (cardPageInfo.BarcodableFields.Any(f => f.Name == currentBarcodeField.Name))
                    {
                        return currentBarcodeField;
                    }
                }

                // Wrap-around order: with barcodable indices 2, 5, 9 and current 5 the list is [9,
                // 2, 5] giving 9; with current 9 it is [2, 5, 9] giving 2; an empty card yields
                // null.
                var result = new List<Field>();
                result.AddRange(cardPageInfo.BarcodableFields.Where(f => f.Index > currentBarcodeField.Index));
                result.AddRange(cardPageInfo.BarcodableFields.Where(f => f.Index <= currentBarcodeField.Index));
                return result.FirstOrDefault();
            }
        }

        /// <summary>
        /// Returns first field that is on the card now, but is a barcodable field and was not on the card before.
        /// </summary>
        private static Field GetNewlyAppearedBarcodeField(CardPageInfo cardPageInfo)
        {
            // First choice is a barcodable field whose name was not among the card items
            // originally presented.
            foreach (Field newField in cardPageInfo.BarcodableFields)
            {
                if (!cardPageInfo.OriginalPresentedCardItems.Any(i => i.Field.Name == newField.Name))
                {
                    return newField;
                }
            }

            // If a workflow wizard is running, the fallback is the first current barcodable field
            // whose name also appears in the last stage's barcodable fields.
            var barcodableFieldsFromLastStage = cardPageInfo.WorkflowWizardHelper.IsInProgress ?
                cardPageInfo.WorkflowWizardHelper.GetBarcodableFieldsFromLastStage() : null;
            if (barcodableFieldsFromLastStage != null)
            {
                foreach (Field newField in cardPageInfo.BarcodableFields)
                {
                    if (barcodableFieldsFromLastStage.Any(f => f.Name == newField.Name))
                    {
                        return newField;
                    }
                }
            }
            return null;
        }

        private static bool IsPageBecameBarcodable(CardPageInfo cardPageInfo)
        {
            // True only when the card had no barcodable fields originally and has at least one
            // now.
            return (cardPageInfo.OriginalBarcodableFields.Count == 0) && (cardPageInfo.BarcodableFields.Count > 0);
        }
        #endregion

        public override string ToString()
        {
            // Debug text combining the base state with each page's stored field, writing an empty
            // string for a null name.
            StringBuilder sb = new StringBuilder("[BARCODE " + base.ToString());
            sb.Append("| Fields: ");
            foreach (KeyValuePair<int, BarcodeFocusedFieldInfo> pair in _FocusedFieldByPageIndexA)
            {
                sb.AppendFormat(" | i = {0}, f = {1}", pair.Key, pair.Value.FieldName ?? "");
            }
            sb.Append("]");
            return sb.ToString();
        }

        public override void Destroy()
        {
            // The callbacks are cleared before the base teardown, so any event handled after
            // Destroy that reaches them would throw a NullReferenceException.
            _RemoveFocus = null;
            _SetFocus = null;
            base.Destroy();
        }
    }
}
