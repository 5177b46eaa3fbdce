/*
 * Holds the shared state of a list page controller and the helpers its other parts use: rows, read
 * state, construction, page parameters, RFID quick filters, refresh, toolbar, and statics called
 * by page actions. Items come in through UpdateList, which rebuilds _Rows (row i shows _Items[i])
 * and sends only the visible rows to the view. Later changes to rows follow one order:
 * StartRowChangeTracking, then set row properties (each row records into _RowChanges), then
 * _View.ShowRowChanges. A refresh goes through GetPageActionStarter. On a page list this is the
 * listener's starter; on a lookup it is a private starter that runs on this controller alone and
 * reports back through IPageActionProcessingEvents.OnPageActionProcessed. Quick filters (RFID
 * status switches, RSSI limit, unread filter) work by renumbering each item's VisibleIndex and
 * rebuilding the rows.
 */
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Favorite;
using AldeLin.List.Filter;
using AldeLin.ListAndCard;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.List.Sort;
using AldeLin.Map;
using AldeLin.Model.Sort;
using AldeLin.Pages;
using AldeLin.Style;
using AldeLin.Utils.UI;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.RFID;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.List
{
    /// <summary>
    /// The state of the list page and the helpers shared by the other parts of ListController.
    /// </summary>
    public partial class ListController
    {
        /// <summary>
        /// The values a lookup list hands back to the field it was opened from.
        /// </summary>
        public class SelectedItem
        {
            public IList<FieldAndValue> Values { get; set; }
            public string VisibleValue { get; set; }
        }

        #region Constants

        /// <summary>
        /// OnToolBarClicked sends any id equal to the first two constants, or starting with the
        /// prefix, to OnFilterMenuClicked, so every filter menu item id must follow this scheme.
        /// </summary>
        private const string MENU_ID_FILTER_EDIT = "FILTER_EDIT";
        private const string MENU_ID_FILTER_SAVED_LIST = "FILTER_SAVED_LIST";
        private const string MENU_ID_FILTER_ITEM_PREFIX = "FILTER_ITEM_";
        private const int NUMBER_OF_MAP_POINTS = 100;

        #endregion

        #region Data members

        /// <summary>
        /// The list's own view and listener (the base keeps them as IListAndCardViewBase and
        /// IListAndCardActionListener); the constructors set them.
        /// </summary>
        private IListView _View;
        /// <summary>
        /// Stays null for lookup lists, because the private constructor never sets it and passes
        /// null to the base. GetPageActionStarter relies on that null to pick the lookup's own
        /// starter.
        /// </summary>
        private IListActionListener _ActionListener;

        /// <summary>
        /// Created together with the controller, so InitBarcode, IsOwnFilterToolbarItemVisible and
        /// ApplyOwnFilter have a filter to read before any refresh has run.
        /// </summary>
        private ListFilter _Filter = new ListFilter();
        private ChangeLogHierarchyItem _FilterHierarchyItem;
        private bool _OnRelatedPage;
        /// <summary>
        /// Filled by InitOwnFilter. While the field is null the OWN toolbar item stays hidden, and
        /// that keeps ApplyOwnFilter from being reached without a field.
        /// </summary>
        private Field _OwnFilterField;
        private IFieldValue _OwnFilterValue;
        /// <summary>
        /// Created in InitView before the view is initialized. The click handlers change it in
        /// place (RFID switches, RSSI limit, unread flag), and SetVisibleIndexesForListItems reads
        /// it.
        /// </summary>
        private ListQuickFilterSettings _QuickFilterSettings;

        /// <summary>
        /// Parallel to _Rows: after UpdateList, row i shows item i. MakeRead and
        /// UpdateListItemIsReadState index _Rows by listItem.Index, so they assume an item's Index
        /// equals its position; they guard with a bound check against _Rows.Count.
        /// </summary>
        private IList<ListItem> _Items;
        private List<ListItemRow> _Rows = new List<ListItemRow>();
        /// <summary>
        /// Every row writes its changed properties here; StartRowChangeTracking empties it before a
        /// change and the view gets it afterwards.
        /// </summary>
        private readonly Dictionary<int, List<ListItemRowProperty>> _RowChanges = new Dictionary<int, List<ListItemRowProperty>>();

        private bool _ReadOnly;
        /// <summary>
        /// True for every lookup (the private constructor sets it) and for a page list opened with
        /// IsLookup. A click then selects a row instead of opening a card, and ADD, SORTING, OWN,
        /// MAP and multi-select are left out of the toolbar.
        /// </summary>
        private bool _Selectable;
        /// <summary>
        /// While set, a click toggles a row's Selected flag, and the toolbar shows only the actions
        /// for the selected rows.
        /// </summary>
        private bool _MultiSelectMode;
        private bool _IsAllSelected;
        private bool _InitialRefresh;
        private bool _IsLoaded;
        private bool _IsFilterDialogDisplayingNeeded;
        /// <summary>
        /// Set only by the constructor for barcode-result lookups; while it is set, device scans
        /// are ignored.
        /// </summary>
        private bool _IsBarcodeResultLookup;
        private bool _IsUnreadStateTrackingEnabled;
        private int? _UnreadCount;
        private string _Title;
        private string _ParentFieldCaption;
        private Card.Card _ParentCard;
        private Field _CacheableImageField;
        private ShowIconType _ShowRowIconType;
        private QuickActionControlType _QuickActionControlType;
        /// <summary>
        /// ScrollToLastUsedListItem prefers this over the opened row. It drops the value when its
        /// index lies beyond the current items.
        /// </summary>
        private ListItemIdentifier _LastQuickActionItemId;
        /// <summary>
        /// Its SelectedIndex lets OnItemClicked tell a second click on the same row, which
        /// confirms, from a first one. The private constructor replaces it with the info passed by
        /// the caller.
        /// </summary>
        private LookupSelectionInfo _LookupSelectionInfo = new LookupSelectionInfo();
        /// <summary>
        /// The callback of the lookup constructors, called through ActionHelper.Call once a choice
        /// is confirmed; page lists never set it.
        /// </summary>
        private Action _ItemSelectedByFocus;

        /// <summary>
        /// In map mode a click that comes from focus opens no card, and the ADD and multi-select
        /// items are left out.
        /// </summary>
        private bool _IsMapMode;
        private List<MapPoint> _MapPoints;
        private Dictionary<ListItemIdentifier, string> _ItemsIdsWithDisplayedGeocodingWarning;

        /// <summary>
        /// Each inner list is one barcode group, and code everywhere reads the group's first entry
        /// to get its field, so a group must never be empty. It starts empty, so merging and
        /// cycling do nothing before InitBarcode has run.
        /// </summary>
        private IList<IList<BarcodeFieldInfo>> _BarcodeableFields = new List<IList<BarcodeFieldInfo>>();
        /// <summary>
        /// The target of device scans and the caption of the BARCODE item. It is null when barcode
        /// scanning is off or the page has no barcode fields, and then the item is not offered.
        /// </summary>
        private Field _FieldToBarcode;
        /// <summary>
        /// When set, OnBarcodeScannedToField reuses this instead of taking a fresh snapshot of the
        /// current filter.
        /// </summary>
        private BeforeBarcodingInfo _BeforeBarcodingInfo;
        private RelatedBarcodeHelper _RelatedBarcodeHelper;
        /// <summary>
        /// The anchor rectangle passed along when a scan comes from the camera.
        /// </summary>
        private MNRect _BarcodeRect;

        /// <summary>
        /// The last item set given to the view. OnToolBarClicked looks up quick actions in it, and
        /// the longer-caption setting works on it.
        /// </summary>
        private IList<MNMenuItem> _ToolBarItems = new List<MNMenuItem>();
        private List<OrderKey> _OrderKeys;
        /// <summary>
        /// Built on first use by GetPageActionStarter and reused, so a lookup always refreshes
        /// through the same starter.
        /// </summary>
        private PageActionStarter _LookupPageActionStarter;
        /// <summary>
        /// Appended to the end of the page toolbar. OnToolBarClicked forwards any unknown id that
        /// is found inside this item to the listener.
        /// </summary>
        private MNMenuItem _ParentActionToolbarItem;
        private List<RFIDVisibilityMenuItem> _RFIDVisibilityMenuItems;

        #endregion

        #region Rows

        /// <summary>
        /// Must run before row properties change; otherwise ShowRowChanges would send changes left
        /// over from an earlier batch again, because every row writes into this one dictionary
        /// (CreateRow passes it to each row).
        /// </summary>
        private void StartRowChangeTracking()
        {
            _RowChanges.Clear();
        }

        /// <summary>
        /// Uses the same test UpdateRowsOrMapPointsOnView applies, so the result matches what the
        /// view shows.
        /// </summary>
        private IList<ListItemRow> GetVisibleRows()
        {
            return _Rows.Where(r => r.IsVisible).ToList();
        }

        /// <summary>
        /// Shows the current items and map points again, building every row anew.
        /// RecalculateQuickActions uses it when the quick-action control type has changed.
        /// </summary>
        private void UpdateList()
        {
            UpdateList(_Items, _MapPoints, true);
        }

        /// <summary>
        /// Shows the items: with reINit the rows are built again from the items, otherwise only
        /// the rows of the changed items are. The selection of a multi-select run and the focus
        /// are applied to the new rows.
        /// </summary>
        private void UpdateList(IList<ListItem> listItems, List<MapPoint> mapPoints, bool reINit,
            Dictionary<ListItemIdentifier, string> itemsIdsWithDisplayedGeocodingWarning = null,
            IDictionary<int, QuickActionResult> selectedListItemInfos = null, Pages.ListFocusInfo focusInfo = null)
        {
            _Items = listItems;
            _MapPoints = mapPoints;
            // A null argument keeps the previous warning map, so a caller that does not recompute
            // geocoding warnings does not erase them.
            if (itemsIdsWithDisplayedGeocodingWarning != null)
                _ItemsIdsWithDisplayedGeocodingWarning = itemsIdsWithDisplayedGeocodingWarning;

            StartRowChangeTracking();
            // Computed before the rows are built because CreateRow hands _QuickActionControlType
            // to every row.
            _QuickActionControlType = CalculateQuickActionControlType(ListToolbarItemCollector.LoadHiddenFieldNamesForQuickActions(Page));
            // Computed once and given to every row.
            ShowIconType showIconType = CalculateShowQuickActionType();

            _Rows.Clear();
            // Starts null and is passed through CollectQuickActionMenuItems for each item, so rows
            // with the same field, action type and value share a single menu item.
            Dictionary<Field, Dictionary<QuickActionType, Dictionary<string, QuickActionMenuItem>>> factory = null;
            var navActions = ListToolbarItemCollector.LoadHiddenFieldNamesForQuickActions(Page);
            // A null item list builds no rows, and the view still receives an empty list.
            foreach (ListItem item in _Items ?? new List<ListItem>())
            {
                List<QuickActionMenuItem> menu = null;
                string iconName = null, secondIconName = null;
                // Without a quick-action field, the menu and both icons stay null for every row.
                if (Page.HasQuickActionField)
                    factory = CollectQuickActionMenuItems(navActions, factory, item, out menu, out iconName, out secondIconName);

                QuickActionResult quickActionResult;
                // Keyed by item.Index. For example, a map holding only index 3 gives row 3 its
                // stored result and Selected = true, while all other rows get NotExecuted and are
                // not selected.
                if (selectedListItemInfos == null || !selectedListItemInfos.TryGetValue(item.Index, out quickActionResult))
                    quickActionResult = QuickActionResult.NotExecuted;

                ListItemRow row = CreateRow(item, menu, iconName, secondIconName, quickActionResult, showIconType, focusInfo);
                row.Selected = selectedListItemInfos != null && selectedListItemInfos.ContainsKey(item.Index);
                _Rows.Add(row);
            }
            // Must run before the view update, because only rows with IsVisible set reach the
            // view.
            SetRowVisibility();

            UpdateRowsOrMapPointsOnView(_Rows, _MapPoints);
        }

        private void SetRowVisibility()
        {
            // Bounded by both counts and pairs row i with item i. A row is visible exactly when
            // its item has a VisibleIndex, which SetVisibleIndexesForListItems assigns.
            for (int i = 0; _Items != null && i < _Rows.Count && i < _Items.Count; i++)
                _Rows[i].IsVisible = _Items[i].Identifier.VisibleIndex.HasValue;
        }

        private void UpdateRowsOrMapPointsOnView(IList<ListItemRow> rows, List<MapPoint> mapPoints)
        {
            // Without a view nothing is sent, but the rows are kept.
            if (_View == null)
                return;
            // the view shows the rows the quick filters let through (those with a visible index)
            _View.UpdateList(rows.Where(r => r.IsVisible).ToList(), !_Selectable, mapPoints, _IsMapMode, _ShowRowIconType);
        }

        private void ShowNoItemLabel(IList<ListItem> listItems)
        {
            if (_View == null)
                return;
            // A null list (never loaded) turns on the first flag and an empty list the second; a
            // list with rows clears both.
            _View.SetInitialSearchLabelVisible(listItems == null, listItems != null && listItems.Count == 0);
        }

        private void ShowSelection(int index)
        {
            // The index is stored even when it is out of range; in that case no row ends up
            // selected. With 5 rows and index 2, rows 0, 1, 3 and 4 become unselected and only row
            // 2 becomes selected.
            _LookupSelectionInfo.SelectedIndex = index;
            StartRowChangeTracking();
            for (int i = 0; i < _Rows.Count; i++)
                _Rows[i].Selected = i == index;
            _View.ShowRowChanges(ListItemRowAction.SetSelected, _RowChanges);
        }

        private void ResetListItemModification(ListItem listItem, ListItemRow row)
        {
            // ToList takes the modified fields first, because each reset changes the IsModified
            // flag this filter reads.
            foreach (ListItemField value in listItem.Values.Where(v => v.IsModified).ToList())
                ResetListItemModification(listItem, row, value.Field);
        }

        /// <summary>
        /// The field of the row gets back its original value.
        /// </summary>
        private void ResetListItemModification(ListItem listItem, ListItemRow row, Field field)
        {
            // Matches by field name, not by reference; a field the item lacks changes nothing.
            ListItemField listItemField = listItem.Values.FirstOrDefault(v => v.Field.Name == field.Name);
            if (listItemField == null)
                return;
            listItemField.ResetModification();
            // The row flag follows the item's overall state, so it stays set while any other field
            // is still modified.
            row.IsModified = listItem.IsModified;
        }

        #endregion

        #region Read state

        private void MakeRead(bool isRead, ListItemRow row)
        {
            MakeRead(isRead, new[] { row });
        }

        private void MakeRead(bool isRead, IEnumerable<ListItemRow> rows)
        {
            // Maps each row to its item through the row's Index, so _Items[r.Index] must be that
            // row's item.
            MakeRead(isRead, rows.Select(r => _Items[r.Index]).ToList());
        }

        /// <summary>
        /// Marks the cards of the items read or unread and shows the new state and count.
        /// </summary>
        private void MakeRead(bool isRead, IList<ListItem> listItems)
        {
            // Items already in the requested state are skipped. For each of the others, the card
            // is built from the related page, the unread tracker is updated, and the item and its
            // row (if that index exists) change. If nothing changed, the view, the count and the
            // listener are not touched.
            var changedIds = new List<ListItemIdentifier>();
            StartRowChangeTracking();
            foreach (ListItem listItem in listItems)
            {
                if (listItem.IsRead == isRead)
                    continue;
                Card.Card card = CardCreator.CreateCard(Page.RelatedPage, listItem);
                SessionManager.Instance.UnreadTrackingManager.SetToReadByCard(isRead, card, _ParentHierarchyItem, SetToReadExistingChangeType.None);
                listItem.IsRead = isRead;
                if (listItem.Index < _Rows.Count)
                    _Rows[listItem.Index].IsRead = isRead;
                changedIds.Add(listItem.Identifier);
            }
            if (changedIds.Count == 0)
                return;

            _View.ShowRowChanges(ListItemRowAction.ChangeIsReadState, _RowChanges);
            // The count is recomputed over all items, not adjusted by the number that changed.
            UpdateUnreadCount(SessionManager.Instance.UnreadTrackingManager.CalculateUnreadCount(Page, _Items));
            _ActionListener.OnIsReadStateChanged(TagName, changedIds, isRead);
        }

        private void UpdateUnreadCount(int? unreadCount)
        {
            // The count is stored before UpdateTitle runs, which keeps the title in step with it.
            _UnreadCount = unreadCount;
            UpdateTitle();
        }

        #endregion

        #region Opening

        private CardOpenByListItemParam CreateListItemOpenParam(ListItem listItem)
        {
            // Built from the page index, the related page, this page and the card hierarchy item
            // under this list's parent. The barcode argument is null, unlike the parameter Refresh
            // builds for a barcode result.
            return new CardOpenByListItemParam(PageIndex, Page.RelatedPage, Page, _ParentHierarchyItem,
                PageActionBase.CreateCardHierarchyItem(Page, _ParentHierarchyItem), null);
        }

        #endregion

        #region Construction

        /// <summary>
        /// A list page of the pages frame.
        /// </summary>
        public ListController(IListView view, IProgressView progressView, ListPageInfo listPageInfo, Card.Card parentCard,
            ListFocusInfo focusInfo, IList<MNMenuItem> parentActionToolbarItems, IListActionListener actionListener,
            FocusManager focusManager)
            : base(view, listPageInfo.HasFavoriteMenu, listPageInfo.FavoriteId, listPageInfo.Page, listPageInfo.TagName,
                  listPageInfo.Index, actionListener, listPageInfo.HierarchyItem, listPageInfo.IsDefaultDrillDown,
                  listPageInfo.IsVisible, focusManager)
        {
            // View and listener are set first because InitView calls _View.Init and the later
            // steps use the listener.
            _View = view;
            _ActionListener = actionListener;
            _ProgressView = progressView;
            _ParentFieldCaption = listPageInfo.ParentFieldCaption;
            _IsMapMode = listPageInfo.IsMapMode;
            _Selectable = listPageInfo.IsLookup;
            _OnRelatedPage = listPageInfo.HierarchyItem != null;
            // InitView runs before Replace: it creates _QuickFilterSettings and passes the
            // handlers to _View.Init, so both exist when Replace loads the page.
            InitView();
            Replace(listPageInfo, parentCard, focusInfo, parentActionToolbarItems);
            // The filter dialog is needed only when no items were passed in, the page does not
            // refresh on open, and no default filter is saved for this page and favorite.
            _IsFilterDialogDisplayingNeeded = listPageInfo.ListItems == null && !Page.AutoRefreshOnOpen &&
                FilterHelper.GetDefaultFilter(Page.Name, GetFavoriteName()) == null;
        }

        /// <summary>
        /// The lookup list of a card field, in a modal dialog: choosing a row calls itemSelected.
        /// </summary>
        public ListController(IListView view, IProgressView progressView, LookupListResultItem lookupListResultItem,
            ParentInfo lookupParentInfo, Action itemSelected, ListFocusInfo focusInfo, FocusManager focusManager)
            : this(view, progressView, lookupListResultItem.LookupListResult.ListPageInfo, itemSelected, focusInfo, focusManager,
                  lookupListResultItem.LookupListResult.SelectionInfo)
        {
            // Set after the chained constructor, so LookupParentInfo is null and _OnRelatedPage is
            // false while InitView and Replace run.
            LookupParentInfo = lookupParentInfo;
            _OnRelatedPage = lookupListResultItem.LookupListResult.OnRelatedPage;
        }

        /// <summary>
        /// A lookup of given items (the rows a barcode found), in a modal dialog.
        /// </summary>
        public ListController(IListView view, ListPageInfo listPageInfo, Page page, IList<ListItem> listItems,
            ListFocusInfo focusInfo, FocusManager focusManager, LookupSelectionInfo lookupSelectionInfo, Action itemSelected)
            : this(view, view, listPageInfo, itemSelected, focusInfo, focusManager, lookupSelectionInfo)
        {
            // The view is passed twice and so also serves as the progress view. The flag is set
            // after the chained constructor, so it is still false during Replace.
            _IsBarcodeResultLookup = true;
        }

        /// <summary>
        /// The shared lookup constructor. It gives the base no listener and no favorite menu, so
        /// _ActionListener stays null and refreshes use the lookup's own starter.
        /// </summary>
        private ListController(IListView view, IProgressView progressView, ListPageInfo listPageInfo, Action itemSelected,
            ListFocusInfo focusInfo, FocusManager focusManager, LookupSelectionInfo lookupSelectionInfo)
            : base(view, FavoriteMenu.No, null, listPageInfo.Page, listPageInfo.TagName, listPageInfo.Index, null,
                  listPageInfo.HierarchyItem, false, true, focusManager)
        {
            _View = view;
            _ProgressView = progressView;
            _Selectable = true;
            _ItemSelectedByFocus = itemSelected;
            InitView();
            Replace(listPageInfo, null, focusInfo, null);
            // Assigned after Replace, so Replace works with the default info from the field
            // initializer. A null argument gives a fresh info.
            _LookupSelectionInfo = lookupSelectionInfo ?? new LookupSelectionInfo();
            // A stored selection is shown again only if it still points at a row; for example,
            // SelectedIndex 7 with 5 rows shows no selection.
            if (_LookupSelectionInfo.SelectedIndex.HasValue && _LookupSelectionInfo.SelectedIndex.Value < _Rows.Count)
                ShowSelection(_LookupSelectionInfo.SelectedIndex.Value);
        }

        private void InitView()
        {
            _HelpType = Help.HelpType.List;
            // Settings are created before the RFID values because InitRFIDUIValues reads them.
            _QuickFilterSettings = CreateDefaultQuickFilterSettings(Page);
            int rssiValue;
            _RFIDVisibilityMenuItems = InitRFIDUIValues(_QuickFilterSettings, out rssiValue);
            // A click from the view always reaches OnItemClicked with byFocus false, so such a
            // click can confirm a lookup choice.
            _View.Init(_ReadOnly, Page.Fields.Any(f => f.IsCacheableImage), _Selectable,
                index => OnItemClicked(index, false), OnItemClickedByCardId, OnItemLongClicked,
                OnQuickActionClicked, OnQuickEditBoolChanged, OnLoaded, Refresh, Page.IsRFIDPage,
                OnRSSIValueChanged, rssiValue, OnRFIDVisibilityClicked, _RFIDVisibilityMenuItems,
                (ListPageStyle)_PageStyle, Page.TextFormats.ListItemGridTexts);
        }

        /// <summary>
        /// Set for a lookup list opened from a card field.
        /// </summary>
        public ParentInfo LookupParentInfo { get; private set; }

        /// <summary>
        /// True for every list that selects rows instead of opening cards.
        /// </summary>
        public bool IsEditor { get { return _Selectable; } }

        #endregion

        #region Page parameters

        private void InitPageParameters()
        {
            // Only the first cacheable image field is used; CreateRow asks the downloader for its
            // path.
            _CacheableImageField = Page.Fields.FirstOrDefault(f => f.IsCacheableImage);
            _OrderKeys = OrderKeyManager.GetOrderKeys(Page);
            // Depends on _Selectable, so this must run after the constructor has set it.
            _IsUnreadStateTrackingEnabled = UnreadStateTrackingManager.IsUnreadStateTrackingEnabledForList(Page, _Selectable);
            InitBarcode();
        }

        private void InitOwnFilter()
        {
            OwnFilterHelper.GetOwnFieldAndValue(Page, out _OwnFilterField, out _OwnFilterValue);
        }

        private bool IsOwnFilterToolbarItemVisible()
        {
            // Hidden when no own field exists, on a lookup, or when a predefined criterion on that
            // field already fixes the value.
            return _OwnFilterField != null && !_Selectable && !_Filter.Predefined.Any(f => f.Field.Name == _OwnFilterField.Name);
        }

        private string GetOwnFilterImagePath()
        {
            // The icon shows whether an own criterion is currently configured, and ApplyOwnFilter
            // toggles exactly that.
            return IconFactory.Instance.GetAppImagePath(_Filter.IsOwnInConfigured ? AppImageType.salesperson_on : AppImageType.salesperson_off,
                IconViewType.Toolbar);
        }

        /// <summary>
        /// The barcode fields of the list; the field scanned into stays the same while it is still
        /// one of them.
        /// </summary>
        private void InitBarcode()
        {
            IList<IList<BarcodeFieldInfo>> barcodeableFields;
            Field fieldToBarcode;
            CollectBarcodeFields(Page, _Filter, _FieldToBarcode, out barcodeableFields, out fieldToBarcode);
            // Null is replaced with an empty list, so later Count checks and merges never meet
            // null.
            _BarcodeableFields = barcodeableFields ?? new List<IList<BarcodeFieldInfo>>();
            _FieldToBarcode = fieldToBarcode;
        }

        private List<FilterItem> FilterItems
        {
            // Recomputed on every read from the filter's current criteria.
            get { return FilterHelper.GetFilterItems(Page, _Filter.PredefinedCopies, _Filter.ConfiguredCopies, false); }
        }

        private bool IsMultiSelectModeEnabled()
        {
            // For example, a list in map mode or a lookup never offers multi-select, whatever its
            // quick actions or delete rights.
            return !_Selectable && !_IsMapMode && (Page.HasQuickActionField || (Page.RelatedPage != null && Page.RelatedPage.DeleteAllowed));
        }

        private void ShowHideFullScreenButton(bool visible)
        {
            // Titlebar changes follow the same tracking order as row changes: start, change the
            // descriptor, display.
            StartTitlebarChangeTracking();
            _TitlebarDescriptor.IsFullScreenButtonVisible = visible;
            DisplayTitlebarChanges();
        }

        protected void LoadLongerToolbarCaptionSetting()
        {
            LoadLongerToolbarCaptionSetting(Page, true);
        }

        protected override void SaveLongerToolbarCaptionSetting()
        {
            SaveLongerToolbarCaptionSetting(Page, true);
        }

        protected override PageStyle LoadPageStyle(string styleId)
        {
            return ThemeManager.Instance.GetListPageStyleById(styleId);
        }

        #endregion

        #region RFID

        /// <summary>
        /// The order of the RFID switches in the menu. The image and title switches map any status
        /// other than the first three to the failed variants.
        /// </summary>
        private static readonly RFIDItemStatus[] RFID_STATUSES =
            { RFIDItemStatus.Expected, RFIDItemStatus.Found, RFIDItemStatus.New, RFIDItemStatus.Failed };

        private static string GetRFIDVisibilityImagePath(RFIDItemStatus status, bool isOn)
        {
            AppImageType type;
            switch (status)
            {
                case RFIDItemStatus.Expected: type = isOn ? AppImageType.rfid_expected_on : AppImageType.rfid_expected_off; break;
                case RFIDItemStatus.Found: type = isOn ? AppImageType.rfid_found_on : AppImageType.rfid_found_off; break;
                case RFIDItemStatus.New: type = isOn ? AppImageType.rfid_new_on : AppImageType.rfid_new_off; break;
                default: type = isOn ? AppImageType.rfid_failed_on : AppImageType.rfid_failed_off; break;
            }
            return IconFactory.Instance.GetAppImagePath(type, IconViewType.Toolbar);
        }

        private static string GetRFIDStatusTitle(RFIDItemStatus status)
        {
            switch (status)
            {
                case RFIDItemStatus.Expected: return Resources.Strings.Strings.RFID_EXPECTED;
                case RFIDItemStatus.Found: return Resources.Strings.Strings.RFID_PROGRESS_FOUND;
                case RFIDItemStatus.New: return Resources.Strings.Strings.RFID_NEW;
                default: return Resources.Strings.Strings.RFID_FAILED;
            }
        }

        /// <summary>
        /// The visibility switches of an RFID list and its RSSI limit (0 when none is set).
        /// </summary>
        private List<RFIDVisibilityMenuItem> InitRFIDUIValues(ListQuickFilterSettings quickFilterSettings, out int rssiValue)
        {
            // Assigned before the early return so the out value is always set; with no stored
            // limit it is RSSI_FILTER_NONE.
            rssiValue = quickFilterSettings.RFIDRSSIFilterValue ?? RSSI_FILTER_NONE;
            // A page that is not an RFID page, or settings without a visibility map, give no
            // switches.
            if (!Page.IsRFIDPage || quickFilterSettings.RFIDVisibilityValues == null)
                return new List<RFIDVisibilityMenuItem>();

            return RFID_STATUSES.Select(status =>
            {
                bool isOn;
                // A status missing from the map counts as switched on.
                if (!quickFilterSettings.RFIDVisibilityValues.TryGetValue(status, out isOn))
                    isOn = true;
                return new RFIDVisibilityMenuItem(status, GetRFIDStatusTitle(status), isOn, GetRFIDVisibilityImagePath(status, isOn));
            }).ToList();
        }

        /// <summary>
        /// No RSSI limit: every read tag counts.
        /// </summary>
        private const int RSSI_FILTER_NONE = short.MinValue;

        public override void OnRFIDScanningStarted(Action started)
        {
            // Pages that are not RFID pages use the base behaviour; RFID pages start the scan
            // through the page action starter with the stored limit.
            if (!Page.IsRFIDPage)
            {
                base.OnRFIDScanningStarted(started);
                return;
            }
            GetPageActionStarter().StartRFIDScanning(PageIndex, _QuickFilterSettings.RFIDRSSIFilterValue ?? RSSI_FILTER_NONE, started);
        }

        public override void OnRFIDScanned(IList<RFIDReadItem> items)
        {
            // Pages that are not RFID pages ignore scanned data entirely, unlike start and finish,
            // which call the base there.
            if (Page.IsRFIDPage)
                GetPageActionStarter().ProcessScannedRFIDData(items);
        }

        public override void OnRFIDScanningFinished(RFIDReadItem closestItem)
        {
            if (!Page.IsRFIDPage)
            {
                base.OnRFIDScanningFinished(closestItem);
                return;
            }
            GetPageActionStarter().FinishRFIDScanning();
        }

        /// <summary>
        /// The result of a scanned chunk is shown; the scanning action may go on with the next one.
        /// </summary>
        public void OnRFIDDataProcessingFinished(bool isError)
        {
            GetPageActionStarter().RFIDScanningResultProcessed();
        }

        private void OnRFIDVisibilityClicked(RFIDItemStatus status)
        {
            // A status with no switch is ignored.
            RFIDVisibilityMenuItem item = _RFIDVisibilityMenuItems.FirstOrDefault(i => i.VisibiltyType == status);
            if (item == null)
                return;

            bool isOn = !item.IsOn;
            item.SetOn(isOn, GetRFIDVisibilityImagePath(status, isOn));
            // The switch items exist only when the visibility map was non-null at InitView, so the
            // map can be written here.
            _QuickFilterSettings.RFIDVisibilityValues[status] = isOn;
            // The view item is updated first, then the quick filters run again so the rows follow
            // the new switch.
            _View.SetRFIDVisibilityItem(item);
            ApplyQuickFilters();
        }

        private void OnRSSIValueChanged(int rssiValue)
        {
            _QuickFilterSettings.RFIDRSSIFilterValue = rssiValue;
            // Statuses are recalculated before the quick filters run, because row visibility
            // depends on the status.
            ApplyRSSIFilterValueOnListItems(Page, _Items, rssiValue);
            ApplyQuickFilters();
        }

        /// <summary>
        /// Recalculates which rows the quick filters let through and shows them again.
        /// </summary>
        private void ApplyQuickFilters()
        {
            // Before the first load there is nothing to filter. Otherwise the visible indexes are
            // renumbered and all rows are rebuilt.
            if (_Items == null)
                return;
            SetVisibleIndexesForListItems(Page, _Items, _QuickFilterSettings);
            UpdateList(_Items, _MapPoints, true);
        }

        #endregion

        #region Items

        private ListItemRow CreateRow(ListItem item, IList<QuickActionMenuItem> menu, string iconName, string secondIconName,
            QuickActionResult quickActionResult, ShowIconType showQuickAction, ListFocusInfo focusInfo)
        {
            ListItemStyle style = item.FieldControl != null ? item.FieldControl.ListItemStyle : null;
            ListPageStyle pageStyle = _PageStyle as ListPageStyle;

            bool quickEditBoolValue = false;
            // The quick-edit switch takes its state from the first boolean quick action. The value
            // counts as on when it equals NAV_TRUE ignoring case; a missing field or a missing
            // boolean action counts as off.
            QuickActionMenuItem boolItem = menu == null ? null : menu.FirstOrDefault(m => m.Field.IsBoolean);
            if (boolItem != null)
            {
                ListItemField value = item.GetFieldByName(boolItem.Field.Name);
                quickEditBoolValue = value != null && string.Equals(value.Value, BooleanFieldValue.NAV_TRUE, StringComparison.OrdinalIgnoreCase);
            }

            // An image path is looked up only when the page has a cacheable image field.
            string imagePath = _CacheableImageField == null ? null :
                SessionManager.Instance.CacheableFileDownloader.GetFilePath(Page, item, item.OfflineCardId, _CacheableImageField);

            // Focus and opened state come from the identifiers in focusInfo; a null focusInfo
            // gives neither.
            bool isFocused = focusInfo != null && focusInfo.RowFocusListItemId != null && focusInfo.RowFocusListItemId == item.Identifier;
            bool isOpen = focusInfo != null && focusInfo.OpenListItemFocusInfo != null &&
                focusInfo.OpenListItemFocusInfo.ListItemId == item.Identifier;

            RFIDListItem rfidItem = item as RFIDListItem;
            // A row that is not an RFID row gets Expected and RSSI 0 as filler. The read state is
            // passed as null when unread tracking is off.
            return new ListItemRow(item.Identifier, _RowChanges, item.FirstLine, item.SecondLine, item.GridTexts, imagePath,
                style, pageStyle == null ? null : pageStyle.ListItemGridStyle, isFocused, isOpen, item.IsModified,
                iconName, secondIconName, menu, quickActionResult, quickEditBoolValue, _Selectable, showQuickAction,
                _QuickActionControlType, rfidItem != null, rfidItem != null ? rfidItem.RFIDStatus : RFIDItemStatus.Expected,
                rfidItem != null ? rfidItem.RFIDRSSI : 0, _IsUnreadStateTrackingEnabled ? item.IsRead : null,
                IconFactory.Instance.GetAppImagePath(AppImageType.selected, IconViewType.PageContent),
                IconFactory.Instance.GetAppImagePath(AppImageType.selected, IconViewType.PageContent),
                IconFactory.Instance.GetAppImagePath(AppImageType.edit, IconViewType.PageContent),
                ThemeManager.Instance.GetExtraActionColor(), Page.TextFormats.ListItemGridTexts);
        }

        /// <summary>
        /// The quick actions of one row. Menu items are shared between rows with the same field,
        /// kind and value (factory), so a long list does not build one object per row.
        /// </summary>
        private Dictionary<Field, Dictionary<QuickActionType, Dictionary<string, QuickActionMenuItem>>> CollectQuickActionMenuItems(
            List<string> hiddenFieldNames,
            Dictionary<Field, Dictionary<QuickActionType, Dictionary<string, QuickActionMenuItem>>> factory,
            ListItem listItem, out List<QuickActionMenuItem> resultMenu, out string iconName, out string secondIconName)
        {
            // Created on the first call and returned, so the caller hands the same factory to the
            // next row.
            factory = factory ?? new Dictionary<Field, Dictionary<QuickActionType, Dictionary<string, QuickActionMenuItem>>>();
            resultMenu = new List<QuickActionMenuItem>();
            iconName = null;
            secondIconName = null;

            // A card is built from the item so that presence and type can be decided per field for
            // this row.
            Card.Card card = CardCreator.CreateCard(Page, listItem);
            ToolbarImageInfo firstImageInfo = null;
            foreach (Field field in Page.Fields)
            {
                ToolbarImageInfo imageInfo;
                bool showQuickActions;
                // Fields with no quick action, or flagged not to show one, are skipped.
                if (ListToolbarItemCollector.GetQuickActionItemInfo(card, field, hiddenFieldNames, listItem.FieldControl,
                        out imageInfo, out showQuickActions) == ListToolbarItemCollector.QuickActionItemPresenceState.NotPresent
                    || !showQuickActions)
                    continue;

                QuickActionType type = ListToolbarItemCollector.GetQuickActionType(card, field);
                ListItemField value = listItem.GetFieldByName(field.Name);
                // A missing field and a null value both give the empty key, so such rows share one
                // menu item.
                string valueKey = value == null ? string.Empty : value.Value ?? string.Empty;

                Dictionary<QuickActionType, Dictionary<string, QuickActionMenuItem>> byType;
                if (!factory.TryGetValue(field, out byType))
                    factory[field] = byType = new Dictionary<QuickActionType, Dictionary<string, QuickActionMenuItem>>();
                Dictionary<string, QuickActionMenuItem> byValue;
                if (!byType.TryGetValue(type, out byValue))
                    byType[type] = byValue = new Dictionary<string, QuickActionMenuItem>();
                QuickActionMenuItem menuItem;
                if (!byValue.TryGetValue(valueKey, out menuItem))
                    byValue[valueKey] = menuItem = new QuickActionMenuItem(ListToolbarItemCollector.CreateQuickActionId(field, type),
                        field.LocalizedName, ListToolbarItemCollector.GetQuickActionImagePath(imageInfo, true), field);

                resultMenu.Add(menuItem);
                if (firstImageInfo == null)
                    firstImageInfo = imageInfo;
            }

            // One action shows its own icon pair; several show the generic quick-action icons;
            // none leaves both null. For example, a row with two quick-action fields gets the
            // generic icons.
            if (resultMenu.Count == 1)
            {
                iconName = ListToolbarItemCollector.GetQuickActionImagePath(firstImageInfo, true);
                secondIconName = ListToolbarItemCollector.GetQuickActionImagePath(firstImageInfo, false);
            }
            else if (resultMenu.Count > 1)
            {
                iconName = IconFactory.Instance.GetAppImagePath(AppImageType.quick_action, IconViewType.ExtraAction);
                secondIconName = IconFactory.Instance.GetAppImagePath(AppImageType.quick_action, IconViewType.ExtraActionDisabled);
            }
            return factory;
        }

        /// <summary>
        /// A row of a lookup is chosen (a second choice of the same row, or a choice by the user,
        /// confirms it); a row of a page opens its card, or toggles its selection in multi-select
        /// mode.
        /// </summary>
        private void OnItemClicked(int index, bool byFocus)
        {
            // Clicks outside the loaded items are ignored.
            if (_Items == null || index < 0 || index >= _Items.Count)
                return;

            ListItem listItem = _Items[index];
            if (_Selectable)
            {
                // Read before ShowSelection overwrites SelectedIndex. The first click on row 2
                // only selects it; a second click on row 2 confirms. With Single paging the first
                // click confirms. A click by focus never confirms.
                bool confirmed = _LookupSelectionInfo.SelectedIndex == index;
                ShowSelection(index);
                if (!byFocus && (confirmed || MNPlatform.Inst.PlatformBehavior.PagingType == PagingType.Single))
                    ActionHelper.Call(_ItemSelectedByFocus);
                return;
            }

            if (_MultiSelectMode)
            {
                StartRowChangeTracking();
                _Rows[index].Selected = !_Rows[index].Selected;
                _View.ShowRowChanges(ListItemRowAction.SetSelected, _RowChanges);
                // The title and the toolbar are refreshed because the count and the offered
                // actions depend on which rows are selected.
                UpdateTitle();
                CollectAndDisplayToolbarItems();
                return;
            }

            // Read as: no related page, or (map mode and click by focus). Either stops the card
            // from opening.
            if (Page.RelatedPage == null || _IsMapMode && byFocus)
                return;

            // The row is marked read before its card opens.
            if (_IsUnreadStateTrackingEnabled)
                MakeRead(true, _Rows[index]);
            // The focus manager records the click before the card is opened.
            _FocusManager.HandleListItemClicked(PageIndex, listItem.Identifier);
            _ActionListener.CreatePageActionStarter().OpenListItem(listItem, CreateListItemOpenParam(listItem));
        }

        private void OnItemClickedByCardId(OfflineCardId cardId)
        {
            if (_Items == null)
                return;
            // The first item with that card id is taken; if none matches, nothing happens.
            ListItem listItem = _Items.FirstOrDefault(li => li.OfflineCardId == cardId);
            if (listItem != null)
                OnItemClicked(listItem.Index, false);
        }

        private void OnItemLongClicked(int index)
        {
            // A long click only enters multi-select; while already in it, the click does nothing.
            if (IsMultiSelectModeEnabled() && !_MultiSelectMode)
                ChangeMultiSelectMode(index);
        }

        #endregion

        #region Refresh

        private void Refresh(ListRefreshType type)
        {
            Refresh(type, false);
        }

        private void Refresh(ListRefreshType type, bool isFilterChanged)
        {
            // A plain refresh, marked as a filter change only when asked.
            Refresh(null, type, null, null, false, null, isFilterChanged);
        }

        private void RefreshWithAction(ListRefreshType type, Action<IProgressView> actionBeforeRefresh, bool forceDownload)
        {
            Refresh(actionBeforeRefresh, type, null, null, forceDownload, null, false);
        }

        private void Refresh(Action<IProgressView> actionBeforeRefresh, ListRefreshType type, BeforeBarcodingInfo beforeBarcodingInfo,
            IList<string> selectedValues, bool forceDownload, BarcodeFromList barcodeFromList)
        {
            // This six-argument form, which the barcode scan uses, always marks the filter as
            // changed.
            Refresh(actionBeforeRefresh, type, beforeBarcodingInfo, selectedValues, forceDownload, barcodeFromList, true);
        }

        /// <summary>
        /// Downloads the list again through a page action; a lookup list runs the action on itself.
        /// A barcode refresh that finds one row opens it (barcodeFromList).
        /// </summary>
        private void Refresh(Action<IProgressView> actionBeforeRefresh, ListRefreshType type, BeforeBarcodingInfo beforeBarcodingInfo,
            IList<string> selectedValues, bool forceDownload, BarcodeFromList barcodeFromList, bool isFilterChanged)
        {
            LookupSelectionInfo lookupSelectionInfo = null;
            // A lookup passes its own selection info, with the selected values written into it in
            // place; a page list passes null.
            if (_Selectable)
            {
                lookupSelectionInfo = _LookupSelectionInfo;
                lookupSelectionInfo.SelectedValues = selectedValues;
            }

            // An open parameter exists only for a barcode refresh on a page with a related card
            // page; it carries the scan so a single hit can be opened.
            CardOpenByListItemParam cardOpenParam = barcodeFromList == null || Page.RelatedPage == null ? null :
                new CardOpenByListItemParam(PageIndex, Page.RelatedPage, Page, _ParentHierarchyItem,
                    PageActionBase.CreateCardHierarchyItem(Page, _ParentHierarchyItem), barcodeFromList);

            GetPageActionStarter().RefreshList(PageIndex, actionBeforeRefresh, forceDownload, lookupSelectionInfo,
                GetModalOwner(), new PageActionTypeInfoParamListRefresh(type, beforeBarcodingInfo, isFilterChanged), cardOpenParam);
        }

        private PageActionStarter GetPageActionStarter()
        {
            // A page list asks its listener for a starter on every call. A lookup builds one
            // starter over this controller alone, with this controller as the event receiver, and
            // caches it.
            if (_ActionListener != null)
                return _ActionListener.CreatePageActionStarter();
            if (_LookupPageActionStarter == null)
                _LookupPageActionStarter = new PageActionStarter(new List<PageControllerBase> { this }, this, _FocusManager, _ProgressView, null);
            return _LookupPageActionStarter;
        }

        void IPageActionProcessingEvents.OnPageActionProcessingStarted()
        {
        }

        /// <summary>
        /// The result of a page action of a lookup list (it runs on this controller alone).
        /// </summary>
        void IPageActionProcessingEvents.OnPageActionProcessed(PageActionProcessingResult res)
        {
            if (res.Ex != null)
            {
                // A cancelled online call is dropped silently, other errors are shown; in both
                // cases the list keeps its rows.
                if (!(res.Ex is OnlineCallCanceledException))
                    ErrorHelper.ShowError(res.Ex, null, GetModalOwner());
                return;
            }

            // The starter holds only this controller, so the last page info of the first group is
            // this lookup's list. Anything other than a list page info is ignored.
            ListPageInfo listPageInfo = res.AllPageInfos[0].Last() as ListPageInfo;
            if (listPageInfo == null)
                return;

            ListFocusInfo focusInfo = null;
            // Index 0 is this controller's position in the starter.
            if (res.UpdatedListFocuses != null)
                res.UpdatedListFocuses.TryGetValue(0, out focusInfo);
            _FocusManager.HandleListLookupRefresh(res.AllPageInfos, focusInfo);
            Update(listPageInfo, res.ActionTypeInfo.Parameter as PageActionTypeInfoParamListRefresh, focusInfo, null);
        }

        #endregion

        #region Toolbar

        private void CollectAndDisplayToolbarItems()
        {
            // After destruction, or without a view, the toolbar is left as it is.
            if (_IsDestroyed || _View == null)
                return;
            // Any open toolbar menu is closed before its items are replaced.
            CloseToolbarIfOpened();
            _ToolBarItems = CollectToolbarItems();
            _View.SetToolBarItems(_ToolBarItems);
            _View.SetToolbarVisibility(_ToolBarItems.Count > 0, _IsLongerToolbarCaptionDisplayedSetting);
            ApplyFilterIconState();
            ApplyOwnFilterIconState();
            // The barcode item's caption is set again to the current field after the items reach
            // the view.
            if (_FieldToBarcode != null)
                SetBarcodeButtonTextToCurrentField();
        }

        /// <summary>
        /// The actions of the card before the list changed (its toolbar was rebuilt).
        /// </summary>
        public void UpdateParentActionToolbarItems(IList<MNMenuItem> parentActionToolbarItems)
        {
            // Rebuilt from the parent's new items, and the whole toolbar is shown again.
            _ParentActionToolbarItem = ListToolbarItemCollector.CreateParentActionToolbarItem(parentActionToolbarItems);
            CollectAndDisplayToolbarItems();
        }

        private static MNMenuItem ToolbarItem(string id, string title, AppImageType image)
        {
            return new MNMenuItem(id, title, IconFactory.Instance.GetAppImagePath(image, IconViewType.Toolbar));
        }

        /// <summary>
        /// Multi-select mode shows the actions on the selected rows; otherwise the list's own
        /// items, the actions of the card the list belongs to and the view settings.
        /// </summary>
        private IList<MNMenuItem> CollectToolbarItems()
        {
            var items = new List<MNMenuItem>();
            if (_MultiSelectMode)
            {
                items.Add(ToolbarItem("MULTI_SELECT_CANCEL", Resources.Strings.Strings.MENU_CLEAR, AppImageType.close));
                items.Add(ToolbarItem("MULTI_SELECT_SELECT_ALL", Resources.Strings.Strings.MULTI_SELECT_SELECT_ALL, AppImageType.selected));
                // Delete and quick actions appear only while at least one row is selected.
                if (_Rows.Any(r => r.Selected))
                {
                    if (Page.RelatedPage != null && Page.RelatedPage.DeleteAllowed)
                        items.Add(ToolbarItem("MULTI_SELECT_DELETE", Resources.Strings.Strings.MENU_DELETE_CARD, AppImageType.delete));
                    // Quick actions of all selected rows are merged, boolean ones are dropped, and
                    // one item is kept per Id. For example, two selected rows offering the same
                    // action give one toolbar item.
                    var quickActions = _Rows.Where(r => r.Selected && r.QuickActionMenuItems != null)
                        .SelectMany(r => r.QuickActionMenuItems).Where(mi => !mi.Field.IsBoolean)
                        .GroupBy(mi => mi.Id).Select(g => g.First()).Cast<MNMenuItem>().ToList();
                    items.AddRange(quickActions);
                }
                return items;
            }

            // ADD needs a page list (not a lookup, not map mode) whose related page allows
            // inserts.
            if (!_Selectable && !_IsMapMode && Page.RelatedPage != null && Page.RelatedPage.InsertAllowed)
                items.Add(ToolbarItem("ADD", Resources.Strings.Strings.LIST_TOOLBAR_TITLE_ADD, AppImageType.add));
            if (!Page.HideListRefresh)
                items.Add(ToolbarItem("REFRESH", Resources.Strings.Strings.MENU_REFRESH, AppImageType.refresh));
            items.Add(new MNMenuItem("FILTER", Resources.Strings.Strings.LIST_TOOLBAR_TITLE_FILTER, GetFilterImage()));
            if (IsOwnFilterToolbarItemVisible())
                items.Add(new MNMenuItem("OWN", Resources.Strings.Strings.LIST_TOOLBAR_TITLE_SALES_PERSON_CODE, GetOwnFilterImagePath()));
            // Offered only with a chosen field and an initialized, enabled barcode manager,
            // matching CollectBarcodeFields.
            if (_FieldToBarcode != null && BarcodeManager.IsInitialized && BarcodeManager.IsEnabled)
                items.Add(new MNMenuItem("BARCODE", _FieldToBarcode.LocalizedName,
                    IconFactory.Instance.GetAppImagePath(AppImageType.barcode, IconViewType.Toolbar)));
            if (!_Selectable && _OrderKeys != null && _OrderKeys.Count > 0)
                items.Add(ToolbarItem("SORTING", Resources.Strings.Strings.LIST_TOOLBAR_TITLE_SORTING, AppImageType.sort));
            if (IsMultiSelectModeEnabled())
                items.Add(ToolbarItem("MULTI_SELECT", Resources.Strings.Strings.MULTI_SELECT_ON_OFF, AppImageType.multiselect));
            if (!_Selectable && MNPlatform.Inst.PlatformBehavior.IsMapViewSupported && Page.HasAddressMobileType)
                items.Add(ToolbarItem("MAP", Resources.Strings.Strings.LIST_TOOLBAR_TITLE_MAP, AppImageType.ea_map));
            if (_IsUnreadStateTrackingEnabled)
                items.Add(ToolbarItem("UNREAD_FILTER", Resources.Strings.Strings.LIST_TOOLBAR_TITLE_UNREAD,
                    _QuickFilterSettings.IsUnreadFilterOn ? AppImageType.unread_filter_on : AppImageType.unread_filter_off));
            if (_ParentActionToolbarItem != null)
                items.Add(_ParentActionToolbarItem);
            // View settings sit in the toolbar unless they are shown on the top menu.
            if (!ListToolbarItemCollector.IsViewSettingsOnTopMenu)
            {
                MNMenuItem viewSettings = GetViewSettingsMenuItems();
                if (viewSettings != null)
                    items.Add(viewSettings);
            }
            return items;
        }

        protected override MNMenuItem GetViewSettingsMenuItems()
        {
            return ListToolbarItemCollector.CollectViewSettingsMenu(Page, LongerToolbarCaptionDisplayed);
        }

        protected override bool HandleViewSettingMenuItemClick(string id)
        {
            // Returns true when it handled the id, so OnToolBarClicked stops there.
            if (id == ListToolbarItemCollector.MENU_ID_SHOW_HIDE_FILTERS)
            {
                ShowHiddenFilterDialog();
                return true;
            }
            if (id == ListToolbarItemCollector.MENU_ID_FLOW_FILTER)
            {
                OnFlowFilterClicked();
                return true;
            }
            if (id == ToolbarItemCollectorBase.TOOLBAR_BUTTON_ID_LONGER_TOOLBAR_CAPTION)
            {
                HandleLongerToolbarCaptionSettingChange(_ToolBarItems);
                return true;
            }
            return false;
        }

        public override void OnToolBarClicked(string id, MNRect rect, bool? yesAnswered)
        {
            try
            {
                // Ids are tried in order: view settings, filter menu, quick actions, fixed ids,
                // and finally the parent action.
                if (HandleViewSettingMenuItemClick(id))
                    return;

                if (id == MENU_ID_FILTER_EDIT || id == MENU_ID_FILTER_SAVED_LIST || id.StartsWith(MENU_ID_FILTER_ITEM_PREFIX))
                {
                    OnFilterMenuClicked(id);
                    return;
                }

                QuickActionType quickActionType;
                // A non-null result means the id encodes a quick action.
                if (ListToolbarItemCollector.ParseQuickActionId(id, out quickActionType) != null)
                {
                    ExecuteQuickActionByToolbar(id, FindToolbarItem(_ToolBarItems, id));
                    return;
                }

                switch (id)
                {
                    case "ADD":
                        _ActionListener.CreatePageActionStarter().Create(PageIndex, Page.RelatedPage);
                        break;
                    case "REFRESH":
                        Refresh();
                        break;
                    case "FILTER":
                        OnFilterClicked(rect);
                        break;
                    case "OWN":
                        ApplyOwnFilter();
                        break;
                    case "BARCODE":
                        OnBarcodeClicked(rect);
                        break;
                    case "SORTING":
                        OnSortClicked();
                        break;
                    case "MULTI_SELECT":
                    case "MULTI_SELECT_CANCEL":
                        // Both ids toggle multi-select mode.
                        ChangeMultiSelectModeWithRowsCheck();
                        break;
                    case "MULTI_SELECT_SELECT_ALL":
                        SelectOrDeselectAll();
                        break;
                    case "MULTI_SELECT_DELETE":
                        DeleteSelected();
                        break;
                    case "MAP":
                        if (CanChangeMapView)
                            ChangeMapView();
                        break;
                    case "UNREAD_FILTER":
                        // The setting is saved, the quick filters run again, and the toolbar is
                        // rebuilt so the icon shows the new state.
                        _QuickFilterSettings.IsUnreadFilterOn = !_QuickFilterSettings.IsUnreadFilterOn;
                        SaveLastUsedFilterOptions();
                        ApplyQuickFilters();
                        CollectAndDisplayToolbarItems();
                        break;
                    default:
                        // An unknown id is forwarded to the listener only when it is found inside
                        // the parent action item; otherwise it is ignored.
                        MNMenuItem parentAction = _ParentActionToolbarItem == null ? null :
                            FindToolbarItem(new List<MNMenuItem> { _ParentActionToolbarItem }, id);
                        if (parentAction != null)
                            _ActionListener.OnExecuteParentAction(TagName, id, rect, null);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure in a toolbar action is logged and shown, not passed on to the view.
                Trace.LogError(ex);
                ErrorHelper.ShowError(ex, null, GetModalOwner());
            }
        }

        /// <summary>
        /// The "own" switch: the list is filtered to the user's own records, or the filter is
        /// removed again.
        /// </summary>
        private void ApplyOwnFilter()
        {
            // Every own criterion on the own field is removed, and one is added back only if none
            // was configured, so each click toggles the filter. _OwnFilterField is non-null here
            // because the OWN item is offered only then.
            var configured = _Filter.ConfiguredCopies.Where(f => !(f.IsOwn && f.Field.Name == _OwnFilterField.Name)).ToList();
            if (!_Filter.IsOwnInConfigured)
                configured.Add(new ListFilterCriteria(_OwnFilterField, _OwnFilterValue, FilterSearchType.Equal, ListFilterType.ConfiguredSingle, true));
            ApplyFilters(configured, false);
        }

        #endregion

        #region Read state

        /// <summary>
        /// The row of the card gets the new read state.
        /// </summary>
        public void UpdateListItemIsReadState(bool isRead, Card.Card card, int? unreadCount)
        {
            if (_Items == null)
                return;
            // An identifier is built from the card's id and keys with index 0. Every item that
            // compares equal to it is updated.
            var id = new ListItemIdentifier(card.OfflineCardId, card.GetKeys(), 0);
            StartRowChangeTracking();
            foreach (ListItem listItem in _Items.Where(li => li.Identifier == id))
            {
                listItem.IsRead = isRead;
                if (listItem.Index < _Rows.Count)
                    _Rows[listItem.Index].IsRead = isRead;
            }
            _View.ShowRowChanges(ListItemRowAction.ChangeIsReadState, _RowChanges);
            // A count passed by the caller is used as it is; null means it is recomputed from the
            // items.
            UpdateUnreadCount(unreadCount ?? SessionManager.Instance.UnreadTrackingManager.CalculateUnreadCount(Page, _Items));
        }

        public void CalculateUnreadCountByListItems()
        {
            if (_Items == null)
                return;
            UpdateUnreadCount(SessionManager.Instance.UnreadTrackingManager.CalculateUnreadCount(Page, _Items));
        }

        #endregion

        #region Statics used by the page actions

        public static ListQuickFilterSettings CreateDefaultQuickFilterSettings(Page page)
        {
            return CreateDefaultQuickFilterSettings(page, null, null);
        }

        /// <summary>
        /// An RFID list shows every status and no RSSI limit; the unread filter starts off.
        /// </summary>
        public static ListQuickFilterSettings CreateDefaultQuickFilterSettings(Page page, ChangeLogHierarchyItem hierarchyItem, FavoriteId favoriteId)
        {
            Dictionary<RFIDItemStatus, bool> visibilities = null;
            if (page.IsRFIDPage)
            {
                visibilities = new Dictionary<RFIDItemStatus, bool>();
                // Every status of the enum starts switched on; a page that is not an RFID page
                // gets no map.
                foreach (RFIDItemStatus status in Enum.GetValues(typeof(RFIDItemStatus)))
                    visibilities[status] = true;
            }
            return new ListQuickFilterSettings(null, visibilities, null, false);
        }

        /// <summary>
        /// Numbers the rows the quick filters let through (VisibleIndex); the others get none.
        /// An RFID row shows when its status is switched on, and with the unread filter on only
        /// unread rows show.
        /// </summary>
        public static void SetVisibleIndexesForListItems(Page page, IList<ListItem> listItems, ListQuickFilterSettings settings)
        {
            if (listItems == null)
                return;

            // The counter grows only on visible items, so visible rows are numbered 0, 1, 2
            // without gaps. For example, with the unread filter on, items A (read), B (unread) and
            // C (unread) get null, 0 and 1.
            int visibleIndex = 0;
            foreach (ListItem listItem in listItems)
            {
                bool visible = true;
                var rfidData = listItem as IRFIDListItemFilterData;
                bool isOn;
                // An RFID item is hidden only when its status is in the map and switched off; a
                // status missing from the map stays visible.
                if (page.IsRFIDPage && rfidData != null && settings != null && settings.RFIDVisibilityValues != null &&
                    settings.RFIDVisibilityValues.TryGetValue(rfidData.RFIDStatus, out isOn) && !isOn)
                    visible = false;
                // IsRead != false also hides items whose read state is null.
                if (settings != null && settings.IsUnreadFilterOn && listItem.IsRead != false)
                    visible = false;

                listItem.Identifier.VisibleIndex = visible ? visibleIndex++ : (int?)null;
            }
        }

        /// <summary>
        /// On an RFID list a found tag read weaker than the RSSI limit counts as expected again,
        /// and an expected one read at least that strong as found.
        /// </summary>
        public static void ApplyRSSIFilterValueOnListItems(Page page, IList<ListItem> listItems, int? rssiFilterValue)
        {
            // Nothing changes unless the page is an RFID page, items exist and a limit is set.
            if (!page.IsRFIDPage || listItems == null || !rssiFilterValue.HasValue)
                return;

            foreach (RFIDListItem rfidListItem in listItems.OfType<RFIDListItem>())
            {
                bool changed;
                RFIDItemStatus status = PageActionRFID.CalculateStatusByRSSIFilterValue(rfidListItem.GetRFIDStatus(),
                    rfidListItem.GetRFIDRSSI(), rssiFilterValue.Value, out changed);
                // Only changed statuses are written back.
                if (changed)
                    rfidListItem.SetRFIDStatus(status);
            }
        }

        /// <summary>
        /// Sets the read state of each item from the unread tracking of its card.
        /// </summary>
        public static void UpdateListItemIsReadState(Page listPage, IList<ListItem> listItems)
        {
            // Without a related card page there is nothing to ask. Otherwise a card is built for
            // each item and the unread tracker decides its state.
            if (listPage.RelatedPage == null)
                return;
            foreach (ListItem listItem in listItems)
                listItem.IsRead = SessionManager.Instance.UnreadTrackingManager.IsRead(CardCreator.CreateCard(listPage.RelatedPage, listItem));
        }

        #endregion
    }
}
