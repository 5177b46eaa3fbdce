/*
 * Creates and looks up icon image paths for app images, pages, fields and logos, each chosen by an
 * IconViewType naming where the icon appears. Icons are built from the page list with an
 * IFileHelper through CreateIcons or LoadOrCreateIcons, then fetched through the getters.
 * StyleVersion is nullable; ClearAndSave takes a new style version, while Clear takes flags for
 * which parts to clear and whether saving is needed.
 */
namespace AldeLin.Utils.UI
{
    using Model.Configuration;
    using System.Collections.Generic;

    public enum IconViewType
    {
        HomeNormal,
        HomeRowFocused,
        Toolbar,
        ExtraAction,
        ExtraActionDisabled,
        Titlebar,
        PageContent,
        DialogContent,
        SmallLogo,
        LargeLogo,
        HomeGroupNormal,
        ContextMenu,
        FocusedContent,
        Default
    }

    public interface IIconFactory
    {
        int? StyleVersion { get; }

        void CreateIcons(IList<Page> pages, IFileHelper fileHelper);
        void LoadOrCreateIcons(IFileHelper fileHelper, IList<Page> pages);
        string GetAppImagePath(string typeText, IconViewType viewType);
        string GetAppImagePath(AppImageType type, IconViewType viewType);
        string GetAppImagePath(AppImageType type, IconViewType viewType, IFileHelper fileHelper);
        string GetPageImagePath(Page page, IconViewType viewType);
        string GetPageImagePath(string pageName, IconViewType viewType);
        string GetFieldImagePath(Page page, Field field, IconViewType viewType);
        string GetFieldImagePath(string pageName, string fieldName, IconViewType viewType);
        string GetLogoImagePath(LogoSize logoSize, IconViewType viewType);
        void ClearAndSave(int? styleVersion, IFileHelper fileHelper);
        void Clear(bool logo, bool app, bool config, bool styleVersion, bool isSaveNeeded, IFileHelper fileHelper);
        void ClearState();
    }
}
