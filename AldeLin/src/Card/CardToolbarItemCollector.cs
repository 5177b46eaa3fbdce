/*
 * Builds the toolbar menu for a card view. Collect chooses the entries by controller type: repair
 * actions for a failed sync, otherwise workflow navigation, per-field entries, import/export,
 * read/unread, delete/refresh or create-report, and a trailing view-settings entry.
 * CollectFieldToolbarItems produces the per-field entries. It asks GetFieldMenuItem for each card
 * item, then emits the results grouped by the page's toolbar field groups, and
 * MergeCacheableImageMenuItems merges groups holding cacheable images. Blob and signature fields
 * get sub-menus whose entries depend on HasBlob and IsFieldEditable. Field entry ids are a type
 * constant plus the card item index, optionally preceded by a caller prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.List;
using AldeLin.ListAndCard;
using AldeLin.Help;

namespace AldeLin.Card
{
    /// <summary>
    /// Collector for toolbar items of Card object.
    /// </summary>
    public class CardToolbarItemCollector : ToolbarItemCollectorBase
    {
        /// <summary>
        /// Menu item ids. Constants named with a prefix get the card item index appended directly,
        /// so MENU_ID_PREFIX_BLOB_DELETE for index 4 becomes "MENU_ID_PREFIX_BLOB_DELETE4". The
        /// merge step locates these type ids inside longer ids.
        /// </summary>
        public const string MENU_ID_SHOW_HIDE_FIELDS = "MENU_ID_SHOW_HIDE_FIELDS";
        public const string MENU_ID_FLOW_FILTER = "MENU_ID_FLOW_FILTER";
        public const string MENU_ID_DELETE = "MENU_ID_DELETE";
        public const string MENU_ID_CREATE_REPORT = "MENU_ID_CREATE_REPORT";
        public const string MENU_ID_REFRESH = "MENU_ID_REFRESH";
        public const string MENU_ID_PREFIX_FUNCTION = "MENU_ID_FUNCTION_";
        public const string MENU_ID_PREFIX_DISPLAY_IN_MENU = "MENU_ID_PREFIX_DISPLAY_IN_MENU_";
        public const string MENU_ID_PREFIX_BLOB_DOWNLOAD_PREFIX = "MENU_ID_PREFIX_BLOB_DOWNLOAD_";
        public const string MENU_ID_PREFIX_BLOB_DOWNLOAD_SAVE = "MENU_ID_PREFIX_BLOB_DOWNLOAD_SAVE";
        public const string MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW = "MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW";
        public const string MENU_ID_PREFIX_BLOB_UPLOAD = "MENU_ID_PREFIX_BLOB_UPLOAD_";
        public const string MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY = "MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY";
        public const string MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA = "MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA";
        public const string MENU_ID_PREFIX_BLOB_DELETE = "MENU_ID_PREFIX_BLOB_DELETE";
        public const string MENU_ID_PREFIX_BLOB_SEND = "MENU_ID_PREFIX_BLOB_SEND";
        public const string MENU_ID_PREFIX_SIGNATURE_DOWNLOAD = "MENU_ID_PREFIX_SIGNATURE_DOWNLOAD";
        public const string MENU_ID_PREFIX_SIGNATURE_UPLOAD = "MENU_ID_PREFIX_SIGNATURE_UPLOAD";
        public const string MENU_ID_PREFIX_SIGNATURE_DELETE = "MENU_ID_PREFIX_SIGNATURE_DELETE";
        public const string MENU_ID_IMPORT = "MENU_ID_IMPORT";
        public const string MENU_ID_EXPORT = "MENU_ID_EXPORT";
        public const string MENU_ID_OFFLINE_REPAIR_RESTART = "MENU_ID_OFFLINE_REPAIR_RESTART";
        public const string MENU_ID_OFFLINE_REPAIR_REVERT = "MENU_ID_OFFLINE_REPAIR_REVERT";
        public const string MENU_ID_OFFLINE_REPAIR_UPLOAD = "MENU_ID_OFFLINE_REPAIR_UPLOAD";
        public const string MENU_ID_OFFLINE_REPAIR_CANCEL = "MENU_ID_OFFLINE_REPAIR_CANCEL";
        public const string MENU_ID_NAVIGATION_PANEL = "MENU_ID_NAVIGATION_PANEL";
        public const string MENU_ID_PREFIX_HTML_PRINTING = "MENU_ID_PREFIX_HTML_PRINTING";
        public const string MENU_ID_WORKFLOW_PREV = "MENU_ID_WORKFLOW_PREV";
        public const string MENU_ID_WORKFLOW_NEXT = "MENU_ID_WORKFLOW_NEXT";
        public const string MENU_ID_WORKFLOW_FINISH = "MENU_ID_WORKFLOW_FINISH";
        public const string MENU_ID_PREFIX_ZPL_PRINTING = "MENU_ID_PREFIX_ZPL_PRINTING";
        public const string MENU_ID_MAKE_READ_UNREAD = "MENU_ID_MAKE_READ_UNREAD";

        /// <summary>
        /// The card supplies the items, the page settings and the blob data for every menu built
        /// here; it is dereferenced without null checks.
        /// </summary>
        private Card _Card;
        /// <summary>
        /// Supplies per-field overrides: Hidden, ReadOnly and Caption are read in this class.
        /// </summary>
        private FieldsControl _FieldsControl;
        /// <summary>
        /// May be null. When null, no workflow buttons are added and no workflow field-visibility
        /// filter is applied.
        /// </summary>
        private WorkflowWizardHelper _WorkflowWizardHelper;
        /// <summary>
        /// When false, GetFieldMenuItem skips both the workflow visibility check and the
        /// hiddenfieldNames check.
        /// </summary>
        private bool _CheckConfigurableVisibility;

        /// <summary>
        /// Defaults to applying the workflow and hidden-name visibility checks.
        /// </summary>
        public CardToolbarItemCollector(Card card,
            FieldsControl fieldsControl,
            WorkflowWizardHelper workflowWizardHelper)
            : this(card, fieldsControl, workflowWizardHelper, true)
        {
        }

        /// <summary>
        /// Only stores the collaborators. card and fieldsControl must be non-null, because later
        /// calls use them unconditionally.
        /// </summary>
        public CardToolbarItemCollector(Card card,
            FieldsControl fieldsControl,
            WorkflowWizardHelper workflowWizardHelper,
            bool checkConfigurableVisibility)
        {
            _Card = card;
            _FieldsControl = fieldsControl;
            _WorkflowWizardHelper = workflowWizardHelper;
            _CheckConfigurableVisibility = checkConfigurableVisibility;
        }
        
        /// <summary>
        /// Returns a new list in this order: workflow back/next/finish, field entries,
        /// import/export, read/unread, delete and refresh or create-report, then view settings
        /// last. On Portal, import/export, read/unread and the view-settings entry are left out.
        /// </summary>
        public IList<MNMenuItem> Collect(
            CardControllerType type,
            CardController.NavigationPanelSetting navigationPossible,
            List<string> hiddenfieldNames,
            ChangeLogItem failedChangeLogItem,
            LongerToolbarCaption longerToolbarCaption,
            bool? isRead)
        {
            // The Portal platform counts as the embedded HTML client, which suppresses the whole
            // non-embedded block below.
            bool isHTmlClientEmbedded = MNPlatform.Inst.PlatformType == MNPlatformType.Portal;
            List<MNMenuItem> menuItems = new List<MNMenuItem>();

            // A failed-sync parent gets no toolbar at all.
            if (type == CardControllerType.SyncFailedParent)
            {
                return menuItems;
            }
            else if (type == CardControllerType.SyncFailed)
            {
                // A failed sync shows only repair actions and returns early. failedChangeLogItem
                // is read only when offline admin is enabled, because && short-circuits.
                menuItems.Add(new MNMenuItem(MENU_ID_OFFLINE_REPAIR_RESTART, Strings.MENU_OFFLINE_REPAIR_RESTART, GetAppImagePath(AppImageType.start_sync)));
                menuItems.Add(new MNMenuItem(MENU_ID_OFFLINE_REPAIR_REVERT, Strings.MENU_OFFLINE_REPAIR_REVERT, GetAppImagePath(AppImageType.revert_all)));
                if (SessionManager.Instance.GeneralSetting.OfflineAdminEnabled && !failedChangeLogItem.IsUploaded)
                {
                    menuItems.Add(new MNMenuItem(MENU_ID_OFFLINE_REPAIR_UPLOAD, Strings.MENU_OFFLINE_UPLOAD_FOR_ADMIN, GetAppImagePath(AppImageType.start_sync_svr)));
                }
                menuItems.Add(new MNMenuItem(MENU_ID_OFFLINE_REPAIR_CANCEL, Strings.MENU_OFFLINE_REPAIR_CANCEL, GetAppImagePath(AppImageType.close)));
                return menuItems;
            }

            // Each wizard button appears independently, so any combination of back, next and
            // finish is possible.
            if (_WorkflowWizardHelper != null && _WorkflowWizardHelper.IsBackVisible)
                menuItems.Add(new MNMenuItem(MENU_ID_WORKFLOW_PREV, Strings.BACK_BUTTON_TEXT, GetAppImagePath(AppImageType.wf_back)));

            if (_WorkflowWizardHelper != null && _WorkflowWizardHelper.IsNextVisible)
                menuItems.Add(new MNMenuItem(MENU_ID_WORKFLOW_NEXT, Strings.NEXT_BUTTON_TEXT, GetAppImagePath(AppImageType.wf_next)));

            if (_WorkflowWizardHelper != null && _WorkflowWizardHelper.IsFinishVisible)
                menuItems.Add(new MNMenuItem(MENU_ID_WORKFLOW_FINISH, Strings.WORKFLOW_FINISH, GetAppImagePath(AppImageType.selected)));

            // Field entries are appended here. The returned flag is true when a non-flow function
            // field was hidden, and it later suppresses create-report.
            bool isAnyFunctionToolbarItemHidden = CollectFieldToolbarItems(menuItems, hiddenfieldNames);

            MNMenuItem viewSetting = null;
            if (!isHTmlClientEmbedded)
            {
                // When both import and export are possible they share one group; otherwise each
                // available one is a top-level item with the same icon.
                bool hasImportToCard = MNPlatform.Inst.ContactImportExportHelper.IsImportPossible(_Card);
                bool hasExportCard = MNPlatform.Inst.ContactImportExportHelper.IsExportPossible(_Card);

                if (hasImportToCard && hasExportCard)
                {
                    MNMenuItemGroup importExportGroup = new MNMenuItemGroup(
                        Strings.MENU_IMPORT_EXPORT, GetAppImagePath(AppImageType.export_import));
                    importExportGroup.Items.Add(new MNMenuItem(MENU_ID_IMPORT, Strings.MENU_IMPORT));
                    importExportGroup.Items.Add(new MNMenuItem(MENU_ID_EXPORT, Strings.MENU_EXPORT));
                    menuItems.Add(importExportGroup);
                }
                else
                {
                    if (hasImportToCard)
                    {
                        menuItems.Add(new MNMenuItem(MENU_ID_IMPORT, Strings.MENU_IMPORT, GetAppImagePath(AppImageType.export_import)));
                    }

                    if (hasExportCard)
                    {
                        menuItems.Add(new MNMenuItem(MENU_ID_EXPORT, Strings.MENU_EXPORT, GetAppImagePath(AppImageType.export_import)));
                    }
                }

                // A null isRead means read state does not apply. true offers "make unread", and
                // false offers "make read".
                if (isRead != null)
                {
                    menuItems.Add(new MNMenuItem(
                        MENU_ID_MAKE_READ_UNREAD,
                        isRead == true ? Strings.UNREAD_TOOLBAR_MAKE_UNREAD : Strings.UNREAD_TOOLBAR_MAKE_READ,
                        GetAppImagePath(isRead == true ? AppImageType.mark_unread : AppImageType.mark_read)));
                }

                // IsViewSettingsInTopMenu comes from the base class. When it is false the menu is
                // built now and appended at the end, so it stays last.
                if (!IsViewSettingsInTopMenu)
                {
                    viewSetting = CollectViewSettingsMenu(_Card.Page, navigationPossible, longerToolbarCaption);
                }
            }

            // Delete and refresh apply only to the normal card type, and each is controlled by a
            // page flag.
            if (type == CardControllerType.Normal)
            {
                if (_Card.Page.DeleteAllowed)
                {
                    menuItems.Add(new MNMenuItem(MENU_ID_DELETE, Strings.MENU_DELETE_CARD, GetAppImagePath(AppImageType.delete)));
                }

                if (!_Card.Page.HideCardRefresh)
                {
                    menuItems.Add(new MNMenuItem(MENU_ID_REFRESH, Strings.MENU_REFRESH, GetAppImagePath(AppImageType.refresh)));
                }
            }
            else if (type == CardControllerType.Report && !isAnyFunctionToolbarItemHidden)
            {
                // Only top-level ids are inspected. Function entries built above carry an empty
                // prefix, so StartsWith matches them, for example "MENU_ID_FUNCTION_2".
                bool hasAnyFunction = menuItems.Any(item => item.Id.StartsWith(MENU_ID_PREFIX_FUNCTION));
                if (!hasAnyFunction)
                {
                    menuItems.Add(new MNMenuItem(MENU_ID_CREATE_REPORT, Strings.MENU_CREATE_REPORT, GetAppImagePath(AppImageType.ea_pdf)));
                }
            }

            // Added last so view settings always follow every other entry.
            if (viewSetting != null)
                menuItems.Add(viewSetting);

            return menuItems;
        }

        /// <summary>
        /// Static, so it can be built without a collector. Each candidate entry is null when its
        /// page flag or argument disables it, and the array passed to CreateViewSettingsToolBarItem
        /// may contain nulls.
        /// </summary>
        public static MNMenuItem CollectViewSettingsMenu(
           Page page,
           CardController.NavigationPanelSetting navigationPossible,
           LongerToolbarCaption longerToolbarCaption)
        {
            MNViewSettingMenuItem filterMenuItem = page.HasFlowFilterField && !page.HideCardFlowFilters ? new MNViewSettingMenuItem(MENU_ID_FLOW_FILTER, Strings.FLOW_FILTER, GetAppImagePath(AppImageType.sort)) : null;
            MNViewSettingMenuItem fieldMenuItem = !page.HideCardHideFields ? new MNViewSettingMenuItem(MENU_ID_SHOW_HIDE_FIELDS, Strings.MENU_SHOWHIDE, GetAppImagePath(AppImageType.show_hide_fields)) : null;
            // The caption toggles: Hidden offers "show navigation" and Shown offers "hide
            // navigation". NotPossible, or a page that hides navigation, gives no entry.
            MNViewSettingMenuItem navigationPanel = !page.HideCardNavigate && navigationPossible != CardController.NavigationPanelSetting.NotPossible ? new MNViewSettingMenuItem(MENU_ID_NAVIGATION_PANEL, navigationPossible == CardController.NavigationPanelSetting.Hidden ? Strings.SHOW_NAVIGATION : Strings.HIDE_NAVIGATION, GetAppImagePath(AppImageType.nav_panel)) : null;
            // NotSupported gives no entry; otherwise the argument says whether the longer caption
            // is currently active.
            MNViewSettingMenuItem longerCaption = longerToolbarCaption == LongerToolbarCaption.NotSupported ? null : CreateLongerCaptionToolbarItem(longerToolbarCaption == LongerToolbarCaption.Longer);
            return CreateViewSettingsToolBarItem(new MNViewSettingMenuItem[] { filterMenuItem, fieldMenuItem, navigationPanel, longerCaption });
        }

        /// <summary>
        /// Collects every field entry with no hidden-name filter, so hidden fields still appear.
        /// Each entry of menuItems, including any already in the caller's list, is then marked
        /// enabled or disabled against the real hiddenfieldNames.
        /// </summary>
        public IList<HelpToolbarItem> CollectFieldToolbarItemsForHelp(List<MNMenuItem> menuItems, List<string> hiddenfieldNames)
        {
            CollectFieldToolbarItems(menuItems, hiddenfieldNames: null, filterFields: null, checkOnlyFCVisibility: false, idPrefix: string.Empty);

            List<HelpToolbarItem> result = new List<HelpToolbarItem>();
            foreach (MNMenuItem item in menuItems)
            {
                result.Add(new HelpToolbarItem()
                {
                    Title = item.Title,
                    ImageNameOrPath = item.ImageNameOrPath,
                    IsEnabled = IsToolbarItemVisible(item, hiddenfieldNames),
                });
            }

            return result;
        }

        /// <summary>
        /// A null or empty list means everything is visible. A field entry is visible unless its
        /// field name is listed. Any other non-group entry is always visible. A group is visible
        /// when a child is visible.
        /// </summary>
        private static bool IsToolbarItemVisible(MNMenuItem menuItem, List<string> hiddenfieldNames)
        {
            if (hiddenfieldNames == null || hiddenfieldNames.Count == 0)
                return true;

            MNFieldMenuItem fieldMenuItem = menuItem as MNFieldMenuItem;
            if (fieldMenuItem != null)
                return !hiddenfieldNames.Any(hfn => hfn == fieldMenuItem.Field.Name);

            MNMenuItemGroup group = menuItem as MNMenuItemGroup;
            if (group == null)
                return true;

            // Children are checked in order. For a group [hidden cacheable image A, visible B], A
            // is met first and the result is false. For [visible B, hidden A], the result is true.
            foreach (MNMenuItem item in group.Items)
            {
                if (IsToolbarItemVisible(item, hiddenfieldNames))
                {
                    return true;
                }

                MNFieldMenuItem itemField = item as MNFieldMenuItem;
                if (itemField != null && itemField.Field.IsCacheableImage)  //special case for cacheable image
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses no field filter, applies the full visibility checks and adds no id prefix.
        /// </summary>
        public bool CollectFieldToolbarItems(
            List<MNMenuItem> menuItems,
            List<string> hiddenfieldNames)
        {
            return CollectFieldToolbarItems(menuItems, hiddenfieldNames, null, false, string.Empty);
        }

        /// <summary>
        /// Works in two passes. The first pass builds entries per card item, keyed by field name; a
        /// null or empty filterFields means every item. The second pass emits them only through
        /// toolbar field groups, in group and field order, so a field in no toolbar group yields
        /// nothing.
        /// </summary>
        public bool CollectFieldToolbarItems(
            List<MNMenuItem> menuItems,
            List<string> hiddenfieldNames,
            List<Field> filterFields,
            bool checkOnlyFCVisibility,
            string idPrefix)
        {
            bool isAnyFunctionToolbarItemHidden = false;
            // Shared through ref across the loop. Once a cacheable-image field is hidden by name,
            // every later cacheable-image field in card item order is dropped too.
            bool cacheableImageFieldHidden = false;
            Dictionary<string, IList<MNMenuItem>> generalGroupItems = new Dictionary<string, IList<MNMenuItem>>();

            for (int i = 0; i < _Card.Items.Count; i++)
            {
                CardItem item = _Card.Items[i];
                if (filterFields == null || filterFields.Count <= 0 || filterFields.Any(ff => ff.Name == item.Field.Name))
                {
                    // The card item's position i becomes the index in the entry ids.
                    IList<MNMenuItem> menuItemsByField = GetFieldMenuItem(item, i, ref isAnyFunctionToolbarItemHidden, ref cacheableImageFieldHidden, hiddenfieldNames, checkOnlyFCVisibility, idPrefix);
                    if (menuItemsByField != null &&
                        menuItemsByField.Count() != 0)
                    {
                        // A later card item with the same field name replaces the earlier entry.
                        generalGroupItems[item.Field.Name] = menuItemsByField;
                    }
                }
            }

            // The dictionary is only read here, so a field listed in two toolbar groups is emitted
            // in both.
            foreach (GroupOfFields fieldGroup in _Card.Page.FieldGroups.Where(fg => fg.IsToolbar))
            {
                List<MenuItemGroupInfo> menuItemGroupInfo = new List<MenuItemGroupInfo>();
                foreach (Field field in fieldGroup.Fields)
                {
                    IList<MNMenuItem> fieldMenuItems;
                    if (generalGroupItems.TryGetValue(field.Name, out fieldMenuItems))
                    {
                        menuItemGroupInfo.Add(new MenuItemGroupInfo()
                        {
                            Field = field,
                            MenuItems = fieldMenuItems,
                        });
                    }
                }

                if (menuItemGroupInfo.Count == 0)
                    continue;
                // An invisible group, or one with a single contributing field, adds its entries
                // flat. A lone blob field still appears as its own sub-group.
                if (!fieldGroup.IsVisible || menuItemGroupInfo.Count == 1)
                {
                    foreach (MenuItemGroupInfo groupInfo in menuItemGroupInfo)
                    {
                        menuItems.AddRange(groupInfo.MenuItems);
                    }
                    continue;
                }
                string imageId;
                // The entries of all fields in the group are flattened, merged for cacheable
                // images, and nested under the group title with the image chosen by the merge.
                List<MNMenuItem> newGroupMenuItems = MergeCacheableImageMenuItems(menuItemGroupInfo.SelectMany(mugi => mugi.MenuItems).ToList(), out imageId);
                menuItems.Add(new MNMenuItemGroup(fieldGroup.Title, imageId, newGroupMenuItems));
            }

            return isAnyFunctionToolbarItemHidden;
        }

        /// <summary>
        /// Runs exclusion checks in order and returns null when any check excludes the field.
        /// Otherwise it returns a signature or blob group, or a single field entry. When
        /// checkOnlyFCVisibility is true, the field-visibility, workflow and hidden-name checks are
        /// skipped; the fields-control Hidden check and the platform check still apply.
        /// </summary>
        public IList<MNMenuItem> GetFieldMenuItem(CardItem item, int index, ref bool isAnyFunctionToolbarItemHidden, ref bool cacheableImageFieldHidden, List<string> hiddenfieldNames, bool checkOnlyFCVisibility, string idPrefix)
        {
            Field field = item.Field;
            if (!checkOnlyFCVisibility && !field.IsVisible)
            {
                return null;
            }

            // Only cacheable images and display-in-menu fields can produce toolbar entries.
            if (!field.IsCacheableImage && !field.IsDisplayInMenu)
            {
                return null;
            }

            if (!checkOnlyFCVisibility && _CheckConfigurableVisibility && _WorkflowWizardHelper != null && !_WorkflowWizardHelper.IsFieldVisible(field))
            {
                return null;
            }

            // A field hidden by the fields control is excluded in every mode. A non-flow function
            // flags a hidden function, but this path does not set cacheableImageFieldHidden.
            if (_FieldsControl.Is(item.Field.Name, FCItemType.Hidden))
            {
                if (field.IsFunction && !item.IsFlowField)
                {
                    isAnyFunctionToolbarItemHidden = true;
                }

                return null;
            }

            // Name-based hiding also records a hidden cacheable image, which drops later cacheable
            // images at the check that follows.
            if (!checkOnlyFCVisibility && _CheckConfigurableVisibility && hiddenfieldNames != null && hiddenfieldNames.Any(x => x == item.Field.Name))
            {
                if (field.IsCacheableImage)
                {
                    cacheableImageFieldHidden = true;
                }

                if (field.IsFunction && !item.IsFlowField)
                {
                    isAnyFunctionToolbarItemHidden = true;
                }

                return null;
            }

            if (field.IsCacheableImage && cacheableImageFieldHidden)
            {
                return null;
            }

            if (IsFieldHiddenByPlatform(item))
            {
                return null;
            }

            // On Portal, signature fields skip this branch and go through the blob and action
            // checks below.
            if (MNPlatform.Inst.PlatformType != MNPlatformType.Portal && field.IsSignature)
            {
                return GetSignatureToolbarItems(field, index, true, idPrefix);
            }

            if (field.IsBlob)
            {
                return GetBlobToolbarItems(field, index, true, idPrefix);
            }

            // Detect if Field is a special case for HTML template views
            string imageId;
            string itemId;
            // Template fields produce print entries. ZPL fields on Portal never reach this point,
            // because IsFieldHiddenByPlatform excludes them.
            if (field.MobileType == MobileType.HTMLTemplate)
            {
                imageId = GetAppImagePath(AppImageType.offline_printing);
                itemId = string.Format("{0}{1}", MENU_ID_PREFIX_HTML_PRINTING, index);
            }
            else if (field.MobileType == MobileType.ZplTemplate)
            {
                imageId = GetAppImagePath(AppImageType.offline_printing);
                itemId = string.Format("{0}{1}", MENU_ID_PREFIX_ZPL_PRINTING, index);
            }
            else if (field.IsFunction || field.JSOnPressedDefined)
            {
                // For a non-flow action the icon is chosen by priority: PDF, Excel, image,
                // signature, custom picture, generic function. A field that only has a JS action
                // uses the display-in-menu prefix instead of the function prefix.
                if (!item.IsFlowField)
                {
                    if (field.IsPDF)
                    {
                        imageId = GetAppImagePath(AppImageType.ea_pdf);
                    }
                    else if (field.IsExcel)
                    {
                        imageId = GetAppImagePath(AppImageType.ea_excel);
                    }
                    else if (field.IsImage || field.IsCacheableImage)
                    {
                        imageId = GetAppImagePath(AppImageType.ea_gallery);
                    }
                    else if (field.IsSignature)
                    {
                        imageId = GetAppImagePath(AppImageType.signature);
                    }
                    else if (field.HasPicture())
                    {
                        imageId = IconFactory.Instance.GetFieldImagePath(_Card.Page, field, IconViewType.Toolbar);
                    }
                    else
                    {
                        imageId = GetAppImagePath(AppImageType.function_call);
                    }
                    itemId = string.Format("{0}{1}", field.IsFunction ? MENU_ID_PREFIX_FUNCTION : MENU_ID_PREFIX_DISPLAY_IN_MENU, index);
                }
                else
                {
                    // Flow fields always use the display-in-menu prefix, even when they are
                    // functions. Their icon is a custom picture if present, otherwise the
                    // extra-action image.
                    itemId = string.Format("{0}{1}", MENU_ID_PREFIX_DISPLAY_IN_MENU, index);
                    if (field.HasPicture())
                    {
                        imageId = IconFactory.Instance.GetFieldImagePath(_Card.Page, field, IconViewType.Toolbar);
                    }
                    else
                    {
                        imageId = GetExtraActionImageName(item);
                    }
                }
            }
            else if (item.IsFlowField)
            {
                if (field.HasPicture())
                {
                    imageId = IconFactory.Instance.GetFieldImagePath(_Card.Page, field, IconViewType.Toolbar);
                }
                else
                {
                    imageId = GetExtraActionImageName(item);
                }
                itemId = string.Format("{0}{1}", MENU_ID_PREFIX_DISPLAY_IN_MENU, index);
            }
            else
            {
                // A field that is neither a template, an action nor a flow field gets no entry.
                return null;
            }

            // The id is idPrefix plus type plus index. With an empty prefix and index 3, a
            // function gives "MENU_ID_FUNCTION_3".
            return new List<MNMenuItem> { new MNFieldMenuItem(idPrefix + itemId, GetMenuCaption(field), imageId, field, false) };
        }

        /// <summary>
        /// True only for display-in-menu fields that are not blobs or templates and that have a
        /// function, a JS action or at least one relation.
        /// </summary>
        public static bool CanHaveCustomPicture(Field field)
        {
            if (!field.IsDisplayInMenu || field.IsBlob || field.MobileType == MobileType.HTMLTemplate || field.MobileType == MobileType.ZplTemplate)
            {
                return false;
            }

            if (field.IsFunction || field.JSOnPressedDefined || field.AllRelations.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Hides cacheable files when the platform cannot browse custom files, ZPL templates on
        /// Portal, and RFID items when the per-login RFID setting is off.
        /// </summary>
        public static bool IsFieldHiddenByPlatform(CardItem item)
        {
            Field field = item.Field;
            if (field.IsFile && field.IsCacheableFile && !MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles)
                return true;
            if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal && field.MobileType == MobileType.ZplTemplate)
                return true;
            if (item.IsRFID && !SessionManager.Instance.SettingsByLogin.LoadSettingBool("SettingRFIDEnabled"))
                return true;
            return false;
        }

        public static string GetSignatureImageId(Card card, Field field, IconViewType viewType)
        {
            return GetSignatureImageId(HasBlob(card, field, false), viewType);
        }

        /// <summary>
        /// An existing blob shows the "selected" image; otherwise the "update" image is shown.
        /// </summary>
        public static string GetSignatureImageId(bool hasBlob, IconViewType viewType)
        {
            return IconFactory.Instance.GetAppImagePath(hasBlob ? AppImageType.selected : AppImageType.update, viewType);
        }

        public IList<MNMenuItem> GetSignatureToolbarItems(Field field, int index, bool withGroup)
        {
            return GetSignatureToolbarItems(field, index, withGroup, string.Empty);
        }

        /// <summary>
        /// View appears when the blob is available for viewing, upload appears when the field is
        /// editable, and delete appears when both a blob exists and the field is editable. No
        /// applicable action gives an empty list. withGroup wraps the actions under the field
        /// caption with the signature image.
        /// </summary>
        public IList<MNMenuItem> GetSignatureToolbarItems(Field field, int index, bool withGroup, string idPrefix)
        {
            bool hasBlob = HasBlob(_Card, field, false);
            // forView can be stricter than hasBlob: on an offline page it also requires the blob
            // to be cached locally.
            bool forView = HasBlob(_Card, field, true);
            string imageId = GetSignatureImageId(hasBlob, IconViewType.Toolbar);

            bool isEditable = IsFieldEditable(field);

            List<MNMenuItem> items = new List<MNMenuItem>();
            if (forView)
            {
                string title = Strings.MENU_VIEW;
                items.Add(new MNFieldMenuItem(string.Format("{0}{1}{2}", idPrefix, MENU_ID_PREFIX_SIGNATURE_DOWNLOAD, index), title, field, true));
            }
            if (isEditable)
            {
                items.Add(new MNFieldMenuItem(string.Format("{0}{1}{2}", idPrefix, MENU_ID_PREFIX_SIGNATURE_UPLOAD, index), Strings.MENU_BLOB_UPLOAD, field, true));
            }
            if (hasBlob && isEditable)
            {
                items.Add(new MNFieldMenuItem(string.Format("{0}{1}{2}", idPrefix, MENU_ID_PREFIX_SIGNATURE_DELETE, index), Strings.MENU_BLOB_DELETE, field, false));
            }

            if (items.Count == 0)
            {
                return new List<MNMenuItem>();
            }
            else if (withGroup)
            {
                MNMenuItemGroup groupTargetMenuItem = new MNMenuItemGroup(GetMenuCaption(field), imageId);
                groupTargetMenuItem.Items.AddRange(items);
                return new List<MNMenuItem>(new MNMenuItem[] { groupTargetMenuItem });
            }
            else
            {
                return items;
            }
        }

        /// <summary>
        /// All three must hold: the page allows updates, the field is editable, and the fields
        /// control has not made it read-only.
        /// </summary>
        private bool IsFieldEditable(Field field)
        {
            return _Card.Page.UpdateAllowed
                    && field.IsEditable
                    && !_FieldsControl.Is(field.Name, FCItemType.ReadOnly);
        }

        public static string GetBlobImageId(Card card, Field field, IconViewType viewType)
        {
            return GetBlobImageId(HasBlob(card, field, false), field, viewType);
        }

        /// <summary>
        /// The category is PDF, Excel or file, checked in that order, with picture as the fallback.
        /// hasBlob picks the filled or the empty variant, so an Excel field without a blob gets
        /// excel_no_blob.
        /// </summary>
        public static string GetBlobImageId(bool hasBlob, Field field, IconViewType viewType)
        {
            AppImageType imageType;
            if (field.IsPDF || field.IsCacheablePDF)
                imageType = hasBlob ? AppImageType.pdf : AppImageType.pdf_no_blob;
            else if (field.IsExcel || field.IsCacheableExcel)
                imageType = hasBlob ? AppImageType.excel : AppImageType.excel_no_blob;
            else if (field.IsFile || field.IsCacheableFile)
                imageType = hasBlob ? AppImageType.file : AppImageType.file_no_blob;
            else
                imageType = hasBlob ? AppImageType.picture : AppImageType.picture_no_blob;
            return IconFactory.Instance.GetAppImagePath(imageType, viewType);
        }

        public IList<MNMenuItem> GetBlobToolbarItems(Field field, int index, bool withGroup)
        {
            return GetBlobToolbarItems(field, index, withGroup, string.Empty);
        }

        /// <summary>
        /// Builds up to six actions in this order: view, send, save, upload from gallery, upload
        /// from camera, delete. The first three need the blob to be viewable, and the upload and
        /// delete actions need an editable field. Ids are prefix, type and index, and the result is
        /// grouped like the signature variant.
        /// </summary>
        public IList<MNMenuItem> GetBlobToolbarItems(Field field, int index, bool withGroup, string idPrefix)
        {
            bool hasBlob = HasBlob(_Card, field, false);
            bool forView = HasBlob(_Card, field, true);
            string imageId = GetBlobImageId(hasBlob, field, IconViewType.Toolbar);
            bool isEditable = IsFieldEditable(field);

            List<MNMenuItem> items = new List<MNMenuItem>();

            if (forView)
            {
                List<string> titles = new List<string>();
                List<string> ids = new List<string>();

                bool needView = false;
                bool needSave = false;
                // Cacheable files and images offer only save. Other cacheable blobs offer view and
                // save. Non-cacheable blobs offer save, plus view unless they are files.
                if (field.IsCacheableBlob)
                {
                    if (field.IsCacheableFile || field.IsCacheableImage)
                    {
                        needView = false;
                        needSave = true;
                    }
                    else
                    {
                        needView = true;
                        needSave = true;
                    }
                }
                else
                {
                    needView = !field.IsFile;
                    needSave = true;
                }

                if (needView)
                {
                    titles.Add(Strings.MENU_VIEW);
                    ids.Add(MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW);
                }

                // Send appears when the page has email fields and the platform is not Portal.
                if (_Card.Page.GetEmailFields().Count != 0 && MNPlatform.Inst.PlatformType != MNPlatformType.Portal)
                {
                    titles.Add(Strings.SEND_EMAIL_TOOLBAR_BTN);
                    ids.Add(MENU_ID_PREFIX_BLOB_SEND);
                }

                // Save needs custom-file browsing. On Portal a save becomes a view entry, added
                // only if view is not already present; for a Portal cacheable image this yields
                // just view.
                if (needSave && MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles)
                {
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal)
                    {
                        if (!needView)
                        {
                            titles.Add(Strings.MENU_VIEW);
                            ids.Add(MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW);
                        }
                    }
                    else
                    {
                        titles.Add(Strings.MENU_SAVE);
                        ids.Add(MENU_ID_PREFIX_BLOB_DOWNLOAD_SAVE);
                    }
                }

                // ids and titles are parallel lists. For index 2 with no prefix, the first id can
                // be "MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW2".
                for (int i = 0; i < ids.Count; i++)
                {
                    items.Add(new MNFieldMenuItem(string.Format("{0}{1}{2}", idPrefix, ids[i], index), titles[i], imageId, field, true));
                }
            }

            MNMenuItem uploadGalleryItem = null;
            if (isEditable)
            {
                // Gallery upload needs custom-file browsing, or gallery browsing for image fields.
                if (MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles ||
                    (MNPlatform.Inst.PlatformBehavior.CanBrowseGallery && (field.IsImage || field.IsCacheableImage)))
                {
                    uploadGalleryItem = new MNFieldMenuItem(string.Format("{0}{1}{2}", idPrefix, MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY, index), Strings.MENU_BLOB_UPLOAD, imageId, field, true);
                    items.Add(uploadGalleryItem);
                }
            }

            MNMenuItem uploadCameraItem = null;
            if (isEditable)
            {
                if (field.IsImage || field.IsCacheableImage)
                {
                    if (MNPlatform.Inst.PictureImportHandler.CanTakePicture)
                    {
                        uploadCameraItem = new MNFieldMenuItem(string.Format("{0}{1}{2}", idPrefix, MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA, index), Strings.MENU_BLOB_UPLOAD_CAMERA, imageId, field, true);
                        items.Add(uploadCameraItem);
                    }
                }
            }

            // Delete uses the size-based hasBlob, not forView, so it can appear when view does
            // not.
            if (hasBlob && isEditable)
            {
                items.Add(new MNFieldMenuItem(string.Format("{0}{1}{2}", idPrefix, MENU_ID_PREFIX_BLOB_DELETE, index), Strings.MENU_BLOB_DELETE, imageId, field, false));
            }

            if (items.Count == 0)
            {
                return new List<MNMenuItem>();
            }
            else
            {
                if (withGroup)
                {
                    MNMenuItemGroup groupTargetMenuItem = new MNMenuItemGroup(GetMenuCaption(field), imageId);
                    groupTargetMenuItem.Items.AddRange(items);
                    return new List<MNMenuItem>(new MNMenuItem[] { groupTargetMenuItem });
                }
                else
                {
                    return items;
                }
            }
        }

        /// <summary>
        /// Reads the blob-size companion field from the card's modified value. With no such field
        /// the size stays null, which counts as present.
        /// </summary>
        public static bool HasBlob(Card card, Field field, bool forView)
        {
            Field f = card.Page.GetBlobSizeField(field);
            string blobSize = null;
            if (f != null)
            {
                blobSize = card.GetCardItemByField(f).ValueModified.GetReal();
            }

            return HasBlob(card.Page, card.OfflineCardId, card.GetKeys(), field, blobSize, forView);
        }

        /// <summary>
        /// Same check for a list row. A missing size field or a missing row field leaves the size
        /// null.
        /// </summary>
        public static bool HasBlob(Page page, ListItem listItem, Field field, bool forView)
        {
            Field f = page.GetBlobSizeField(field);
            string blobSize = null;
            if (f != null)
            {
                ListItemField listField = listItem.GetFieldByName(f.Name);
                if (listField != null)
                {
                    blobSize = listField.Value;
                }
            }

            return HasBlob(page, listItem.OfflineCardId, listItem.GetKeys(), field, blobSize, forView);
        }

        /// <summary>
        /// A size of "1024" counts as present, while "" or "0" does not.
        /// </summary>
        private static bool HasBlob(Page page, OfflineCardId cardId, IList<string> keys, Field field, string size, bool forView)
        {
            bool sizeSaysOk = size == null ||       //ILE case
                (size.Length > 0 && size != "0");    // Web case
            // In strict offline mode, viewing also requires the blob to be downloaded for this
            // card and field.
            if (page.IsOffline && !ConnectionStateManager.Inst.IsAutoOnlineOfflineMode && forView)
                return sizeSaysOk && SessionManager.Instance.CacheableFileDownloader.HasOfflineBlob(page, cardId, field, keys);
            return sizeSaysOk;
        }

        /// group has subitems
        /// cacheableimage can have the following setting: download(-t) upload(gallery,camera) removeblob
        /// if there is no two cacheable images in the group  -> display them in group, no need to regroup them
        /// if there is more two cacheableimages in the group -> collect the cacheable images in the main group and put it before the cacheableimages in the group
        private List<MNMenuItem> MergeCacheableImageMenuItems(
            IList<MNMenuItem> groupMenuItems,
            out string imageId)
        {
            // Splits the flattened group entries into plain entries and groups that contain a
            // cacheable-image entry. imageId starts as the first entry's image, taken from a
            // group's first child. Blob groups are built only when non-empty, so Items[0] exists
            // for them.
            List<MNMenuItemGroup> cacheableImageGroupItems = new List<MNMenuItemGroup>();
            List<MNMenuItem> newGroupMenuItems = new List<MNMenuItem>();
            // This is the list position of the first cacheable-image group. Every earlier entry is
            // already in newGroupMenuItems, so the same index places the merged block where that
            // group stood.
            int? insertModifiedMainGroupPoint = null;
            imageId = null;

            for (int i = 0; i < groupMenuItems.Count; i++)
            {
                MNMenuItem currentItem = groupMenuItems[i];
                MNMenuItemGroup currentItemAsMenuItemGroup = currentItem as MNMenuItemGroup;
                if (currentItemAsMenuItemGroup != null)
                {
                    if (imageId == null)
                    {
                        imageId = currentItemAsMenuItemGroup.Items[0].ImageNameOrPath;
                    }

                    if (currentItemAsMenuItemGroup.Items.Where(subMenuItem => subMenuItem is MNFieldMenuItem && ((MNFieldMenuItem)subMenuItem).Field.IsCacheableImage).ToList().Count > 0)
                    {
                        cacheableImageGroupItems.Add((MNMenuItemGroup)currentItem);
                        if (!insertModifiedMainGroupPoint.HasValue)
                        {
                            insertModifiedMainGroupPoint = i;
                        }
                    }
                    else
                    {
                        newGroupMenuItems.Add(currentItem);
                    }
                }
                else
                {
                    if (imageId == null)
                    {
                        imageId = currentItem.ImageNameOrPath;
                    }
                    newGroupMenuItems.Add(currentItem);
                }
            }

            // With zero or one such group the original order is restored unchanged, and imageId
            // keeps the first entry's image.
            if (cacheableImageGroupItems.Count < 2)
            {
                if (cacheableImageGroupItems.Count == 1)
                {
                    newGroupMenuItems.Insert(insertModifiedMainGroupPoint.Value, cacheableImageGroupItems.First());
                }
                return newGroupMenuItems;
            }

            // With two or more, one group per action type is built, each listing the fields by
            // caption. Non-field and non-cacheable sub-entries are kept as they are.
            List<MNMenuItem> newMainGroupItems = new List<MNMenuItem>();

            bool hasBlobMenuType = false;
            foreach (MNMenuItemGroup groupItem in cacheableImageGroupItems)
            {
                foreach (MNMenuItem subItem in groupItem.Items)
                {
                    if (!(subItem is MNFieldMenuItem))
                    {
                        newMainGroupItems.Add(subItem);
                        continue;
                    }
                    MNFieldMenuItem item = (MNFieldMenuItem)subItem;
                    if (!item.Field.IsCacheableImage)
                    {
                        newMainGroupItems.Add(subItem);
                        continue;
                    }
                    // Ids can carry an idPrefix, so these checks look for the type id anywhere in
                    // the id rather than only at its start.
                    if (item.Id.Contains(MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY))
                    {
                        AddCacheableImageMenuItem(newMainGroupItems, item, MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY, true);
                    }
                    else if (item.Id.Contains(MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA))
                    {
                        AddCacheableImageMenuItem(newMainGroupItems, item, MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA, true);
                    }
                    else if (item.Id.Contains(MENU_ID_PREFIX_BLOB_DOWNLOAD_SAVE))
                    {
                        hasBlobMenuType = true;
                        AddCacheableImageMenuItem(newMainGroupItems, item, MENU_ID_PREFIX_BLOB_DOWNLOAD_SAVE, false);
                    }
                    else if (item.Id.Contains(MENU_ID_PREFIX_BLOB_DELETE))
                    {
                        hasBlobMenuType = true;
                        AddCacheableImageMenuItem(newMainGroupItems, item, MENU_ID_PREFIX_BLOB_DELETE, false);
                    }
                    else if (item.Id.Contains(MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW))
                    {
                        hasBlobMenuType = true;
                        AddCacheableImageMenuItem(newMainGroupItems, item, MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW, false);
                    }
                    else if (item.Id.Contains(MENU_ID_PREFIX_BLOB_SEND))
                    {
                        hasBlobMenuType = true;
                        AddCacheableImageMenuItem(newMainGroupItems, item, MENU_ID_PREFIX_BLOB_SEND, false);
                    }
                }
            }

            // Moves the action groups to the front in a fixed order: view, send, save, gallery,
            // camera, delete. Groups built as [gallery, camera, save] become [save, gallery,
            // camera].
            int newCacheableMainGroupItemIndex = 0;
            MoveCacheableMainGroupItem(newMainGroupItems, ref newCacheableMainGroupItemIndex, MENU_ID_PREFIX_BLOB_DOWNLOAD_VIEW);
            MoveCacheableMainGroupItem(newMainGroupItems, ref newCacheableMainGroupItemIndex, MENU_ID_PREFIX_BLOB_SEND);
            MoveCacheableMainGroupItem(newMainGroupItems, ref newCacheableMainGroupItemIndex, MENU_ID_PREFIX_BLOB_DOWNLOAD_SAVE);
            MoveCacheableMainGroupItem(newMainGroupItems, ref newCacheableMainGroupItemIndex, MENU_ID_PREFIX_BLOB_UPLOAD_GALLERY);
            MoveCacheableMainGroupItem(newMainGroupItems, ref newCacheableMainGroupItemIndex, MENU_ID_PREFIX_BLOB_UPLOAD_CAMERA);
            MoveCacheableMainGroupItem(newMainGroupItems, ref newCacheableMainGroupItemIndex, MENU_ID_PREFIX_BLOB_DELETE);

            // The picture image is used when any download, send or delete group exists; otherwise
            // the empty-picture image is used.
            imageId = GetAppImagePath(hasBlobMenuType ? AppImageType.picture : AppImageType.picture_no_blob);

            newGroupMenuItems.InsertRange(insertModifiedMainGroupPoint.Value, newMainGroupItems);

            return newGroupMenuItems;
        }

        /// <summary>
        /// Finds the action group whose id equals typeId and moves it to the running index. When no
        /// such group exists, nothing moves and the index is unchanged, so later types shift up.
        /// </summary>
        private static void MoveCacheableMainGroupItem(List<MNMenuItem> newMainGroupItems, ref int newCacheableMainGroupItemIndex, string typeId)
        {
            MNMenuItemGroup menuItem = newMainGroupItems.FirstOrDefault(gi => gi.Id == typeId) as MNMenuItemGroup;
            if (menuItem == null)
            {
                return;
            }
            newMainGroupItems.Remove(menuItem);
            newMainGroupItems.Insert(newCacheableMainGroupItemIndex, menuItem);
            newCacheableMainGroupItemIndex++;
        }

        /// <summary>
        /// Finds or creates the group whose id is typeId; a new group takes its title from the
        /// first entry added. Each added entry keeps its original id, including any prefix and
        /// index.
        /// </summary>
        private void AddCacheableImageMenuItem(List<MNMenuItem> newMainGroupItems, MNFieldMenuItem menuItem, string typeId, bool displayHasBlob)
        {
            MNMenuItemGroup generalGroupItem = null;
            foreach (MNMenuItemGroup generalItem in newMainGroupItems)
            {
                if (generalItem.Id == typeId)
                {
                    generalGroupItem = generalItem;
                    break;
                }
            }

            if (generalGroupItem == null)
            {
                generalGroupItem = new MNMenuItemGroup(typeId, menuItem.Title, (string)null);
                newMainGroupItems.Add(generalGroupItem);
            }

            string title = GetMenuCaption(menuItem.Field);
            // Upload entries show whether the field already has a blob: a caption "Photo" becomes
            // "Photo (#)" with a blob and "Photo (-)" without.
            if (displayHasBlob)
            {
                bool fieldHasBlob = HasBlob(_Card, menuItem.Field, false);
                title = string.Format("{0} ({1})",
                    GetMenuCaption(menuItem.Field), displayHasBlob & fieldHasBlob ? "#" : "-");
            }

            generalGroupItem.Items.Add(new MNFieldMenuItem(menuItem.Id, title, menuItem.Field));
        }

        /// <summary>
        /// Looks up an entry whose Id equals the title. If none exists, it appends a new group with
        /// that title and image. The cast fails if a non-group entry has that id.
        /// </summary>
        private MNMenuItemGroup GetAndAddGroupToolbarItem(List<MNMenuItem> menuItems, string title, string imageNameOrPath)
        {
            MNMenuItem currentNode = menuItems.FirstOrDefault(g => g.Id == title);
            if (currentNode == null)
            {
                currentNode = new MNMenuItemGroup(title, imageNameOrPath);
                menuItems.Add(currentNode);
            }
            return (MNMenuItemGroup)currentNode;
        }

        /// <summary>
        /// Checks in priority order: image, signature, PDF, flow field (related page), function,
        /// then any relation (related page). It returns null when none apply.
        /// </summary>
        public static ToolbarImageInfo GetExtraActionImageInfo(CardItem item)
        {
            Field field = item.Field;
            if (field.IsImage)
            {
                return new ToolbarImageInfo(AppImageType.ea_gallery);
            }
            if (field.IsSignature)
            {
                return new ToolbarImageInfo(AppImageType.signature);
            }
            if (field.IsPDF)
            {
                return new ToolbarImageInfo(AppImageType.ea_pdf);
            }
            if (item.IsFlowField)
            {
                return new ToolbarImageInfo(item.Relation.RelatedPage);
            }
            if (field.IsFunction)
            {
                return new ToolbarImageInfo(AppImageType.function_call);
            }

            if (item.Relation != null)
            {
                return new ToolbarImageInfo(item.Relation.RelatedPage);
            }
            return null;
        }

        /// <summary>
        /// Returns null when GetExtraActionImageInfo finds no image; otherwise resolves the path
        /// through the base class.
        /// </summary>
        public static string GetExtraActionImageName(CardItem item)
        {
            ToolbarImageInfo info = GetExtraActionImageInfo(item);
            if (info == null)
            {
                return null;
            }

            return GetImagePath(info);
        }

        /// <summary>
        /// Applies only the field-visibility and menu-eligibility checks from GetFieldMenuItem.
        /// Fields-control, workflow and platform hiding are not considered here.
        /// </summary>
        public static List<Field> GetToolbarFields(Page page)
        {
            return page.Fields.Where(f => f.IsVisible &&
                (f.IsCacheableImage || f.IsDisplayInMenu)).ToList();
        }

        /// <summary>
        /// A fields-control caption overrides the localized name whenever it is non-null, even when
        /// it is empty.
        /// </summary>
        private string GetMenuCaption(Field field)
        {
            string fcCaption = _FieldsControl.GetValue(field.Name, FCItemType.Caption);
            if (fcCaption == null)
            {
                return field.LocalizedName;
            }
            else
            {
                return fcCaption;
            }
        }

        /// <summary>
        /// Builds entries only for filterFields, with only the fields-control and platform checks.
        /// Every id gets idPrefix, and the hidden-function flag is discarded.
        /// </summary>
        public IList<MNMenuItem> GetToolbarItemsByFields(List<Field> filterFields, string idPrefix)
        {
            List<MNMenuItem> fieldMenuItems = new List<MNMenuItem>();
            CollectFieldToolbarItems(fieldMenuItems, new List<string>(), filterFields, true, idPrefix);
            return fieldMenuItems;
        }

        /// <summary>
        /// Pairs a toolbar-group field with the entries built for it, in the group's field order.
        /// </summary>
        private class MenuItemGroupInfo
        {
            public Field Field { get; set; }
            public IList<MNMenuItem> MenuItems { get; set; }
        }
    }
}
