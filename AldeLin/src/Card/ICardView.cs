/*
 * Card page view contract plus card-related enums. Init supplies the click callbacks and the page
 * style. SetRows then delivers the row groups, and ShowRowChanges delivers incremental changes.
 * Rect getters return the positions of rows, the barcode button, the row list and toolbar items.
 */
using System.Collections.Generic;
using AldeLin.ListAndCard;
using AldeLin.Pages;
using AldeLin.Style;
using AldeLin.ViewModelController;

namespace AldeLin.Card
{
    public enum NavigationType
    {
        First,
        Prev,
        Next,
        Last
    }

    public interface ICardView : IListAndCardViewBase, IPageView
    {
        void SetRows(CardItemGroupRowsContainer groups, bool deleteRows, bool workFlowInProgress);

        void Init(System.Action<CardItemRow, MNRect, State.ModalDialogState> itemClicked, System.Action<CardItemRow, string, MNRect> extraActionClicked, System.Action<CardItemRow, bool> incDecClicked, System.Action<CardItemRow, bool> prevNextImageClicked, System.Func<CardItemRow, bool> booleanActionClicked, System.Action onLoaded, System.Action<CardItemGroupRow> onGroupHeaderClicked, System.Action refreshClicked, string barcodeImageId, string focusedBarcodeImageId, bool isShortcutEnabled, CardPageStyle pageStyle);

        /// <summary>
        /// Group changes are keyed by string and row changes by int. Either action may be null.
        /// </summary>
        void ShowRowChanges(CardItemGroupRowAction? groupAction, Dictionary<string, List<CardItemGroupRowProperty>> groupRowChanges,
            CardItemRowAction? rowAction, Dictionary<int, List<CardItemRowPropertyChangeInfo>> rowChanges);

        void SetNavigationBarItems(bool isShown, IList<MNMenuItem> items);

        void ShowHideNavigationBar(bool show);

        void SetNavigationToolBarClicked(System.Func<string, bool> del);

        void ResetNavigationBar();

        /// <summary>
        /// Located by group index and by the row index within that group.
        /// </summary>
        MNRect GetBarcodeButtonRect(int groupIndex, int rowIndex);

        MNRect GetToolbarItemRect(string id);

        MNRect GetRowRect(int groupIndex, int rowIndex);

        MNRect GetRowListRect();

        /// <summary>
        /// Settable on the view itself, so callers can both read and reset it.
        /// </summary>
        bool JustCreated { get; set; }

        bool IsEditable { get; set; }

        void ScrollToItem(int groupIndex, int itemIndexInGroup, string fieldName);

        void ScrollToGroup(int groupIndex);

        void ReInit(CardPageStyle pageStyle);
    }

    /// <summary>
    /// ScrollToFocus is 0, the default.
    /// </summary>
    public enum BarcodeFocusScrollBehavior
    {
        ScrollToFocus,
        DoNotScrollToFocus
    }

    public enum BarcodeFocusState
    {
        Focused,
        Unfocused
    }

    /// <summary>
    /// All is 0, the default.
    /// </summary>
    public enum OpenFileType
    {
        All,
        PDF,
        Excel,
        MNLC_Xml,
        Xml,
        Image
    }

    /// <summary>
    /// Ordered from smallest to Original. The first three match the small, medium and large flags
    /// of IPicturesMenuView.Init.
    /// </summary>
    public enum PictureSize
    {
        Image_Small,
        Image_Medium,
        Image_Large,
        Image_Original
    }
}
