/*
 * Groups the focus records kept for a screen: row focus, barcode focus, opened list items and the
 * visible selection range. Also defines PageFocusState, which the row, barcode and selection
 * states each embed.
 */
using AldeLin.Card;

namespace AldeLin.State
{
    public class FocusState
    {
        public RowFocusIndexState RowFocusState { get; set; }
        public BarcodeFocusIndexState BarcodeFocusState { get; set; }
        public ListItemOpenFocusState ListItemOpenFocusState { get; set; }
        public SelectionState SelectionState { get; set; }
    }

    public class PageFocusState
    {
        /// <summary>
        /// Each index has its own Is...Set flag, so an index of 0 can be told apart from one that
        /// was never set.
        /// </summary>
        public int CurrentFocusedPageIndexA { get; set; }
        public int LastUserSetFocusedPageIndexA { get; set; }
        public bool IsCurrentFocusedPageIndexSet { get; set; }
        public bool IsLastUserSetFocusedPageIndexSet { get; set; }
    }
}
