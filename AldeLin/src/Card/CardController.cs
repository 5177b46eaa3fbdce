/*
 * Runs one card page: it turns the items of a Card into grouped view rows and reacts to clicks,
 * extra actions, keys, toolbar commands and barcode scans. Edits go through StartUpdateIfNeeded,
 * which refreshes the rows locally and then asks the page action starter for a server update.
 * Update merges the returned card back in and resends values edited in the meantime. Row changes
 * are batched in the shared _RowChanges and _GroupRowChanges dictionaries: StartRowChangeTracking
 * clears them, rows record changes into them, and DisplayRowChanges pushes them to the view.
 * Barcodes are handled one at a time through _UnderProcessBarcode, _BarcodeQueue and a cached
 * lookup result, and InterruptBarcodeProcessing resets all three. Quantity increases and decreases
 * are debounced by a shared timer before one combined update is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AldeLin.ViewModelController;
using AldeLin.ListAndCard;
using AldeLin.Model.Configuration;
using AldeLin.Style;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Model;
using AldeLin.Card.FieldValues;
using AldeLin.Utils.UI;
using AldeLin.Utils.Modal;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.WebService.Parser;
using AldeLin.Offline;
using AldeLin.Card.Contact;
using AldeLin.List;
using AldeLin.Favorite;
using AldeLin.Controls.CheckList;
using AldeLin.State;
using AldeLin.Barcode;
using AldeLin.Barcode.Exceptions;
using AldeLin.List.Filter;
using AldeLin.Shortcut;
using AldeLin.Pages;
using AldeLin.Map;
using AldeLin.Help;
using AldeLin.GPSTracking;
using AldeLin.Settings;

namespace AldeLin.Card
{
    /// <summary>
    /// Implements the edit listener so that the CardItemModifyHelper instances it creates with
    /// "this" can report their results back through OnCardItemEdited, OnCardItemReset,
    /// OnCardItemEditingCanceled and the related callbacks.
    /// </summary>
    public class CardController : ListAndCardControllerBase, CardItemModifyHelper.ICardItemEditedListener
    {
        /// <summary>
        /// Visible and Hidden follow the choice stored per page name in the navigation panel
        /// visibility manager. NotPossible is used when navigation is disabled for the page, and
        /// again after the card is added to favorites. GetState stores only whether the setting
        /// differs from NotPossible.
        /// </summary>
        public enum NavigationPanelSetting
        {
            Visible,
            Hidden,
            NotPossible
        }

        /// <summary>
        /// Ids that still work while the card is in its delayed creation phase, that is, before its
        /// key is filled. The check is an exact match, so prefixed ids such as MENU_ID_FUNCTION_3
        /// never pass, and a group passes only if every item in it is on this list.
        /// </summary>
        private static readonly string[] MENU_ITEM_ID_ENABLED_WITHOUT_KEY = { "MENU_ID_DELETE", "MENU_ID_REFRESH", 
            "MENU_ID_WORKFLOW_PREV","MENU_ID_WORKFLOW_NEXT", "MENU_LOGOUT", "MENU_SYNC", "SETTINGS", "MENU_ABOUT", "MENU_ABOUT_THIS_PAGE",
            "MENU_GO_OFFLINE", "MENU_GO_ONLINE", "MENU_HELP", "TOOLBAR_BUTTON_ID_LONGER_TOOLBAR_CAPTION"
        };

        /// <summary>
        /// Extra action keys that CollectRows attaches to rows and OnExtraActionClicked dispatches
        /// on. The other extra action keys, such as EXAC_ID_BARCODE or EXAC_ID_MAP, are written as
        /// literal strings at both places.
        /// </summary>
        private const string EXAC_ID_FLOW_FIELD_LIST = "EXAC_ID_FLOW_FIELD_LIST";
        private const string EXAC_ID_FLOW_FIELD_CARD = "EXAC_ID_FLOW_FIELD_CARD";
        private const string EXAC_ID_LOOKUP_CARD = "EXAC_ID_LOOKUP_CARD";

        /// <summary>
        /// Navigation panel button ids, shared by CreateNavigationPanelItems,
        /// OnNavigationPanelClicked and the navigation shortcuts in OnKeyUp, so all three must use
        /// the same constants.
        /// </summary>
        private const string NAV_PANEL_BUTTON_ID_FIRST = "NAV_PANEL_BUTTON_ID_FIRST";
        private const string NAV_PANEL_BUTTON_ID_PREV = "NAV_PANEL_BUTTON_ID_PREV";
        private const string NAV_PANEL_BUTTON_ID_NEXT = "NAV_PANEL_BUTTON_ID_NEXT";
        private const string NAV_PANEL_BUTTON_ID_LAST = "NAV_PANEL_BUTTON_ID_LAST";
        private const string NAV_PANEL_BUTTON_ID_ADD = "NAV_PANEL_BUTTON_ID_ADD";

        /// <summary>
        /// Set once in the constructor. Replace does not change it, so a reused controller keeps
        /// its Normal, Report or sync-repair behaviour across cards.
        /// </summary>
        public CardControllerType Type { get; private set; }
        /// <summary>
        /// Reports how the page was opened as a default drill-down. Pages not opened that way give
        /// None; Normal cards give Card, Report cards give Report, and the sync-repair types fall
        /// through to None.
        /// </summary>
        public override DefaultDrillDownOpenType DefaultDrillDownOpenType
        {
            get
            {
                if (!OpenedByDefaultDrillDown)
                {
                    return DefaultDrillDownOpenType.None;
                }
                switch (Type)
                {
                    case CardControllerType.Normal:
                        return DefaultDrillDownOpenType.Card;
                    case CardControllerType.Report:
                        return DefaultDrillDownOpenType.Report;
                }
                return DefaultDrillDownOpenType.None;
            }
        }

        /// <summary>
        /// LoadPageStyle is overridden below to fetch card page styles by id, which is the type
        /// this cast expects the base style field to hold.
        /// </summary>
        public CardPageStyle PageStyle
        {
            get { return (CardPageStyle)_PageStyle; }
        }

        ICardView _View;
        object _Frame;
        /// <summary>
        /// The card on display. Replace and Update swap it for a new instance and Destroy sets it
        /// to null, so callbacks that arrive later check _IsDestroyed before using it.
        /// </summary>
        Card _Card;
        string _Title;
        /// <summary>
        /// Set only for cards opened from a failed synchronization. The repair actions send it back
        /// to the repair listener, and GetState stores its id for the SyncFailed type.
        /// </summary>
        ChangeLogItem _FailedChangeLogItem;
        ISyncRepairActionListener _SyncRepairActionListener;
        IList<FilterCriteria> _PredefinedFilters;
        ICardActionListener _ActionListener;
        NavigationPanelSetting _NavigationPanelSetting;
        FieldsControl _FieldsControl;
        /// <summary>
        /// Created on first use and shared by every quantity field on the card, so one countdown
        /// covers all pending increases and decreases.
        /// </summary>
        ITimer _IncreaseDecreaseTimer;
        /// <summary>
        /// Only copied from the page info into the saved state; nothing else here reads it.
        /// </summary>
        bool _JustCreated;
        /// <summary>
        /// The blob item whose upload was started and may finish on another page.
        /// OnNavigatedToAgain uses it on the way back together with the GPS position below, then
        /// clears both.
        /// </summary>
        CardItem _SignatureItem;
        GPSTrackingPosition _GPSPostionForUpload;
        /// <summary>
        /// The toolbar currently shown. ResetToolbarItems rebuilds it, and FindToolbarItem,
        /// ExecuteToolbarItem and the shortcut handlers search it.
        /// </summary>
        IList<MNMenuItem> _ToolbarItems;
        /// <summary>
        /// Filled during each CollectRows with the fields that received a barcode action.
        /// BarcodeScannedFromList checks it, and it is passed on to the group container and to the
        /// page info.
        /// </summary>
        List<Field> _BarcodableFields = new List<Field>();
        /// <summary>
        /// Replaced as a whole by StorePresentedCardItems. Row.Index values point into this list,
        /// so it must not be changed while the current rows are in use.
        /// </summary>
        List<CardItem> _PresentedCardItems; // Excluding lookup list only fields, but including filter, toolbar and menu items
        /// <summary>
        /// Every visible cacheable image item, in order. The single image row in CollectRows shows
        /// one entry per item from this list.
        /// </summary>
        List<CardItem> _PresentedCacheableImageCardItems;
        /// <summary>
        /// Built together with _RowsByFieldName in ResetRowsAndToolbar. Both always describe the
        /// same rows, and GetRow returns null for a field that has no row.
        /// </summary>
        List<CardItemRow> _Rows;
        Dictionary<string, CardItemRow> _RowsByFieldName;
        /// <summary>
        /// Maps field names and group ids to group and row indices, which the focus, scrolling and
        /// barcode focus code need to address the view.
        /// </summary>
        CardItemGroupRowsContainer _GroupRowsContainer;
        /// <summary>
        /// Comes from the page info and keeps the expanded or collapsed state of each group across
        /// row rebuilds.
        /// </summary>
        CardItemGroupsDefinition _ItemGroupsDefinition;
        /// <summary>
        /// Set by the barcode edit paths before StartUpdateIfNeeded runs. StartUpdateThread passes
        /// it to the update and then clears it, so it covers a single update only.
        /// </summary>
        bool _EditedByBarcodeScan;
        /// <summary>
        /// Created on the first scan in OnBarcodeScanned and destroyed in Destroy.
        /// </summary>
        RelatedBarcodeHelper _RelatedBarcodeHelper;
        /// <summary>
        /// The rectangle of the barcode button when a camera scan started. It is reused when the
        /// camera result arrives, because that callback gets no rectangle.
        /// </summary>
        MNRect _BarcodeRect;
        /// <summary>
        /// Copied from the page info at construction. Unlike _NavigationPanelSetting, adding to
        /// favorites does not change it, so it still gates the navigation shortcuts.
        /// </summary>
        bool _NavigationEnabled;
        /// <summary>
        /// Fields changed by increase or decrease and waiting for the timer. While a field is
        /// listed, clicks on it are ignored, and any entry makes IsBackgroundOperationInProgress
        /// true.
        /// </summary>
        List<Field> _QuantityChangeInProgressFields;
        /// <summary>
        /// Index into the cacheable image list of the image shown. Replace resets it to 0,
        /// CollectRows adjusts it to an image that has a file, and it is saved in the state and
        /// page info.
        /// </summary>
        int _SelectedCacheableImageIndex;
        WorkflowWizardHelper _WorkflowWizardHelper;
        CardItemVisibilityHelper _CardItemVisibilityHelper;
        /// <summary>
        /// Every CardItemRow created in CollectRows gets this dictionary and records its own
        /// property changes in it. The same instance must therefore live for as long as those rows
        /// do.
        /// </summary>
        private Dictionary<int, List<CardItemRowPropertyChangeInfo>> _RowChanges; // key = CardItemRowIndex

        /* we use a dictionary instead of a simple List, because 
         * - we have to notify about the registered changes in a list -> we need an IEumerable
         * - there can be 3 types of changes: row focus, row action, group action -> union type
         * - we have to batch changes for the same group (because only the last action is meaningful to present)
         * - we have to reuse the same structure for each card if it uses PageStateManager -> clear structures after usage
         * */
        private Dictionary<string, List<CardItemGroupRowProperty>> _GroupRowChanges; // key = CardItemGroupId

        /// <summary>
        /// Set by the first OnLoaded call. Before that, ExecuteFCEdit only stores its field.
        /// </summary>
        private bool _IsLoaded;
        /// <summary>
        /// A field-control edit requested before the view finished loading. OnLoaded runs it and
        /// clears it.
        /// </summary>
        private Field _FCEditFieldByOpen;
        /// <summary>
        /// The barcode whose lookup or result is still pending. While it is set, new scans are
        /// queued, unless an increase window from a barcode is open.
        /// </summary>
        private ScannedBarcodeInfo _UnderProcessBarcode;
        /// <summary>
        /// Barcodes that arrived while another one was being processed, oldest first.
        /// </summary>
        private List<ScannedBarcodeInfo> _BarcodeQueue;
        /// <summary>
        /// The result of the last barcode lookup. It is reused when the same barcode is scanned
        /// again, so a fast rescan needs no new lookup.
        /// </summary>
        private CachedRelatedBarcodeResult _CachedRelatedBarcodeResult;

        /// <summary>
        /// True from a barcode-triggered increase until its timer fires. During that time a new
        /// scan of the same barcode is not blocked by _UnderProcessBarcode.
        /// </summary>
        private bool _IsBarcodeIncDecInProgress;
        /// <summary>
        /// The field a camera scan was started for. OnBarcodeScannedByCamera sends the result to
        /// it.
        /// </summary>
        private Field _CameraBarcodingField;

        /// <summary>
        /// Passed to the toolbar collector and changed by HandleIsReadStateChanged. The make
        /// read/unread action reads .Value, so a value must be present when that item is used.
        /// </summary>
        bool? _IsRead;

        /// <summary>
        /// A card page of the pages frame. A card opened with a failed synchronization gets the
        /// synchronization page as syncRepairActionListener, which repairs or reverts it.
        /// </summary>
        public CardController(ICardView view, object frame, IProgressView progressView, CardPageInfo cardPageInfo,
            CardFocusInfo focusInfo, ICardActionListener actionListener, FocusManager focusManager,
            ISyncRepairActionListener syncRepairActionListener)
            : base(view, cardPageInfo.HasFavoriteMenu, cardPageInfo.FavoriteId, cardPageInfo.Page, cardPageInfo.TagName,
                  cardPageInfo.Index, actionListener, cardPageInfo.HierarchyItem, cardPageInfo.IsDefaultDrillDown,
                  cardPageInfo.IsVisible, focusManager)
        {
            // The view, listeners and progress view are stored first, because Init, Replace and
            // the navigation setup below all call through them.
            _View = view;
            _Frame = frame;
            _ProgressView = progressView;
            _ActionListener = actionListener;
            _SyncRepairActionListener = syncRepairActionListener;
            Type = cardPageInfo.Type;
            // Report cards open report help; every other type opens card help.
            _HelpType = Type == CardControllerType.Report ? HelpType.Report : HelpType.Card;

            // These containers must exist before Replace runs, because CollectRows passes
            // _RowChanges into every row it builds and the barcode and quantity code add to the
            // lists.
            _RowChanges = new Dictionary<int, List<CardItemRowPropertyChangeInfo>>();
            _GroupRowChanges = new Dictionary<string, List<CardItemGroupRowProperty>>();
            _BarcodeQueue = new List<ScannedBarcodeInfo>();
            _QuantityChangeInProgressFields = new List<Field>();

            // With navigation allowed, the panel starts visible or hidden according to the choice
            // stored for this page name.
            _NavigationEnabled = cardPageInfo.IsNavigationEnabled;
            if (!_NavigationEnabled)
                _NavigationPanelSetting = NavigationPanelSetting.NotPossible;
            else
                _NavigationPanelSetting = SessionManager.Instance.NavPanelVisibilityManager.IsVisible(cardPageInfo.Page.Name)
                    ? NavigationPanelSetting.Visible : NavigationPanelSetting.Hidden;

            BarcodeFromList barcodeFromList = cardPageInfo.BarcodeFromList;
            // Registers the view callbacks. The loaded callback receives the barcode passed in
            // from the list, and OnLoaded applies it only on its first call.
            _View.Init(OnItemClicked, OnExtraActionClicked, OnIncreaseDecreaseClicked, OnPrevNextCacheableImageClicked,
                OnBooleanValueChanged, () => OnLoaded(barcodeFromList), OnGroupHeaderClicked, RefreshCard,
                IconFactory.Instance.GetAppImagePath(AppImageType.barcode_field, IconViewType.ExtraAction),
                IconFactory.Instance.GetAppImagePath(AppImageType.on_barcode_field, IconViewType.ExtraAction),
                ShortcutHelper.IsShortcutEnabled, PageStyle);
            // Navigation panel clicks are wired separately from Init, to OnNavigationPanelClicked.
            _View.SetNavigationToolBarClicked(OnNavigationPanelClicked);

            CalculateFullScreenButtonVisibility();
            // A null new view keeps the view that was just initialised, so Replace only binds the
            // card, builds the rows and the toolbar, and sets the title.
            Replace(cardPageInfo, focusInfo, null);

            // Runs after Replace, because CreateNavigationPanelItems reads
            // _Card.InsertWithListAllowed to decide on the add button.
            _View.SetNavigationBarItems(_NavigationPanelSetting == NavigationPanelSetting.Visible, CreateNavigationPanelItems());
            // The bar is hidden while the card is in delayed creation even when the user chose to
            // see it. ShowOrHideNavigationPanelDelayedCreation shows it again once the key exists.
            _View.ShowHideNavigationBar(_NavigationPanelSetting == NavigationPanelSetting.Visible && !_Card.IsInDelayedCreationPhase());
            HandleFullScreenButton();
        }

        /// <summary>
        /// Runs only once. A barcode passed from the list is applied first, and then any
        /// field-control edit requested before loading finished.
        /// </summary>
        void OnLoaded(BarcodeFromList barcodeFromList)
        {
            if (_IsLoaded)
            {
                return;
            }
            _IsLoaded = true;

            if (barcodeFromList != null)
            {
                BarcodeScannedFromList(barcodeFromList);
            }

            if (_FCEditFieldByOpen != null)
            {
                // Replayed here because ExecuteFCEdit now sees _IsLoaded as true and runs the edit
                // instead of storing it again.
                ExecuteFCEdit(_Card, _FCEditFieldByOpen);
                _FCEditFieldByOpen = null;
            }
        }

        /// <summary>
        /// Applies a focus change from the focus manager. The old barcode focus is removed before
        /// the new one is set, and row focus is handled only when shortcuts are on.
        /// </summary>
        public override void HandleFocusChange(FocusChangeInfo info)
        {
            base.HandleFocusChange(info);

            if (info.BarcodeFocusChangeInfoRemove != null)
            {
                // Removal never scrolls; only the newly focused barcode field may scroll into
                // view.
                ShowHideBarcodeFocus(info.BarcodeFocusChangeInfoRemove.FieldName, false, false, info.BarcodeFocusChangeInfoRemove.SetType);
            }
            if (info.BarcodeFocusChangeInfoSet != null)
            {
                // When a row focus also scrolls, the barcode scroll is suppressed so the view
                // scrolls only once.
                var scroll = info.BarcodeFocusChangeInfoSet.ScrollNeeded != null
                             && info.BarcodeFocusChangeInfoSet.ScrollNeeded.Value
                             && (!ShortcutHelper.IsShortcutEnabled || !IsScrollingByRowFocusNeeded(info)); //we want to have only one scroll, so we prefer row scoll
                ShowHideBarcodeFocus(info.BarcodeFocusChangeInfoSet.FieldName, true, scroll, info.BarcodeFocusChangeInfoSet.SetType);
            }
            // Row focus is drawn only with keyboard shortcuts enabled, the same condition
            // CollectRows uses when it marks a row as focused.
            if (ShortcutHelper.IsShortcutEnabled)
            {
                if (info.RowFocusChangeInfoRemove != null || info.RowFocusChangeInfoSet != null)
                {
                    ShowHideRowFocus(info);
                }
            }
        }

        /// <summary>
        /// Clears the old row or group focus, sets the new one, pushes one combined change set to
        /// the view and then scrolls to the new target.
        /// </summary>
        private void ShowHideRowFocus(FocusChangeInfo info)
        {
            // Empties the shared change sets, so the set pushed below holds only the IsFocused
            // changes made here.
            StartRowChangeTracking();

            bool rowChanged = false;
            bool groupChanged = false;

            if (info.RowFocusChangeInfoRemove != null)
            {
                if (info.RowFocusChangeInfoRemove.CardItemFieldName != null)
                {
                    CardItemRow row;
                    // A field with no row, for example a hidden one, is skipped and produces no
                    // change.
                    if (_RowsByFieldName.TryGetValue(info.RowFocusChangeInfoRemove.CardItemFieldName, out row))
                    {
                        row.IsFocused = false;
                        rowChanged = true;
                    }
                }
                else if (info.RowFocusChangeInfoRemove.CardGroupId != null)
                {
                    var group = _GroupRowsContainer.GetGroup(info.RowFocusChangeInfoRemove.CardGroupId);
                    group.IsFocused = false;
                    groupChanged = true;
                }
            }

            int? groupIndexToScroll = null;
            int? rowIndexToScroll = null;

            if (info.RowFocusChangeInfoSet != null)
            {
                if (info.RowFocusChangeInfoSet.CardItemFieldName != null)
                {
                    CardItemRow row;
                    if (_RowsByFieldName.TryGetValue(info.RowFocusChangeInfoSet.CardItemFieldName, out row))
                    {
                        row.IsFocused = true;
                        rowChanged = true;
                        // Row indices are needed so that the view can scroll to the newly focused
                        // row.
                        RowIndices rowIndices = _GroupRowsContainer.GetRowIndices(info.RowFocusChangeInfoSet.CardItemFieldName);
                        groupIndexToScroll = rowIndices.GroupIndex;
                        rowIndexToScroll = rowIndices.RowIndex;
                    }
                }
                else if (info.RowFocusChangeInfoSet.CardGroupId != null)
                {
                    // A focused group header gives only a group index, so the code below scrolls
                    // to the group rather than to a row.
                    groupIndexToScroll = _GroupRowsContainer.GetGroupIndex(info.RowFocusChangeInfoSet.CardGroupId);
                    _GroupRowsContainer.Groups[groupIndexToScroll.Value].IsFocused = true;
                    groupChanged = true;
                }
            }

            if (groupChanged || rowChanged)
            {
                // An action is passed only for the kind that changed; the other stays null. A move
                // from a row to a group header therefore sends both actions.
                DisplayGroupAndRowChanges(groupChanged ? CardItemGroupRowAction.ChangeRowFocus : default(CardItemGroupRowAction?),
                    rowChanged ? CardItemRowAction.ChangeRowFocus : default(CardItemRowAction?), false);

                // A focused row gives both indices and scrolls to the row. A focused group gives
                // only the group index and scrolls to the header.
                if (rowIndexToScroll != null)
                {
                    _View.ScrollToItem(groupIndexToScroll.Value, rowIndexToScroll.Value, info.RowFocusChangeInfoSet.CardItemFieldName);
                }
                else if (groupIndexToScroll != null)
                {
                    _View.ScrollToGroup(groupIndexToScroll.Value);
                }
            }
        }

        /// <summary>
        /// Mirrors the set branch of ShowHideRowFocus: it returns true when that method will
        /// scroll, meaning a field that has a row, or any group id. HandleFocusChange uses it to
        /// avoid scrolling twice.
        /// </summary>
        private bool IsScrollingByRowFocusNeeded(FocusChangeInfo info)
        {
            if (info.RowFocusChangeInfoSet == null)
            {
                return false;
            }

            if (info.RowFocusChangeInfoSet.CardItemFieldName != null)
            {
                return _RowsByFieldName.ContainsKey(info.RowFocusChangeInfoSet.CardItemFieldName);
            }

            if (info.RowFocusChangeInfoSet.CardGroupId != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the focused or plain barcode icon for the extra action button.
        /// </summary>
        string GetBarcodeImageId(bool focused)
        {
            return IconFactory.Instance.GetAppImagePath(
                (focused ? AppImageType.on_barcode_field : AppImageType.barcode_field), IconViewType.ExtraAction);
        }

        /// <summary>
        /// Builds one row per presented item, in list order, with its caption, value, extra
        /// actions, marks and colours. The single cacheable image row is filled with its images
        /// after the loop.
        /// </summary>
        List<CardItemRow> CollectRows(CardFocusInfo focusInfo)
        {
            List<CardItemRow> rows = new List<CardItemRow>();
            CardItemRow cacheableImageRow = null;
            int rowIndex = -1;
            string onBarcodeImageId = GetBarcodeImageId(true);
            string barcodeImageId = GetBarcodeImageId(false);
            // Icon paths are resolved once per rebuild and shared by all rows instead of being
            // looked up for each row.
            string increaseImageId = IconFactory.Instance.GetAppImagePath(AppImageType.increase, IconViewType.ExtraAction);
            string decreaseImageId = IconFactory.Instance.GetAppImagePath(AppImageType.decrease, IconViewType.ExtraAction);
            string filterEmptyImageId = IconFactory.Instance.GetAppImagePath(AppImageType.filter_empty, IconViewType.PageContent);
            string editImageId = IconFactory.Instance.GetAppImagePath(AppImageType.edit, IconViewType.PageContent);
            string naviButtonPrevImageId = IconFactory.Instance.GetAppImagePath(AppImageType.ch_img_prev, IconViewType.ExtraAction);
            string naviButtonNextImageId = IconFactory.Instance.GetAppImagePath(AppImageType.ch_img_next, IconViewType.ExtraAction);

            // Cleared because this rebuild adds again every field that gets a barcode button.
            _BarcodableFields.Clear();
            // Computed at most once per rebuild, on the first address or GPS row, and then shared
            // by the rest.
            bool? isAnyMobilePositionFillableField = null;
            bool? isGpsCoordinateFilled = null;

            for (int i = 0; i < _PresentedCardItems.Count; i++)
            {
                CardItem item = _PresentedCardItems[i];
                // The row index matches the position in _PresentedCardItems. The keyboard handler
                // uses row.Index to look the item up again.
                rowIndex++;

                CardItemRow row;
                // Row focus needs shortcuts on, page focus, and a focused field name equal to this
                // item's field.
                bool focused = ShortcutHelper.IsShortcutEnabled
                               && focusInfo.HasPageFocus
                               && focusInfo.RowFocusFieldName != null
                               && focusInfo.RowFocusFieldName == item.Field.Name;
                // With barcode focus and no field named, every barcodeable editable field shows as
                // focused; with a name, only that field does. The inner parentheses keep the
                // null-name case and the name match as two alternatives under HasBarcodeFocus.
                bool barcodeFocused = focusInfo.HasBarcodeFocus
                                      && (focusInfo.BarcodeFocusFieldName == null && _CardItemVisibilityHelper.IsCardItemBarcodeableAndEditable(item, BarcodeHelper.ItHasEditableRegexField(item, _Card, _CardItemVisibilityHelper))
                                      || focusInfo.BarcodeFocusFieldName == item.Field.Name);

                if (item.Field.IsCacheableImage)
                {
                    // The image row has no caption or value of its own. Its images are attached
                    // after the loop, so only a reference to it is kept here. If several cacheable
                    // items were presented, the last one seen would be kept.
                    row = new CardItemRow(rowIndex, _RowChanges, item.Field, item.IsLookup,
                        focused, this.PageStyle.NameFontStyle, this.PageStyle.ValueFontStyle, naviButtonPrevImageId, naviButtonNextImageId, increaseImageId, decreaseImageId);
                    cacheableImageRow = row;
                }
                else
                {
                    row = new CardItemRow(rowIndex, _RowChanges,
                        GetItemCaption(item),
                        item.GetVisibleValue(!item.Field.IsMultilineText, _Card.IsInDelayedCreationPhase() || item.Field.IsFilter),
                        item.GetTextEdit(),
                        item.Field,
                        _CardItemVisibilityHelper.IsCardItemRequiredForInsert(item),
                        item.IsLookup,
                        item.ValueModified.IsNull,
                        CollectImageOrPdfContextMenuItems(item),
                        focused,
                        this.PageStyle.NameFontStyle,
                        this.PageStyle.ValueFontStyle,
                        increaseImageId, decreaseImageId,
                        item.Field.IsFilter ? filterEmptyImageId : null,
                        editImageId, 
                        naviButtonPrevImageId, 
                        naviButtonNextImageId);

                    // -1 means no image is shown. Ordinary rows never show cacheable images.
                    row.CurrentCacheableImageIndex = -1;

                    // While a workflow runs, editability also depends on the current stage. The
                    // same value decides the name colour and the extra actions below.
                    bool isEditable = _CardItemVisibilityHelper.IsCardItemEditable(item, _WorkflowWizardHelper.IsInProgress);
                    bool makeNameMoreVisible = false;

                    // Cards reopened for sync repair get no extra actions at all. There a
                    // read-only row gets an emphasised name instead, through makeNameMoreVisible.
                    if (IsNotSyncReOpen)
                    {
                        // A flow field list, a flow field card and a lookup card exclude each
                        // other. The lookup card button appears only when the lookup holds a
                        // value, and its icon comes from the related page of the related page.
                        if (item.IsFlowFieldList)
                        {
                            row.AddExtraActionItem(EXAC_ID_FLOW_FIELD_LIST, GetRelatedPageImagePath(item.Relation.RelatedPage));
                        }
                        else if (item.IsFlowFieldCard)
                        {
                            row.AddExtraActionItem(EXAC_ID_FLOW_FIELD_CARD, GetRelatedPageImagePath(item.Relation.RelatedPage));
                        }
                        else if (item.IsLookupCard && item.ValueModified.HasValue)
                        {
                            row.AddExtraActionItem(EXAC_ID_LOOKUP_CARD, GetRelatedPageImagePath(item.Relation.RelatedPage.RelatedPage));
                        }

                        // A field that gets a barcode button is also recorded in
                        // _BarcodableFields, so the list always matches the buttons drawn.
                        if (_CardItemVisibilityHelper.IsCardItemBarcodeableAndEditable(item, BarcodeHelper.ItHasEditableRegexField(item, _Card, _CardItemVisibilityHelper)))
                        {
                            _BarcodableFields.Add(item.Field);
                            row.AddBarcodeExtraActionItem(barcodeFocused, onBarcodeImageId, barcodeImageId);
                        }

                        // Blob and signature buttons appear only when HasBlob reports a stored
                        // blob. Signature fields get a signature button; other blobs get an image
                        // or PDF button by field kind.
                        if (item.Field.IsBlob || item.Field.IsSignature)
                        {
                            if (CardToolbarItemCollector.HasBlob(_Card, item.Field, true))
                            {
                                if (item.Field.IsSignature)
                                {
                                    string imageId = CardToolbarItemCollector.GetSignatureImageId(true, IconViewType.ExtraAction);
                                    row.AddExtraActionItem("EXAC_ID_SIGNATURE", imageId);
                                }
                                else
                                {
                                    string blobImageId = CardToolbarItemCollector.GetBlobImageId(true, item.Field, IconViewType.ExtraAction);
                                    if (item.Field.IsImage)
                                    {
                                        row.AddExtraActionItem("EXAC_ID_IMAGE", blobImageId);
                                    }
                                    else if (item.Field.IsPDF || item.Field.IsCacheablePDF)
                                    {
                                        row.AddExtraActionItem("EXAC_ID_PDF", blobImageId);
                                    }
                                }
                            }
                        }

                        // Email, phone and hyperlink buttons need a value to act on. The phone
                        // button also needs dialing support on the platform.
                        if (item.Field.MobileType == MobileType.Email)
                        {
                            if (item.ValueModified.HasValue)
                            {
                                row.AddExtraActionItem("EXAC_ID_EMAIL", IconFactory.Instance.GetAppImagePath(AppImageType.ea_mail, IconViewType.ExtraAction));
                            }
                        }
                        else if (item.Field.MobileType == MobileType.PhoneNumber || item.Field.MobileType == MobileType.PhoneNumberMobile)
                        {
                            if (MNPlatform.Inst.PlatformBehavior.DialingEnabled && item.ValueModified.HasValue)
                            {
                                row.AddExtraActionItem("EXAC_ID_PHONE", IconFactory.Instance.GetAppImagePath(AppImageType.ea_call, IconViewType.ExtraAction));
                            }
                        }
                        else if (item.Field.MobileType == MobileType.Hyperlink)
                        {
                            if (item.ValueModified.HasValue)
                            {
                                row.AddExtraActionItem("EXAC_ID_HYPERLINK", IconFactory.Instance.GetAppImagePath(AppImageType.ea_hyperlink, IconViewType.ExtraAction));
                            }
                        }
                        else if (item.Field.IsPartOfAddress)
                        {
                            if (isAnyMobilePositionFillableField == null)
                            {
                                // The map action shows on every address part as soon as any one
                                // part has a value.
                                isAnyMobilePositionFillableField = _PresentedCardItems.Any(ci => ci.Field.IsPartOfAddress && ci.ValueModified.HasValue);
                            }
                            if (isAnyMobilePositionFillableField.Value)
                            {
                                row.AddExtraActionItem("EXAC_ID_MAP", IconFactory.Instance.GetAppImagePath(AppImageType.ea_map, IconViewType.ExtraAction));
                            }
                        }
                        else if (item.Field.IsPartOfGPSCoordinates)
                        {
                            // Both coordinates must be filled before the map button appears. The
                            // check runs once and its answer is shared by every coordinate row.
                            if (isGpsCoordinateFilled == null)
                            {
                                isGpsCoordinateFilled = IsAllPartOfGpsCoordinatesIsFilled();
                            }
                            if (isGpsCoordinateFilled.Value)
                            {
                                row.AddExtraActionItem("EXAC_ID_MAP", IconFactory.Instance.GetAppImagePath(AppImageType.ea_map, IconViewType.ExtraAction));
                            }
                        }
                    }
                    else if (!isEditable)
                    {
                        makeNameMoreVisible = true;
                    }

                    // Report pages never show a modified marker.
                    row.PostInit(item.IsUpdateInProgress, IsModifiedVisibleOnRow() ? item.IsModified : false, isEditable, makeNameMoreVisible, IsMandatoryToValidateItem(item),
                        item.HasValue(CardItemValueType.Original));

                    // Starts from the style's name colour. Each branch below may override it, and
                    // makeNameCaptionColorFromFC decides whether field control may override it
                    // again.
                    row.NameColor = PageStyle.NameFontStyle.TextColor;
                    bool makeNameCaptionColorFromFC = true;

                    // Editable fields that are required for insert get the mandatory colour. Field
                    // control may not override it.
                    if (isEditable && row.IsRequiredForInsert)
                    {
                        makeNameCaptionColorFromFC = false;
                        row.NameColor = new MNColor(MNColorType.CardMandatoryCaption);
                    }
                    else if (_WorkflowWizardHelper.IsInProgress && !isEditable
                             && item.Field.IsWorkflowToValidate && !_WorkflowWizardHelper.IsFieldReadOnly(item.Field))
                    {
                        row.NameColor = new MNColor(
                            _WorkflowWizardHelper.IsFieldValidated(item.Field) ? MNColorType.CardValidatedCaption : MNColorType.CardMandatoryCaption);
                    }
                    else if (!isEditable)
                    {

                        MNColorType colorType;

                        if (_WorkflowWizardHelper.IsInProgress && _WorkflowWizardHelper.IsFieldValidated(item.Field))
                        {
                            colorType = MNColorType.CardValidatedCaption;
                        }
                        else
                        {
                            makeNameCaptionColorFromFC = false;
                            colorType = MNColorType.CardDisabledCaption;
                        }
                        row.NameColor = new MNColor(colorType);
                    }
                    else if (item.Field.WorkflowValidationBehavior != ValidationBehavior.None
                             && _WorkflowWizardHelper.IsInProgress)
                    {
                        row.NameColor = new MNColor( 
                            _WorkflowWizardHelper.IsFieldValidated(item.Field) ? MNColorType.CardValidatedCaption : MNColorType.CardMandatoryCaption);
                    }

                    // The caption colour from field control overrides the others, but never the
                    // mandatory-for-insert or disabled colours.
                    if (!makeNameMoreVisible && makeNameCaptionColorFromFC)
                    {
                        string nameColor = _FieldsControl.GetValue(item.Field.Name, FCItemType.CaptionColor);
                        if (nameColor != null)
                        {
                            row.NameColor = MNColor.Parse(nameColor);
                        }
                    }

                    // A null value colour leaves the style's default value colour in effect.
                    string valueColor = _FieldsControl.GetValue(item.Field.Name, FCItemType.ValueColor);
                    row.ValueColor = valueColor == null ? null : MNColor.Parse(valueColor);

                }

                // Rows are added in the order of _PresentedCardItems, so row.Index and list
                // positions stay aligned.
                rows.Add(row);
            }

            // Picks the image to show. The stored selection wins if it has a file; otherwise the
            // first image with a file is used. Example: with paths [null, "a", "b"] and a
            // selection of 0, index 1 is shown and becomes the new selection.
            if (cacheableImageRow != null)
            {
                // Reset so that only an image with a file can be selected by the loop below.
                cacheableImageRow.CurrentCacheableImageIndex = -1;
                for (int i = 0; i < _PresentedCacheableImageCardItems.Count; i++)
                {
                    var item = _PresentedCacheableImageCardItems[i];
                    string imagePath = null;
                    if (CardToolbarItemCollector.HasBlob(_Card, item.Field, true))
                    {
                        imagePath = SessionManager.Instance.CacheableFileDownloader.GetFilePath(_Card, item.Field);
                    }
                    cacheableImageRow.AddCacheableImage(imagePath, item.Field.LocalizedName, item.Field.Name);
                    if (i == _SelectedCacheableImageIndex && !string.IsNullOrEmpty(imagePath))
                    {
                        cacheableImageRow.CurrentCacheableImageIndex = _SelectedCacheableImageIndex;
                    }

                    if (cacheableImageRow.CurrentCacheableImageIndex == -1 && !string.IsNullOrEmpty(imagePath))
                    {
                        cacheableImageRow.CurrentCacheableImageIndex = i;
                    }
                }

                // Keeps the stored selection equal to the image actually shown, so the state and
                // page info save the right index. It becomes -1 when no image has a file.
                if (cacheableImageRow.CurrentCacheableImageIndex != _SelectedCacheableImageIndex)
                {
                    _SelectedCacheableImageIndex = cacheableImageRow.CurrentCacheableImageIndex;
                }
            }

            return rows;
        }

        /// <summary>
        /// Stops early once both coordinates are found. Only filled values are read, so a missing
        /// part stays null.
        /// </summary>
        private bool? IsAllPartOfGpsCoordinatesIsFilled()
        {
            double? longitude = null;
            double? latitude = null;

            foreach (var presentedCardItem in _PresentedCardItems)
            {
                if (!presentedCardItem.ValueModified.HasValue)
                {
                    continue;
                }

                if (presentedCardItem.Field.IsAddressLatitude)
                {
                    latitude = DecimalFieldValue.RealValueToDouble(presentedCardItem.ValueModified.GetReal());
                    if (longitude != null)
                    {
                        break;
                    }
                }
                else if (presentedCardItem.Field.IsAddressLongitude)
                {
                    longitude = DecimalFieldValue.RealValueToDouble(presentedCardItem.ValueModified.GetReal());
                    if (latitude != null)
                    {
                        break;
                    }
                }
            }
            // A part not found or not filled stays null, and MapPointHelper decides whether the
            // pair counts as a filled location.
            return MapPointHelper.IsLocationFilled(longitude, latitude);
        }

        /// <summary>
        /// Calls the collector with the user's hidden list ignored, so the show/hide dialog can
        /// still offer the hidden fields for re-enabling. Cacheable image items are then dropped
        /// from the result.
        /// </summary>
        private IList<CardItem> CollectRowCardItemsForHiddenFieldsDialog()
        {
            List<CardItem> cardItems, cacheableImageCardItems;
            CollectPresentedCardItems(_Card, _FieldsControl, _WorkflowWizardHelper, this.Type, false, out cardItems, out cacheableImageCardItems);
            return cardItems.Where(i => !i.Field.IsCacheableImage).ToList();
        }

        /// <summary>
        /// Convenience overload that applies the user's hidden-field list.
        /// </summary>
        public static void CollectPresentedCardItems(Card card, FieldsControl fieldControl, WorkflowWizardHelper workflowWizardHelper, CardControllerType type,
            out List<CardItem> cardItems, out List<CardItem> cacheableImageCardItems)
        {
            CollectPresentedCardItems(card, fieldControl, workflowWizardHelper, type, true, out cardItems, out cacheableImageCardItems);
        }

        /// <summary>
        /// Only the first visible cacheable image field becomes a row. The rest go only to
        /// cacheableImageCardItems and are browsed from that single row. If the user has hidden the
        /// first one, every cacheable image is skipped.
        /// </summary>
        public static void CollectPresentedCardItems(Card card, FieldsControl fieldControl, WorkflowWizardHelper workflowWizardHelper, CardControllerType type,
            bool checkConfigurableVisibility,out List<CardItem> cardItems, out List<CardItem> cacheableImageCardItems)
        {
            cardItems = new List<CardItem>();
            cacheableImageCardItems = new List<CardItem>();

            // The user's hidden list for this page, loaded once and checked for every item.
            List<string> hiddenFieldNames = LoadHiddenFieldNames(card.Page);

            bool isFirstCacheable = true;
            bool isFirstCacheableHidden = false;

            for (int i = 0; i < card.Items.Count; i++)
            {
                CardItem item = card.Items[i];

                if (checkConfigurableVisibility)
                {
                    // Only the first cacheable image seen is checked against the hidden list. Once
                    // it is found hidden, the flag stays set for the rest of the loop.
                    if (item.Field.IsCacheableImage && isFirstCacheable)
                    {
                        if (hiddenFieldNames.Any(x => x == item.Field.Name))
                        {
                            isFirstCacheableHidden = true;
                        }
                    }
                }

                // Visibility from configuration, field control and type is checked first. The
                // workflow helper is passed only when the user's settings apply.
                if (CardItemVisibilityHelper.IsCardItemRowVisibleByConfig(card, item, fieldControl, checkConfigurableVisibility ? workflowWizardHelper : null, type))
                {
                    // The user's hidden list is ignored during delayed creation and for sync
                    // repair cards, so key fields stay reachable.
                    if (!checkConfigurableVisibility || !IsTypeNotSyncReOpen(type) || card.IsInDelayedCreationPhase() || !hiddenFieldNames.Any(x => x == item.Field.Name))
                    {
                        if (item.Field.IsCacheableImage)
                        {
                            if (isFirstCacheableHidden)
                            {
                                continue;
                            }
                            // Every visible cacheable image goes to the image list, but only the
                            // first one falls through to become a row item. The later ones
                            // continue here.
                            cacheableImageCardItems.Add(item);
                            if (isFirstCacheable)
                            {
                                isFirstCacheable = false;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // RFID lookups and RFID flow field lists are left out unless RFID is
                        // enabled for this login.
                        if ((!item.IsFlowFieldList && !item.IsLookup) || !item.IsRFID || SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled"))
                        {
                            cardItems.Add(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks the row up by the item's field name. The result is null when the field has no row.
        /// </summary>
        private CardItemRow GetRow(CardItem item)
        {
            return GetRow(item.Field.Name);
        }

        /// <summary>
        /// Returns null, rather than throwing, for a field without a row, for example a hidden
        /// field or one not shown in the current build.
        /// </summary>
        private CardItemRow GetRow(String fieldName)
        {
            CardItemRow rowItem;
            if (_RowsByFieldName.TryGetValue(fieldName, out rowItem))
            {
                return rowItem;
            }
            return null;
        }

        /// <summary>
        /// View callback for a row tap, with no stored dialog state to restore.
        /// </summary>
        private void OnItemClicked(CardItemRow row, MNRect rect)
        {
            OnItemClicked(row, rect, null);
        }

        /// <summary>
        /// Read-only rows ignore taps. For the image row, the item of the image currently shown is
        /// used; a null name means no image with a file is on display, so nothing happens.
        /// </summary>
        private void OnItemClicked(CardItemRow row, MNRect rect, ModalDialogState modalState)
        {
            if (row.IsReadOnly)
            {
                return;
            }

            CardItem item = GetItemToRow(row);
            CardItem cacheableItem = null;
            if (row.IsCacheableImage)
            {
                if (row.CurrentCacheableFieldName == null)
                {
                    return;
                }
                cacheableItem = _Card.GetCardItemByField(row.CurrentCacheableFieldName);
            }
            OnItemClicked(item, cacheableItem, rect, false, modalState);
        }

        /// <summary>
        /// Entry point for clicks that do not come from the row list, such as field-control edits,
        /// workflow follow-ups and shortcuts. It never passes a cacheable image.
        /// </summary>
        public void OnItemClicked(CardItem item, MNRect rect, bool noContextMenu)
        {
            OnItemClicked(item, null, rect, noContextMenu, null);
        }

        /// <summary>
        /// Decides what a tap on an item opens: an image viewer, a read-only text view, the blob
        /// menu, the lookup list, or the text editor. Errors are logged and shown, not thrown.
        /// </summary>
        private void OnItemClicked(CardItem item, CardItem currentCacheableItem, MNRect rect, bool noContextMenu, ModalDialogState modalState)
        {
            try
            {

                // Editing is blocked while the item is being sent, and while a quantity change for
                // it is still waiting to be sent.
                if (!StartItemEditing(item))
                {
                    return;
                }

                if (_QuantityChangeInProgressFields.Contains(item.Field))
                {
                    return;
                }

                // Taps on the image row download and view the image shown, using the item resolved
                // by the row overload.
                if (item.Field.IsCacheableImage)
                {
                    ExecuteBlobFunction(currentCacheableItem, FunctionExecuter.BlobFunctionMode.EXP, BlobActionOption.DownloadAndView, rect);
                    return;
                }
                else if (!_CardItemVisibilityHelper.IsCardItemEditable(item, 
                    _WorkflowWizardHelper.IsInProgress && !(item.Field.WorkflowValidationBehavior == ValidationBehavior.ScanToValidate)))
                {
                    if (item.Field.IsText)
                    {
                        new CardItemModifyHelper(this, _ProgressView, _Card.Page, null, ShortcutHelper.IsShortcutEnabled).Modify(_Card, item, true, GetItemCaption(item));
                    }
                    return;
                }

                // Blob fields end here whether or not a menu was shown, because the method returns
                // true for every blob field.
                if (ShowImageOrPdfMenu(item, rect, noContextMenu, false))
                {
                    return;
                }

                // Fields that the workflow only lets be filled by scanning show a warning instead
                // of an editor.
                if (_WorkflowWizardHelper.IsOnlyEditingWithScanEnabled(item.Field))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.WORKFLOW_SCANNING_ONLY_FIELD);
                    return;
                }

                // Lookup fields open the lookup list, restoring any saved dialog state. Every
                // other editable field opens the modify helper, which reports back through
                // OnCardItemEdited.
                if (item.IsForLookupEditing)
                {
                    EditLookupList(item, modalState as LookupListDialogState);
                }
                else
                {
                    new CardItemModifyHelper(this, _ProgressView, _Card.Page, null, ShortcutHelper.IsShortcutEnabled)
                            .Modify(_Card, item, false, true, GetItemCaption(item), IsMandatoryToValidateItem(item));
                }
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
                ErrorHelper.ShowError(exc);
            }
        }

        /// <summary>
        /// Closes the toolbar and moves focus to the clicked field before the busy check, so focus
        /// follows the tap even when editing is refused.
        /// </summary>
        private bool StartItemEditing(CardItem item)
        {
            CloseToolbarIfOpened();
            _FocusManager.HandleCardItemClicked(this.PageIndex, item.Field);
            
            if (item.IsUpdateInProgress)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Group header taps and the OK shortcut on a group both toggle the group.
        /// </summary>
        private void OnGroupHeaderClicked(CardItemGroupRow group)
        {
            ExpandOrCollapseGroup(group);
        }

        /// <summary>
        /// Tells the focus manager first, then toggles the definition and recomputes the flat
        /// grouping over the presented items. The view gets only the expand or collapse action,
        /// with no row change sets.
        /// </summary>
        private void ExpandOrCollapseGroup(CardItemGroupRow group)
        {
            _FocusManager.HandleCardGroupOpenedClosed(_PageIndex, group.Definition.Id);
            _ItemGroupsDefinition.ExpandOrCollapseGroup(group.Definition);
            _ItemGroupsDefinition.CalculateFlatGroupingInfo(_PresentedCardItems);
            _View.ShowRowChanges(group.Definition.IsExpanded ? CardItemGroupRowAction.Expanded : CardItemGroupRowAction.Collapsed, null, null, null);
        }

        /// <summary>
        /// Looks the item up in the current card by field name.
        /// </summary>
        public CardItem GetItemByFieldName(string fieldName)
        {
            return _Card.GetCardItemByField(fieldName);
        }

        /// <summary>
        /// Maps a view row back to its card item through the row's field name.
        /// </summary>
        public CardItem GetItemToRow(CardItemRow row)
        {
            return _Card.GetCardItemByField(row.Field.Name);
        }

        /// <summary>
        /// Flips the boolean value and sends it through the normal update path. It returns false
        /// when editing is refused, which tells the view the toggle was not applied.
        /// </summary>
        private bool OnBooleanValueChanged(CardItemRow row)
        {
            CardItem item = GetItemToRow(row);

            if (!StartItemEditing(item))
            {
                return false;
            }

            item.SetBool(!item.GetBool());
            StartUpdateIfNeeded(item, false, false);

            return true;
        }

        /// <summary>
        /// Dispatches an extra action button by its key. Flow field and lookup buttons open related
        /// pages; the others act on the field's value or on the card.
        /// </summary>
        private void OnExtraActionClicked(CardItemRow row, string key, MNRect rect)
        {
            CardItem item = GetItemToRow(row);

            if (key == "EXAC_ID_BARCODE")
            {
                // The focus manager decides whether this click starts a camera scan or only moves
                // the barcode focus.
                OnBarcodeClicked(item, rect);
            }
            else if (key == EXAC_ID_FLOW_FIELD_LIST)
            {
                ShowFlowFieldList(item);
            }
            else if (key == EXAC_ID_FLOW_FIELD_CARD)
            {
                _FocusManager.HandleCardExtraActionClicked(_PageIndex, item.Field);
                ShowFlowFieldCard(item);
            }
            else if (key == EXAC_ID_LOOKUP_CARD)
            {
                if (!item.ValueModified.HasValue)
                {
                    _FocusManager.HandleCardExtraActionClicked(this.PageIndex, item.Field);
                    return;
                }

                var filters = CardHierarchyBuilder.CollectRelatedFilters(_Card, item, CardItemValueType.Modified, item.ValueModified.GetReal(),
                    CardHierarchyBuilder.CollectAdditionalCodeValues(_Card, item.Relation, CardItemValueType.Modified));
                var primaryTagName = TagNameHelper.GetCardTagNameByFilters(item.Relation.RelatedPage.RelatedPage, filters);
                // When a visible default drill-down page exists for that tag, the focus manager
                // receives its tag name and no new lookup card is opened.
                string ddTagName = _ActionListener.GetNextVisibleDefaultDrillDownTagName(primaryTagName);
                _FocusManager.HandleCardLookupCardClicked(this.PageIndex, item.Field, ddTagName);

                if (!string.IsNullOrEmpty(ddTagName))
                {
                    return;
                }
                _ActionListener.CreatePageActionStarter().OpenLookupCard(_PageIndex, item);
            }
            else
            {
                // Every remaining key moves focus to the field before running.
                _FocusManager.HandleCardExtraActionClicked(_PageIndex, item.Field);

                if (key == "EXAC_ID_PDF" || key == "EXAC_ID_IMAGE" || key == "EXAC_ID_SIGNATURE")
                {
                    ExecuteBlobFunction(item, FunctionExecuter.BlobFunctionMode.EXP, BlobActionOption.DownloadAndView, rect);
                }
                else if (key == "EXAC_ID_EMAIL")
                {
                    if (!item.ValueModified.HasValue)
                    {
                        return;
                    }
                    MNPlatform.Inst.ExtraActionHelper.SendEmail(item.ValueModified.GetReal());
                }
                else if (key == "EXAC_ID_PHONE")
                {
                    if (!item.ValueModified.HasValue)
                    {
                        return;
                    }
                    MNPlatform.Inst.ExtraActionHelper.Dial(item.ValueModified.GetReal());
                }
                else if (key == "EXAC_ID_HYPERLINK")
                {
                    if (!item.ValueModified.HasValue)
                    {
                        return;
                    }
                    MNPlatform.Inst.ExtraActionHelper.ShowWebSite(item.ValueModified.GetReal());
                }
                else if (key == "EXAC_ID_MAP")
                {
                    // The map uses the whole card to find the address, not only the tapped field.
                    MNPlatform.Inst.ExtraActionHelper.ShowAddress(_Card, _Frame);
                }
            }
        }

        /// <summary>
        /// Ignored while the item is being sent. Otherwise the value is stepped with the default
        /// 1000 ms debounce window.
        /// </summary>
        private void OnIncreaseDecreaseClicked(CardItemRow row, bool increase)
        {
            CardItem item = GetItemToRow(row);
            if (item.IsUpdateInProgress)
            {
                return;
            }
            CloseToolbarIfOpened();

            _FocusManager.HandleCardExtraActionClicked(this.PageIndex, row.Field);
                 
            IncreaseDecrease(item, increase);
        }

        /// <summary>
        /// Moves the image row to the previous or next image that has a file. The new selection is
        /// saved before the view is updated.
        /// </summary>
        private void OnPrevNextCacheableImageClicked(CardItemRow row, bool next)
        {
            CardItem item = GetItemToRow(row);
            CloseToolbarIfOpened();

            _FocusManager.HandleCardExtraActionClicked(this.PageIndex, row.Field);
            var imageIndexes = Enumerable.Range(0, row.CacheableImages.Count)
                .Where(index => !String.IsNullOrEmpty(row.CacheableImages[index].ImagePath)).ToList();
            if (imageIndexes.Count < 1)
            {
                return;
            }
            // Cycles only through images that have a file. Example: with files at [0, 2, 3] and 3
            // shown, "next" wraps around to 0 and "previous" goes to 2.
            int imageOrderIndex = imageIndexes.IndexOf(row.CurrentCacheableImageIndex);
            if (!next)
            {
                imageOrderIndex--;
                if (imageOrderIndex < 0)
                {
                    imageOrderIndex = imageIndexes.Count-1;
                }
            }
            else
            {
                imageOrderIndex++;
                if (imageOrderIndex > imageIndexes.Count - 1)
                {
                    imageOrderIndex = 0;
                }
            }

            _SelectedCacheableImageIndex = imageIndexes[imageOrderIndex];
            // The view is updated only when the shown image actually changes. With a single image,
            // nothing is displayed again.
            if (row.CurrentCacheableImageIndex != imageIndexes[imageOrderIndex])
            {
                StartRowChangeTracking();
                row.CurrentCacheableImageIndex = imageIndexes[imageOrderIndex];
                DisplayRowChanges(CardItemRowAction.CacheableImageNavigation);
            }
        }

        /// <summary>
        /// Returns no items for non-blob fields. Signature fields get the signature menu, and other
        /// blobs the blob menu.
        /// </summary>
        private IList<MNMenuItem> CollectImageOrPdfContextMenuItems(CardItem cardItem)
        {
            if (!cardItem.Field.IsBlob)
            {
                return new List<MNMenuItem>();
            }

            if (cardItem.Field.IsSignature)
            {
                return new CardToolbarItemCollector(_Card, _FieldsControl, _WorkflowWizardHelper).GetSignatureToolbarItems(cardItem.Field, cardItem.Field.Index, false);
            }

            return new CardToolbarItemCollector(_Card, _FieldsControl, _WorkflowWizardHelper).GetBlobToolbarItems(cardItem.Field, cardItem.Field.Index, false);
        }

        /// <summary>
        /// Returns false only for non-blob fields; every blob field counts as handled. The toolbar
        /// path passes showFieldNameInMenu as true so the menu names the field.
        /// </summary>
        private bool ShowImageOrPdfMenu(CardItem cardItem, MNRect rect, bool noContextMenu, bool showFieldNameInMenu)
        {
            if (!cardItem.Field.IsBlob)
            {
                return false;
            }

            IList<MNMenuItem> toolbarItems = CollectImageOrPdfContextMenuItems(cardItem);
            // A blob with no menu items is treated as handled, so the click ends without opening
            // an editor.
            if (toolbarItems.Count == 0)
            {
                return true;
            }

            if (noContextMenu)
            {
                // We need this special handling for mobile2 since different browsers do not show the (modern) context menu dialog.
                // In the softphone version the commands were called:
                // the user first clicked on the image field, after that the first option of the context menu was called. The user needs to click now on preview and on upload again:
                // this is wrong user experience, because he clicked already on the upload button

                string preferedId;
                string secondPreferedId = null;
                if (cardItem.Field.IsSignature)
                {
                    preferedId = "MENU_ID_PREFIX_SIGNATURE_UPLOAD";
                }
                else
                {
                    preferedId = "MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA";
                    secondPreferedId = "MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY";
                }

                var menuItemToExecute = toolbarItems.FirstOrDefault(mi => mi.Id.Contains(preferedId));
                if (menuItemToExecute != null)
                {
                    OnToolBarClicked(menuItemToExecute.Id, rect);
                    return true;
                }

                if (secondPreferedId != null)
                {
                    menuItemToExecute = toolbarItems.FirstOrDefault(mi => mi.Id.Contains(secondPreferedId));
                    if (menuItemToExecute != null)
                    {
                        OnToolBarClicked(menuItemToExecute.Id, rect);
                        return true;
                    }
                }

                // With more than one item, the first one is run. A single item that matches
                // neither preferred id runs nothing, but still counts as handled.
                if (toolbarItems.Count > 1)
                {
                    OnToolBarClicked(toolbarItems[0].Id, rect);
                    return true;
                }

                return true;
            }

            // A menu that can be run directly executes without showing the context menu.
            MNMenuItem singleHandledItem = MNMenuItemGroup.GetDirectlyExecuteableMenuItem(toolbarItems);
            if (singleHandledItem != null)
            {
                OnToolBarClicked(singleHandledItem.Id, rect);
                return true;
            }

            ShowToolbarContextMenu(toolbarItems, rect, null, showFieldNameInMenu ? GetItemCaption(cardItem) : null, OnToolBarClicked);
            return true;
        }

        /// <summary>
        /// Builds the show/hide check list: body fields under their group headers first, then
        /// toolbar fields under the details title. An entry is checked when the field is not in the
        /// stored hidden list, and OK hands the final states to OnHiddenFieldsSet.
        /// </summary>
        private void ShowHiddenFieldDialog()
        {
            List<ICheckListItem> datasource = new List<ICheckListItem>();
            List<ICheckListItem> fieldItems = new List<ICheckListItem>();
            List<ICheckListItem> toolbarFieldItems = new List<ICheckListItem>();
            List<string> hiddenFieldNames = LoadHiddenFieldNames();

            // Toolbar items are collected without the user's hidden list, so hidden toolbar fields
            // still get an entry.
            IEnumerable<MNMenuItem> allToolbarItems = CollectToolbarItems(false)
                .Where(menuItem => MNMenuItemHelper.IsFieldMenuItem(menuItem));
            var presentedCardItems = CollectRowCardItemsForHiddenFieldsDialog();

            // fields 
            bool cacheableHeaderAdded = false;
            bool uncategorizedHeaderNeeded = false;
            // A group that has no visible header of its own gets an "uncategorized" header, but
            // only when it follows a titled group that already added items.
            foreach (CardItemGroupDefinition group in _ItemGroupsDefinition.Definitions)
            {
                bool isDefinitionHeaderNeeded = false;

                foreach (Field field in group.Fields)
                {
                    // Fields shown in the menu are listed only when some toolbar item belongs to
                    // them.
                    if (field.IsDisplayInMenu)
                    {
                        if (!allToolbarItems.Any(fti => MNMenuItemHelper.DoesBelongToField(fti, field)))
                        {
                            continue;
                        }
                    }
                    else if (!presentedCardItems.Any(i => i.Field.Name == field.Name))
                    {
                        // Card item not presented (see CollectRowCardItemsForHiddenFieldsDialog):
                        // - not visible by class, page type or FieldControl
                        // - flow field list or lookup
                        // - not in the current workflow stage
                        // - cacheable image field, where at least one item comes before this in the list
                        continue;
                    }

                    if (field.IsCacheableImage)
                    {
                        // All cacheable images share one entry, shown only in the toolbar group.
                        if (cacheableHeaderAdded || !group.IsToolbar) // this is an additional cacheable image item, we dont want to show it twice
                        {
                            continue;
                        }
                        cacheableHeaderAdded = true;
                    }

                    // Fields shown in the menu and fields of the toolbar group go to the toolbar
                    // section, not under a group header.
                    if (field.IsDisplayInMenu || group.IsToolbar)
                    {
                        toolbarFieldItems.Add(new CheckListItem()
                        {
                            Id = field.Name,
                            Text = GetItemCaption(field),
                            Checked = !hiddenFieldNames.Any(x => x == field.Name)
                        });
                    }
                    else
                    {
                        // Each group adds its header, or an "uncategorized" header, at most once,
                        // before its first listed field.
                        if (!isDefinitionHeaderNeeded)
                        {
                            if (group.IsVisible)
                            {
                                // Header entries carry Index -1 and no Id.
                                fieldItems.Add(new CheckListItem() { Text = group.Title + ":", Index = -1 });
                                uncategorizedHeaderNeeded = true;
                            }
                            else
                            {
                                if (fieldItems.Count > 0 && uncategorizedHeaderNeeded)
                                {
                                    fieldItems.Add(new CheckListItem() { Text = Strings.UNCATEGORIZED + ":", Index = -1 });
                                }
                                uncategorizedHeaderNeeded = false;
                            }
                            isDefinitionHeaderNeeded = true;
                        }
                        fieldItems.Add(new CheckListItem() { Id = field.Name, Text = GetItemCaption(field), Checked = !hiddenFieldNames.Any(x => x == field.Name) });
                    }
                }
            }

            // Body fields come first, and toolbar fields follow under their own heading only when
            // there are any.
            datasource.AddRange(fieldItems);

            if (toolbarFieldItems.Count > 0)
            {
                datasource.Add(new CheckListItem() { Text = Strings.HELP_DETAILS_MENU_TITLE, Index = -1 });
                datasource.AddRange(toolbarFieldItems);
            }

            ICheckListView checkListView = MNPlatform.Inst.ViewFactory.CreateCheckListView();
            var controller = new CheckListController(checkListView, true, datasource, false, true);
            // The OK button reads the final check states from the controller when it is pressed.
            var modalDialogButtonAction = new Action<MNRect>((rect) =>
            {
                OnHiddenFieldsSet(controller.AllItems);
            });

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.MENU_SHOWHIDE, controller,
                ModalDialogButtonListHelper.GetOKCancelButtons(modalDialogButtonAction));
        }

        private void ShowFlowFiltersDialog()
        {
            // The related page is offered as a second filter page only when it is a different
            // page.
            Page primaryPage = _Card.ListPage ?? SessionManager.Instance.Configuration.Pages.FirstOrDefault(p => p.RelatedPage != null && _Card.Page.Name == p.RelatedPage.Name);

            if (primaryPage != null && _Card.Page.Name == primaryPage.Name)
            {
                primaryPage = null;
            }

            ShowFlowFiltersDialog(null, primaryPage == null ? new[] { _Card.Page } : new[] { _Card.Page, primaryPage }, null);
        }

        /// <summary>
        /// Takes the page's flow filter items and replaces each caption with the field-control
        /// caption of its field.
        /// </summary>
        protected override List<FilterItem> GetFlowFilterItems(Page page)
        {
            List<FilterItem> items = FilterHelper.GetFlowFilterItems(page);
            foreach (FilterItem item in items)
            {
                item.Caption = GetItemCaption(item.Field);
            }
            return items;
        }

        /// <summary>
        /// Offline pages only show an info message. Online cards upload the changed filters inside
        /// the refresh, before the card is reloaded.
        /// </summary>
        protected override void OnFlowFiltersApplied(IList<FlowFilterItem> changedFlowFilterItems)
        {
            if (_Card.Page.IsOffline)
            {
                ShowInfoAfterFlowFiltersApplied();
            }
            else
            {
                RefreshCard(p => UploadFlowFilterItems(p, changedFlowFilterItems));
            }
        }

        private void RefreshCard()
        {
            RefreshCard(null);
        }

        /// <summary>
        /// Does nothing after destroy or during delayed creation. Otherwise the page action starter
        /// refreshes the page, running the optional action first.
        /// </summary>
        private void RefreshCard(Action<IProgressView> actionBeforeRefresh)
        {
            if (_IsDestroyed)
            {
                return;
            }
            if (_Card.IsInDelayedCreationPhase())
            {
                return;
            }
            _ActionListener.CreatePageActionStarter().RefreshCard(_PageIndex, actionBeforeRefresh);
        }

        /// <summary>
        /// Asks the page action starter to delete the card at this page index. Any confirmation
        /// happens in the toolbar handler before this call.
        /// </summary>
        private void Delete()
        {
            _ActionListener.CreatePageActionStarter().DeleteCard(_PageIndex);
        }

        /// <summary>
        /// Shows a toast after export; errors in it are logged and shown.
        /// </summary>
        private void OnExportCompleted()
        {
            OnImportExportCompleted(() => MNPlatform.Inst.ToastHelper.Show(Strings.FUNCTION_EXECUTED + Strings.MENU_EXPORT));
        }

        /// <summary>
        /// Sends every modified item in one update after import.
        /// </summary>
        private void OnImportCompleted()
        {
            OnImportExportCompleted(() => StartUpdateIfNeeded(_Card.Items.Where(i => i.IsModified).ToArray(), false, false));
        }

        /// <summary>
        /// Runs a completion action and shows any error instead of letting it escape the callback.
        /// </summary>
        private void OnImportExportCompleted(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
                ErrorHelper.ShowError(exc);
            }
        }

        /// <summary>
        /// Handles the four sync-repair ids: each notifies the repair listener and then closes the
        /// repair page. Any other id returns false so the toolbar handler goes on.
        /// </summary>
        private bool HandleSynchRepairAction(string key)
        {
            switch (key)
            {
                case "MENU_ID_OFFLINE_REPAIR_CANCEL":
                    _ActionListener.OnSyncRepairClose();
                    break;

                case "MENU_ID_OFFLINE_REPAIR_RESTART":
                    List<ChangeLogModifiedValue> newModifiedValues = new List<ChangeLogModifiedValue>();
                    // On restart, only values that still differ from the failed entry are sent
                    // again, each with its original values kept.
                    if (_FailedChangeLogItem.ModifiedValues != null)
                    {
                        foreach (ChangeLogModifiedValue modifiedValue in _FailedChangeLogItem.ModifiedValues)
                        {
                            CardItem cardItem = _Card.GetCardItemByField(modifiedValue.FieldName);
                            if (cardItem != null)
                            {
                                // A value is sent again when either its real value or its visible
                                // value differs from the failed entry. The same real value with a
                                // new visible text still counts.
                                if (!(modifiedValue.NewValue == cardItem.ValueModified.GetReal() &&
                                      modifiedValue.NewVisibleValue == cardItem.GetVisibleValue()))
                                {
                                    ChangeLogModifiedValue newModifiedValue = new ChangeLogModifiedValue();
                                    newModifiedValue.FieldName = modifiedValue.FieldName;
                                    newModifiedValue.FieldCaption = GetItemCaption(cardItem);
                                    newModifiedValue.OriginalValue = modifiedValue.OriginalValue;
                                    newModifiedValue.OriginalVisibleValue = modifiedValue.OriginalVisibleValue;
                                    newModifiedValue.NewValue = cardItem.ValueModified.GetReal();
                                    newModifiedValue.NewVisibleValue = cardItem.GetVisibleValue();
                                    newModifiedValues.Add(newModifiedValue);
                                }
                            }
                        }
                    }
                    // The card key is passed so the restarted change applies to this record.
                    _SyncRepairActionListener.OnRestart(_FailedChangeLogItem, newModifiedValues, _Card.Key);
                    _ActionListener.OnSyncRepairClose();
                    break;

                case "MENU_ID_OFFLINE_REPAIR_REVERT":
                    _SyncRepairActionListener.OnRevert(_FailedChangeLogItem);
                    _ActionListener.OnSyncRepairClose();
                    break;

                case "MENU_ID_OFFLINE_REPAIR_UPLOAD":
                    _SyncRepairActionListener.OnUpload();
                    _ActionListener.OnSyncRepairClose();
                    break;

                default:
                    return false;
            }
            return true;
        }

        private List<string> LoadHiddenFieldNames()
        {
            return LoadHiddenFieldNames(_Card.Page);
        }

        /// <summary>
        /// The hidden list is stored per page name, so every card of the same page shares it.
        /// </summary>
        public static List<string> LoadHiddenFieldNames(Page page)
        {
            return SessionManager.Instance.ShowHideFieldManager.GetHiddenCardFields(page.Name);
        }

        /// <summary>
        /// True while the card is being sent or while increase/decrease changes wait for their
        /// timer.
        /// </summary>
        public bool IsBackgroundOperationInProgress
        {
            get
            {
                return _Card.IsUpdateInProgress || _QuantityChangeInProgressFields.Count > 0;
            }
        }

        /// <summary>
        /// Shows the in-progress warning as a side effect whenever it returns false.
        /// </summary>
        public bool IsCloseable
        {
            get
            {
                if (IsBackgroundOperationInProgress)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.WARNING_UPDATE_IN_PROGRESS);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Exposes the key of the card currently shown.
        /// </summary>
        public string CardKey
        {
            get
            {
                return _Card.Key;
            }
        }

        /// <summary>
        /// Opens the flow field list, unless a visible default drill-down page for it already
        /// exists, in which case only the focus manager is told. Errors are shown, not thrown.
        /// </summary>
        private void ShowFlowFieldList(CardItem cardItem)
        {
            try
            {
                String primaryTagName = TagNameHelper.GetListTagNameByPageAndCardItem(cardItem.Relation.RelatedPage, _Card, cardItem);
                String ddTagName = _ActionListener.GetNextVisibleDefaultDrillDownTagName(primaryTagName);
                _FocusManager.HandleCardFlowFieldListClicked(PageIndex, ddTagName);

                if (!String.IsNullOrEmpty(ddTagName))
                {
                    return;
                }
                _ActionListener.CreatePageActionStarter().OpenFlowFieldList(_PageIndex, cardItem, FlowFieldListOpenType.WithScroll, true);
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
                ErrorHelper.ShowError(exc);
            }
        }

        /// <summary>
        /// Stores the Id of every entry left unchecked. Names that are in the stored list and
        /// hidden by field control are kept, then the page reloads with a toolbar reset.
        /// </summary>
        private void OnHiddenFieldsSet(IList<ICheckListItem> list)
        {
            List<string> fieldsToStore = new List<string>();
            foreach (CheckListItem item in list)
            {
                if (!item.Checked)
                {
                    fieldsToStore.Add(item.Id);
                }
            }

            // Names hidden by field control stay in the stored list even though the dialog never
            // showed them as checkboxes.
            var hiddenFieldNames = LoadHiddenFieldNames();
            foreach (string name in hiddenFieldNames)
            {
                if (!fieldsToStore.Contains(name) && _FieldsControl.Is(name, FCItemType.Hidden))
                {
                    fieldsToStore.Add(name);
                }
            }

            SessionManager.Instance.ShowHideFieldManager.UpdateHiddenCardFields(_Card.Page.Name, fieldsToStore);
            // Reloads with a toolbar reset, because menu fields may have been hidden or shown too.
            StartReload(true, false);
        }

        /// <summary>
        /// Opens the lookup list for the item, passing the stored dialog state, whether manual
        /// validation is mandatory (negated) and its field-control caption.
        /// </summary>
        private void EditLookupList(CardItem cardItem, LookupListDialogState modalState)
        {
            _ActionListener.CreatePageActionStarter().OpenLookupList(_PageIndex, cardItem, modalState, !IsMandatoryToValidateItem(cardItem), GetItemCaption(cardItem));
        }

        /// <summary>
        /// Opens the lookup list editor for a result item, with no card item attached to the
        /// helper.
        /// </summary>
        public void ShowLookupListEditor(LookupListResultItem lookupListResultItem)
        {
            new CardItemModifyHelper(this, _ProgressView, (CardItem)null, ShortcutHelper.IsShortcutEnabled).ShowLookupListEditor(_Card.Page, lookupListResultItem);
        }

        /// <summary>
        /// True only while a workflow runs and the field must be validated manually.
        /// </summary>
        private bool IsMandatoryToValidateItem(CardItem cardItem)
        {
            return _WorkflowWizardHelper.IsInProgress && cardItem.Field.IsWorkflowManualToValidate;
        }

        /// <summary>
        /// Result of an editor. Only the items marked as changed are kept, together with items
        /// edited earlier that are still modified, and they are sent unless the workflow takes
        /// over.
        /// </summary>
        public void OnCardItemEdited(IList<CardItem> cardItems, IList<bool> valueChangeds, ModalDialogButtonType? buttonType,
            bool isLookup, Object param)
        {
            // cardItems must hold at least one entry, because the trace reads index 0.
            Trace.LogInfo("[::] OnCardItemEdited: pageIndex = {0}, field = {1}, value = {2}, valueChanged = {3}",
                _PageIndex.ToString(), cardItems[0].Field.Name, cardItems[0].ValueModified.GetReal(), valueChangeds[0].ToString());

            // An editor can close after its card was closed. The user is told, and the result is
            // dropped.
            if (_IsDestroyed)
            {
                Trace.LogInfo("[::] OnCardItemEdited: card controller has been destroyed already");
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.UNDERLYING_CARD_IS_CLOSED);
                return;
            }

            List<CardItem> changedCardItems = new List<CardItem>();
            // valueChangeds is parallel to cardItems: the entry at index i tells whether item i
            // changed.
            for (int i = 0; i < cardItems.Count; i++)
            {
                if (valueChangeds[i])
                {
                    changedCardItems.Add(cardItems[i]);
                }
            }
            // Items modified in earlier edits that were not sent yet go along with this edit.
            foreach (var oldModifiedCardItem in _Card.Items.Where(it => it.IsModified))
            {
                if (!changedCardItems.Any(it => it.Field.Name == oldModifiedCardItem.Field.Name))
                {
                    changedCardItems.Add(oldModifiedCardItem);
                }
            }

            if (changedCardItems.Count > 0)
            {
                // During a workflow, validate-only fields reject manual edits and change-confirm
                // fields ask first. Only when neither applies is the update started here.
                if (!HandleEditedCardItemsForWorkflow(changedCardItems, buttonType))
                {
                    StartUpdateIfCardItemEdited(changedCardItems);
                }
            }
            else
            {
                // Nothing changed. The workflow may still count the unchanged entry as validated
                // and then open the next field.
                Field fieldToEdit = null;
                bool refreshForWorkflowNeeded = false;
                CardItem lastItemMarkedForWorkflow = cardItems.LastOrDefault(c => c.Field.IsWorkflowMandatory);
                foreach (CardItem cardItem in cardItems)
                {
                    // The out field is overwritten on each iteration, so the field that the last
                    // item's call names is the one opened afterwards.
                    if (_WorkflowWizardHelper.HandleSameValueEdited(cardItem.Field, out fieldToEdit, lastItemMarkedForWorkflow != null && lastItemMarkedForWorkflow == cardItem))
                    {
                        refreshForWorkflowNeeded = true;
                    }
                }
                if (refreshForWorkflowNeeded)
                {
                    RefreshUI();
                }
                ExecuteFieldToEdit(fieldToEdit);
            }
        }

        /// <summary>
        /// A manual edit clears the barcode flag before the update starts.
        /// </summary>
        private void StartUpdateIfCardItemEdited(IEnumerable<CardItem> cardItems)
        {
            _EditedByBarcodeScan = false;
            StartUpdateIfNeeded(cardItems, false, false);
        }

        /// <summary>
        /// Opens the next field the workflow wants edited: menu fields run their toolbar item, and
        /// others open as if tapped, without a context menu.
        /// </summary>
        private void ExecuteFieldToEdit(Field fieldToEdit)
        {
            if (fieldToEdit == null)
            {
                return;
            }
            CardItem fieldToEditItem = _Card.GetCardItemByField(fieldToEdit);
            if (fieldToEdit.IsDisplayInMenu)
            {
                ExecuteToolbarItem(fieldToEditItem);
            }
            else
            {
                OnItemClicked(fieldToEditItem, null, true);
            }
        }

        /// <summary>
        /// Result of an editor that changed several items at once. Each one is logged, and they are
        /// sent as a manual edit.
        /// </summary>
        public void OnCardItemsEdited(IList<CardItem> cardItems)
        {
            Trace.LogInfo("[::] OnCardItemsEdited: pageIndex = {0}", _PageIndex.ToString());
            foreach (var cardItem in cardItems)
            {
                Trace.LogInfo(" field = {0}, value = {1}", cardItem.Field.Name, cardItem.ValueModified.GetReal());
            }

            _EditedByBarcodeScan = false;
            StartUpdateIfNeeded(cardItems, false, false);
        }

        /// <summary>
        /// Writes the message box answer into the page's field-control field and runs it through
        /// OnCardItemEdited as a changed value, which sends it to the server.
        /// </summary>
        public void OnCardItemEditedByFCMessageBox(string msgBoxId, string buttonId)
        {
            Field fcField = _Card.Page.GetFieldByMobileType(MobileType.FieldControl);
            CardItem item = _Card.GetCardItemByField(fcField);
            item.SetTextReal(FieldsControlParser.GetMessageBoxResponse(msgBoxId, buttonId));
            OnCardItemEdited(new[] { item }, new[] { true }, null, false, null);
        }

        /// <summary>
        /// Passes a finished text edit to a modify helper for this item.
        /// </summary>
        public void OnCardItemEdited(CardItem cardItem, string editValue, ModalDialogButtonType? buttonType)
        {
            new CardItemModifyHelper(this, _ProgressView, cardItem, ShortcutHelper.IsShortcutEnabled).OnTextModified(_Card, editValue, buttonType);
        }

        /// <summary>
        /// Refreshes only the displayed values of rows whose items changed, without starting an
        /// update. Items without rows are skipped, and nothing is shown when none remain.
        /// </summary>
        public void OnCardItemVisibleValueChanged(IList<CardItem> cardItems)
        {
            List<KeyValuePair<CardItem, CardItemRow>> cardItemsWithRows = new List<KeyValuePair<CardItem, CardItemRow>>();
            foreach (CardItem cardItem in cardItems)
            {
                CardItemRow cardItemRow = GetRow(cardItem);
                if (cardItemRow != null)
                {
                    cardItemsWithRows.Add(new KeyValuePair<CardItem, CardItemRow>(cardItem, cardItemRow));
                }
            }

            if (cardItemsWithRows.Count == 0)
            {
                return;
            }

            StartRowChangeTracking(); 
            foreach (var cardItemWithRow in cardItemsWithRows)
            {
                CardItemRow cardItemRow = cardItemWithRow.Value;
                CardItem cardItem = cardItemWithRow.Key;
                cardItemRow.VisibleValue = cardItem.GetVisibleValue();
                cardItemRow.IsNotAvailable = cardItem.ValueModified.IsNull;
                cardItemRow.EditableValue = cardItem.GetTextEdit();
            }
            DisplayRowChanges(CardItemRowAction.ChangeValues);
        }

        /// <summary>
        /// Marks the next update as coming from a scan and sends the item.
        /// </summary>
        public void OnCardItemEditedByBarcodeScan(CardItem cardItem)
        {
            Trace.LogInfo("[::] OnCardItemEditedByBarcodeScan: pageIndex = {0}, field = {1}, value = {2}", 
                _PageIndex.ToString(), cardItem.Field.Name, cardItem.ValueModified.GetReal());
            _EditedByBarcodeScan = true;
            StartUpdateIfNeeded(cardItem, false, true);
        }

        /// <summary>
        /// Multi-field variant used by FinishCardItemTextSettingByBarcode, which sends all values
        /// changed by one scan together.
        /// </summary>
        public void OnCardItemEditedByBarcodeScan(IEnumerable<CardItem> cardItems)
        {
            Trace.LogInfo("[::] OnCardItemEditedByBarcodeScan: pageIndex = {0}", _PageIndex.ToString());
            foreach (var cardItem in cardItems)
            {
                Trace.LogInfo(" field = {0}, value = {1}", cardItem.Field.Name, cardItem.ValueModified.GetReal());
            }

            _EditedByBarcodeScan = true;
            StartUpdateIfNeeded(cardItems, false, true);
        }

        /// <summary>
        /// Passes a selected lookup value to a modify helper, which writes it into the card and
        /// reports back.
        /// </summary>
        public void OnCardItemEditedByLookup(CardItem cardItem, IList<string> realValues, string visibleValue)
        {
            new CardItemModifyHelper(this, _ProgressView, cardItem, ShortcutHelper.IsShortcutEnabled).HandleSelectedLookupValue(_Card.Page, _Card, realValues, visibleValue);
        }

        /// <summary>
        /// Tells the workflow the edit was cancelled, then resets the item's modification and sends
        /// any remaining changes.
        /// </summary>
        public void OnCardItemReset(CardItem cardItem, object param)
        {
            Trace.LogInfo("[::] OnCardItemReset: pageIndex = {0}, field = {1}, value = {2}",
                _PageIndex.ToString(), cardItem.Field.Name, cardItem.ValueModified.GetReal());

            OnCardItemEditingCanceled(cardItem);
            StartUpdateIfNeeded(cardItem, true, false);
        }

        /// <summary>
        /// Lets the workflow mark the field as no longer being edited; it is skipped once the
        /// controller is destroyed.
        /// </summary>
        public void OnCardItemEditingCanceled(CardItem cardItem)
        {
            if (_IsDestroyed)
            {
                Trace.LogInfo("[::] OnCardItemEditingCanceled: card controller is already destroyed");
                return;
            }

            _WorkflowWizardHelper.HandleEditingCanceled(cardItem.Field);
        }

        /// <summary>
        /// Single-item convenience overload.
        /// </summary>
        public void StartUpdateIfNeeded(CardItem item, bool reset, bool editedByBarcodeScan)
        {
            StartUpdateIfNeeded(new List<CardItem> { item }, reset, editedByBarcodeScan);
        }

        /// <summary>
        /// Order matters here. First any running barcode work is stopped, then the rows are
        /// refreshed locally, and only then is the server update started. Report cards only
        /// recalculate their relations, and card types other than Normal and Report stop after the
        /// local refresh.
        /// </summary>
        public void StartUpdateIfNeeded(IEnumerable<CardItem> items, bool reset, bool editedByBarcodeScan)
        {
            if (_IsDestroyed)
            {
                return;
            }
            // Any edit drops pending barcode work, so a later lookup result cannot overwrite the
            // new value.
            InterruptBarcodeProcessing();

            // Starts a fresh change set for the row updates below.
            StartRowChangeTracking();

            foreach (CardItem item in items)
            {
                // The item may come from another copy of the card, such as an editor result. Its
                // value is then copied into the matching item of this card.
                if (!_Card.Items.Contains(item))
                {
                    bool valueChanged;
                    _Card.GetCardItemByField(item.Field).SetTextReal(item.ValueModified.GetRealNullable(), item.GetVisibleValue(), out valueChanged);
                }
                // Reset applies to each item passed in, before its row is refreshed.
                if (reset)
                {
                    item.ResetModification();
                }

                CardItemRow itemRow = GetRow(item);
                if (itemRow != null)
                {
                    // Report pages never show the modified mark. A reset always clears it.
                    if (IsModifiedVisibleOnRow())
                    {
                        itemRow.IsModified = !reset && item.IsModified;
                    }
                    itemRow.VisibleValue = item.GetVisibleValue();
                    itemRow.EditableValue = item.GetTextEdit();
                    itemRow.IsNotAvailable = item.ValueModified.IsNull;
                }
            }

            // The rows show the new values before any server call, so the user sees the edit at
            // once.
            DisplayRowChanges(CardItemRowAction.StartUpdate);

            if (Type == CardControllerType.Report)
            {
                // Report cards send nothing to the server: their relations are recomputed locally
                // and the focus manager gets a fresh page info.
                _Card.UpdateRelations();
                _FocusManager.HandleReportCardChanged(GetPageInfo());
                return;
            }
            else if (Type != CardControllerType.Normal)
            {
                return;
            }

            // While any of these items is still being sent, no second update is started. The new
            // values are sent when Update sees them differ after the current round trip.
            foreach (CardItem item in items)
            {
                if (item.IsUpdateInProgress)
                {
                    return;
                }
            }

            if (_Card.IsUpdateInProgress)
            {
                return;
            }
            // Normal cards on report pages are not sent either.
            if (_Card.Page.IsReportPage)
            {
                return;
            }

            // When the card cannot be prepared for sending, the page is reloaded instead: in place
            // during a workflow, otherwise with a list item refresh.
            if (!_Card.PrepareCardForUpdating())
            {
                if (_WorkflowWizardHelper != null && _WorkflowWizardHelper.IsInProgress)
                {
                    _ActionListener.CreatePageActionStarter().RefreshCardWithoutDownload(PageIndex);
                }
                else
                {
                    StartReload(false, true);
                }
                return;
            }

            // Items are marked busy before the update is started. If it does not start at once,
            // every item on the card is cleared, not only the ones passed in.
            SetIsUpdateInProgress(items, true);
            bool updateStarted = StartUpdateThread();
            if (!updateStarted)
            {
                SetIsUpdateInProgress(_Card.Items, false);
            }
        }

        /// <summary>
        /// Sets the busy flag on every item passed in, but shows the progress marker only on rows
        /// of modified items. The view is updated only when at least one row changed.
        /// </summary>
        private void SetIsUpdateInProgress(IEnumerable<CardItem> items, bool updateInProgress)
        {
            StartRowChangeTracking();

            bool displayChanges = false;
            foreach (CardItem item in items)
            {
                item.IsUpdateInProgress = updateInProgress;
                if (item.IsModified)
                {
                    CardItemRow cardItemRow = GetRow(item);
                    if (cardItemRow != null)
                    {
                        cardItemRow.IsUpdateInProgress = updateInProgress;
                        displayChanges = true;
                    }
                }
            }
            if (displayChanges)
            {
                DisplayRowChanges(CardItemRowAction.SetIsUpdateInProgress);
            }
        }

        /// <summary>
        /// The barcode flag applies to this one update only and is reset right after being passed
        /// on.
        /// </summary>
        private bool StartUpdateThread()
        {
            bool startedImmediately = _ActionListener.CreatePageActionStarter().Update(_PageIndex, _EditedByBarcodeScan, null);
            _EditedByBarcodeScan = false;
            return startedImmediately;
        }

        /// <summary>
        /// Reloads the card without a toolbar reset or a list item refresh.
        /// </summary>
        public void StartReload()
        {
            StartReload(false, false);
        }

        /// <summary>
        /// The reload runs through the page action starter, which later calls Update with a reload
        /// type.
        /// </summary>
        private void StartReload(bool isToolbarResetNeeded, bool listItemRefreshNeeded)
        {
            _ActionListener.CreatePageActionStarter().ReloadCard(PageIndex, isToolbarResetNeeded, listItemRefreshNeeded);
        }

        /// <summary>
        /// Rebuilds rows and toolbar with the focus info the focus manager currently holds for this
        /// page.
        /// </summary>
        public void RefreshRowsAndToolbarItems()
        {
            ResetRowsAndToolbar(_FocusManager.GetCardFocusInfoA(_PageIndex), true);
        }

        /// <summary>
        /// Order matters: rows first, then the lookup by name, grouping, the group container and
        /// the view, then the toolbar. Barcode focus comes last because it needs both rows and
        /// groups.
        /// </summary>
        private void ResetRowsAndToolbar(CardFocusInfo focusInfo, bool isToolbarResetNeeded)
        {
            _Rows = CollectRows(focusInfo);
            _RowsByFieldName = CreateRowsByFieldName(_Rows);

            _ItemGroupsDefinition.CalculateFlatGroupingInfo(_RowsByFieldName);
            _GroupRowsContainer = _ItemGroupsDefinition.CollectRowGroups(_RowsByFieldName, _GroupRowChanges, focusInfo,
                ShortcutHelper.IsShortcutEnabled, BarcodeManager.IsFocusVisible, PageStyle, _FieldsControl, _BarcodableFields);
            
            // The view also gets whether the platform is iOS and whether a workflow runs.
            _View.SetRows(_GroupRowsContainer, MNPlatform.Inst.PlatformType == MNPlatformType.iOS, _WorkflowWizardHelper.IsInProgress);

            if (isToolbarResetNeeded)
            {
                ResetToolbarItems();
            }

            ShowBarcodeFocus(focusInfo);
        }

        /// <summary>
        /// If two rows have the same field name, the later one wins.
        /// </summary>
        static private Dictionary<string, CardItemRow> CreateRowsByFieldName(IList<CardItemRow> rows)
        {
            Dictionary<string, CardItemRow> rowsByFieldName = new Dictionary<string, CardItemRow>();

            foreach (CardItemRow row in rows)
            {
                rowsByFieldName[row.Field.Name] = row;
            }
            return rowsByFieldName;
        }

        /// <summary>
        /// Entry point for live scans: byOpen is false, so increase confirmations and validations
        /// apply.
        /// </summary>
        private List<BarcodedValue> SetCardItemTextByBarcode(CardItem cardItem, string barcode, IList<FieldAndValue> valuesWithField)
        {
            return SetCardItemTextByBarcode(cardItem, barcode, valuesWithField, false);
        }
        
        /// <summary>
        /// The first entry of valuesWithField belongs to the scanned field itself. Any further
        /// entries are values of related code fields returned by the lookup, so those are copied
        /// starting at index 1.
        /// </summary>
        private List<BarcodedValue> SetCardItemTextByBarcode(CardItem cardItem, string barcode, IList<FieldAndValue> valuesWithField, bool byOpen)
        {
            Trace.LogDebug("CardController::SetCardItemTextByBarcode: called");
            // Drops returned values for fields that are neither the scanned field nor one of its
            // relation's code or additional code fields. After this, index 0 must still be the
            // scanned field's entry.
            valuesWithField = RemoveNotRelatedValues(cardItem, valuesWithField);
            try
            {
                List<BarcodedValue> barcodedValues = new List<BarcodedValue>();
                // Regex fields split the barcode into values for one or more fields; other fields
                // take the formatted barcode as a single value.
                if (cardItem.Field.HasRegex)
                {
                    // When the regex relies on a barcode relation, the regex is applied to the
                    // looked-up value instead of the raw barcode.
                    string barcodeUsedForRegExRelation = RelatedBarcodeHelper.HasBarcodeRelationWithRegex(cardItem.Field) ? valuesWithField[0].Value : null;
                    foreach (var pair in BarcodeHelper.Split(Page, cardItem.Field, barcode, barcodeUsedForRegExRelation))
                    {
                        barcodedValues.Add(new BarcodedValue {Field = pair.Key, Value = FormatBarcodedValue(pair.Value, pair.Key) });
                    }
                }
                else
                {
                    barcodedValues.Add(new BarcodedValue { Field = cardItem.Field, Value = FormatBarcodedValue(barcode, cardItem.Field) });
                }

                for (int i = 1; i < valuesWithField.Count; i++)
                {
                    var fieldAndValue = valuesWithField[i];
                    barcodedValues.Add(new BarcodedValue { Field = fieldAndValue.Field, Value = fieldAndValue.Value });
                }

                List<BarcodedValue> changedValuesWithConfirmation = new List<BarcodedValue>();

                foreach (BarcodedValue barcodedValue in barcodedValues)
                {
                    var barcodedCardItemField = _Card.GetCardItemByField(barcodedValue.Field);
                    if (barcodedCardItemField != null)
                    {
                        // Changes are judged against the original value from the server, not
                        // against unsent local edits.
                        var fieldValue = barcodedCardItemField.ValueOriginal.GetReal();

                        if (barcodedValue.Field.IsCode)
                        {
                            // Code fields are compared in upper case, so a scan that differs only
                            // in letter case does not count as a change.
                            barcodedValue.Changed = (fieldValue != barcodedValue.Value.ToUpper());
                        }
                        else
                        {
                            barcodedValue.Changed = fieldValue != barcodedValue.Value;
                        }
                        // byOpen marks a barcode that was passed in from the list when the card
                        // opened. Such scans never ask for increase confirmation.
                        if (barcodedValue.Field.IsFieldToIncreaseEnabled && !byOpen && IsFieldToIncreaseValidationNeeded(barcodedValue, true))
                        {
                            changedValuesWithConfirmation.Add(barcodedValue);
                        }
                    }
                }

                // The confirm behaviour follows the scanned field: mandatory-with-confirm and
                // scan-or-manual-with-confirm fields use their own kind; every other field uses
                // scan-with-confirm.
                ValidationBehavior changeConfirmValidationBehavior = ValidationBehavior.ScanWithChangeConfirm;
                if (cardItem.Field.WorkflowValidationBehavior == ValidationBehavior.MandatoryWithChangeConfirm)
                {
                    changeConfirmValidationBehavior = ValidationBehavior.MandatoryWithChangeConfirm;
                }
                else if (cardItem.Field.WorkflowValidationBehavior == ValidationBehavior.ScanOrManualEntryWithChangeConfirm)
                {
                    changeConfirmValidationBehavior = ValidationBehavior.ScanOrManualEntryWithChangeConfirm;
                }
                changedValuesWithConfirmation.AddRange(_WorkflowWizardHelper.GetChangedScannedValues(barcodedValues, changeConfirmValidationBehavior).ToList());

                if (changedValuesWithConfirmation.Count > 0)
                {
                    Trace.LogDebug("CardController::SetCardItemTextByBarcode: changedValuesWithConfirmation.Count > 0");
                    PlaySound(false);
                    MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(
                        String.Format(Strings.WORKFLOW_SCAN_WITH_WARNING,
                            String.Join(", ", changedValuesWithConfirmation.Select(mvc => mvc.Field.LocalizedName).Distinct().ToArray())),
                        yes =>
                        {
                            if (yes)
                            {
                                FinishCardItemTextSettingByBarcode(barcodedValues, byOpen);
                            }
                            else
                            {
                                InterruptBarcodeProcessing();
                                HandleEditingCanceledFields(changedValuesWithConfirmation);
                            }
                        });
                    // Returns at once while the question is still open. The values are only
                    // applied in the callback, so callers must not assume the card has already
                    // changed.
                    return barcodedValues;
                }

                FinishCardItemTextSettingByBarcode(barcodedValues, byOpen);
                return barcodedValues;
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
                InterruptBarcodeProcessing();
                if (exc is RegExBarcodeException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BARCODE_REGEX_NO_MATCH);
                }
                else
                {
                    ErrorHelper.ShowError(exc);
                }
            }
            // Null means the barcode could not be applied, and the queue has already been cleared.
            return null;
        }

        /// <summary>
        /// True when the relation lists this field as the source of an additional code field.
        /// </summary>
        private static bool IsAdditionalCodeFieldValue(Relation relation, Field field)
        {
            if (relation.RelatedPgAdditionalCodeFields != null && relation.RelatedPgAdditionalCodeFields.FirstOrDefault(af => af.SourceField == field) != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps only the scanned field's own value and values for its relation's code or
        /// additional code fields, in the original order.
        /// </summary>
        private List<FieldAndValue> RemoveNotRelatedValues(CardItem cardItem, IList<FieldAndValue> valuesWithField)
        {
            var result = new List<FieldAndValue>();
            foreach (var fieldAndValue in valuesWithField)
            {
                if (cardItem.Field == fieldAndValue.Field || IsAdditionalCodeFieldValue(cardItem.Relation, fieldAndValue.Field) || (cardItem.Relation.RelatedPgCodeFields != null && cardItem.Relation.RelatedPgCodeFields.Contains(fieldAndValue.Field)))
                {
                    result.Add(fieldAndValue);
                }
            }
            return result;
        }

        /// <summary>
        /// Tells the workflow that each rejected field is no longer being edited.
        /// </summary>
        private void HandleEditingCanceledFields(IList<BarcodedValue> changedValuesWithConfirmation)
        {
            foreach (var value in changedValuesWithConfirmation)
            {
                _WorkflowWizardHelper.HandleEditingCanceled(value.Field);
            }
        }

        /// <summary>
        /// Returns true when the workflow takes over the edit. A field that may only be validated
        /// makes the whole edit fail and be reset; change-confirm fields start a question chain.
        /// </summary>
        private bool HandleEditedCardItemsForWorkflow(List<CardItem> cardItems, ModalDialogButtonType? buttonType)
        {
            if (!_WorkflowWizardHelper.IsInProgress)
            {
                return false;
            }

            CardItem fieldWithValidation = cardItems.FirstOrDefault(i => i.Field.IsWorkflowToValidate);
            if (fieldWithValidation != null)
            {
                HandleWorkFlowCancel(cardItems);
                MNPlatform.Inst.MessageBoxHelper.ShowError(String.Format(Strings.WORKFLOW_EDIT_TO_VALIDATE_FAILED, fieldWithValidation.Field.LocalizedName));
                return true;
            }

            // Without change-confirm fields the caller sends the edit as usual.
            IList<CardItem> cardItemsWithChangeConfirm = cardItems.Where(i => i.Field.IsWorkflowWithChangeConfirm).ToList();
            if (cardItemsWithChangeConfirm.Count == 0)
            {
                return false;
            }

            HandleManualWithChangeConfirmCardItems(cardItemsWithChangeConfirm, 0, buttonType, cardItems);
            return true;
        }

        /// <summary>
        /// Asks about each change-confirm item in turn. Each "yes" moves on to the next, and the
        /// last one sends the whole batch. A single "no" resets every edited item. Empty text or
        /// code fields skip the question.
        /// </summary>
        private void HandleManualWithChangeConfirmCardItems(IList<CardItem> cardItemsWithChangeConfirm, int index, ModalDialogButtonType? buttonType, IList<CardItem> originalCardItems)
        {
            CardItem cardItemWithCC = cardItemsWithChangeConfirm[index];
            if (cardItemWithCC.Field.IsText || cardItemWithCC.Field.IsCode)
            {
                if (cardItemWithCC.ValueOriginal.IsMinValue)
                {
                    HandleManualWithChangeConfirmAnswer(true, cardItemsWithChangeConfirm, index, buttonType, originalCardItems);
                    return;
                }
            }
            // A button already chosen in the editor answers the question directly; only without
            // one is the user asked.
            if (!buttonType.HasValue)
            {
                PlaySound(false);
                MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(String.Format(Strings.WORKFLOW_SCAN_WITH_WARNING, cardItemWithCC.Field.LocalizedName), (yes) =>
                    HandleManualWithChangeConfirmAnswer(yes, cardItemsWithChangeConfirm, index, buttonType, originalCardItems));
            }
            else
            {
                HandleManualWithChangeConfirmAnswer(buttonType.Value == ModalDialogButtonType.Yes, cardItemsWithChangeConfirm, index, buttonType, originalCardItems);
            }

        }

        /// <summary>
        /// A "no" resets every edited item. A "yes" on the last change-confirm item sends them all.
        /// Example: with three such items, yes, yes, yes leads from index 0 to 1 to 2, then to the
        /// update.
        /// </summary>
        private void HandleManualWithChangeConfirmAnswer(bool yes, IList<CardItem> cardItemsWithChangeConfirm, int index, ModalDialogButtonType? buttonType, IList<CardItem> originalCardItems)
        {
            if (!yes)
            {
                HandleWorkFlowCancel(originalCardItems);
                return;
            }
            if (index == (cardItemsWithChangeConfirm.Count - 1))
            {
                StartUpdateIfCardItemEdited(originalCardItems);
            }
            else
            {
                HandleManualWithChangeConfirmCardItems(cardItemsWithChangeConfirm, index + 1, buttonType, originalCardItems);
            }
        }

        /// <summary>
        /// Resets each item's modification and tells the workflow its editing ended.
        /// </summary>
        private void HandleWorkFlowCancel(IEnumerable<CardItem> cardItems)
        {
            foreach (var cardItem in cardItems)
            {
                cardItem.ResetModification();
                _WorkflowWizardHelper.HandleEditingCanceled(cardItem.Field);
            }
        }

        /// <summary>
        /// Applies an accepted scan: workflow validation is checked, changed values are written,
        /// unchanged values may increase their quantity field, and then either an update starts or
        /// the scan is finished.
        /// </summary>
        private void FinishCardItemTextSettingByBarcode(IList<BarcodedValue> barcodedValues, bool byOpen)
        {
            try
            {

                // Fields that may only be validated by a scan reject a scanned value that differs
                // from the expected one. The first such field is named in the error and the whole
                // scan is dropped.
                var allChangedValuesWithValidation = new List<BarcodedValue>(_WorkflowWizardHelper.GetChangedScannedValues(barcodedValues, ValidationBehavior.ScanToValidate));
                allChangedValuesWithValidation.AddRange(_WorkflowWizardHelper.GetChangedScannedValues(barcodedValues, ValidationBehavior.MandatoryToValidate));
                allChangedValuesWithValidation.AddRange(_WorkflowWizardHelper.GetChangedScannedValues(barcodedValues, ValidationBehavior.ScanOrManualEntryToValidate));
                // A scan passed from the list at opening never fails the increase validation.
                if (!byOpen)
                {
                    allChangedValuesWithValidation.AddRange(barcodedValues.Where(bc => IsFieldToIncreaseValidationNeeded(bc, false)));
                }
                if (allChangedValuesWithValidation.Count > 0)
                {
                    Trace.LogDebug("CardController::FinishCardItemTextSettingByBarcode: changedValuesWithValidation.Count > 0");
                    MNPlatform.Inst.MessageBoxHelper.ShowError(String.Format(Strings.WORKFLOW_SCAN_TO_VALIDATE_FAILED, allChangedValuesWithValidation[0].Field.LocalizedName));
                    HandleEditingCanceledFields(allChangedValuesWithValidation);
                    InterruptBarcodeProcessing();
                    return;
                }

                bool refreshForWorkflowNeeded = false;
                bool increaseIsInProgress = false;
                Field fieldToEdit = null;
                // Changed values are written into the card. Unchanged values may count as another
                // increment and may satisfy a workflow step.
                foreach (BarcodedValue barcodedValue in barcodedValues)
                {
                    if (barcodedValue.Changed)
                    {
                        if (barcodedValue.Field.IsFieldToIncreaseEnabled)
                        {
                            CardItem fieldToIncrease = _Card.GetCardItemByField(barcodedValue.Field.FieldToIncrease);
                            // When the scanned value differs from the current one, the linked
                            // quantity field is set to a single increment (for example "1") rather
                            // than increased, because a different item was scanned.
                            string incrementValue = fieldToIncrease.Field.GetIncrementValue().ToString();

                            DecimalValidationParameter parameter = CardItemModifyHelper.CreateIntAndDecimalValidationParameter(_Card, fieldToIncrease.Field);
                            IFieldValue newValue = fieldToIncrease.ValueModified.Clone();
                            newValue.SetReal(incrementValue);
                            // A value over the configured limit is reported and left unset, but
                            // the scanned value itself is still written below.
                            bool changeValue = true;
                            if (parameter != null)
                            {
                                try
                                {
                                    newValue.Validate(parameter);
                                }
                                catch (NumberLimitReachedException exc)
                                {
                                    changeValue = false;
                                    ShowQuantityFieldLimitReachedError(exc.Message);
                                }
                            }
                            if (changeValue)
                            {
                                fieldToIncrease.SetTextReal(incrementValue);
                            }

                        }
                        // The scanned value itself is written after its quantity field.
                        _Card.GetCardItemByField(barcodedValue.Field).SetTextReal(barcodedValue.Value);
                    }
                    else
                    {
                        if (barcodedValue.Field.IsFieldToIncreaseEnabled && !byOpen)
                        {
                            // A rescan of an unchanged value counts as another increment. It uses
                            // a 2000 ms window, longer than the 1000 ms used for manual clicks, so
                            // repeated scans are batched into one update.
                            increaseIsInProgress = IncreaseDecrease(_Card.GetCardItemByField(barcodedValue.Field.FieldToIncrease), true, 2000, true);
                        }
                        // While an increase is pending, the second argument is false, and the
                        // workflow gets the field to open next through fieldToEdit.
                        if (_WorkflowWizardHelper.HandleSameValueScanned(barcodedValue.Field, !increaseIsInProgress, out fieldToEdit))
                        {
                            refreshForWorkflowNeeded = true;
                        }
                    }
                }
                // A refresh during an increase is left out, because the debounced update that
                // follows refreshes the page anyway.
                if (refreshForWorkflowNeeded && !increaseIsInProgress)
                {
                    RefreshUI();
                }

                // Every changed value is sent in one barcode-edit update.
                var changedCardItems = barcodedValues.Where(bv => bv.Changed).Select(bv => _Card.GetCardItemByField(bv.Field)).ToList();

                if (changedCardItems.Count == 0)
                {
                    Trace.LogDebug("CardController::FinishCardItemTextSettingByBarcode: changedCardItems.Count == 0, increaseIsInProgress = " + increaseIsInProgress);
                    // Nothing changed: the focus manager is told that the same barcode was
                    // scanned, and any next workflow field is opened.
                    _FocusManager.HandleCardSameBarcodeScanned(GetPageInfo());

                    ExecuteFieldToEdit(fieldToEdit);
                    // While an increase is running, the barcode state is kept. A quick rescan of
                    // the same code can then reuse the cached lookup result.
                    if (!increaseIsInProgress)
                    {
                        InterruptBarcodeProcessing();
                    }
                }
                else
                {
                    OnCardItemEditedByBarcodeScan(changedCardItems);
                }
            }
            catch(Exception exc)
            {
                Trace.LogError(exc);
                ErrorHelper.ShowError(exc);
                InterruptBarcodeProcessing();
            }
        }

        /// <summary>
        /// Applies only to changed values with a non-empty original. For confirmation it requires
        /// an editable field not validated by the workflow; for validation it flags
        /// increase-enabled fields that are not editable, so their scan is rejected.
        /// </summary>
        private bool IsFieldToIncreaseValidationNeeded(BarcodedValue bcValue, bool isForChangeConfirm)
        {
            CardItem cardItem = GetItemByFieldName(bcValue.Field.Name);
            if (bcValue.Changed && !String.IsNullOrEmpty(cardItem.ValueOriginal.GetReal()))
            {
                if (isForChangeConfirm)
                {
                    return (!_WorkflowWizardHelper.IsInProgress || !bcValue.Field.IsWorkflowToValidate) && _CardItemVisibilityHelper.IsCardItemEditable(cardItem, _WorkflowWizardHelper.IsInProgress);
                }
                else
                {
                    return bcValue.Field.IsFieldToIncreaseEnabled && !_CardItemVisibilityHelper.IsCardItemEditable(cardItem, _WorkflowWizardHelper.IsInProgress);
                }
            }

            return false;
        }

        /// <summary>
        /// Remembers the field and button rectangle, because the camera result arrives later
        /// through OnBarcodeScannedByCamera without them.
        /// </summary>
        private void OnBarcodeClickedCamera(CardItem cardItem, MNRect rect)
        {
            if (!BarcodeManager.IsInitialized)
            {
                Trace.LogError("!BarcodeManager.IsInitialized");
                return;
            }

            _BarcodeRect = rect;

            _CameraBarcodingField = cardItem.Field;
            BarcodeManager.CameraReaderInstance.StartCameraScan(null);
        }

        /// <summary>
        /// Starts the camera only when the focus manager answers Camera.
        /// </summary>
        private void OnBarcodeClicked(CardItem cardItem, MNRect rect)
        {
            if (_FocusManager.HandleCardBarcodeClicked(_PageIndex, cardItem.Field) == BarcodeClickResult.Camera)
            {
                OnBarcodeClickedCamera(cardItem, rect);
            }
        }

        /// <summary>
        /// True when any presented item can take a barcode now.
        /// </summary>
        private bool HasBarcodeableCardItem()
        {
            foreach (CardItem cardItem in _PresentedCardItems)
            {
                if (_CardItemVisibilityHelper.IsCardItemBarcodeableAndEditable(cardItem, BarcodeHelper.ItHasEditableRegexField(cardItem, _Card, _CardItemVisibilityHelper)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends a camera result to the field the camera was started for.
        /// </summary>
        public override void OnBarcodeScannedByCamera(string barcode)
        {
            Trace.LogInfo("CardController::OnBarcodeScannedByCamera: called");
            OnBarcodeScanned(barcode, _CameraBarcodingField, _BarcodeRect, true);
        }

        /// <summary>
        /// Handles a scan from a device. It throws when the barcode focus is not visible, and it
        /// ignores the scan when no field can take a barcode.
        /// </summary>
        public override void OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
            Trace.LogInfo("CardController::OnBarcodeScannedByDevice: called");

            if (!BarcodeManager.IsFocusVisible)
            {
                throw new ArgumentException("BarcodeManager.Mode = " + BarcodeManager.ModeDescription);
            }
            if (!HasBarcodeableCardItem())
            {
                Trace.LogInfo("CardController::OnBarcodeScannedByDevice: no barcode field");
                return;
            }

            BarcodeScannedByDeviceResultOnCard result = _FocusManager.HandleCardBarcodeScannedByDevice(_PageIndex);

            // With single focus, the scan goes to the focused field after scrolling to it, using
            // its button rectangle. Single focus without a field does nothing.
            if (result.IsSingleFocus)
            {
                if (result.BarcodeField != null)
                {
                    CardItem cardItemWithBarcodeFocus = _Card.GetCardItemByField(result.BarcodeField);
                    RowIndices rowIndices = _GroupRowsContainer.GetRowIndices(result.BarcodeField.Name);
                    ScrollToItem(cardItemWithBarcodeFocus.Field);
                    OnBarcodeScanned(barcode, result.BarcodeField, _View.GetBarcodeButtonRect(rowIndices.GroupIndex, rowIndices.RowIndex), false);
                }
            }
            else
            {
                // Without single focus, no field is given and the whole row list's rectangle is
                // used.
                OnBarcodeScanned(barcode, null, _View.GetRowListRect(), false);
            }
        }

        /// <summary>
        /// Applies a barcode passed from the list when the card opened. It must be a barcodable,
        /// editable field that is visible in the workflow stage, and it is applied with byOpen set.
        /// </summary>
        private void BarcodeScannedFromList(BarcodeFromList barcodeFromList)
        {
            Trace.LogInfo(string.Format("[::] Barcoding occurred from list {0}, barcode {1}", barcodeFromList.Field, barcodeFromList.Barcode));

            CardItem cardItem = _Card.GetCardItemByField(barcodeFromList.Field);

            if (!_BarcodableFields.Contains(barcodeFromList.Field))
            {
                Trace.LogInfo("[::] Barcode occurred from list, field is not barcodable");
                return;
            }

            if (!_CardItemVisibilityHelper.IsCardItemBarcodeableAndEditable(cardItem, barcodeFromList.Field.HasRegex))
            {
                Trace.LogInfo("[::] Barcode occurred from list, field is not editable");
                return; //only for safety, cannot happen
            }

            if (_WorkflowWizardHelper.IsInProgress && !_WorkflowWizardHelper.IsFieldVisible(cardItem.Field))
            {
                Trace.LogInfo("[::] Barcode occurred from list, field is not visible in the stage");
                return;
            }

            _FocusManager.HandleCardBarcodeClicked(_PageIndex, barcodeFromList.Field);

            // Regex fields get the raw barcode; other fields get the selected value, which is also
            // their only value entry.
            SetCardItemTextByBarcode(cardItem, barcodeFromList.Field.HasRegex ? barcodeFromList.Barcode : barcodeFromList.SelectedBarcode,
                new List<FieldAndValue> { new FieldAndValue(cardItem.Field, barcodeFromList.SelectedBarcode) }, true);
        }

        /// <summary>
        /// Entry point for every scan. The barcode is queued when HandleScannedBarcode reports that
        /// another barcode is still in progress.
        /// </summary>
        public void OnBarcodeScanned(string barcode, Field field, MNRect rect, bool byCamera)
        {
            var scannedBarcodeInfo = new ScannedBarcodeInfo { Barcode = barcode, Rect = rect, ByCamera = byCamera, Field = field };
            if (_RelatedBarcodeHelper == null)
            {
                _RelatedBarcodeHelper = new RelatedBarcodeHelper(_ProgressView, null, null);
            }
            bool processingFinished = HandleScannedBarcode(scannedBarcodeInfo);
            if (!processingFinished)
            {
                Trace.LogInfo("CardController::OnBarcodeScanned: added to queue");
                _BarcodeQueue.Add(scannedBarcodeInfo);
            }
        }

        /// <summary>
        /// Returns false only when another barcode is still being processed. The caller then queues
        /// this one. On an exception, processing is reset and true is returned so the barcode is
        /// not queued.
        /// </summary>
        private bool HandleScannedBarcode(ScannedBarcodeInfo scannedBarcodeInfo)
        {
            Trace.LogDebug("CardController::HandleScannedBarcode: barcode = {0}, field = {1}", scannedBarcodeInfo.Barcode,
                scannedBarcodeInfo.Field == null ? "" : scannedBarcodeInfo.Field.Name);

            try
            {
                // Device scans in smart scanning mode search all fields; camera scans always
                // target their field.
                if (!scannedBarcodeInfo.ByCamera
                    && BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning)
                {
                    return HandleScannedBarcodeSmartScan(scannedBarcodeInfo);
                }
                else
                {
                   return HandleScannedBarcodeNormal(scannedBarcodeInfo);
                }
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
                ErrorHelper.ShowError(exc);
                InterruptBarcodeProcessing();
                return true;
            }
        }

        /// <summary>
        /// Finds the field for a barcode among every barcodeable field. It returns false only when
        /// another lookup is running.
        /// </summary>
        private bool HandleScannedBarcodeSmartScan(ScannedBarcodeInfo scannedBarcodeInfo)
        {

            // Computed first, because the cache check below compares these candidates with the
            // cached ones.
            SmartScanSearchFieldInfo smartScanSearchFieldInfo = CollectBarcodeFieldsForSmartScanning(scannedBarcodeInfo.Barcode);

            // The same barcode scanned again, either while nothing is processing or while an
            // inc/dec window is open, is served from the cached smart-scan result. This skips a
            // new lookup, as long as the candidate fields are unchanged.
            if (IsSameBarcodeScanned(scannedBarcodeInfo) 
                && (_UnderProcessBarcode == null || (_UnderProcessBarcode != null && _IsBarcodeIncDecInProgress)))
            {

                if (_CachedRelatedBarcodeResult != null && RelatedBarcodeHelper.CompareSmartScanFieldInfos(_CachedRelatedBarcodeResult.SmartScanSearchFieldInfo,
                    smartScanSearchFieldInfo))
                {
                    Trace.LogDebug("CardController::HandleScannedBarcodeSmartScan: cache found, set to carditem");
                    // The cached result is applied at once, without a lookup, and then the queue
                    // moves on.
                    _UnderProcessBarcode = scannedBarcodeInfo;
                    CallSetCardItemTextByBarcode(_Card.GetCardItemByField(_CachedRelatedBarcodeResult.ResultFieldInfo.Field),
                        _CachedRelatedBarcodeResult.ResultFieldInfo, scannedBarcodeInfo.Barcode,
                        _CachedRelatedBarcodeResult.ResultValuesWithField[0].Value, _CachedRelatedBarcodeResult.ResultValuesWithField);
                    ProcessNextBarcodeInQueue();
                    return true;
                }
            }

            // Only one lookup runs at a time. Later barcodes wait in _BarcodeQueue until
            // ProcessNextBarcodeInQueue picks them up.
            if (_UnderProcessBarcode != null)
            {
                return false;
            }
            Trace.LogDebug("CardController::HandleScannedBarcodeSmartScan: smart relation check");
            _UnderProcessBarcode = scannedBarcodeInfo;
            _RelatedBarcodeHelper.SmartScan(scannedBarcodeInfo.Rect, null, smartScanSearchFieldInfo, scannedBarcodeInfo.Barcode,
                fieldSelRes =>
                {
                    Trace.LogDebug("CardController::HandleScannedBarcodeSmartScan: smart relation check finished, set to carditem");
                    // The cache entry is written before the value is applied, so a rescan arriving
                    // during the confirmation dialog can find it.
                    _CachedRelatedBarcodeResult = new CachedRelatedBarcodeResult
                        {Barcode = scannedBarcodeInfo.Barcode, SmartScanSearchFieldInfo = smartScanSearchFieldInfo, ResultFieldInfo = fieldSelRes.Info, ResultValuesWithField = fieldSelRes.Values};

                    var barcodedValues = CallSetCardItemTextByBarcode(_Card.GetCardItemByField(fieldSelRes.Info.Field), fieldSelRes.Info, scannedBarcodeInfo.Barcode,
                        fieldSelRes.Values[0].Value, _CachedRelatedBarcodeResult.ResultValuesWithField);
                    if (barcodedValues != null)
                    {
                        if (barcodedValues.Count > 0)
                        {
                            ScrollToItem(barcodedValues[0].Field);
                        }
                    }
                    // The queue moves on only after the value was applied or its confirmation
                    // question was shown.
                    ProcessNextBarcodeInQueue();
                },
                isError =>
                {
                    // On failure, a sound plays only for errors, and all barcode state is reset
                    // either way.
                    if (isError)
                    {
                        PlaySound(false);
                    }
                    InterruptBarcodeProcessing();
                });

            return true;
        }

        /// <summary>
        /// Sends a barcode to one given field, through that field's related lookups. It returns
        /// false only when another barcode is in progress.
        /// </summary>
        private bool HandleScannedBarcodeNormal(ScannedBarcodeInfo scannedBarcodeInfo)
        {
            CardItem cardItem = _Card.GetCardItemByField(scannedBarcodeInfo.Field);
            // A field still being sent refuses the scan with an error sound, and the barcode state
            // is reset.
            if (cardItem.IsUpdateInProgress)
            {
                Trace.LogDebug("CardController::HandleScannedBarcodeNormal: IsUpdateInProgress = true");
                PlaySound(false);
                InterruptBarcodeProcessing();
                return true;
            }
            // An inc/dec window does not block a new scan. Any other barcode still in progress
            // does.
            if (_UnderProcessBarcode != null && !_IsBarcodeIncDecInProgress)
            {
                Trace.LogDebug("CardController::HandleScannedBarcodeNormal: return false");
                return false;
            }
            // Evaluated before _UnderProcessBarcode is replaced, because the cache callback below
            // needs the previous barcode.
            bool isSameBarcodeScanned = IsSameBarcodeScanned(scannedBarcodeInfo);
            _UnderProcessBarcode = scannedBarcodeInfo;
            var fieldsForCardItem = RelatedBarcodeHelper.GetBarcodeFieldsForCardItem(cardItem);
            _RelatedBarcodeHelper.HandleFieldSelection(scannedBarcodeInfo.Rect, null,
                fieldsForCardItem, scannedBarcodeInfo.Barcode,
                fieldSelRes =>
                    {
                        Trace.LogDebug("CardController::HandleScannedBarcodeNormal: field selection finished, set to carditem");
                        // The value is applied before the result is cached here.
                        CallSetCardItemTextByBarcode(cardItem, fieldSelRes.Info, scannedBarcodeInfo.Barcode, fieldSelRes.Values[0].Value, fieldSelRes.Values);
                        _CachedRelatedBarcodeResult = new CachedRelatedBarcodeResult { Barcode = scannedBarcodeInfo.Barcode, ResultFieldInfo = fieldSelRes.Info, ResultValuesWithField = fieldSelRes.Values, ResultDescription = fieldSelRes.Description};
                        ProcessNextBarcodeInQueue();
                    },
                info =>
                    {
                        // The cache is consulted only for a repeat of the barcode in progress, and
                        // only when nothing else is running or an increase window is open.
                        if (isSameBarcodeScanned && (_UnderProcessBarcode == null || (_UnderProcessBarcode != null && _IsBarcodeIncDecInProgress)))
                        {
                            // note: this is for the inc/dec responsivity feature: when one inc/dec was executed, we dont want a new scan, we need a custom quick scan
                            // _UnderProcessBarcode is necessary, because the inc/dec operation cannot interrupt a php barcode identification process
                            // _IsBarcodeIncDecInProgress: see above

                            if (_CachedRelatedBarcodeResult != null && RelatedBarcodeHelper.CompareBarcodeFieldInfos(_CachedRelatedBarcodeResult.ResultFieldInfo, info))
                            {
                                Trace.LogDebug("CardController::HandleScannedBarcodeNormal: found in cache");
                                return new CacheCheckResult {Values = _CachedRelatedBarcodeResult.ResultValuesWithField.Select(vaf => vaf as FieldAndValue).ToList(), 
                                    Description = _CachedRelatedBarcodeResult.ResultDescription};
                            }
                        }
                        Trace.LogDebug("CardController::HandleScannedBarcodeNormal: not found in cache");
                        return null;
                    },
                cardItem.Relation == null ? new Dictionary<Relation, IList<FilterCriteria>>() : FilterHelper.CollectFiltersForRelations(fieldsForCardItem, _Card, cardItem.Relation),
                isError =>
                {
                    if (isError)
                    {
                        PlaySound(false);
                    }
                    InterruptBarcodeProcessing();
                });
            return true;
        }

        /// <summary>
        /// Compares with the barcode now in progress, not with the cached one.
        /// </summary>
        private bool IsSameBarcodeScanned(ScannedBarcodeInfo scannedBarcodeInfo)
        {
            return _UnderProcessBarcode != null && _UnderProcessBarcode.Barcode == scannedBarcodeInfo.Barcode;
        }

        /// <summary>
        /// One scan: the barcode text, the rectangle for dialogs, the source, and the target field,
        /// which is null for smart scans.
        /// </summary>
        class ScannedBarcodeInfo
        {
            public string Barcode { get; set; }
            public MNRect Rect { get; set; }
            public bool ByCamera { get; set; }
            public Field Field { get; set; }
        }

        /// <summary>
        /// The last lookup result. The search info is set only by smart scans and the description
        /// only by the field path.
        /// </summary>
        class CachedRelatedBarcodeResult
        {
            public string Barcode { get; set; }

            public SmartScanSearchFieldInfo SmartScanSearchFieldInfo { get; set; }

            public BarcodeFieldInfo ResultFieldInfo { get; set; }

            public IList<FieldAndValue> ResultValuesWithField { get; set; }

            public string ResultDescription { get; set; }
        }

        private static List<FieldAndValue> CollectAdditionalCodeValuesWithSourceFields(Field field, Relation relation, IList<FieldAndValue> resultValues)
        {
            return resultValues.Skip(0).ToList();
        }

        /// <summary>
        /// Regex fields receive the raw barcode so they can split it; others receive the looked-up
        /// value.
        /// </summary>
        private List<BarcodedValue> CallSetCardItemTextByBarcode(CardItem cardItem, BarcodeFieldInfo fieldInfo, string barcode, string value,
            IList<FieldAndValue> valuesWithField)
        {
            Trace.LogDebug("CardController::CallSetCardItemTextByBarcode: {0}, {1}, {2}", cardItem.Field.Name, fieldInfo.Field.HasRegex ? barcode : value, value);
            return SetCardItemTextByBarcode(cardItem, fieldInfo.Field.HasRegex ? barcode : value, valuesWithField);
        }

        /// <summary>
        /// Collects barcode field infos from every barcodeable, editable presented item, attaches
        /// filters for each relation (the original relation if set), and lets the helper compute
        /// the smart-scan search info.
        /// </summary>
        private SmartScanSearchFieldInfo CollectBarcodeFieldsForSmartScanning(string barcode)
        {
            var barcodeInfos = new List<BarcodeFieldInfo>();
            foreach (CardItem cardItem in _PresentedCardItems)
            {
                if (_CardItemVisibilityHelper.IsCardItemBarcodeableAndEditable(cardItem, BarcodeHelper.ItHasEditableRegexField(cardItem, _Card, _CardItemVisibilityHelper)))
                {
                    barcodeInfos.AddRange(RelatedBarcodeHelper.GetBarcodeFieldsForCardItem(cardItem));
                }
            }
            var filteredBarcodeInfos = new List<KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>>>();
            foreach (var barcodeFieldInfo in barcodeInfos)
            {
                if (barcodeFieldInfo.Relation == null)
                {
                    filteredBarcodeInfos.Add(new KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>>(barcodeFieldInfo,
                        new Dictionary<Relation, IList<FilterCriteria>>())); 
                    continue;
                }
                var originalRelation = barcodeFieldInfo.OriginalRelation != null ? barcodeFieldInfo.OriginalRelation : barcodeFieldInfo.Relation;
                var filterCriterias = FilterHelper.CollectFiltersForRelations(new List<BarcodeFieldInfo>{barcodeFieldInfo}, _Card, originalRelation);
                filteredBarcodeInfos.Add(new KeyValuePair<BarcodeFieldInfo, Dictionary<Relation, IList<FilterCriteria>>>(barcodeFieldInfo, filterCriterias));
            }
            return RelatedBarcodeHelper.CalculateSmartScanSearchFieldInfo(barcode, filteredBarcodeInfos);
        }

        /// <summary>
        /// Takes the oldest queued barcode (first in, first out). It is removed before handling, so
        /// a handler that queues it again does not loop on the same entry.
        /// </summary>
        private void ProcessNextBarcodeInQueue()
        {
            var barcodeInfo = _BarcodeQueue.FirstOrDefault();
            if (barcodeInfo == null) {
                return;
            }
            _BarcodeQueue.RemoveAt(0);
            HandleScannedBarcode(barcodeInfo);
        }

        /// <summary>
        /// Draws the barcode focus from the focus info, without scrolling, when there is one.
        /// </summary>
        void ShowBarcodeFocus(CardFocusInfo focusInfo)
        {
            if (!focusInfo.HasBarcodeFocus)
            {
                return;
            }
            ShowHideBarcodeFocus(focusInfo.BarcodeFocusFieldName, true, false, focusInfo.BarcodeFocusSetType);
        }

        /// <summary>
        /// A null field name changes every barcodeable, editable field; otherwise only the named
        /// one. The button and its group's flag change together.
        /// </summary>
        void ShowHideBarcodeFocus(string fieldName, bool show, bool scroll, BarcodeFocusSetType setType)
        {
            StartRowChangeTracking();

            if (fieldName == null)
            {
                for (int i = 0; i < _PresentedCardItems.Count; i++)
                {
                    CardItem cardItem = _PresentedCardItems[i];
                    if (_CardItemVisibilityHelper.IsCardItemBarcodeableAndEditable(cardItem, BarcodeHelper.ItHasEditableRegexField(cardItem, _Card, _CardItemVisibilityHelper)))
                    {
                        CardItemRow cardItemRow = GetRow(cardItem);
                        ((ExtraActionItemBarcode)cardItemRow.ExtraActions.First(ea => ea.Id == "EXAC_ID_BARCODE")).IsFocused = show;
                        _GroupRowsContainer.GetGroupByFieldName(cardItemRow.Field.Name).IsBarcodeFocused = show;
                    }
                }
            }
            else
            {
                CardItemRow cardItemRow = GetRow(fieldName);
                ((ExtraActionItemBarcode)cardItemRow.ExtraActions.First(ea => ea.Id == "EXAC_ID_BARCODE")).IsFocused = show;
                _GroupRowsContainer.GetGroupByFieldName(cardItemRow.Field.Name).IsBarcodeFocused = show;
            }
            DisplayRowChanges(CardItemRowAction.ShowHideBarcodeFocus);

            // A focus move into a collapsed group expands that group.
            if (fieldName != null && setType == BarcodeFocusSetType.FocusMove)
            {
                RowIndices rowIndices = _GroupRowsContainer.GetRowIndices(fieldName);
                CardItemGroupRow group = _GroupRowsContainer.Groups[rowIndices.GroupIndex];

                if (!group.Definition.IsExpanded)
                {
                    ExpandOrCollapseGroup(group);
                }
            }
            if (fieldName != null && scroll)
            {
                ScrollToItem(fieldName);
            }
        }

        /// <summary>
        /// Overload for actions with no rectangle and no preset answer.
        /// </summary>
        private void ExecuteBlobFunction(CardItem cardItem, FunctionExecuter.BlobFunctionMode mode)
        {
            ExecuteBlobFunction(cardItem, mode, BlobActionOption.None, null);
        }

        /// <summary>
        /// Overload for delete actions, which take a preset answer.
        /// </summary>
        private void ExecuteBlobFunction(CardItem cardItem, FunctionExecuter.BlobFunctionMode mode, bool? yesAnswered)
        {
            ExecuteBlobFunction(cardItem, mode, BlobActionOption.None, yesAnswered, null);
        }

        /// <summary>
        /// Overload for actions that know the option and the button rectangle.
        /// </summary>
        private void ExecuteBlobFunction(CardItem cardItem, FunctionExecuter.BlobFunctionMode mode, BlobActionOption option, MNRect rect)
        {
            ExecuteBlobFunction(cardItem, mode, option, null, rect);
        }

        /// <summary>
        /// Runs a blob download, upload or delete. A preset "no" cancels; otherwise a GPS position
        /// is recorded first if the field asks for it.
        /// </summary>
        private void ExecuteBlobFunction(CardItem cardItem, FunctionExecuter.BlobFunctionMode mode, BlobActionOption option, bool? yesAnswered, MNRect rect)
        {
            if (yesAnswered != null && !yesAnswered.Value)
            {
                return;
            }

            string caption = GetItemCaption(cardItem);
            PageActionStarter starter = _ActionListener.CreatePageActionStarter();

            Action<GPSTrackingPosition> action = (gps) =>
            {
                if (mode == FunctionExecuter.BlobFunctionMode.DEL)
                {
                    starter.DeleteBlob(_PageIndex, cardItem, caption, yesAnswered, gps);
                }
                else if (mode == FunctionExecuter.BlobFunctionMode.IMP)
                {
                    // A started upload is remembered, so the return from the signature page can
                    // finish it with the same GPS position.
                    if (starter.UploadBlob(_PageIndex, cardItem, option, caption, null, gps, rect))
                    {
                        _SignatureItem = cardItem;
                        _GPSPostionForUpload = gps;
                    }
                }
                else if (mode == FunctionExecuter.BlobFunctionMode.EXP)
                {
                    string imagePath = String.Empty;
                    if (cardItem.Field.IsCacheableImage)
                    {
                        // Cacheable images pass their cached file path, taken from the image row.
                        imagePath = _Rows.First(row => row.IsCacheableImage).CacheableImages.First(ci => ci.FieldName == cardItem.Field.Name).ImagePath;
                    }
                    starter.DownloadBlob(_PageIndex, cardItem, option, imagePath, gps, rect);
                }
            };

            GPSPositionHandler.HandleGPSRecordIfNeeded(cardItem.Field.RecordGPS, action);
        }

        /// <summary>
        /// Uploads a field's blob, from the camera or not. A started upload is remembered like in
        /// ExecuteBlobFunction.
        /// </summary>
        public void UploadBlob(Field field, bool byCamera, GPSTrackingPosition gps)
        {
            CardItem cardItem = _Card.GetCardItemByField(field);
            if (_ActionListener.CreatePageActionStarter().UploadBlob(_PageIndex, cardItem, byCamera ? BlobActionOption.UploadByCamera : BlobActionOption.None, GetItemCaption(field), null, gps, null))
            {
                _SignatureItem = cardItem;
                _GPSPostionForUpload = gps;
            }
        }

        /// <summary>
        /// Passes the content to the platform save handler.
        /// </summary>
        public void SaveBlob(String content, String name, MNRect buttonRect)
        {
            MNPlatform.Inst.FileOpenSaveHandler.Save(content, name, buttonRect);
        }

        /// <returns>index of the updated image in the associated CacheableImageRow.CacheableImages</returns>
        private int UpdateCacheableImage(String filePath, Field field, out CardItemRow imageRow)
        {
            // Sets or clears the cached file of one image in the single image row.
            imageRow = _Rows.First(row => row.IsCacheableImage);

            CacheableImageInfo imageInfo = imageRow.CacheableImages.First(inf => inf.FieldName == field.Name);
            imageInfo.ImagePath = filePath;

            return imageRow.CacheableImages.IndexOf(imageInfo);
        }

        /// <summary>
        /// A null item creates the page's own report. Items that are neither PDF nor Excel ask
        /// first with a remember option, and cardItem is never null on that branch.
        /// </summary>
        private void CreateReport(CardItem cardItem, MNRect rect)
        {
            bool isPdfOrExcel = cardItem == null || cardItem.Field.IsPDF || cardItem.Field.IsExcel;
            string id = cardItem == null ? _Card.Page.Name : cardItem.Field.FunctionName;
            string caption = cardItem == null ? _Card.Page.LocalizedName : cardItem.Field.LocalizedName;

            if (!isPdfOrExcel)
            {
                string settingId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.FunctionButton, _Card.Page, id);
                ExecuteFunctionWithQuestion(settingId, caption, (gps) => StartReportCreating(cardItem, gps, rect), cardItem.Field.RecordGPS, null);
            }
            else
            {
                Action<GPSTrackingPosition> action =
                    (gps) => StartReportCreating(cardItem, null, rect);
                GPSPositionHandler.HandleGPSRecordIfNeeded(cardItem != null && cardItem.Field.RecordGPS, action);
            }
        }

        private void StartReportCreating(CardItem cardItem, GPSTrackingPosition gps, MNRect rect)
        {
            _ActionListener.CreatePageActionStarter().CreateReport(_PageIndex, cardItem, gps, rect);
        }

        /// <summary>
        /// Without a parent hierarchy the result is empty; otherwise the listener finds the parent
        /// cards.
        /// </summary>
        IList<Card> GetParentCards()
        {
            if (_ParentHierarchyItem == null)
            {
                return new Card[0];
            }

            return _ActionListener.GetParentCards(_TagName, _ParentHierarchyItem);
        }

        /// <summary>
        /// Runs the field's on-pressed script or operation with the optional position.
        /// </summary>
        private void StartOnPressedScriptExecution(Field field, GPSTrackingPosition gps)
        {
            _ActionListener.CreatePageActionStarter().ExecuteOnPressedScriptOrOperation(_PageIndex, field, gps);
        }

        /// <summary>
        /// Favorites store report cards with their report filters and other cards with their normal
        /// filters, all as predefined filters.
        /// </summary>
        protected override void GetFavoriteInfo(out Page page, out bool isReport, out bool isList, out IList<ListFilterCriteria> filterCriterias, out bool isMapMode)
        {
            isList = false;
            isReport = Type == CardControllerType.Report;
            page = _Card.Page;
            filterCriterias = (isReport ? _Card.GetFiltersForReport() : _Card.GetFilters()).Select(f => new ListFilterCriteria(f, ListFilterType.Predefined, false)).ToList();
            isMapMode = false;
        }

        /// <summary>
        /// A favorite switches the tag name and title and disables the navigation panel for good,
        /// then rebuilds the toolbar and hides the bar.
        /// </summary>
        protected override void OnAddedToFavorites(FavoriteItem favorite)
        {
            _TagName = TagNameHelper.GetCardTagNameByFavoriteId(FavoriteId);
            _Title = favorite.Name;

            StartTitlebarChangeTracking();
            _TitlebarDescriptor.SetTitle(Page.LocalizedName, GetTitleSecondLine());
            _View.ShowTitlebarChanges(_TitleBarChanges);

            _NavigationPanelSetting = NavigationPanelSetting.NotPossible;
            ResetToolbarItems();
            _View.ShowHideNavigationBar(false);
        }

        public override string GetSingleLineTitle()
        {
            return CardTitleHelper.GetTitle(_Card, false);
        }

        /// <summary>
        /// The title descriptor carries only the second line; the first is left null.
        /// </summary>
        public override TitlebarDescriptor GetTitle()
        {
            TitlebarDescriptor result = new TitlebarDescriptor(_TitleBarChanges);
            result.SetTitle(null, GetTitleSecondLine());
            return result;
        }

        /// <summary>
        /// Order: workflow title, explicit title, favorite name, then the card's own title.
        /// </summary>
        string GetTitleSecondLine()
        {
            if (_WorkflowWizardHelper.Title != null)
            {
                return _WorkflowWizardHelper.Title;
            }

            if (_Title != null)
            {
                return _Title;
            }

            if (FavoriteId != null)
            {
                FavoriteItem favorite = SessionManager.Instance.FavoritesManager.Get(FavoriteId);
                if (favorite != null)
                {
                    return favorite.Name;
                }
            }

            return CardTitleHelper.GetTitle(_Card, true);
        }

        /// <summary>
        /// Refreshes the title and reloads with a toolbar reset, because workflow stages change
        /// which rows and items apply.
        /// </summary>
        private void RefreshUI()
        {
            StartTitlebarChangeTracking();
            _TitlebarDescriptor.SetTitle(Page.LocalizedName, GetTitleSecondLine());
            _View.ShowTitlebarChanges(_TitleBarChanges);
            
            StartReload(true, false);
        }

        /// <summary>
        /// Closes any open toolbar first, because its items are replaced. The toolbar is hidden
        /// when empty.
        /// </summary>
        private void ResetToolbarItems()
        {
            CloseToolbarIfOpened();
            _ToolbarItems = CollectToolbarItems(true);
            _View.SetToolBarItems(_ToolbarItems);
            _View.SetToolbarVisibility(_ToolbarItems.Count > 0, _IsLongerToolbarCaptionDisplayedSetting);
            _ActionListener.OnToolbarReset(_TagName);
        }

        /// <summary>
        /// Collects items for the current type, navigation setting, hidden list, failed entry,
        /// caption mode and read state.
        /// </summary>
        IList<MNMenuItem> CollectToolbarItems(bool checkConfigurableVisibility)
        {
            return new CardToolbarItemCollector(_Card, _FieldsControl, _WorkflowWizardHelper, checkConfigurableVisibility)
                .Collect(Type, _NavigationPanelSetting, LoadHiddenFieldNames(), _FailedChangeLogItem, LongerToolbarCaptionDisplayed, _IsRead);
        }

        /// <summary>
        /// Finds the top-level item that contains the child at any depth, together with the group
        /// directly holding it.
        /// </summary>
        private void GetGroupMenuItem(IList<MNMenuItem> menuItems, MNMenuItem childMenuItem, out MNMenuItemGroup foundGroupMenuItem, out MNMenuItem rootMenuItem)
        {
            foundGroupMenuItem = null;
            rootMenuItem = null;

            foreach (MNMenuItem menuItem in menuItems)
            {
                if (menuItem is MNMenuItemGroup)
                {
                    foundGroupMenuItem = GetGroupMenuItem((MNMenuItemGroup)menuItem, childMenuItem);
                    if (foundGroupMenuItem != null)
                    {
                        rootMenuItem = menuItem;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Searches depth first and returns the group that directly holds the child, or null.
        /// </summary>
        private MNMenuItemGroup GetGroupMenuItem(MNMenuItemGroup groupMenuItem, MNMenuItem childMenuItem)
        {
            foreach (MNMenuItem subMenuItem in groupMenuItem.Items)
            {
                if (childMenuItem == subMenuItem)
                {
                    return groupMenuItem;
                }

                if (subMenuItem is MNMenuItemGroup)
                {
                    MNMenuItemGroup result = GetGroupMenuItem((MNMenuItemGroup)subMenuItem, childMenuItem);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Flattens the toolbar and returns every field item of that field at any depth.
        /// </summary>
        private IList<MNFieldMenuItem> GetToolbarItemsByField(IList<MNMenuItem> menuItems, Field field)
        {
            List<MNFieldMenuItem> result = new List<MNFieldMenuItem>();
            foreach (MNMenuItem menuItem in menuItems)
            {
                if (menuItem is MNMenuItemGroup)
                {
                    result.AddRange(GetToolbarItemsByField(((MNMenuItemGroup)menuItem).Items, field));
                }
                else if (menuItem is MNFieldMenuItem && ((MNFieldMenuItem)menuItem).Field.Name == field.Name)
                {
                    result.Add((MNFieldMenuItem)menuItem);
                }
            }
            return result;
        }

        /// <summary>
        /// Runs a field's toolbar entry: one item runs at once; several items open the field's blob
        /// menu or its group, at the top-level button. It returns false when the field has no
        /// toolbar item.
        /// </summary>
        public bool ExecuteToolbarItem(CardItem cardItem)
        {
            IList<MNFieldMenuItem> menuItems = GetToolbarItemsByField(_ToolbarItems, cardItem.Field);
            if (menuItems.Count == 1)
            {
                OnToolBarClicked(menuItems[0].Id, _View.GetToolbarItemRect(menuItems[0].Id));
                return true;
            }
            else if (menuItems.Count > 1)
            {
                MNMenuItemGroup foundGroupMenuItem;
                MNMenuItem rootMenuItem;
                GetGroupMenuItem(_ToolbarItems, menuItems[0], out foundGroupMenuItem, out rootMenuItem);
                if (foundGroupMenuItem != null)
                {
                    if (ShowImageOrPdfMenu(cardItem, _View.GetToolbarItemRect(rootMenuItem.Id), false, true))
                    {
                        return true;
                    }
                    OnToolBarClicked(foundGroupMenuItem.Id, _View.GetToolbarItemRect(rootMenuItem.Id));
                    return true;
                }
            }
            return false;
        }

        public void ExecuteParentAction(string toolbarItemId, MNRect rect, ParentActionParameters parameters)
        {
            // A caller that needs no confirmation counts as a "yes". Otherwise null makes the
            // handler ask.
            var yesAnswered = parameters != null && !parameters.IsConfirmationDialogDisplayingNeeded ? true : (bool?)null;
            OnToolBarClicked(toolbarItemId, rect, yesAnswered, parameters);
        }

        /// <summary>
        /// Before loading finishes, the request is stored and replayed by OnLoaded.
        /// </summary>
        public void ExecuteFCEdit(Card card, Field field)
        {
            if (!_IsLoaded)
            {
                _FCEditFieldByOpen = field;
                return;
            }
            CardItem cardItem = card.GetCardItemByField(field);
            if (field.IsDisplayInMenu)
            {
                ExecuteToolbarItem(cardItem);
            }
            else
            {
                OnItemClicked(cardItem, null, true);
            }
        }

        public override void OnToolBarClicked(string id, MNRect rect, bool? yesAnswered)
        {
            OnToolBarClicked(id, rect, yesAnswered, null);
        }

        /// <summary>
        /// Checks run in order: "show more", sync-repair ids (even while sending), the busy card,
        /// delayed creation, then unsent edits. Only after these does the item run.
        /// </summary>
        public void OnToolBarClicked(string id, MNRect rect, bool? yesAnswered, ParentActionParameters parameters)
        {
            try
            {
                if (id == "TOOLBAR_BUTTON_ID_SHOW_MORE")
                {
                    _View.HandleToolbarShow();
                    return;
                }

                if (HandleSynchRepairAction(id))
                {
                    return;
                }

                if (_Card.IsUpdateInProgress)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.WARNING_UPDATE_IN_PROGRESS);
                    return;
                }

                bool isReturnNeeded;
                MNMenuItem toolbarItem = FindToolbarItem(id);
                // During delayed creation only the ids in MENU_ITEM_ID_ENABLED_WITHOUT_KEY work.
                // Otherwise unsent edits block actions that do not update the card themselves.
                if (CheckIfIsInDelayedCreationPhase(id, out isReturnNeeded))
                {
                    if (isReturnNeeded)
                    {
                        return;
                    }
                }
                else if (_Card.GetModifiedItems().Count() > 0 && Type == CardControllerType.Normal && !IsAutoUpdateToolbarItem(toolbarItem))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.WARNING_UPDATE_IN_PROGRESS);
                    return;
                }

                Trace.LogInfo("[::] Toolbar clicked: " + id);

                InterruptBarcodeProcessing();

                // View setting items run their own handler.
                if (toolbarItem is MNViewSettingMenuItem)
                {
                    HandleViewSettingMenuItemClick(id);
                }
                else if (toolbarItem is MNMenuItemGroup)
                {
                    // Groups refuse to open when any item inside is blocked during delayed
                    // creation; a group that can run directly does so.
                    MNMenuItemGroup groupMenuItem = (MNMenuItemGroup)toolbarItem;
                    if (CheckToolbarItemsCancelled(groupMenuItem.Items))
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.WARNING_FILL_KEYS);
                        return;
                    }

                    MNMenuItem directlyExecuteableMenuItem = groupMenuItem.DirectlyExecuteableMenuItem;
                    if (directlyExecuteableMenuItem != null)
                    {
                        OnToolBarClicked(directlyExecuteableMenuItem.Id, rect);
                        return;
                    }

                    ShowToolbarContextMenu(groupMenuItem.Items, rect, null, null, OnToolBarClicked);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_DISPLAY_IN_MENU_"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_DISPLAY_IN_MENU_");
                    // RFID items need RFID enabled for the login; otherwise the click is ignored.
                    if (cardItem.IsRFID)
                    {
                        if (!SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled"))
                        {
                            return;
                        }
                        _ActionListener.CreatePageActionStarter().OpenRFIDList(this.PageIndex, cardItem);
                    }
                    else
                    {
                        // RFID finish fields end here, shown as a summary question or ignored.
                        if (CallRFIDFinish(cardItem, parameters))
                        {
                            return;
                        }

                        if (cardItem.IsFlowFieldReport)
                        {
                            ShowFlowFieldReport(cardItem);
                        }
                        else if (cardItem.IsFlowField)
                        {
                            if (cardItem.IsFlowFieldCard)
                            {
                                ShowFlowFieldCard(cardItem);
                            }
                            else
                            {
                                ShowFlowFieldList(cardItem);
                            }
                        }
                        else
                        {
                            if (yesAnswered != null && !yesAnswered.Value)
                            {
                                return;
                            }

                            // Fields shown on the toolbar in this workflow stage without GPS run
                            // without asking.
                            if (_WorkflowWizardHelper.IsDisplayOnToolbarInCurrentStage(cardItem.Field, null) && !cardItem.Field.RecordGPS)
                            {
                                StartOnPressedScriptExecution(cardItem.Field, null);
                                return;
                            }

                            string settingId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.FunctionButton, Page, cardItem.Field);
                            ExecuteFunctionWithQuestion(settingId, GetItemCaption(cardItem), (gps) => StartOnPressedScriptExecution(cardItem.Field, gps), cardItem.Field.RecordGPS, yesAnswered);
                        }
                    }
                }
                else if (id.StartsWith("MENU_ID_FUNCTION_"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_FUNCTION_");
                    // On report cards, function buttons create reports.
                    if (Type == CardControllerType.Report)
                    {
                        CreateReport(cardItem, rect);
                    }
                    else
                    {
                        if (yesAnswered != null && !yesAnswered.Value)
                        {
                            return;
                        }

                        Action<GPSTrackingPosition> action = (gps) =>
                        {
                            if (CallRFIDFinish(cardItem, parameters))
                            {
                                return;
                            }
                            _ActionListener.CreatePageActionStarter().ExecuteFunction(_PageIndex, cardItem, gps, rect);
                        };

                        if (_WorkflowWizardHelper.IsDisplayOnToolbarInCurrentStage(cardItem.Field, null) && !cardItem.Field.RecordGPS)
                        {
                            action(null);
                        }
                        else if (cardItem.Field.IsPDF || cardItem.Field.IsExcel || (yesAnswered != null && yesAnswered.Value))
                        {
                            action(null);
                        }
                        else
                        {
                            string settingId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.FunctionButton, Page, cardItem.Field);
                            ExecuteFunctionWithQuestion(settingId, GetItemCaption(cardItem), action, cardItem.Field.RecordGPS, yesAnswered);
                        }
                    }
                }
                else if (id.StartsWith("MENU_ID_PREFIX_BLOB_DOWNLOAD_"))
                {
                    CardItem cardItem;
                    BlobActionOption option = BlobActionOption.None;
                    // The save prefix is checked first; any other download id is read as a view
                    // download.
                    if (id.StartsWith("MENU_ID_PREFIX_BLOB_DOWNLOAD_SAVE"))
                    {
                        cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_BLOB_DOWNLOAD_SAVE");
                        option = BlobActionOption.DownloadAndSave;
                    }
                    else
                    {
                        cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW");
                        option = BlobActionOption.DownloadAndView;
                    }

                    ExecuteBlobFunction(cardItem, FunctionExecuter.BlobFunctionMode.EXP, option, rect);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_SIGNATURE_DOWNLOAD"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_SIGNATURE_DOWNLOAD");
                    ExecuteBlobFunction(cardItem, FunctionExecuter.BlobFunctionMode.EXP, BlobActionOption.DownloadAndView, rect);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY");
                    ExecuteBlobFunction(cardItem, FunctionExecuter.BlobFunctionMode.IMP, BlobActionOption.None, rect);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA");
                    ExecuteBlobFunction(cardItem, FunctionExecuter.BlobFunctionMode.IMP, BlobActionOption.UploadByCamera, rect);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_SIGNATURE_UPLOAD"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_SIGNATURE_UPLOAD");
                    ExecuteBlobFunction(cardItem, FunctionExecuter.BlobFunctionMode.IMP);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_BLOB_DELETE"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_BLOB_DELETE");
                    ExecuteBlobFunction(cardItem, FunctionExecuter.BlobFunctionMode.DEL, yesAnswered);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_SIGNATURE_DELETE"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_SIGNATURE_DELETE");
                    ExecuteBlobFunction(cardItem, FunctionExecuter.BlobFunctionMode.DEL);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_HTML_PRINTING"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_HTML_PRINTING");
                    _ActionListener.CreatePageActionStarter().PrintHtml(_PageIndex, cardItem.Field, rect);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_ZPL_PRINTING"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_ZPL_PRINTING");
                    _ActionListener.CreatePageActionStarter().PrintZpl(_PageIndex, cardItem.Field);
                }
                else if (id.StartsWith("MENU_ID_PREFIX_BLOB_SEND"))
                {
                    var cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_BLOB_SEND");
                    ExecuteBlobFunction(cardItem, FunctionExecuter.BlobFunctionMode.EXP, BlobActionOption.Send, rect);
                }
                else
                {
                    switch (id)
                    {
                        // A remembered choice or a preset "yes" deletes at once. Otherwise the
                        // question's checkbox is saved only when OK is pressed.
                        case "MENU_ID_DELETE":
                            if (yesAnswered != null && !yesAnswered.Value)
                            {
                                return;
                            }
                            string rememberId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.DeleteCard, _Card.Page);
                            if (SessionManager.Instance.SettingsByLogin.LoadSettingBool(rememberId) || (yesAnswered != null && yesAnswered.Value))
                            {
                                Delete();
                            }
                            else
                            {
                                MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(Strings.WARNING_TITLE, Strings.DELETE_QUESTION, Strings.QUESTION_DIALOG_DONT_ASK, false,
                                    (ok, isChecked) =>
                                    {
                                        if (!ok)
                                        {
                                            return;
                                        }
                                        if (isChecked)
                                        {
                                            SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, true);
                                        }
                                        Delete();
                                    });
                            }
                            break;

                        case "MENU_ID_CREATE_REPORT":
                            CreateReport(null, rect);
                            break;

                        case "MENU_ID_REFRESH":
                            RefreshCard();
                            break;

                        // Export reports its own errors for empty names, empty phone numbers and
                        // existing contacts.
                        case "MENU_ID_EXPORT":
                            try
                            {
                                MNPlatform.Inst.ContactImportExportHelper.Export(_Card, OnExportCompleted);
                            }
                            catch (EmptyContactNameException)
                            {
                                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_EXPORT_EMPTY_NAME);
                            }
                            catch (EmptyPhoneNumberException)
                            {
                                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_EXPORT_EMPTY_PHONE_NUMBER);
                            }
                            catch (AlreadyExistsException)
                            {
                                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_EXPORT_NAME_ALREADY_EXISTS);
                            }
                            break;

                        case "MENU_ID_IMPORT":
                            MNPlatform.Inst.ContactImportExportHelper.Import(_Card, OnImportCompleted);
                            break;

                        case "MENU_ID_WORKFLOW_NEXT":
                            Action<bool> goToNext = (withSkip) =>
                                {
                                    _WorkflowWizardHelper.GoToNextStage(withSkip);
                                    RefreshUI();
                                };

                            // Skippable stages ask first. A preset "no" does nothing.
                            if (_WorkflowWizardHelper.IsCurrentStageSkippable())
                            {
                                if (yesAnswered != null)
                                {
                                    if (yesAnswered.Value)
                                    {
                                        goToNext(true);
                                    }
                                }
                                else
                                {
                                    ShowWorkflowSkippableMessage(goToNext);
                                }
                            }
                            else
                            {
                                goToNext(false);
                            }
                            break;

                        case "MENU_ID_WORKFLOW_PREV":
                            _WorkflowWizardHelper.GoToPreviousStage();
                            RefreshUI();
                            break;

                        case "MENU_ID_WORKFLOW_FINISH":
                            _WorkflowWizardHelper.Finish();
                            RefreshUI();
                            break;
                        // Toggles the read state of the card.
                        case "MENU_ID_MAKE_READ_UNREAD":
                            MakeRead(!_IsRead.Value);
                            break;
                    }
                }
            }
            catch (Exception exc)
            {
                // Offline logic errors are handled by the offline executor; any other error is
                // shown.
                Trace.LogError(exc);
                if (OfflineLogicExecutor.HandleOfflineLogicError(exc))
                {
                    return;
                }
                ErrorHelper.ShowError(exc);
            }
        }

        /// <summary>
        /// Returns true whenever the card is in delayed creation. isReturnNeeded is set, with a
        /// warning, when the id is not allowed then.
        /// </summary>
        private bool CheckIfIsInDelayedCreationPhase(string id, out bool isReturnNeeded)
        {
            if (_Card.IsInDelayedCreationPhase())
            {
                if (!MENU_ITEM_ID_ENABLED_WITHOUT_KEY.Contains(id))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.WARNING_FILL_KEYS);
                    isReturnNeeded = true;
                }
                else
                {
                    isReturnNeeded = false;
                }
                return true;
            }
            isReturnNeeded = false;
            return false;
        }

        /// <summary>
        /// Marks actions that can run while edits are still unsent. RFID, RFID finish and flow
        /// field report items need a saved card first.
        /// </summary>
        private bool IsAutoUpdateToolbarItem(MNMenuItem toolbarItem)
        {
            if (toolbarItem is MNMenuItemGroup)
            {
                return false; //cannot occur because it is decomposed
            }
            else if (toolbarItem.Id.StartsWith("MENU_ID_PREFIX_DISPLAY_IN_MENU_"))
            {
                var cardItem = GetCardItemByPrefix(toolbarItem.Id, "MENU_ID_PREFIX_DISPLAY_IN_MENU_");
                if (cardItem.IsRFID || _Card.Page.IsRFIDFinishField(cardItem.Field) || cardItem.IsFlowFieldReport)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (toolbarItem.Id.StartsWith("MENU_ID_FUNCTION_"))
            {
                return true; //view reports etc
            }
            return false;
        }

        /// <summary>
        /// Returns true for RFID finish fields even with RFID disabled, in which case nothing is
        /// shown. parameters must be RFID finish parameters.
        /// </summary>
        private bool CallRFIDFinish(CardItem cardItem, ParentActionParameters parameters)
        {
            if (_Card.Page.IsRFIDFinishField(cardItem.Field))
            {
                if (SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled"))
                {
                    ParentActionParametersRFIDFinish par = (ParentActionParametersRFIDFinish)parameters;
                    StringBuilder sb = new StringBuilder();
                    // Expected and found counts are listed only when at least one is known; a
                    // missing one shows as 0.
                    if (par.CountOfExpected != null || par.CountOfFound != null)
                    {
                        sb.AppendFormat("{0}: {1}", Strings.RFID_EXPECTED, par.CountOfExpected.GetValueOrDefault());
                        sb.AppendLine();
                        sb.AppendFormat("{0}: {1}", Strings.RFID_PROGRESS_FOUND, par.CountOfFound.GetValueOrDefault());
                        sb.AppendLine();
                    }
                    sb.AppendFormat("{0}: {1}", Strings.RFID_NEW, par.CountOfNew);
                    sb.AppendLine();
                    sb.AppendFormat("{0}: {1}", Strings.RFID_FAILED, par.CountOfFailed);
                    sb.AppendLine();
                    // Counts under the signal threshold get their own section only when any of
                    // them is above zero.
                    if (par.CountOfFoundRSSIFiltered > 0 || par.CountOfNewRSSIFiltered > 0 || par.CountOfFailedRSSIFiltered > 0)
                    {
                        sb.AppendLine();
                        sb.AppendLine(Strings.RFID_UNDER_RSSI_TRESHOLD);
                        sb.AppendFormat("{0}: {1}", Strings.RFID_PROGRESS_FOUND, par.CountOfFoundRSSIFiltered);
                        sb.AppendLine();
                        sb.AppendFormat("{0}: {1}", Strings.RFID_NEW, par.CountOfNewRSSIFiltered);
                        sb.AppendLine();
                        sb.AppendFormat("{0}: {1}", Strings.RFID_FAILED, par.CountOfFailedRSSIFiltered);
                        sb.AppendLine();
                    }
                    sb.AppendLine();
                    sb.AppendFormat(Strings.FUNCTION_CALL_QUESTION, GetItemCaption(cardItem));
                    MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.RFID_FINISH_SUMMARY_TITLE, sb.ToString(), yes =>
                        {
                            if (yes)
                            {
                                _ActionListener.CreatePageActionStarter().FinishRFID(PageIndex + 1, cardItem, par.RSSIFilterValue);
                            }
                        });
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Goes to the next stage with skip only on "yes".
        /// </summary>
        private void ShowWorkflowSkippableMessage(Action<bool> goToNext)
        {
            Action<bool> action = yes =>
            {
                if (yes)
                {
                    goToNext(true);
                }
            };
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WORKFLOW_SKIP, action);
        }

        private CardItem GetCardItemByPrefix(String id, String prefix)
        {
            // The text after the prefix is an index into _Card.Items. Example:
            // "MENU_ID_FUNCTION_7" gives item 7. A suffix that is not a number throws a
            // FormatException.
            int index = int.Parse(id.Substring(prefix.Length));
            return _Card.Items[index];
        }

        /// <summary>
        /// Exposes the card currently shown.
        /// </summary>
        public Card GetCard()
        {
            return _Card;
        }

        /// <summary>
        /// Hands back the card, its parent cards and the parent hierarchy item together.
        /// </summary>
        public void GetCardInfo(out Card card, out IList<Card> parentCards, out ChangeLogHierarchyItem parentHierarchy)
        {
            card = _Card;
            parentCards = GetParentCards();
            parentHierarchy = _ParentHierarchyItem;
        }

        /// <summary>
        /// Recursive. During delayed creation, any item not on the allowed list cancels the group.
        /// Example: a group with MENU_ID_REFRESH and MENU_ID_FUNCTION_2 is cancelled.
        /// </summary>
        private bool CheckToolbarItemsCancelled(List<MNMenuItem> subMenuItems)
        {
            if (_Card.IsInDelayedCreationPhase() &&
                !subMenuItems.All(subMenuItem => MENU_ITEM_ID_ENABLED_WITHOUT_KEY.Contains(subMenuItem.Id)))
            {
                return true;
            }
            foreach (MNMenuItemGroup subMenuItem in subMenuItems.Where(subMenuItem => subMenuItem is MNMenuItemGroup))
            {
                if (CheckToolbarItemsCancelled(subMenuItem.Items))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Searches the current toolbar by id.
        /// </summary>
        MNMenuItem FindToolbarItem(string id)
        {
            return FindToolbarItem(_ToolbarItems, id);
        }

        public override void OnMainMenuItemClicked(string id)
        {
            base.OnMainMenuItemClicked(id);
        }

        private void ShowFlowFieldReport(CardItem cardItem)
        {
            ShowFlowFieldReport(cardItem, FlowFieldListOpenType.WithScroll);
        }

        /// <summary>
        /// Opens the flow field report with the given open type.
        /// </summary>
        private void ShowFlowFieldReport(CardItem cardItem, FlowFieldListOpenType openType)
        {
            _ActionListener.CreatePageActionStarter().OpenFlowFieldReport(_PageIndex, cardItem, openType);
        }

        /// <summary>
        /// Toggles the panel, saves the choice for this page name, and rebuilds the toolbar so its
        /// toggle item matches.
        /// </summary>
        private void ShowHideNavigationPanel()
        {
            if (_NavigationPanelSetting == NavigationPanelSetting.Visible)
            {
                _View.ShowHideNavigationBar(false);
                _NavigationPanelSetting = NavigationPanelSetting.Hidden;
            }
            else
            {
                _View.ShowHideNavigationBar(true);
                _NavigationPanelSetting = NavigationPanelSetting.Visible;
            }
            SessionManager.Instance.NavPanelVisibilityManager.SetVisibility(_Card.Page.Name, _NavigationPanelSetting == NavigationPanelSetting.Visible);
            SessionManager.Instance.NavPanelVisibilityManager.Save();
            
            ResetToolbarItems();
        }

        /// <summary>
        /// Refused, with a warning, while background work runs, and refused during delayed
        /// creation. Any id other than add, first, previous or next moves to the last card.
        /// </summary>
        private bool OnNavigationPanelClicked(string menuItemId)
        {
            if (!this.IsCloseable)
            {
                return false;
            }

            if (_Card.IsInDelayedCreationPhase())
            {
                return false;
            }

            CloseToolbarIfOpened();
            if (menuItemId == NAV_PANEL_BUTTON_ID_ADD)
            {
                _ActionListener.CreatePageActionStarter().NavigationCreate(_PageIndex);
            }
            else
            {
                NavigationType nt;
                if (menuItemId == NAV_PANEL_BUTTON_ID_FIRST)
                {
                    nt = NavigationType.First;
                }
                else if (menuItemId == NAV_PANEL_BUTTON_ID_PREV)
                {
                    nt = NavigationType.Prev;
                }
                else if (menuItemId == NAV_PANEL_BUTTON_ID_NEXT)
                {
                    nt = NavigationType.Next;
                }
                else
                {
                    nt = NavigationType.Last;
                }
                _ActionListener.CreatePageActionStarter().NavigationMove(_PageIndex, nt);
            }
            return true;
        }

        /// <summary>
        /// Button order is first, previous, optional add, next and last. Add appears only when the
        /// card allows inserting from the list.
        /// </summary>
        private IList<MNMenuItem> CreateNavigationPanelItems()
        {
            List<MNMenuItem> items = new List<MNMenuItem>();

            items.Add(new MNMenuItem(NAV_PANEL_BUTTON_ID_FIRST, null, IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_first, IconViewType.Toolbar)));
            items.Add(new MNMenuItem(NAV_PANEL_BUTTON_ID_PREV, null, IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_prev, IconViewType.Toolbar)));
            
            if (_Card.InsertWithListAllowed)
            {
                items.Add(new MNMenuItem(NAV_PANEL_BUTTON_ID_ADD, null, IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_add, IconViewType.Toolbar)));
            }
            
            items.Add(new MNMenuItem(NAV_PANEL_BUTTON_ID_NEXT, null, IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_next, IconViewType.Toolbar)));
            items.Add(new MNMenuItem(NAV_PANEL_BUTTON_ID_LAST, null, IconFactory.Instance.GetAppImagePath(AppImageType.nav_panel_last, IconViewType.Toolbar)));

            return items;
        }

        /// <summary>
        /// Opens the flow field card.
        /// </summary>
        private void ShowFlowFieldCard(CardItem cardItem)
        {
            _ActionListener.CreatePageActionStarter().OpenFlowFieldCard(_PageIndex, cardItem, FlowFieldListOpenType.WithScroll);
        }

        /// <summary>
        /// Binds the controller to a card, possibly with a new view. The constructor calls it with
        /// a null view.
        /// </summary>
        public void Replace(CardPageInfo cardPageInfo, CardFocusInfo focusInfo, ICardView newCardView)
        {
            this.Page = cardPageInfo.Card.Page;
            _Card = cardPageInfo.Card;
            this.IsVisible = cardPageInfo.IsVisible;

            if (newCardView != null)
            {
                // The old view is destroyed before the new one takes its place.
                _View.Destroy();
                _View = newCardView;
            }
            LoadPageStyle(this.Page.StyleId);

            // A missing field control is replaced by an empty one so lookups never see null.
            _FieldsControl = cardPageInfo.FieldControl ?? new FieldsControl ();
            _WorkflowWizardHelper = cardPageInfo.WorkflowWizardHelper;

            _FailedChangeLogItem = cardPageInfo.FailedChangeLogItem;
            _PredefinedFilters = cardPageInfo.PredefinedFilters;
            _CardItemVisibilityHelper = new CardItemVisibilityHelper(_Card, Type, _FailedChangeLogItem, _PredefinedFilters, _FieldsControl, _WorkflowWizardHelper);

            // The group definition from the page info keeps the previous expand state.
            _ItemGroupsDefinition = cardPageInfo.ItemGroupsDefinition; //previous item groups are stored in state

            _EditedByBarcodeScan = false;
            OpenedByDefaultDrillDown = cardPageInfo.IsDefaultDrillDown;

            // Hides the bar during delayed creation when the user had it visible.
            ShowOrHideNavigationPanelDelayedCreation(_Card);

            _TagName = cardPageInfo.TagName;
            _Title = null;
            _JustCreated = cardPageInfo.JustCreated;
            // Every new card starts at the first image.
            _SelectedCacheableImageIndex = 0;
            _IsRead = cardPageInfo.IsRead;

            // Presented items must be stored before rows are built.
            StorePresentedCardItems(cardPageInfo);
            // The favorite menu is offered once the key is filled.
            SignAsNoFavorite(CalculateFavoriteMenuByCard());

            // Needs the page set above, because the setting is stored per page.
            LoadLongerToolbarCaptionSetting(); //must be after page is set

            ResetRowsAndToolbar(focusInfo, true);
            ShowHidePageFocus(focusInfo);
            StartTitlebarChangeTracking();
            _TitlebarDescriptor.SetTitle(this.Page.LocalizedName, GetTitleSecondLine());
            DisplayTitlebarChanges();

            // The view is re-initialised with the page style after rows and title are set.
            _View.ReInit(PageStyle);

            // Barcode work for the previous card is dropped.
            InterruptBarcodeProcessing();

            // Scrolls to the first presented item.
            if (_PresentedCardItems.Count > 0)
            {
                ScrollToItem(_PresentedCardItems.First().Field);
            }
        }

        /// <summary>
        /// Reload types only rebuild rows and return. Otherwise the old card is compared with the
        /// fresh one. A value edited locally while a request was in flight is carried into the new
        /// card and sent afterwards, so it is not lost.
        /// </summary>
        public void Update(CardPageInfo cardPageInfo, CardControllerUpdateType type,
            IList<Field> deletedFileFields, IList<UploadedFileResultItem> uploadedFiles, bool errorOccured, bool startNewUpdateIfNeeded, CardFocusInfo focusInfo)
        {
            // Reload updates only store the new presented items and rebuild rows, and the toolbar
            // too for the toolbar variant.
            if (type == CardControllerUpdateType.ReloadRows || type == CardControllerUpdateType.ReloadRowsAndToolbar)
            {
                StorePresentedCardItems(cardPageInfo);
                ResetRowsAndToolbar(focusInfo, type == CardControllerUpdateType.ReloadRowsAndToolbar);
                return;
            }

            List<CardItem> valuesToSendList = new List<CardItem>();
            List<KeyValuePair<Field, bool>> originals = new List<KeyValuePair<Field, bool>>();

            StartRowChangeTracking();

            // Compares each old item with the item of the same field in the new card.
            foreach (CardItem item in _Card.Items)
            {
                CardItem other = cardPageInfo.Card.GetCardItemByField(item.Field);

                // Remembers the fields whose server value moved away from what was shown.
                if (!item.ValueOriginal.Equals(other.ValueModified))
                {
                    originals.Add(new KeyValuePair<Field, bool>(item.Field, item.IsModified));
                }
                // Only items that were not part of the finished update are sent again. Items still
                // marked in progress already went with that update.
                if (item.IsModified && !item.ValueModified.Equals(other.ValueModified) && !item.IsUpdateInProgress)
                {
                    // The new item keeps its server original and takes the local edit, so it is
                    // sent again.
                    other.SetRestoredValues(other.ValueOriginal, item.ValueModified);
                    valuesToSendList.Add(item);
                }

                // Rows whose item is no longer busy in the new card lose their progress marker.
                if (item.IsUpdateInProgress && !other.IsUpdateInProgress)
                {
                    CardItemRow row = GetRow(item);
                    if (row != null)
                    {
                        row.IsUpdateInProgress = false;
                    }
                }
            }

            // A deleted image that was shown makes the row show the first image that still has a
            // file.
            if (deletedFileFields != null)
            {
                foreach (var deletedField in deletedFileFields.Where(f => f.IsCacheableImage))
                {
                    CardItemRow imageRow;
                    int deletedImageIndex = UpdateCacheableImage(null, deletedField, out imageRow);
                    // When the image shown was deleted, the view moves to the first image that
                    // still has a file, or to -1 if none is left.
                    if (deletedImageIndex == imageRow.CurrentCacheableImageIndex)
                    {
                        imageRow.CurrentCacheableImageIndex = -1;
                        for (int i = 0; i < imageRow.CacheableImages.Count; i++)
                        {
                            if (!string.IsNullOrEmpty(imageRow.CacheableImages[i].ImagePath))
                            {
                                imageRow.CurrentCacheableImageIndex = i;
                                break;
                            }
                        }
                    }
                }
            }

            // Each uploaded image becomes the selection, so the last one uploaded is shown.
            if (uploadedFiles != null)
            {
                foreach (var uploadedFile in uploadedFiles.Where(uf=>uf.Field.IsCacheableImage))
                {
                    CardItemRow imageRow;
                    _SelectedCacheableImageIndex = UpdateCacheableImage(uploadedFile.Path, uploadedFile.Field, out imageRow);
                }
            }
	
            foreach (CardItem item in _Card.Items)
            {			
                if (item.IsUpdateInProgress && !cardPageInfo.Card.GetCardItemByField(item.Field).IsUpdateInProgress)
                {
                    CardItemRow row = GetRow(item);
                    if (row != null)
                    {
                        row.IsUpdateInProgress = false;
                    }
                }
            }

            // One display covers the cleared markers and the image changes.
            DisplayRowChanges(CardItemRowAction.FinishUpdate);

            // Must be read before _Card is replaced, because it compares the old card's state with
            // the new one.
            bool isTheFirstSuccessReturnAfterDelayedCreation = _Card.IsInDelayedCreationPhase() && !cardPageInfo.Card.IsInDelayedCreationPhase();
            // The new card replaces the old one only after every comparison above.
            _Card = cardPageInfo.Card;
            _TagName = cardPageInfo.TagName;
            _HasFavoriteMenu = cardPageInfo.HasFavoriteMenu;
            _FieldsControl = cardPageInfo.FieldControl ?? new FieldsControl();

            StorePresentedCardItems(cardPageInfo);
            _FailedChangeLogItem = cardPageInfo.FailedChangeLogItem;
            _PredefinedFilters = cardPageInfo.PredefinedFilters;
            _CardItemVisibilityHelper = new CardItemVisibilityHelper(_Card, Type, _FailedChangeLogItem, _PredefinedFilters, _FieldsControl, _WorkflowWizardHelper);

            // Tracking restarts because the rows are rebuilt from the new card below.
            StartRowChangeTracking();
            SetTitle();

            _View.ShowTitlebarChanges(_TitleBarChanges);

            ShowOrHideNavigationPanelDelayedCreation(_Card);

            _Title = null;

            // Rows and toolbar are rebuilt from the new card.
            ResetRowsAndToolbar(focusInfo, true);
            
            ShowHidePageFocus(focusInfo);

            if (focusInfo.IsScrollNeededToBarcodeFocusedField)
            {
                ScrollToItem(focusInfo.BarcodeFocusFieldName);
            }

            // No resend happens while the workflow is about to open a field for editing.
            if (cardPageInfo.FieldToEditByWorkflow == null && startNewUpdateIfNeeded && valuesToSendList.Count > 0 && _Card.PrepareCardForUpdating())
            {
                // Edits made during the round trip go out in one new update; if it does not start,
                // every item is cleared.
                SetIsUpdateInProgress(valuesToSendList, true);
                bool updateStarted = StartUpdateThread();
                if (!updateStarted)
                {
                    SetIsUpdateInProgress(_Card.Items, false);
                }
            }
        }

        /// <summary>
        /// Sets both title lines on the shared title descriptor.
        /// </summary>
        private void SetTitle()
        {
            _TitlebarDescriptor.SetTitle(this.Page.LocalizedName, GetTitleSecondLine());
        }
        
        /// <summary>
        /// Takes the row and image item lists from the page info.
        /// </summary>
        private void StorePresentedCardItems(CardPageInfo cardPageInfo)
        {
            _PresentedCardItems = cardPageInfo.PresentedCardItems;
            _PresentedCacheableImageCardItems = cardPageInfo.PresentedCacheableCardItems;
        }

        private FavoriteMenu CalculateFavoriteMenuByCard()
        {
            return CalculateFavoriteMenuByCard(_Card);
        }

        /// <summary>
        /// No favorite menu until the key is filled.
        /// </summary>
        private static FavoriteMenu CalculateFavoriteMenuByCard(Card card)
        {
            return !card.KeyFilled ? FavoriteMenu.No : FavoriteMenu.Add;
        }

        /// <summary>
        /// Runs stage manipulations from a page action, or from field control when none are given.
        /// </summary>
        private bool HandleStageManipulation(IEnumerable<StageManipulationResultItem> fieldsToValidateFromPageAction)
        {
            return HandleStageManipulation(_Card, _FieldsControl, _WorkflowWizardHelper, fieldsToValidateFromPageAction);
        }

        /// <summary>
        /// Returns true when any manipulation needs a refresh. It does nothing outside a workflow.
        /// </summary>
        public static bool HandleStageManipulation(Card card, FieldsControl fc, WorkflowWizardHelper workflowWizardHelper, IEnumerable<StageManipulationResultItem> fieldsToValidateFromPageAction)
        {
            bool refreshForWorkflowNeeded = false;
            if (!workflowWizardHelper.IsInProgress)
            {
                return refreshForWorkflowNeeded;
            }
            if (fieldsToValidateFromPageAction != null)
            {
                foreach (StageManipulationResultItem resultItem in fieldsToValidateFromPageAction)
                {
                    if (ExecuteStageManipulation(resultItem, workflowWizardHelper))
                    {
                        refreshForWorkflowNeeded = true;
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<StageManipulationType, string> stageManipulationItem in
                    PageActionFieldControl.GetStageManipulatonsFromFieldControl(fc))
                {
                    StageManipulationResultItem resultItem;
                    // Validate and reset entries carry a field name, resolved to a field; the
                    // others carry a stage code.
                    if (stageManipulationItem.Key == StageManipulationType.Validate ||
                        stageManipulationItem.Key == StageManipulationType.ResetField)
                    {
                        resultItem = new StageManipulationResultItem(null, card.Page.GetFieldByName(stageManipulationItem.Value), stageManipulationItem.Key);
                    }
                    else
                    {
                        resultItem = new StageManipulationResultItem(null, stageManipulationItem.Value, stageManipulationItem.Key);
                    }
                    if (ExecuteStageManipulation(resultItem, workflowWizardHelper))
                    {
                        refreshForWorkflowNeeded = true;
                    }
                }
            }
            return refreshForWorkflowNeeded;
        }

        /// <summary>
        /// Field and stage manipulations return their own result. Reset and Finish return false.
        /// </summary>
        private static bool ExecuteStageManipulation(StageManipulationResultItem resultItem, WorkflowWizardHelper workflowWizardHelper)
        {
            switch (resultItem.Type)
            {
                case StageManipulationType.Validate:
                    return workflowWizardHelper.SetFieldValidate(resultItem.Field, true);
                case StageManipulationType.ResetField:
                    return workflowWizardHelper.SetFieldValidate(resultItem.Field, false);
                case StageManipulationType.ResetStage:
                    return workflowWizardHelper.StageValidate(resultItem.StageCategoryCode, false);
                case StageManipulationType.FinishStage:
                    return workflowWizardHelper.StageValidate(resultItem.StageCategoryCode, true);
                case StageManipulationType.Reset:
                    workflowWizardHelper.Reset();
                    break;
                case StageManipulationType.Finish:
                    workflowWizardHelper.Finish();
                    break;
            }
            return false;
        }

        /// <summary>
        /// Acts only when the user chose a visible panel: hidden during delayed creation, shown
        /// afterwards.
        /// </summary>
        private void ShowOrHideNavigationPanelDelayedCreation(Card newCard)
        {
            if (_NavigationPanelSetting == NavigationPanelSetting.Visible)
            {
                if (!newCard.IsInDelayedCreationPhase())
                {
                    _View.ShowHideNavigationBar(true);
                }
                else
                {
                    _View.ShowHideNavigationBar(false);
                }
            }
        }

        /// <summary>
        /// The favorite item is hidden until every key is filled.
        /// </summary>
        protected override MNMenuItem GetFavoriteMenuItem()
        {
            MNMenuItem favoritesMenuItem = base.GetFavoriteMenuItem();
            if (!_Card.AllKeysFilled)
            {
                return null;
            }
            return favoritesMenuItem;
        }

        /// <summary>
        /// Uses the field-control caption for the item's field.
        /// </summary>
        string GetItemCaption(CardItem item)
        {
            return GetItemCaption(item.Field);
        }

        string GetItemCaption(Field field)
        {
            return ListAndCardPageInfo.GetFieldCaptionByFC(_FieldsControl, field);
        }

        public override string GetPageImagePath()
        {
            return SessionManager.Instance.FileHelper.GetPageImagePath(Page);
        }

        /// <summary>
        /// Manual clicks use the 1000 ms window.
        /// </summary>
        void IncreaseDecrease(CardItem item, bool increase)
        {
            IncreaseDecrease(item, increase, 1000, false);
        }

        /// <summary>
        /// Steps a numeric field by its increment. Decimal fields add the step to the current
        /// value, treated as 0 when empty (2.5 + 1 = 3.5). Integer fields round the step first with
        /// Math.Round, which rounds halves to even: a step of 0.5 adds 0 and a step of 1.5 adds 2.
        /// Returns true only when a value was set and the debounce timer was started.
        /// </summary>
        bool IncreaseDecrease(CardItem item, bool increase, int interval, bool isEditedByBarcodeScan)
        {
            if (item.IsUpdateInProgress)
            {
                Trace.LogDebug("CardController::IncreaseDecrease: item.IsUpdateInProgress = true, timer not started");
                return false;
            }
            String value = item.GetValue(CardItemValueType.Modified).GetReal();
            String newValue;
            double incrementValue = item.Field.GetIncrementValue();
            double step = increase ? incrementValue : -incrementValue;

            try
            {
                IFieldValue newFieldValue = null;
                if (item.Field.IsDecimal)
                {
                    double? curValue = ((DecimalFieldValue)item.ValueModified).RealObject;
                    if (curValue == null)
                    {
                        curValue = 0;
                    }
                    double? nValue = curValue + step;
                    newFieldValue = new DecimalFieldValue(nValue);
                    newValue = newFieldValue.GetReal();
                }
                else if (item.Field.IsInteger)
                {
                    int? curValue = ((IntegerFieldValue)item.ValueModified).RealObject;
                    if (curValue == null)
                    {
                        curValue = 0;
                    }
                    // The cast rounds first. Example: a step of 2.6 becomes 3.
                    int? nValue = curValue + (int)Math.Round(step);
                    newFieldValue = new IntegerFieldValue(nValue);
                    newValue = newFieldValue.GetReal();
                }
                else
                {
                    double nValue = int.Parse(item.ValueModified.GetReal()) + step;
                    newValue = nValue.ToString();
                }

                // Only decimal and integer values are checked against the limits.
                if (newFieldValue != null)
                {
                    DecimalValidationParameter parameter = CardItemModifyHelper.CreateIntAndDecimalValidationParameter(_Card, item.Field);
                    if (parameter != null)
                    {
                        try
                        {
                            newFieldValue.Validate(parameter);
                        }
                        catch (NumberLimitReachedException exc)
                        {
                            ShowQuantityFieldLimitReachedError(exc.Message);
                            StartIncreaseDecreaseTimer(item, interval, isEditedByBarcodeScan);
                            return false;
                        }
                    }
                }
            }
            catch (FormatException)
            {
                /* workaround for mono bug
                 * in some cases it can happen that for example double.Parse(double.MaxValue.ToString()) not work
                 * exception will be thrown, because
                 * 1. 8.17700005304064E-308 is not valid for mono
                 * 2. 8,17700005304064E-308 is valid for mono
                 * 3. 8.17700005304064E-308
                 * 4. 8,17700005304064E-308
                 * 
                 * For having a correct behaviour on mono we use default value here */
                newValue = "0";
            }
            // An unchanged value still restarts the timer when the item is already modified, so
            // pending changes get sent.
            if (!item.SetTextReal(newValue))
            {
                if (!item.IsModified)
                {
                    return false;
                }
            }

            // The row shows the new value at once, before anything is sent.
            CardItemRow row = GetRow(item);
            if (row != null)
            {
                StartRowChangeTracking();
                row.VisibleValue = item.GetVisibleValue();
                row.IsNotAvailable = item.ValueModified.IsNull;
                if (IsModifiedVisibleOnRow())
                {
                    row.IsModified = item.IsModified;
                }
                DisplayRowChanges(CardItemRowAction.IncreaseDecrease);
            }

            StartIncreaseDecreaseTimer(item, interval, isEditedByBarcodeScan);
            return true;
        }

        /// <summary>
        /// Shows the limit message as a toast with an error sound.
        /// </summary>
        private static void ShowQuantityFieldLimitReachedError(string message)
        {
            MNPlatform.Inst.ToastHelper.Show(message);
            PlaySound(false);
        }

        /// <summary>
        /// Debounces quantity changes. Each call stops the timer, records the field and restarts
        /// the countdown, so rapid clicks add up locally. Only after the interval passes with no
        /// further click are all recorded fields sent together in a single update.
        /// </summary>
        void StartIncreaseDecreaseTimer(CardItem item, int interval, bool isEditedByBarcodeScan)
        {
            // Created on first use.
            if (_IncreaseDecreaseTimer == null)
            {
                _IncreaseDecreaseTimer = MNPlatform.Inst.CreateTimer();
            }
            // Stopping first restarts the countdown with each click.
            _IncreaseDecreaseTimer.Stop();

            // The list can hold the same field more than once; the timer callback removes
            // duplicates before updating.
            _QuantityChangeInProgressFields.Add(item.Field);
            if (isEditedByBarcodeScan)
            {
                _IsBarcodeIncDecInProgress = true;
                Trace.LogDebug("_IsBarcodeIncDecInProgress = " + _IsBarcodeIncDecInProgress);

            }
            _IncreaseDecreaseTimer.Start(() =>
            {
                // The timer callback is moved back onto the UI thread, because it touches the
                // card, the rows and the update flow.
                MNPlatform.Inst.BeginInvoke(() =>
                {
                    // The barcode inc/dec flag is cleared before the destroyed check, so it never
                    // stays set after the page closes.
                    if (isEditedByBarcodeScan)
                    {
                        _IsBarcodeIncDecInProgress = false;
                        Trace.LogDebug("_IsBarcodeIncDecInProgress = " + _IsBarcodeIncDecInProgress);
                    }
                    if (_IsDestroyed)
                    {
                        return;
                    }
                    List<CardItem> itemsToRefresh = new List<CardItem>();

                    // Each field is refreshed once, even if it was clicked several times.
                    foreach (Field changedField in _QuantityChangeInProgressFields)
                    {
                        CardItem changedItem = _Card.GetCardItemByField(changedField);
                        if (!itemsToRefresh.Contains(changedItem))
                        {
                            itemsToRefresh.Add(changedItem);
                        }
                    }
                    // Cleared before the update, so clicks during the update start a new round.
                    _QuantityChangeInProgressFields.Clear();

                    StartUpdateIfNeeded(itemsToRefresh, false, false);
                });
            },
            interval);
        }

        /// <summary>
        /// Captures everything needed to restore the page: filters, key, navigation, unsent
        /// modified items and the workflow stage and field states.
        /// </summary>
        public CardState GetState()
        {
            CardState state = new CardState();
            state.PageName = _Card.Page.Name;
            if (_Card.ListPage != null)
            {
                state.ListPageName = _Card.ListPage.Name;
            }
            state.Type = Type;
            state.TagName = TagName;
            state.JustCreated = _JustCreated;
            state.SelectedCacheableImageIndex = _SelectedCacheableImageIndex;
            state.OpenedByDefaultDrillDown = OpenedByDefaultDrillDown;
            // Report cards store no filters here.
            if (Type != CardControllerType.Report)
            {
                foreach (FilterCriteria filter in _Card.GetFilters())
                {
                    state.Filters.Add(new StateFilter(new ListFilterCriteria(filter, ListFilterType.Predefined, false)));
                }
            }
            if (_Card.OfflineCardId != null)
            {
                state.OfflineCardId = _Card.OfflineCardId.Value;
            }
            state.Key = _Card.Key;
            // The navigation flag is false only when NotPossible.
            state.NavigationEnabled = _NavigationPanelSetting != NavigationPanelSetting.NotPossible;
            if (FavoriteId != null)
            {
                state.FavoriteId = FavoriteId.Value;
            }
            if (_ParentHierarchyItem != null)
            {
                state.ParentHierarchyItem = new ParentHierarchyItemState(_ParentHierarchyItem);
            }
            // Sync-failed cards store the failed entry's id.
            if (Type == CardControllerType.SyncFailed)
            {
                state.FailedChangeLogItemId = _FailedChangeLogItem.Id;
            }

            //store modified items
            foreach (CardItem item in _Card.Items.Where(c => c.IsModified))
            {
                state.ModifiedItems.Add(new CardStateModifiedItem(item));
            }

            //store workFlow state
            Dictionary<String, Dictionary<uint, WorkflowWizardHelper.FieldState>> fieldStates;
            uint nextStageNo;
            int previousClickedCount;
            int stageRestarted;
            bool isApplicationRestarted;
            // Reads the workflow's stage, counts and per-field states.
            _WorkflowWizardHelper.GetStateInfo(out fieldStates, out nextStageNo, out previousClickedCount, out stageRestarted, out isApplicationRestarted);
            state.WorkFlowState = new WorkFlowState();
            state.WorkFlowState.CurrentStage = nextStageNo;
            state.WorkFlowState.PreviousClickedCount = previousClickedCount;
            state.WorkFlowState.StageRestarted = stageRestarted;
            state.WorkFlowState.FieldStates = new List<WorkFlowFieldStates>();
            // Each field stores one entry per stage with its mandatory and validated states.
            foreach (string fieldName in fieldStates.Keys)
            {
                WorkFlowFieldStates fieldState = new WorkFlowFieldStates();
                fieldState.FieldName = fieldName;
                fieldState.StageStates = new List<WorkFlowFieldStageState>();
                foreach (KeyValuePair<uint, WorkflowWizardHelper.FieldState> stageStateItem in fieldStates[fieldName])
                {
                    fieldState.StageStates.Add(new WorkFlowFieldStageState(stageStateItem.Key, stageStateItem.Value.IsMandatory, stageStateItem.Value.IsValidated, stageStateItem.Value.MandatoryState));
                }
                state.WorkFlowState.FieldStates.Add(fieldState);
            }
            state.IsVisible = IsVisible;

            return state;
        }

        /// <summary>
        /// Page info for this page's own index.
        /// </summary>
        private CardPageInfo GetPageInfo()
        {
            return (CardPageInfo)GetPageInfo(_PageIndex);
        }

        /// <summary>
        /// Builds a page info snapshot with the card, workflow, field control, grouping and image
        /// selection.
        /// </summary>
        public override PageInfo GetPageInfo(int index)
        {
            CardPageInfo pageInfo = new CardPageInfo(new CardPageInfoConstructorParam(index, TagName, _Card, Type, AddType.NotAdded)
            {
                HierarchyItem = _ParentHierarchyItem,
                Title = GetTitleSecondLine(),
                IsDefaultDrillDown = OpenedByDefaultDrillDown,
                HasFavoriteMenu = _HasFavoriteMenu,
                FavoriteId = FavoriteId,
                IsNavigationPossible = _NavigationEnabled,
                FieldControl = _FieldsControl,
                WorkflowWizardHelper = _WorkflowWizardHelper,
                SelectedCacheableImageIndex = _SelectedCacheableImageIndex,
                ChildHierarchyItem = _ActionListener.GetChildHierarchyItem(TagName),
                ItemGroupsDefinition = _ItemGroupsDefinition,
                IsRead = _IsRead
            });

            // The presented items, visibility and barcodable fields are added after construction.
            pageInfo.SetPresentedCardItems(_PresentedCardItems, _PresentedCacheableImageCardItems, true);
            pageInfo.ShowHide(IsVisible);
            pageInfo.SetOriginalBarcodableFields(_BarcodableFields);

            return pageInfo;
        }

        /// <summary>
        /// Asks the flow field logic how a default drill-down would open, using a fresh page info.
        /// </summary>
        public DefaultDrillDownOpenType GetDefaultDrillDownOpenType(out CardItem drillDownCardItem)
        {
            return PageActionFlowFieldOpen.GetDefaultDrillDownOpenType(GetPageInfo(), null, null, out drillDownCardItem);
        }

        public override void OnNavigatedToAgain(MNNavigationMode mode)
        {
            base.OnNavigatedToAgain(mode);
            _View.ResetNavigationBar(); //workaround

            // Returning from the signature page uploads the file left there, if any, with the GPS
            // position stored when the upload started. The pending state is always cleared
            // afterwards.
            if (mode == MNNavigationMode.Back && _SignatureItem != null)
            {
                string path = SessionManager.Instance.FileHelper.GetSignaturePath(TagName, _Card.Page, _SignatureItem.Field.Name);
                if (MNPlatform.Inst.SystemFileHelper.IsFileExists(path))
                {
                    string caption = GetItemCaption(_SignatureItem);
                    _ActionListener.CreatePageActionStarter().UploadBlob(_PageIndex, _SignatureItem, BlobActionOption.UploadAndDelete, caption, path, _GPSPostionForUpload, null);
                }
                _GPSPostionForUpload = null;
                _SignatureItem = null;
            }
        }

        /// <summary>
        /// The close button closes the page.
        /// </summary>
        protected override void OnCloseClicked()
        {
            Close();
        }

        /// <summary>
        /// False for the two sync-repair types.
        /// </summary>
        private bool IsNotSyncReOpen
        {
            get
            {
                return IsTypeNotSyncReOpen(Type);
            }
        }

        /// <summary>
        /// Static form, also used by CollectPresentedCardItems.
        /// </summary>
        public static bool IsTypeNotSyncReOpen(CardControllerType type)
        {
            return type != CardControllerType.SyncFailedParent && type != CardControllerType.SyncFailed;
        }

        /// <summary>
        /// The key is replaced only when this card belongs to that table and currently holds
        /// oldKey. Null or equal keys leave it unchanged.
        /// </summary>
        public void UpdateKey(int tableNo, string oldKey, String newKey)
        {
            if (_Card.Page.TableNo != tableNo)
            {
                return;
            }
            if (_Card.Key == null || oldKey == null)
            {
                return;
            }
            if (_Card.Key != oldKey)
            {
                return;
            }
            if (_Card.Key == newKey)
            {
                return;
            }

            _Card.ReplaceKey(newKey);
        }

        /// <summary>
        /// Up and Down move row focus and return whether it moved.
        /// </summary>
        public override bool OnKeyDown(int key)
        {
            GlobalShortcut? gs = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (gs != null)
            {
                if (gs == GlobalShortcut.Up || gs == GlobalShortcut.Down)
                {
                    return  _FocusManager.HandleCardRowFocusMove(PageIndex, gs == GlobalShortcut.Up);
                }
            }
            return false;
        }

        /// <summary>
        /// Cancel closes the page when any shortcut is on; everything else needs full shortcuts.
        /// </summary>
        public override bool OnKeyUp(int key)
        {
            if (!ShortcutHelper.IsAnyShortcutEnabled)
            {
                return false;
            }

            GlobalShortcut? gs = SessionManager.Instance.ShortcutSettingsManager.GetGlobal(key);
            if (gs != null)
            {
                if (gs == GlobalShortcut.Cancel)
                {
                    Close();
                    return true;
                }
                if (!ShortcutHelper.IsShortcutEnabled)
                {
                    return false;
                }

                // OK toggles a focused group or taps the focused row. Read-only rows consume the
                // key and do nothing.
                if (gs == GlobalShortcut.Ok)
                {
                    string groupId, fieldName;
                    _FocusManager.GetCardRowFocusedInfoA(PageIndex, out groupId, out fieldName);
                    if (groupId != null)
                    {
                        OnGroupHeaderClicked(_GroupRowsContainer.GetGroup(groupId));
                        return true;
                    }
                    else if (fieldName != null)
                    {
                        CardItem item = _Card.GetCardItemByField(fieldName);
                        if (!_CardItemVisibilityHelper.IsCardItemEditable(item, _WorkflowWizardHelper.IsInProgress))
                        {
                            return true;
                        }
                        // Throws KeyNotFoundException if the focused field has no row.
                        CardItemRow row = _RowsByFieldName[fieldName];
                        RowIndices rowIndices = _GroupRowsContainer.GetRowIndices(fieldName);
                        // The image row goes through the row overload, so the image shown is used.
                        if (item.Field.IsCacheableImage)
                        {
                            OnItemClicked(row, _View.GetRowRect(rowIndices.GroupIndex, rowIndices.RowIndex));
                        }
                        else
                        {
                            OnItemClicked(item, _View.GetRowRect(rowIndices.GroupIndex, rowIndices.RowIndex), false);
                        }
                        return true;
                    }
                    return true;
                }
                else if (gs == GlobalShortcut.FirstExtraAction || gs == GlobalShortcut.SecondExtraAction)
                {
                    string groupId, fieldName;
                    _FocusManager.GetCardRowFocusedInfoA(PageIndex, out groupId, out fieldName);
                    if (fieldName == null)
                    {
                        return true;
                    }
                    CardItemRow row = _RowsByFieldName[fieldName];
                    var extraActions = row.ExtraActions.Where(ea => ea.Id != "EXAC_ID_BARCODE").ToList();
                    if (extraActions.Count == 0)
                    {
                        // Without extra actions, quantity rows step up or down, and the image row
                        // moves to the previous or next image.
                        if (row.IsQuantityVisible)
                        {
                            // row.Index points into _PresentedCardItems.
                            CardItem item = _PresentedCardItems[row.Index];
                            if (gs == GlobalShortcut.FirstExtraAction)
                            {
                                IncreaseDecrease(item, true);
                            }
                            else
                            {
                                IncreaseDecrease(item, false);
                            }
                        }

                        if (row.IsCacheableImage)
                        {
                            if (gs == GlobalShortcut.FirstExtraAction)
                            {
                                if (row.IsPrevImage)
                                {
                                    OnPrevNextCacheableImageClicked(row, false);
                                }
                            }
                            else
                            {
                                if (row.IsNextImage)
                                {
                                    OnPrevNextCacheableImageClicked(row, true);
                                }
                            }
                        }
                        return true;
                    }
                    
                    string extraActionId = null;
                    if (gs == GlobalShortcut.FirstExtraAction)
                    {
                        extraActionId = extraActions[0].Id;
                    }
                    else
                    {
                        // The second extra action exists only when the row has exactly two, not
                        // counting barcode.
                        if (extraActions.Count == 2)
                        {
                            extraActionId = extraActions[1].Id;
                        }
                    }

                    if (!String.IsNullOrEmpty(extraActionId))
                    {
                        RowIndices rowIndices = _GroupRowsContainer.GetRowIndices(row.Field.Name);
                        OnExtraActionClicked(row, extraActionId, _View.GetRowRect(rowIndices.GroupIndex, rowIndices.RowIndex));
                    }
                    return true;
                }
                else if (gs == GlobalShortcut.NextBarcodeField)
                {
                    _FocusManager.HandleCardNextBarcodeFieldPushed(GetPageInfo());
                    return true;
                }
                
                else if (ShortcutHelper.HandleLockShortcut(null, key))
                {
                    return true;
                }


                return false;
            }

            if (!ShortcutHelper.IsShortcutEnabled)
            {
                return false;
            }

            // Card shortcuts map to toolbar ids or navigation buttons.
            CardShortcut? cs = SessionManager.Instance.ShortcutSettingsManager.GetCard(key);
            if (cs != null)
            {
                String menuId = null;
                switch (cs.Value)
                {
                    case CardShortcut.Delete:
                        menuId = "MENU_ID_DELETE";
                        break;
                    case CardShortcut.ShowHideFields:
                        menuId = "MENU_ID_SHOW_HIDE_FIELDS";
                        break;
                    case CardShortcut.Refresh:
                        menuId = "MENU_ID_REFRESH";
                        break;
                    case CardShortcut.ShowHideNavBar:
                        menuId = "MENU_ID_NAVIGATION_PANEL";
                        break;
                }
                // View setting shortcuts are handled first. Toolbar ids run only if they are
                // currently on the toolbar, and navigation only when it is enabled.
                if (HandleViewSettingMenuItemClick(menuId))
                {
                    return true;
                }
                if (menuId != null)
                {
                    MNMenuItem menuItem = FindToolbarItem(_ToolbarItems, menuId);
                    if (menuItem != null)
                    {
                        OnToolBarClicked(menuId, _View.GetToolbarItemRect(menuId));
                        return true;
                    }
                }

                String navMenuId = null;
                switch (cs.Value)
                {
                    case CardShortcut.NavBarAdd:
                        navMenuId = NAV_PANEL_BUTTON_ID_ADD;
                        break;
                    case CardShortcut.NavBarFirst:
                        navMenuId = NAV_PANEL_BUTTON_ID_FIRST;
                        break;
                    case CardShortcut.NavBarPrev:
                        navMenuId = NAV_PANEL_BUTTON_ID_PREV;
                        break;
                    case CardShortcut.NavBarNext:
                        navMenuId = NAV_PANEL_BUTTON_ID_NEXT;
                        break;
                    case CardShortcut.NavBarLast:
                        navMenuId = NAV_PANEL_BUTTON_ID_LAST;
                        break;
                }
                if (navMenuId != null && _NavigationEnabled)
                {
                    OnNavigationPanelClicked(navMenuId);
                    return true;
                }
                return false;
            }

            // Field shortcuts run the field's toolbar item.
            String toolbarFieldName = SessionManager.Instance.ShortcutSettingsManager.GetCardField(_Card.Page.Name, key);
            return toolbarFieldName != null && ExecuteToolbarItem(_Card.GetCardItemByField(_Card.Page.GetFieldByName(toolbarFieldName)));
        }

        private void HandleUpdateFinished()
        {
            HandleUpdateFinished(Strings.UPDATE_COMPLETED);
        }

        /// <summary>
        /// Reads the login's PlaySoundOnSuccess setting, false by default, passes its negation with
        /// the toast, and calls PlaySound(true).
        /// </summary>
        private void HandleUpdateFinished(string toastMessage)
        {
            bool playSoundOnSuccess = SessionManager.Instance.SettingsByLogin.LoadSettingBool("PlaySoundOnSuccess", false);
            MNPlatform.Inst.ToastHelper.Show(toastMessage, !playSoundOnSuccess);
            PlaySound(true);
        }

        /// <summary>
        /// Applies the data length first, then upper case for offline code fields, then filter
        /// quoting.
        /// </summary>
        private string FormatBarcodedValue(string barcodedValue, Field barcodeField)
        {
            barcodedValue = BarcodeHelper.ApplyDataLengthOnBarcodedValue(barcodedValue, barcodeField);
            // Offline code fields are stored in upper case.
            if (_Card.Page.IsOffline && barcodeField.IsCode)
            {
                barcodedValue = barcodedValue.ToUpper();
            }
            return barcodeField.IsFilter ? FilterHelper.AppendApostrophesToBarcode(barcodedValue, barcodeField) : barcodedValue;
        }

        /// <summary>
        /// Uploads a chosen gallery image for the item given by the prefixed id.
        /// </summary>
        public void UploadGallery(string id, string imagePath, string fileName)
        {
            CardItem cardItem = GetCardItemByPrefix(id, "MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY");
            _ActionListener.CreatePageActionStarter().UploadBlob(_PageIndex, cardItem, BlobActionOption.None,
                GetItemCaption(cardItem), imagePath, null, null);
        }

        /// <summary>
        /// Clears the shared change sets so that DisplayRowChanges reports only what changed after
        /// this call.
        /// </summary>
        void StartRowChangeTracking()
        {
            _RowChanges.Clear();
            _GroupRowChanges.Clear();
        }

        /// <summary>
        /// Shows row changes without forcing.
        /// </summary>
        void DisplayRowChanges(CardItemRowAction action)
        {
            DisplayRowChanges(action, false);
        }

        /// <summary>
        /// Row changes only; no group action.
        /// </summary>
        void DisplayRowChanges(CardItemRowAction action, bool force)
        {
            DisplayGroupAndRowChanges(null, action, force);
        }

        void DisplayGroupAndRowChanges(CardItemGroupRowAction? groupAction, CardItemRowAction? rowAction, bool force)
        {
            // An empty set of changes is not sent to the view unless forced.
            if (force || _RowChanges.Count>0 || _GroupRowChanges.Count>0)
            {
                _View.ShowRowChanges(groupAction, _GroupRowChanges, rowAction, _RowChanges);
            }
        }

        /// <summary>
        /// Returns null when the relation has no parent action fields.
        /// </summary>
        public IList<MNMenuItem> GetParentActionToolbarItems(Relation relation, string idPrefix)
        {
            if (relation.ParentActionFields == null || relation.ParentActionFields.Count == 0)
            {
                return null;
            }
            return new CardToolbarItemCollector(_Card, _FieldsControl, null).GetToolbarItemsByFields(relation.ParentActionFields, idPrefix);
        }

        /// <summary>
        /// Scrolls to the field's row.
        /// </summary>
        void ScrollToItem(Field field)
        {
            ScrollToItem(field.Name);
        }

        /// <summary>
        /// Fields without a row are skipped.
        /// </summary>
        void ScrollToItem(string fieldName)
        {
            if (!_RowsByFieldName.ContainsKey(fieldName))
            {
                return;
            }
            RowIndices rowIndices = _GroupRowsContainer.GetRowIndices(fieldName);
            CardItemGroupRow group = _GroupRowsContainer.Groups[rowIndices.GroupIndex];

            _View.ScrollToItem(rowIndices.GroupIndex, rowIndices.RowIndex, fieldName);
        }

        /// <summary>
        /// Returns the card page style for the id.
        /// </summary>
        protected override PageStyle LoadPageStyle(string styleId)
        {
            return ThemeManager.Instance.GetCardPageStyleById(styleId);
        }

        /// <summary>
        /// Resets all barcode state at once: the item in progress, the queue and the cache. Any
        /// edit, toolbar action or error calls this, so stale lookups are never applied later.
        /// </summary>
        void InterruptBarcodeProcessing()
        {
            Trace.LogDebug("CardController::InterruptBarcodeProcessing: called");
            _UnderProcessBarcode = null;
            _BarcodeQueue.Clear();
            _CachedRelatedBarcodeResult = null;
        }

        /// <summary>
        /// Saves the caption setting for this page.
        /// </summary>
        protected override void SaveLongerToolbarCaptionSetting() {
            SaveLongerToolbarCaptionSetting(_Card.Page, false);
        }

        /// <summary>
        /// Loads the caption setting for this page.
        /// </summary>
        protected void LoadLongerToolbarCaptionSetting() {
            LoadLongerToolbarCaptionSetting(_Card.Page, false);
        }
        
        /// <summary>
        /// Help lists the field toolbar items that are not hidden.
        /// </summary>
        protected override IEnumerable<HelpToolbarItem> GetVariableToolbarItemsForHelp(out string title)
        {
            title = string.Format("{0} {1}", this.Page.LocalizedName, Strings.HELP_DETAILS_MENU_TITLE);

            List<MNMenuItem> toolbarItems = new List<MNMenuItem>();
            
            return new CardToolbarItemCollector(_Card, _FieldsControl, _WorkflowWizardHelper).CollectFieldToolbarItemsForHelp(toolbarItems, LoadHiddenFieldNames());
        }
        
        /// <summary>
        /// Recursive. Each level indents four more spaces; a negative indent skips the item's own
        /// title. Example: from -4, the top title is skipped, children start at 0 and grandchildren
        /// at 4.
        /// </summary>
        public static void ConcatMenuItemsTitles(MNMenuItem menuItem, int tabLength, StringBuilder title)
        {
            if (tabLength >= 0)
            {
                string tabs = new String(' ', tabLength);

                title.AppendLine();
                title.AppendFormat(tabs);
                title.Append(menuItem.Title);
            }

            MNMenuItemGroup menuItemGroup = menuItem as MNMenuItemGroup;
            if (menuItemGroup == null)
            {
                return;
            }

            foreach (MNMenuItem item in menuItemGroup.Items)
            {
                ConcatMenuItemsTitles(item, tabLength + 4, title);
            }
        }

        /// <summary>
        /// Expands groups that hold the barcode focus field.
        /// </summary>
        private void ExpandGroupContainsBarcodeFocus(CardFocusInfo focusInfo)
        {
            if (focusInfo.HasBarcodeFocus)
            {
                _ItemGroupsDefinition.ExpandGroupsIfContainsField(focusInfo.BarcodeFocusFieldName);
            }
        }

        /// <summary>
        /// The toolbar is rebuilt only on a real change.
        /// </summary>
        public void HandleIsReadStateChanged(bool isRead)
        {
            if (_IsRead == isRead)
            {
                return;
            }
            _IsRead = isRead;
            ResetToolbarItems();
        }

        /// <summary>
        /// On a real change, the toolbar is updated and the list is told when its unread count
        /// changed.
        /// </summary>
        private void MakeRead(bool newIsRead)
        {
            var setResult = SessionManager.Instance.UnreadTrackingManager.SetToReadByCard(newIsRead, _Card, _ParentHierarchyItem, SetToReadExistingChangeType.None);
            if (setResult.IsReadChanged)
            {
                HandleIsReadStateChanged(newIsRead);
                if (setResult.IsUnreadCountOfCurrentListChanged)
                {
                    _ActionListener.OnIsReadStateChanged(_TagName, _IsRead.Value, setResult.UnreadCountResultOfCurrentList.UnreadCount);
                }
            }
        }
        
        /// <summary>
        /// The card's text, for logs.
        /// </summary>
        public override string ToString()
        {
            return "Card: " + _Card;
        }
        
        /// <summary>
        /// Builds the view settings menu from the page, the navigation setting and the caption
        /// mode.
        /// </summary>
        protected override MNMenuItem GetViewSettingsMenuItems()
        {
            return CardToolbarItemCollector.CollectViewSettingsMenu(this.Page, _NavigationPanelSetting, this.LongerToolbarCaptionDisplayed);
        }
        
        /// <summary>
        /// Items blocked during delayed creation return true after the warning; the others run
        /// their own actions.
        /// </summary>
        protected override bool HandleViewSettingMenuItemClick(string id)
        {
            bool toReturnIfDelayedCreation;
            if (CheckIfIsInDelayedCreationPhase(id, out toReturnIfDelayedCreation))
            {
                if (toReturnIfDelayedCreation)
                {
                    return true;
                }
            }
            if (id == "MENU_ID_SHOW_HIDE_FIELDS")
            {
                this.ShowHiddenFieldDialog();
                return true;
            }
            if (id == "MENU_ID_FLOW_FILTER")
            {
                ShowFlowFiltersDialog();
                return true;
            }
            if (id == "MENU_ID_NAVIGATION_PANEL")
            {
                this.ShowHideNavigationPanel();
                return true;
            }
            if (id == "TOOLBAR_BUTTON_ID_LONGER_TOOLBAR_CAPTION")
            {
                HandleLongerToolbarCaptionSettingChange(_ToolbarItems); 
                return true;
            }
            return false;
        }

        /// <summary>
        /// Report pages never show the modified mark.
        /// </summary>
        private bool IsModifiedVisibleOnRow()
        {
            return _Card.Page.Type != PageType.Report;
        }

        /// <summary>
        /// The modern design uses one drill-down icon; otherwise the related page's icon.
        /// </summary>
        private string GetRelatedPageImagePath(Page page)
        {
            if (ThemeManager.Instance.IsModernDesign)
            {
                return IconFactory.Instance.GetAppImagePath(AppImageType.ea_drilldown, IconViewType.ExtraAction);
            }
            return IconFactory.Instance.GetPageImagePath(page, IconViewType.ExtraAction);
        }

        /// <summary>
        /// Releases references and destroys owned helpers. Later callbacks check _IsDestroyed
        /// before touching these references.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            _View = null;
            _ProgressView = null;
            _Card = null;
            _ParentHierarchyItem = null;
            _FailedChangeLogItem = null;
            _SyncRepairActionListener = null;
            _PredefinedFilters = null;
            _ActionListener = null;
            _FieldsControl = null;

            if (_WorkflowWizardHelper != null)
            {
                _WorkflowWizardHelper.Destroy();
                _WorkflowWizardHelper = null;
            }
            if (_IncreaseDecreaseTimer != null)
            {
                _IncreaseDecreaseTimer.Destroy();
                _IncreaseDecreaseTimer = null;
            }
            if (_RelatedBarcodeHelper != null)
            {
                _RelatedBarcodeHelper.Destroy();
                _RelatedBarcodeHelper = null;
            }
            if (_RowChanges != null)
            {
                _RowChanges.Clear();
                _RowChanges = null;
            }
        }
    }
}
