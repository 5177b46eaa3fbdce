using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.ListAndCard;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils.UI;

namespace AldeLin.List
{
    /// <summary>
    /// The quick actions of list rows and the toolbar items of a list. A quick action is a field
    /// marked as quick action and not hidden by the user; what it does follows from the field
    /// (template printing, function, button script, flow field, or editing a boolean).
    /// </summary>
    public class ListToolbarItemCollector : ToolbarItemCollectorBase
    {
        public const string MENU_ID_PREFIX_QUICK_ACTION = "MENU_ID_QUICK_ACTION_";
        public const string MENU_ID_PARENT_ACTIONS = "MENU_ID_PARENT_ACTIONS";
        public const string MENU_ID_SHOW_HIDE_FILTERS = "SHOW_HIDE_FILTERS";
        public const string MENU_ID_FLOW_FILTER = "MENU_ID_FLOW_FILTER";

        public static bool IsViewSettingsOnTopMenu
        {
            get { return IsViewSettingsInTopMenu; }
        }

        /// <summary>
        /// The view settings of a list: hiding filters, flow filters and the longer captions; each
        /// is left out when the page or the platform does not offer it.
        /// </summary>
        public static MNMenuItem CollectViewSettingsMenu(Page page, LongerToolbarCaption longerToolbarCaption)
        {
            MNViewSettingMenuItem hideFilters = new MNViewSettingMenuItem(MENU_ID_SHOW_HIDE_FILTERS, Strings.SHOW_HIDE_FILTER,
                GetAppImagePath(AppImageType.show_hide_fields));
            MNViewSettingMenuItem flowFilter = page.HasFlowFilterField
                ? new MNViewSettingMenuItem(MENU_ID_FLOW_FILTER, Strings.FLOW_FILTER, GetAppImagePath(AppImageType.sort)) : null;
            MNViewSettingMenuItem longerCaption = longerToolbarCaption == LongerToolbarCaption.NotSupported
                ? null : CreateLongerCaptionToolbarItem(longerToolbarCaption == LongerToolbarCaption.Longer);
            return CreateViewSettingsToolBarItem(new[] { hideFilters, flowFilter, longerCaption });
        }

        public enum QuickActionItemPresenceState
        {
            NotPresent,
            Present
        }

        public static List<string> LoadHiddenFieldNamesForQuickActions(Page page)
        {
            return CardController.LoadHiddenFieldNames(page.RelatedPage ?? page);
        }

        public static bool IsFieldForQuickActionByConfigAndHiddenFields(Page page, Field field, List<string> hiddenFieldNames)
        {
            return field.IsQuickAction && (hiddenFieldNames == null || !hiddenFieldNames.Contains(field.Name));
        }

        /// <summary>
        /// The kind of the quick action of a field on a card, None when the field has no action.
        /// </summary>
        public static QuickActionType GetQuickActionType(Card.Card card, Field field)
        {
            if (field.MobileType == MobileType.HTMLTemplate)
                return QuickActionType.OfflinePrintingHtml;
            if (field.MobileType == MobileType.ZplTemplate)
                return QuickActionType.OfflinePrintingZpl;

            CardItem item = card.GetCardItemByField(field);
            if (item != null && item.IsFlowField)
            {
                if (item.IsFlowFieldCard)
                    return QuickActionType.FlowFieldCard;
                if (item.IsFlowFieldList)
                    return QuickActionType.FlowFieldList;
                if (item.IsFlowFieldReport)
                    return QuickActionType.FlowFieldReport;
            }
            if (field.IsFunction)
                return QuickActionType.Function;
            if (field.JSOnPressedDefined)
                return QuickActionType.Button;
            if (field.IsBoolean && field.IsEditable && card.Page.UpdateAllowed)
                return QuickActionType.Edit;
            return QuickActionType.None;
        }

        /// <summary>
        /// Whether the field is a quick action of the card, and the icon it shows.
        /// showQuickActions tells whether the action can run now (a field control may make the
        /// field read-only or hide it).
        /// </summary>
        public static QuickActionItemPresenceState GetQuickActionItemInfo(Card.Card card, Field field,
            List<string> hiddenFieldNames, FieldsControl fieldsControl, out ToolbarImageInfo imageInfo, out bool showQuickActions)
        {
            imageInfo = null;
            showQuickActions = false;
            if (!IsFieldForQuickActionByConfigAndHiddenFields(card.Page, field, hiddenFieldNames))
                return QuickActionItemPresenceState.NotPresent;

            QuickActionType type = GetQuickActionType(card, field);
            if (type == QuickActionType.None)
                return QuickActionItemPresenceState.NotPresent;

            if (type == QuickActionType.OfflinePrintingHtml || type == QuickActionType.OfflinePrintingZpl)
                imageInfo = new ToolbarImageInfo(AppImageType.offline_printing);
            else if (type == QuickActionType.Edit)
                imageInfo = new ToolbarImageInfo(AppImageType.edit);
            else if (field.HasPicture())
                imageInfo = new ToolbarImageInfo(card.Page, field);
            else
                imageInfo = CardToolbarItemCollector.GetExtraActionImageInfo(card.GetCardItemByField(field))
                    ?? new ToolbarImageInfo(AppImageType.quick_action);

            showQuickActions = fieldsControl == null ||
                (!fieldsControl.Is(field.Name, FCItemType.Hidden) &&
                 !(type == QuickActionType.Edit && fieldsControl.Is(field.Name, FCItemType.ReadOnly)));
            return QuickActionItemPresenceState.Present;
        }

        public static string CreateQuickActionId(Field field, QuickActionType type)
        {
            return string.Format("{0}{1}_{2}", MENU_ID_PREFIX_QUICK_ACTION, type, field.Name);
        }

        /// <summary>
        /// The field name of a quick action menu id, and its kind; null for another id.
        /// </summary>
        public static string ParseQuickActionId(string menuId, out QuickActionType actionType)
        {
            actionType = QuickActionType.None;
            if (menuId == null || !menuId.StartsWith(MENU_ID_PREFIX_QUICK_ACTION))
                return null;

            string rest = menuId.Substring(MENU_ID_PREFIX_QUICK_ACTION.Length);
            int separator = rest.IndexOf('_');
            if (separator < 0 || !Enum.TryParse(rest.Substring(0, separator), out actionType))
                return null;
            return rest.Substring(separator + 1);
        }

        /// <summary>
        /// The actions of the card the list was opened from, as one toolbar group; null when it
        /// has none.
        /// </summary>
        public static MNMenuItem CreateParentActionToolbarItem(IList<MNMenuItem> parentActionToolbarItems)
        {
            if (parentActionToolbarItems == null || parentActionToolbarItems.Count == 0)
                return null;
            return new MNMenuItemGroup(MENU_ID_PARENT_ACTIONS, Strings.SETTINGS_ACTIONS,
                GetAppImagePath(AppImageType.more), parentActionToolbarItems.ToList());
        }

        public static string GetQuickActionImagePath(ToolbarImageInfo imageInfo, bool enabled)
        {
            IconViewType viewType = enabled ? IconViewType.ExtraAction : IconViewType.ExtraActionDisabled;
            if (imageInfo.AppImageType.HasValue)
                return IconFactory.Instance.GetAppImagePath(imageInfo.AppImageType.Value, viewType);
            if (imageInfo.Field != null)
                return IconFactory.Instance.GetFieldImagePath(imageInfo.Page, imageInfo.Field, viewType);
            return IconFactory.Instance.GetPageImagePath(imageInfo.Page, viewType);
        }
    }
}
