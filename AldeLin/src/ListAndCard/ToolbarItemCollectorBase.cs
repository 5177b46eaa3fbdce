using System.Linq;
using AldeLin.Card;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.UI;

namespace AldeLin.ListAndCard
{
    /// <summary>
    /// What the list and card toolbar collectors share: toolbar icons and the view-settings menu
    /// with its longer-caption switch.
    /// </summary>
    public abstract class ToolbarItemCollectorBase
    {
        public const string MENU_ID_VIEW_SETTINGS = "MENU_ID_VIEW_SETTINGS";
        public const string TOOLBAR_BUTTON_ID_LONGER_TOOLBAR_CAPTION = "TOOLBAR_BUTTON_ID_LONGER_TOOLBAR_CAPTION";

        /// <summary>
        /// Where the platform has a top menu on the page, the view settings go there instead of
        /// the toolbar.
        /// </summary>
        protected static bool IsViewSettingsInTopMenu
        {
            get { return MNPlatform.Inst.PlatformBehavior.IsTopMenuOnPageSupported; }
        }

        protected static string GetAppImagePath(AppImageType type)
        {
            return IconFactory.Instance.GetAppImagePath(type, IconViewType.Toolbar);
        }

        protected static string GetImagePath(ToolbarImageInfo info)
        {
            if (info.AppImageType.HasValue)
                return GetAppImagePath(info.AppImageType.Value);
            if (info.Field != null)
                return IconFactory.Instance.GetFieldImagePath(info.Page, info.Field, IconViewType.Toolbar);
            return IconFactory.Instance.GetPageImagePath(info.Page, IconViewType.Toolbar);
        }

        public static string GetLongerToolbarCaptionTitle(bool isLongerDisplayed)
        {
            return isLongerDisplayed ? Strings.SHOW_SHORTER_TOOLBAR_CAPTION : Strings.SHOW_LONGER_TOOLBAR_CAPTION;
        }

        protected static MNViewSettingMenuItem CreateLongerCaptionToolbarItem(bool isLongerDisplayed)
        {
            return new MNViewSettingMenuItem(TOOLBAR_BUTTON_ID_LONGER_TOOLBAR_CAPTION,
                GetLongerToolbarCaptionTitle(isLongerDisplayed), GetAppImagePath(AppImageType.more));
        }

        /// <summary>
        /// The entries that are not null, as one menu; null when none is left.
        /// </summary>
        protected static MNMenuItem CreateViewSettingsToolBarItem(MNViewSettingMenuItem[] items)
        {
            var visibleItems = items.Where(i => i != null).Cast<MNMenuItem>().ToList();
            if (visibleItems.Count == 0)
                return null;
            return new MNMenuItemGroup(MENU_ID_VIEW_SETTINGS, Strings.MENU_VIEW, GetAppImagePath(AppImageType.show_hide_fields), visibleItems);
        }
    }
}
