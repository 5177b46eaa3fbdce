/*
 * Declares the list page view. A full Init wires every interaction callback once, and ReInit
 * changes the display settings without replacing those callbacks. Rows then arrive through
 * UpdateList, and later per-row changes through ShowRowChanges. The view also exposes toolbar and
 * quick-action rectangles so popups can be placed next to them.
 */
using System;
using System.Collections.Generic;
using AldeLin.ListAndCard;
using AldeLin.Map;
using AldeLin.Pages;
using AldeLin.RFID;
using AldeLin.Style;
using AldeLin.ViewModelController;

namespace AldeLin.List
{
    public interface IListView : IListAndCardViewBase, IPageView, IViewBase, IProgressView
    {
        /// <summary>
        /// The two short Init overloads set only layout values: list height, or toolbar margin and
        /// maximum width.
        /// </summary>
        void Init(double listHeight);
        void Init(MNThickness toolbarMargin, int maxWidth);
        /// <summary>
        /// Callbacks mostly take a row index. quickEditBoolChanged receives an index and a bool and
        /// returns bool. The RFID arguments cover the RSSI value, its change callback and the
        /// visibility menu. gridTextFormats is a two-dimensional string array.
        /// </summary>
        void Init(bool readOnly, bool displayImage, bool selectable, Action<int> itemClicked, 
                    Action<Card.OfflineCardId> itemClickedCardId, Action<int> itemLongClicked, 
                    Action<MNRect, int> quickActionClicked, Func<int, bool, bool> quickEditBoolChanged,
                    Action onLoaded, Action refreshClicked, bool isRFIDPage, Action<int> rssiValueChangedAction, 
                    int rssiValue, Action<RFIDItemStatus> rfidVisibilityClicked, List<RFIDVisibilityMenuItem> rfidVisibility, 
                    ListPageStyle pageStyle, string[,] gridTextFormats);
        /// <summary>
        /// ReInit takes the same display and RFID settings as the full Init but none of its
        /// callbacks, so the handlers set earlier stay in place.
        /// </summary>
        void ReInit(bool readOnly, bool displayImage, bool selectable, bool isRFIDPage, int rssiValue, List<RFIDVisibilityMenuItem> rfidVisibilities, ListPageStyle pageStyle, string[,] gridTextFormats);
        /// <summary>
        /// Swaps only the card-id click handler.
        /// </summary>
        void SetListItemClicked(Action<Card.OfflineCardId> itemClicked);
        /// <summary>
        /// Map points and the map-mode flag travel with the rows, so one call refreshes both the
        /// list and the map.
        /// </summary>
        void UpdateList(IList<ListItemRow> items, bool isRowFocusPossible, List<MapPoint> mapPoint, bool isMapMode, ShowIconType showRowIconType);
        void SetInitialSearchLabelVisible(bool showInitial, bool showEmptyList);
        void SetToolbarItemImage(string id, string imageNameOrPath);
        void SetToolbarItemText(string id, string text);
        MNRect GetToolbarItemRect(string id);
        /// <summary>
        /// Row changes are keyed by int row index, each with its list of changed properties.
        /// </summary>
        void ShowRowChanges(ListItemRowAction action, Dictionary<int, List<ListItemRowProperty>> rowChanges);
        /// <summary>
        /// Selection state comes as value-field index lists, an optional visible index and the
        /// source field names.
        /// </summary>
        void SetSelectionInfo(bool selectable, List<int> selectedValueFieldIndexes, int? selectedVisibleValueFieldIndex, List<string> sourceFieldNames);
        void ScrollToItem(int index, bool isCardDeleted);
        MNRect GetQuickActionButtonRect(int index);
        void ShowHideRFIDVisibilitySettingPanel(RFIDFilteringPanelVisibility visibletype);
        void SetRFIDVisibilityItem(RFIDVisibilityMenuItem item);
    }
}
