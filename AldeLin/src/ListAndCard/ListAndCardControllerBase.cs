/*
 * Shared base for list and card page controllers: it routes the view's toolbar taps to the
 * subclass's OnToolBarClicked, builds the page's main menu and dispatches its clicks, and keeps
 * the favorite state in _HasFavoriteMenu and _FavoriteId, which the add and remove paths change
 * together. Subclasses supply the page style, favorite details, view settings and the reaction to
 * applied flow filters through abstract members. Flow filters are edited in a modal
 * FilterController whose apply callback saves them and hands the changed items back to the
 * subclass. The longer toolbar caption flag is loaded, toggled and saved per page and per list or
 * card mode under one setting id.
 */
using AldeLin.Card;
using AldeLin.Controls;
using AldeLin.Favorite;
using AldeLin.GPSTracking;
using AldeLin.Help;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Shortcut;
using AldeLin.Style;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using System.Collections.Generic;
using System.Linq;
using AldeLin.ViewModelController;
using System;

namespace AldeLin.ListAndCard
{
    public abstract class ListAndCardControllerBase : PageControllerBase
    {
        /// <summary>
        /// Show and Hide share the values of Add and Remove, so Show == Add and Hide == Remove
        /// compare equal; Add offers adding the page, Remove offers removing it, and No shows no
        /// favorite item because GetFavoriteMenuItem returns null for it.
        /// </summary>
        public enum FavoriteMenu
        {
            No,
            Add,
            Remove,
            Show = Add,
            Hide = Remove
        }

        private IListAndCardViewBase _View;

        /// <summary>
        /// Which favorite item the menu offers; it switches to Remove after a successful add and
        /// back to Add after a removal.
        /// </summary>
        protected FavoriteMenu _HasFavoriteMenu;

        /// <summary>
        /// Id of the favorite this page is linked to; null when there is none, and always changed
        /// together with _HasFavoriteMenu.
        /// </summary>
        private FavoriteId _FavoriteId;

        protected IProgressView _ProgressView;

        protected ChangeLogHierarchyItem _ParentHierarchyItem = null;

        protected AldeLin.Style.PageStyle _PageStyle;

        protected string _TagName = null;

        /// <summary>
        /// Stored user choice for longer toolbar captions; LongerToolbarCaptionDisplayed reads it
        /// and HandleLongerToolbarCaptionSettingChange flips it.
        /// </summary>
        protected bool _IsLongerToolbarCaptionDisplayedSetting;

        private IListAndCardActionListener _ActionListener;

        /// <summary>
        /// Supplies what AskNewFavoriteName stores in a new favorite; isList wins over isReport,
        /// and if neither is set the favorite is stored as a card.
        /// </summary>
        protected abstract void GetFavoriteInfo(out Page page, out bool isReport, out bool isList, out IList<ListFilterCriteria> filterCriterias, out bool isMapMode);

        public abstract void OnToolBarClicked(string id, MNRect rect, bool? yesAnswered);

        protected abstract MNMenuItem GetViewSettingsMenuItems();

        protected abstract bool HandleViewSettingMenuItemClick(string id);

        protected abstract void OnFlowFiltersApplied(IList<FlowFilterItem> changedFlowFilterItems);

        protected abstract PageStyle LoadPageStyle(string styleId);

        protected abstract void SaveLongerToolbarCaptionSetting();

        public Page Page
        {
            get;
            protected set;
        }

        /// <summary>
        /// Platform support and the page's HideLongerCaptionButton are checked before the stored
        /// setting, so if either rules the caption out the result is NotSupported whatever the
        /// setting holds.
        /// </summary>
        protected LongerToolbarCaption LongerToolbarCaptionDisplayed
        {
            get
            {
                if (!MNPlatform.Inst.PlatformBehavior.IsLongerToolbarCaptionSupported
                    || Page.HideLongerCaptionButton)
                {
                    return LongerToolbarCaption.NotSupported;
                }
                if (!_IsLongerToolbarCaptionDisplayedSetting)
                {
                    return LongerToolbarCaption.Short;
                }
                return LongerToolbarCaption.Longer;
            }
        }

        public virtual string TagName
        {
            get
            {
                return _TagName;
            }
        }

        public FavoriteId FavoriteId
        {
            get
            {
                return _FavoriteId;
            }
        }

        public ChangeLogHierarchyItem ParentHierarchyItem
        {
            get
            {
                return _ParentHierarchyItem;
            }
        }

        public bool OpenedByDefaultDrillDown { get; protected set; }

        public virtual DefaultDrillDownOpenType DefaultDrillDownOpenType
        {
            get
            {
                return DefaultDrillDownOpenType.None;
            }
        }

        /// <summary>
        /// Uses the page name as the id of the full screen button visibility setting.
        /// </summary>
        protected override string FullScreenButtonVisibilitySettingParamId
        {
            get
            {
                return Page.Name;
            }
        }

        public ListAndCardControllerBase(IListAndCardViewBase view, FavoriteMenu hasFavoriteMenu, FavoriteId favoriteId, Page page, string tagName, int pageIndex, IListAndCardActionListener actionListener, ChangeLogHierarchyItem parentHierarchyItem, bool openedByDefaultDrillDown, bool isVisible, FocusManager focusManager)
            : base(view, isVisible, pageIndex, focusManager, actionListener)
        {
            _View = view;
            // the view's toolbar items come back here when tapped (each page type answers them in OnToolBarClicked)
            _View.SetToolBarClicked(OnToolBarClicked);
            _HasFavoriteMenu = hasFavoriteMenu;
            _FavoriteId = favoriteId;

            // This constructor has not assigned Page yet at this point, so the style comes from
            // the page argument's StyleId passed in directly.
            _PageStyle = LoadPageStyle(page.StyleId);

            Page = page;

            // The icon assignments below sit between starting the tracking and
            // ShowTitlebarChanges, which passes the collected _TitleBarChanges to the view.
            StartTitlebarChangeTracking();

            // Modern design shows a back chevron on the left and a menu icon on the right; the
            // classic design shows the default close button and the page's own icon on the left.
            if (ThemeManager.Instance.IsModernDesign)
            {
                _TitlebarDescriptor.LeftIconPath = IconFactory.Instance.GetAppImagePath(AppImageType.chevron_back, IconViewType.Titlebar);
                _TitlebarDescriptor.RightIconPath = IconFactory.Instance.GetAppImagePath(AppImageType.menu, IconViewType.Titlebar);
            }
            else
            {
                _TitlebarDescriptor.IsDefaultCloseVisible = true;
                _TitlebarDescriptor.LeftIconPath = IconFactory.Instance.GetPageImagePath(page, IconViewType.Titlebar);
            }

            _View.ShowTitlebarChanges(_TitleBarChanges);

            _TagName = tagName;
            _ActionListener = actionListener;
            _ParentHierarchyItem = parentHierarchyItem;
            OpenedByDefaultDrillDown = openedByDefaultDrillDown;
        }

        /// <summary>
        /// Acts on the current favorite state, not on which menu id was clicked: Add asks for a
        /// name, Remove clears filters, deletes and saves the favorite, resets to Add with no id
        /// and closes the page, and No does nothing.
        /// </summary>
        private void OnAddOrRemoveFavoriteClicked()
        {
            if (_HasFavoriteMenu == FavoriteMenu.Add)
            {
                AskNewFavoriteName(GetSingleLineTitle());
            }
            else if (_HasFavoriteMenu == FavoriteMenu.Remove)
            {
                ClearFilters();
                SessionManager.Instance.FavoritesManager.Remove(_FavoriteId);
                SessionManager.Instance.FavoritesManager.Save();
                _HasFavoriteMenu = FavoriteMenu.Add;
                _FavoriteId = null;

                Close();
            }
        }

        /// <summary>
        /// Closing goes through the action listener using this page's index rather than being done
        /// here.
        /// </summary>
        protected void Close()
        {
            _ActionListener.StartPageClosing(_PageIndex);
        }

        /// <summary>
        /// Shows a modal prompt prefilled with defaultName; on OK a name that is not blank after
        /// trimming becomes a new favorite. A duplicate shows a warning and reopens the prompt with
        /// the trimmed name, and a blank name reopens it empty; for example entering '  Orders '
        /// stores 'Orders', and if 'Orders' already exists the prompt comes back holding 'Orders'.
        /// </summary>
        private void AskNewFavoriteName(string defaultName)
        {
            IInputView model = MNPlatform.Inst.ViewFactory.CreateInputView();
            model.Init(defaultName, Strings.NEW_FAVORITE_TEXT, false, null, false);

            ControllerWithViewBase controller = new ControllerWithViewBase(model);

            var yesActionList = new Action<MNRect>((rect) =>
            {
                // The second check catches names made only of whitespace, such as '   ', which
                // pass the first check.
                if (!string.IsNullOrEmpty(model.Value) && !string.IsNullOrEmpty(model.Value.Trim()))
                {
                    Page pageForFav;
                    bool isReportForFav, isListForFav, isMapMode;
                    IList<ListFilterCriteria> filterCriteriaForFav;
                    GetFavoriteInfo(out pageForFav, out isReportForFav, out isListForFav, out filterCriteriaForFav, out isMapMode);

                    try
                    {
                        // The type is List if isList is set, else Report if isReport is set, else
                        // Card; the current offline type and map mode are stored with it.
                        _FavoriteId = SessionManager.Instance.FavoritesManager.Add(model.Value.Trim(), pageForFav, isListForFav ? FavoriteItem.FavoriteType.List : (isReportForFav ? FavoriteItem.FavoriteType.Report : FavoriteItem.FavoriteType.Card), filterCriteriaForFav, ConnectionStateManager.Inst.PageOfflineType, isMapMode);
                    }
                    catch (FavoriteExistsException)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.ERROR_FAVORITE_ALREADY_EXISTS, delegate()
                        {
                            AskNewFavoriteName(model.Value.Trim());
                        });

                        // The add threw before _FavoriteId was assigned, so leaving here keeps
                        // both favorite fields as they were.
                        return;
                    }

                    // Only after a successful add does the menu switch to Remove and the favorites
                    // get saved; the subclass then receives the stored item through
                    // OnAddedToFavorites.
                    _HasFavoriteMenu = FavoriteMenu.Remove;
                    SessionManager.Instance.FavoritesManager.Save();

                    OnAddedToFavorites(SessionManager.Instance.FavoritesManager.Get(_FavoriteId));
                }
                else
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.ERROR_FAVORITE_EMPTY_NAME, delegate()
                    {
                        AskNewFavoriteName("");
                    });
                }
            });

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.TITLE_NEW_FAVORITE, controller, ModalDialogButtonListHelper.GetOKCancelButtons(yesActionList), ModalDialogSize.Normal, ModalDialogStyle.AldeLinBlue, null, false);
        }

        /// <summary>
        /// Drops the favorite link while the caller chooses which menu item remains, such as No to
        /// hide it or Add to offer adding again.
        /// </summary>
        protected void SignAsNoFavorite(FavoriteMenu favoriteMenu)
        {
            _HasFavoriteMenu = favoriteMenu;
            _FavoriteId = null;
        }

        /// <summary>
        /// Form for callers with no answer to pass on; yesAnswered goes to the subclass as null.
        /// </summary>
        protected void OnToolBarClicked(string id, MNRect rect)
        {
            OnToolBarClicked(id, rect, null);
        }

        /// <summary>
        /// Depth-first search by id through the items and any nested groups; a group's own id is
        /// checked before its children, the first match in list order wins, and null means no match
        /// at any depth.
        /// </summary>
        protected MNMenuItem FindToolbarItem(IList<MNMenuItem> toolbarItems, string id)
        {
            foreach (MNMenuItem tbItem in toolbarItems)
            {
                if (tbItem.Id == id)
                {
                    return tbItem;
                }
                else if (tbItem is MNMenuItemGroup)
                {
                    MNMenuItem ret = FindToolbarItem((tbItem as MNMenuItemGroup).Items, id);

                    if (ret != null)
                    {
                        return ret;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing once the controller is destroyed, because Destroy sets _View to null.
        /// </summary>
        public void CloseToolbarIfOpened()
        {
            if (_IsDestroyed)
            {
                return;
            }

            _View.CloseToolbarIfOpened();
        }

        /// <summary>
        /// With FullMenuOnPage the common menu items are used as they are; otherwise the menu is
        /// the favorite item if any, then settings, then an information group with About and Help
        /// appended. A settings group with exactly one item is added as that item alone, and an
        /// empty one is left out.
        /// </summary>
        public override List<MNMenuItem> GetMainMenuItems()
        {
            List<MNMenuItem> result = new List<MNMenuItem>();
            MNSettingMenuItemGroup settingGroup;

            if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
            {
                result.AddRange(GetCommonMenuItems());

                settingGroup = (MNSettingMenuItemGroup)result.FirstOrDefault(item => item is MNSettingMenuItemGroup);
            }
            else
            {
                MNMenuItem favItem = GetFavoriteMenuItem();
                if (favItem != null)
                {
                    result.Add(favItem);
                }

                settingGroup = GetSettingsGroupMenuItem();
                if (settingGroup.Items.Count > 0)
                {
                    if (settingGroup.Items.Count == 1)
                    {
                        result.Add(settingGroup.Items[0]);
                    }
                    else
                    {
                        result.Add(settingGroup);
                    }
                }

                MNMenuItemGroup informationsGroup = GetInformationMenuItem();

                informationsGroup.Items.Add(new MNMenuItem("MENU_ABOUT_THIS_PAGE", Strings.ABOUT_THIS_PAGE));
                informationsGroup.Items.Add(new MNMenuItem("MENU_HELP", Strings.MENU_HELP));

                result.Add(informationsGroup);
            }

            return result;
        }

        /// <summary>
        /// In both modes, modern design appends the subclass's view settings: a group is flattened
        /// into its items, and any other item is added as it is.
        /// </summary>
        protected override MNSettingMenuItemGroup GetSettingsGroupMenuItem()
        {
            MNSettingMenuItemGroup settingsGroup;

            if (MNPlatform.Inst.PlatformBehavior.FullMenuOnPage)
            {
                settingsGroup = base.GetSettingsGroupMenuItem();
            }
            else
            {
                settingsGroup = new MNSettingMenuItemGroup(Strings.MENU_SETTINGS);
                if (ShortcutHelper.IsShortcutEnabled)
                {
                    settingsGroup.Items.Add(new MNMenuItem("MENU_SHORTCUT", Strings.MENU_SHORTCUT));
                }
            }

            if (ThemeManager.Instance.IsModernDesign)
            {
                var viewSettings = GetViewSettingsMenuItems();

                if (viewSettings is MNMenuItemGroup vsGroup)
                {
                    settingsGroup.Items.AddRange(vsGroup.Items);
                }
                else
                {
                    settingsGroup.Items.Add(viewSettings);
                }
            }

            return settingsGroup;
        }

        /// <summary>
        /// Returns null for FavoriteMenu.No, so callers check for null before adding it to a menu.
        /// </summary>
        protected override MNMenuItem GetFavoriteMenuItem()
        {
            if (_HasFavoriteMenu == FavoriteMenu.Add)
            {
                return new MNMenuItem("MENU_ADD_FAVORITE", Strings.MENU_ADD_FAVORITE);
            }
            else if (_HasFavoriteMenu == FavoriteMenu.Remove)
            {
                return new MNMenuItem("MENU_REMOVE_FAVORITE", Strings.MENU_REMOVE_FAVORITE);
            }

            return null;
        }

        /// <summary>
        /// View settings get the first chance at every id, the ids this class knows come next, and
        /// anything left over goes to the action listener.
        /// </summary>
        public override void OnMainMenuItemClicked(string id)
        {
            if (HandleViewSettingMenuItemClick(id))
            {
                return;
            }
            else if (id == "MENU_REMOVE_FAVORITE" || id == "MENU_ADD_FAVORITE")
            {
                OnAddOrRemoveFavoriteClicked();
            }
            else if (id == "MENU_HELP")
            {
                string title;
                var toolbarItems = GetVariableToolbarItemsForHelp(out title);

                ShowHelp(_HelpType, title, toolbarItems);
            }
            else if (id == "MENU_SHORTCUT")
            {
                // The shortcut type follows _HelpType: List for HelpType.List, Card for every
                // other value.
                ShortcutPageType type = ShortcutPageType.Card;

                if (_HelpType == HelpType.List)
                {
                    type = ShortcutPageType.List;
                }

                ShowShortcut(type, Page);
            }
            else if (id == "MENU_ABOUT_THIS_PAGE")
            {
                ShowAboutThisPage(Page);
            }
            else
            {
                _ActionListener.OnMainMenuItemClicked(id);
            }
        }

        /// <summary>
        /// Default gives help no title and no toolbar items; subclasses override it to describe
        /// their own toolbar.
        /// </summary>
        protected virtual IEnumerable<HelpToolbarItem> GetVariableToolbarItemsForHelp(out string title)
        {
            title = null;
            return null;
        }

        /// <summary>
        /// Turns on the Add item only when no favorite item is shown; an existing Add or Remove
        /// state is kept.
        /// </summary>
        protected void SetHasFavoriteMenuIfNeeded()
        {
            if (_HasFavoriteMenu == FavoriteMenu.No)
            {
                _HasFavoriteMenu = FavoriteMenu.Add;
            }
        }

        protected virtual void OnAddedToFavorites(FavoriteItem favorite)
        {
        }

        protected virtual void ClearFilters()
        {
        }

        /// <summary>
        /// Opens the flow filter dialog for the first of the given pages; applying saves the
        /// results for all the pages and passes the changed items to OnFlowFiltersApplied, and the
        /// close callback closes the dialog and destroys the controller. An empty pages array or a
        /// failure while loading the items is logged and shown as an error, and no dialog opens.
        /// </summary>
        protected void ShowFlowFiltersDialog(object owner,
                                             Page[] pages,
                                             List<FilterCriteria> listPredefinedFilters)
        {
            IFilterView view = MNPlatform.Inst.ViewFactory.CreateFilterView();
            // The callbacks capture these variables rather than their current values, so the close
            // callback sees filterDialog once ShowModalDialog has assigned it.
            FilterController controller = null;
            ICloseableDialog filterDialog = null;

            List<FilterItem> filterItems;
            try
            {
                filterItems = GetFlowFilterItems(pages.First());
            }
            catch (Exception exception)
            {
                Trace.LogError(exception);
                ErrorHelper.ShowError(exception, null);
                return;
            }

            // Names of the fields whose flow filter already holds a value, handed to the
            // FilterController with the items.
            List<string> aList = filterItems.Where(fi => fi.Filter.FieldValue.HasValue).Select(fi => fi.Field.Name).ToList();
            controller = new FilterController(view, filterItems, aList, false, delegate (bool applied)
            {
                OnFlowFiltersApplied(FilterHelper.SaveFlowFilters(pages, controller.GetResultAll()));
            }, delegate (bool closeList)
            {
                filterDialog.CloseDialog();
                controller.Destroy();
            }, Page, null, null, false, null, null, false, false, listPredefinedFilters, false, false);

            filterDialog = MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, Strings.FLOW_FILTER, controller, controller.GetButtons(), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, delegate (bool byButton)
            {
                // When the dialog is closed by a button, the dialog handler destroys the
                // controller as the dialog goes; only other dismissals destroy it here.
                if (!byButton)
                {
                    controller.Destroy();
                }
            }, false);
        }

        protected virtual List<FilterItem> GetFlowFilterItems(Page page)
        {
            return FilterHelper.GetFlowFilterItems(page);
        }

        protected void ShowInfoAfterFlowFiltersApplied()
        {
            ShowInfoAfterFlowFiltersApplied(null);
        }

        /// <summary>
        /// If the user chose earlier not to see this warning again, finished runs at once;
        /// otherwise it runs after the warning closes, and ticking the box stores that choice so
        /// later calls skip the warning.
        /// </summary>
        protected void ShowInfoAfterFlowFiltersApplied(Action finished)
        {
            if (DontAskOrRememberHelper.LoadSetting(DontAskOrRememberHelper.Id.DisplayFlowFiterRefreshWarning) == AnswerStored.YES)
            {
                ActionHelper.Call(finished);
                return;
            }

            MNPlatform.Inst.MessageBoxHelper.ShowWarningWithCheckBox(Strings.QUESTION_REFRESH_AFTER_FLOW_FILTER_UPLOAD, Strings.ATTENTION_DO_NOT_SHOW_AGAIN, delegate (bool isChecked)
            {
                if (isChecked)
                {
                    DontAskOrRememberHelper.SaveSetting(DontAskOrRememberHelper.Id.DisplayFlowFiterRefreshWarning, isChecked);
                }

                ActionHelper.Call(finished);
            });
        }

        /// <summary>
        /// Each item is uploaded, has its ModifiedTime cleared and is written back before the next
        /// one starts, so if a later upload throws, the earlier items are already stored with a
        /// null ModifiedTime.
        /// </summary>
        protected void UploadFlowFilterItems(IProgressView progressView, IList<FlowFilterItem> flowFilterItems)
        {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;

            foreach (FlowFilterItem item in flowFilterItems)
            {
                SessionManager.Instance.ServerCaller.UploadFlowFilterItem(item.PageName, item.FieldName, item.RealValue, item.VisibleValue);
                item.ModifiedTime = null;
                SessionManager.Instance.DatabaseManager.UpdateFlowFilters(new FlowFilterItem[] { item });
            }
        }

        protected static void PlaySound(bool success)
        {
            Utilities.PlaySound((success ? SoundType.Success : SoundType.Error));
        }

        public override void HandleFocusChange(FocusChangeInfo info)
        {
            base.HandleFocusChange(info);
        }

        /// <summary>
        /// The GPS handler calls yesAction with a position or null. With a position the function
        /// runs at once; without one it runs if the remembered setting or a yes answer allows it,
        /// and otherwise the user is asked and may tick the don't-ask box to store the remembered
        /// setting.
        /// </summary>
        protected void ExecuteFunctionWithQuestion(string rememberId, string functionName, Action<GPSTrackingPosition> executeFunctionAction, bool recordGPS, bool? yesAnswered)
        {
            Action<GPSTrackingPosition> yesAction = delegate (GPSTrackingPosition pos) 
            {
                if (pos != null)
                {
                    executeFunctionAction(pos);
                }
                else if (SessionManager.Instance.SettingsByLogin.LoadSettingBool(rememberId)
                         || (yesAnswered.HasValue && yesAnswered.Value))
                {
                    executeFunctionAction(null);
                }
                else
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(Strings.WARNING_TITLE, string.Format(Strings.FUNCTION_CALL_QUESTION, functionName), Strings.QUESTION_DIALOG_DONT_ASK, false, delegate (bool yes, bool isChecked)
                    {
                        // Declining runs nothing and stores nothing, even when the box is ticked.
                        if (!yes)
                        {
                            return;
                        }

                        if (isChecked)
                        {
                            SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, true);
                        }

                        executeFunctionAction(null);
                    });
                }
            };

            GPSPositionHandler.HandleGPSRecordIfNeeded(recordGPS, yesAction);
        }

        /// <summary>
        /// Shows the items as a modal menu at rect; the chosen id goes back through
        /// onToolBarClicked with the same rect and a null answer. The items are copied with ToList
        /// before being handed to the menu.
        /// </summary>
        protected void ShowToolbarContextMenu(IList<MNMenuItem> items, MNRect rect, object owner, string title, Action<string, MNRect, bool?> onToolBarClicked)
        {

            Action<string> menuSelectAction = new Action<string>((string selectedId) =>
            {
                onToolBarClicked(selectedId, rect, null);
            });
            List<MNMenuItem> flatList = items.ToList();

            MNPlatform.Inst.ModalMenuHandler.Show(flatList, menuSelectAction, owner, rect, title);
        }

        /// <summary>
        /// Joins the prefix, page name and list flag; for example page 'Customers' in list mode
        /// gives 'LongerToolbarCaption_Customers_True'.
        /// </summary>
        protected string GetLongerToolbarCaptionSettingId(Page page, bool isList)
        {
            return string.Format("{0}_{1}_{2}", "LongerToolbarCaption", page.Name, isList);
        }

        protected void SaveLongerToolbarCaptionSetting(Page page, bool isList)
        {
            SessionManager.Instance.SettingsByLogin.SaveSetting(GetLongerToolbarCaptionSettingId(page, isList), _IsLongerToolbarCaptionDisplayedSetting);
        }

        /// <summary>
        /// A page that hides the button always gets false, without reading the stored setting.
        /// </summary>
        protected void LoadLongerToolbarCaptionSetting(Page page, bool isList)
        {
            if (page.HideLongerCaptionButton)
            {
                _IsLongerToolbarCaptionDisplayedSetting = false;
            }
            else
            {
                _IsLongerToolbarCaptionDisplayedSetting = SessionManager.Instance.SettingsByLogin.LoadSettingBool(GetLongerToolbarCaptionSettingId(page, isList), false);
            }
        }

        /// <summary>
        /// Flips and saves the setting, then retitles the caption button. A button at the top level
        /// of the list is replaced by a retitled copy at the same position and the list is sent to
        /// the view again; one found elsewhere, where IndexOf gives -1, is retitled in place.
        /// Toolbar visibility is refreshed with the new flag either way.
        /// </summary>
        protected void HandleLongerToolbarCaptionSettingChange(IList<MNMenuItem> toolbarItems)
        {
            _IsLongerToolbarCaptionDisplayedSetting = !_IsLongerToolbarCaptionDisplayedSetting;
            SaveLongerToolbarCaptionSetting();

            MNMenuItem toolbar = MNMenuItemHelper.FindMenuItem("TOOLBAR_BUTTON_ID_LONGER_TOOLBAR_CAPTION", toolbarItems);
            int toolbarIndex = toolbarItems.IndexOf(toolbar);

            if (toolbarIndex != -1)
            {
                MNMenuItem newToolbar = toolbar.Copy();
                newToolbar.Title = ToolbarItemCollectorBase.GetLongerToolbarCaptionTitle(_IsLongerToolbarCaptionDisplayedSetting);
                toolbarItems.Remove(toolbar);
                toolbarItems.Insert(toolbarIndex, newToolbar);

                _View.SetToolBarItems(toolbarItems);
            }
            else if (toolbar != null)
            {
                toolbar.Title = ToolbarItemCollectorBase.GetLongerToolbarCaptionTitle(_IsLongerToolbarCaptionDisplayedSetting);
            }

            _View.SetToolbarVisibility(toolbarItems.Count > 0, _IsLongerToolbarCaptionDisplayedSetting);
        }

        /// <summary>
        /// After this _View and Page are null, so members that use them must not run on a destroyed
        /// controller; CloseToolbarIfOpened guards itself with _IsDestroyed.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _View = null;
            Page = null;
            _FavoriteId = null;
        }
    }
}
