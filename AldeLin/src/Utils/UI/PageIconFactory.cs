/*
 * Builds, for every page and for each page field that can have a custom picture, an IconInfo
 * saying which image to use in each view type. The public CreateIcons first scans stored page and
 * field images into lookup tables keyed by page name (and field name). The private overload then
 * walks the pages twice: first to learn from offline cards which pages and fields need
 * extra-action images, then to fill each IconInfo from stored images or from a fallback logo.
 * CreateIconConversionInfos supplies the size and color settings per view type that this process
 * consumes. IconConversionInfoConfig adds a per-view flag saying whether the fallback logo may
 * fill a missing image.
 */
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Utils.UI
{
    internal class PageIconFactory : IconTypeFactoryBase
    {
        #region required methods
        /// <summary>
        /// Results are keyed by page name, and field results additionally by field name. A page
        /// with no field able to have a custom picture gets no entry in fieldImagesByPageAndField.
        /// </summary>
        public static void CreateIcons(IList<Page> pages, List<IconConversionInfoConfig> pageIconConversionInfos, List<IconConversionInfoConfig> fieldIconConversionInfos, IconInfo fallbackLogoImageInfo, 
            IFileHelper fileHelper, out Dictionary<string, IconInfo> pageImagesByPage, out Dictionary<string, Dictionary<string, IconInfo>> fieldImagesByPageAndField)
        {
            Trace.LogInfo("PageIconFactory::CreateIcons: called");
            Trace.LogDebug("PageIconFactory::CreateIcons: CreateIconConversionInfos finished");
            // Both storage scans run before any page is processed, so each image file name is
            // parsed once regardless of how many pages there are.
            Dictionary<string, ImagesInfoStorage> pageImagesOnStorage = CollectPageImageInfosFromStorage(fileHelper);
            Trace.LogDebug("PageIconFactory::CreateIcons: CollectPageImageInfosFromStorage finished");
            Dictionary<string, Dictionary<string, ImagesInfoStorage>> fieldImagesOnStorage = CollectFieldImageInfosFromStorage(fileHelper);
            Trace.LogDebug("PageIconFactory::CreateIcons: CollectFieldImageInfosFromStorage finished");
            CreateIcons(pages, pageImagesOnStorage, fieldImagesOnStorage, pageIconConversionInfos, fieldIconConversionInfos, fileHelper, fallbackLogoImageInfo, 
                        out pageImagesByPage, out fieldImagesByPageAndField);
            Trace.LogInfo("PageIconFactory::CreateIcons: finished");
        }
        /// <summary>
        /// Runs the two passes: the first fills extraActionImages from offline cards, and the
        /// second builds one IconInfo per page and per qualifying field.
        /// </summary>
        private static void CreateIcons(IList<Page> pages, Dictionary<string, ImagesInfoStorage> pageImagesOnStorage, Dictionary<string, Dictionary<string, ImagesInfoStorage>> fieldImagesOnStorage, 
                                        List<IconConversionInfoConfig> pageIconConversionInfos, List<IconConversionInfoConfig> fieldIconConversionInfos, 
                                        IFileHelper fileHelper, IconInfo fallbackLogoImageInfo, out Dictionary<string, IconInfo> pageImagesByPage, out Dictionary<string, Dictionary<string, IconInfo>> fieldImagesByPageAndField)
        {
            // An empty filter list and one shared empty text value are used because the cards
            // built below serve only to collect extra-action image needs.
            List<Model.FilterCriteria> filterCriteria = new List<Model.FilterCriteria>();
            Card.FieldValues.TextFieldValue dummyFieldValue = new Card.FieldValues.TextFieldValue();
            Dictionary<string, PageExtraActionActionImagesInfo> extraActionImages = new Dictionary<string, PageExtraActionActionImagesInfo>();
            foreach (Page page in pages)
            {
                bool allCardFieldsInCacheFileExists;
                Card.Card card = new Card.Card(page, null, Card.CardCreator.CreateItemsForOfflineCard(page, filterCriteria, true, out allCardFieldsInCacheFileExists), null, null, false, false);
                card.Items.ToList().ForEach(item =>
                {
                    // A field with relations has the item pointed at each relation in turn, using
                    // the dummy value, and is collected once per relation so that every related
                    // page gets marked. A field without relations is collected once.
                    if (item.Field.Relations.Count > 0)
                    {
                        foreach (var relation in item.Field.Relations.Values)
                        {
                            item.SetRelation(relation, null, dummyFieldValue);
                            CollectExtraActionImageInfos(card, item, extraActionImages);
                        }
                    }
                    else
                    {
                        CollectExtraActionImageInfos(card, item, extraActionImages);
                    }
                });
            }
            // The outputs are filled only after the first pass has completed extraActionImages for
            // all pages. The need-predicates below read that table, so the order of the two loops
            // matters.
            pageImagesByPage = new Dictionary<string, IconInfo>();
            fieldImagesByPageAndField = new Dictionary<string, Dictionary<string, IconInfo>>();

            foreach (Page page in pages)
            {
                IconInfo pageImageInfo = new IconInfo();
                pageImagesByPage[page.Name] = pageImageInfo;
                //titlebar, homepage, toolbar, action buttons, extraactionbuttons (normal and disabled)
                ImagesInfoStorage pageImagesStorage;
                // A page with stored images gets them converted per view type through the path
                // builder; otherwise it falls back to the logo.
                if (pageImagesOnStorage.TryGetValue(page.Name, out pageImagesStorage))
                {
                    InitIconInfo(pageImageInfo, pageImagesStorage, pageIconConversionInfos.Cast<IconConversionInfo>().ToList(), (size, r, g, b) => fileHelper.GetPageImagePath(page.Name, page.MenuPictureVersion, size, r, g, b), viewType => IsPageImageNeeded(viewType, page, extraActionImages));
                }
                else
                {
                    SetLogoImageForPage(page, pageImageInfo, pageIconConversionInfos, fallbackLogoImageInfo, extraActionImages);
                }

                // The per-page field dictionary is created lazily on the first qualifying field,
                // so pages without such fields add no entry.
                Dictionary<string, IconInfo> fieldImagesByField = null;
                Dictionary<string, ImagesInfoStorage> fieldImagesStorage;
                // A missing entry leaves fieldImagesStorage null, which sends every field of the
                // page to the fallback logo.
                fieldImagesOnStorage.TryGetValue(page.Name, out fieldImagesStorage);

                foreach (var field in page.Fields.Where(f => Card.CardToolbarItemCollector.CanHaveCustomPicture(f)))
                {
                    if (fieldImagesByField == null)
                    {
                        if (!fieldImagesByPageAndField.TryGetValue(page.Name, out fieldImagesByField))
                        {
                            fieldImagesByField = new Dictionary<string, IconInfo>();
                            fieldImagesByPageAndField.Add(page.Name, fieldImagesByField);
                        }
                    }

                    IconInfo fieldImageInfo = new IconInfo();
                    fieldImagesByField[field.Name] = fieldImageInfo;

                    if (fieldImagesStorage == null)
                    {
                        SetLogoImageForField(page, field, fieldImageInfo, pageIconConversionInfos, fallbackLogoImageInfo, extraActionImages);
                    }
                    else
                    {
                        ImagesInfoStorage imagesInfoStorage;
                        if (!fieldImagesStorage.TryGetValue(field.Name, out imagesInfoStorage))
                        {
                            SetLogoImageForField(page, field, fieldImageInfo, pageIconConversionInfos, fallbackLogoImageInfo, extraActionImages);
                        }
                        else
                        {
                            // Field images use the field conversion list and a path that includes
                            // the field name and its picture version.
                            InitIconInfo(fieldImageInfo, imagesInfoStorage, fieldIconConversionInfos.Cast<IconConversionInfo>().ToList(), (size, r, g, b) => fileHelper.GetFieldImagePath(page.Name, field.Name, field.MenuPictureVersion, size, r, g, b), 
                                         viewType => IsFieldImageNeeded(viewType, page, field, extraActionImages));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks the icon as a fallback. If the logo has no per-view images, its single path is
        /// used; otherwise the logo's image is copied for each view type that the page needs and
        /// that allows a fallback. Example: HomeNormal and HomeRowFocused set
        /// IsAppIconNeededIfMissing to false, so a page without stored images gets no home entries,
        /// while Toolbar keeps the default true and gets the logo.
        /// </summary>
        private static void SetLogoImageForPage(Page page, IconInfo iconInfo, List<IconConversionInfoConfig> pageIconConversionInfos, IconInfo fallbackLogoImageInfo, Dictionary<string, PageIconFactory.PageExtraActionActionImagesInfo> extraActionImages)
        {
            iconInfo.IsFallback = true;

            if (fallbackLogoImageInfo.SpecializedImages == null || fallbackLogoImageInfo.SpecializedImages.Count == 0)
            {
                iconInfo.Path = fallbackLogoImageInfo.Path;
            }
            else
            {
                foreach (IconConversionInfo iconConversionInfo in pageIconConversionInfos)
                {
                    // The dictionary is created on the first loop iteration, so it exists even
                    // when no view type qualifies.
                    if (iconInfo.SpecializedImages == null)
                    {
                        iconInfo.SpecializedImages = new Dictionary<IconViewType, SpecializedImageInfo>();
                    }
                    if (IsPageImageNeeded(iconConversionInfo.ViewType, page, extraActionImages) && ((IconConversionInfoConfig)iconConversionInfo).IsAppIconNeededIfMissing)
                    {
                        iconInfo.SpecializedImages[iconConversionInfo.ViewType] = fallbackLogoImageInfo.SpecializedImages[iconConversionInfo.ViewType];
                    }
                }
            }
        }

        /// <summary>
        /// Works like SetLogoImageForPage but decides each view type with IsFieldImageNeeded. The
        /// view types come from the list passed in, which the caller supplies as the page
        /// conversion list.
        /// </summary>
        private static void SetLogoImageForField(Page page, Field field, IconInfo iconInfo, List<IconConversionInfoConfig> pageIconConversionInfos, IconInfo fallbackLogoImageInfo, Dictionary<string, PageIconFactory.PageExtraActionActionImagesInfo> extraActionImages)
        {
            iconInfo.IsFallback = true;

            if (fallbackLogoImageInfo.SpecializedImages == null || fallbackLogoImageInfo.SpecializedImages.Count == 0)
            {
                iconInfo.Path = fallbackLogoImageInfo.Path;
            }
            else
            {
                foreach (IconConversionInfo iconConversionInfo in pageIconConversionInfos)
                {
                    if (iconInfo.SpecializedImages == null)
                    {
                        iconInfo.SpecializedImages = new Dictionary<IconViewType, SpecializedImageInfo>();
                    }
                    if (IsFieldImageNeeded(iconConversionInfo.ViewType, page, field, extraActionImages) && ((IconConversionInfoConfig)iconConversionInfo).IsAppIconNeededIfMissing)
                    {
                        iconInfo.SpecializedImages[iconConversionInfo.ViewType] = fallbackLogoImageInfo.SpecializedImages[iconConversionInfo.ViewType];
                    }
                }
            }
        }

        /// <summary>
        /// Both extra-action view types are needed for a page only if the first pass marked the
        /// page itself through IsForPage; every other view type is always needed.
        /// </summary>
        private static bool IsPageImageNeeded(IconViewType viewType, Page page, Dictionary<string, PageIconFactory.PageExtraActionActionImagesInfo> extraActionImages)
        {
            if (viewType == IconViewType.ExtraAction || viewType == IconViewType.ExtraActionDisabled)
            {
                return extraActionImages.TryGetValue(page.Name, out var pageExtraActionImageInfo) ? pageExtraActionImageInfo.IsForPage : false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Only the enabled extra-action view type is restricted: it is needed when the first pass
        /// recorded this field name under the page. Every other view type, including
        /// ExtraActionDisabled, returns true.
        /// </summary>
        private static bool IsFieldImageNeeded(IconViewType viewType, Page page, Field field, Dictionary<string, PageIconFactory.PageExtraActionActionImagesInfo> extraActionImages)
        {
            if (viewType == IconViewType.ExtraAction)
            {
                return extraActionImages.TryGetValue(page.Name, out var pageExtraActionImageInfo) ? 
                    (pageExtraActionImageInfo.ForFieldNames == null ? false : pageExtraActionImageInfo.ForFieldNames.ContainsKey(field.Name)) : false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Per-page record from the first pass: whether the page's own image is used for an extra
        /// action, and which fields' images are. The values stored in ForFieldNames are always
        /// true; only key presence is read.
        /// </summary>
        private class PageExtraActionActionImagesInfo
        {
            public bool IsForPage { get; set; }
            public Dictionary<string, bool> ForFieldNames { get; set; }
        }

        /// <summary>
        /// Records extra-action image needs for one card item. A relation marks its related page.
        /// Then the item's quick action is looked up: if it is absent or has no page, nothing more
        /// is recorded. One without a field marks the card's page, and one with a field records
        /// that field name under the card's page name.
        /// </summary>
        private static void CollectExtraActionImageInfos(Card.Card card, Card.CardItem cardItem, Dictionary<string, PageExtraActionActionImagesInfo> extraActionImages)
        {
            if (cardItem.Relation != null)
            {
                AddPageExtraActionImageForPage(cardItem.Relation.RelatedPage, extraActionImages);
            }

            Card.ToolbarImageInfo imageInfo;
            bool showQuickActions;
            if (List.ListToolbarItemCollector.GetQuickActionItemInfo(card, cardItem.Field, null, null, out imageInfo, out showQuickActions) == List.ListToolbarItemCollector.QuickActionItemPresenceState.NotPresent)
            {
                return;
            }

            if (imageInfo.Page == null)
            {
                return;
            }

            if (imageInfo.Field == null)
            {
                AddPageExtraActionImageForPage(card.Page, extraActionImages);
            }
            else
            {
                PageExtraActionActionImagesInfo extraActionImageInfo;
                if (!extraActionImages.TryGetValue(card.Page.Name, out extraActionImageInfo))
                {
                    // A page first seen through a field starts with IsForPage false; a later
                    // AddPageExtraActionImageForPage call can still set it.
                    extraActionImageInfo = new PageExtraActionActionImagesInfo() { ForFieldNames = new Dictionary<string, bool>() };
                    extraActionImages[card.Page.Name] = extraActionImageInfo;
                }
                else if (extraActionImageInfo.ForFieldNames == null)
                {
                    // An entry created by AddPageExtraActionImageForPage has no field dictionary
                    // yet.
                    extraActionImageInfo.ForFieldNames = new Dictionary<string, bool>();
                }

                extraActionImageInfo.ForFieldNames[imageInfo.Field.Name] = true;
            }
        }

        /// <summary>
        /// Creates the page's entry if needed and sets IsForPage, leaving any recorded field names
        /// untouched.
        /// </summary>
        private static void AddPageExtraActionImageForPage(Page page, Dictionary<string, PageExtraActionActionImagesInfo> extraActionImages)
        {
            PageExtraActionActionImagesInfo extraActionImageInfo;
            if (!extraActionImages.TryGetValue(page.Name, out extraActionImageInfo))
            {
                extraActionImageInfo = new PageExtraActionActionImagesInfo() { IsForPage = true };
                extraActionImages[page.Name] = extraActionImageInfo;
            }
            else
            {
                extraActionImageInfo.IsForPage = true;
            }
        }
        #endregion

        #region factory methods
        /// <summary>
        /// Page icons get five view types, plus Titlebar unless the modern design is active; field
        /// icons get Toolbar and the two extra-action types. The extra-action colors are computed
        /// once and shared by both lists. Only the two home entries opt out of the fallback logo.
        /// </summary>
        public static void CreateIconConversionInfos(IconSizes iconSizes, out List<IconConversionInfoConfig> pageIconConversionInfos, out List<IconConversionInfoConfig> fieldIconConversionInfos)
        {
            MNColor extraActionColor = ThemeManager.Instance.GetColorForIconFactory(ThemeManager.Instance.GetExtraActionColor());
            MNColor extraActionDisabledColor = ThemeManager.Instance.GetColorWithValues(MNColorType.CardDisabledCaption);

            pageIconConversionInfos = new List<IconConversionInfoConfig>
            {
                new IconConversionInfoConfig
                {
                    ViewType = IconViewType.HomeNormal,
                    ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.HomeIconSize), ThemeManager.Instance.HomePageStyle.ItemFontStyle.TextColor),
                    IsAppIconNeededIfMissing = false
                },
                new IconConversionInfoConfig
                {
                    ViewType = IconViewType.HomeRowFocused,
                    ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.HomeIconSize), new MNColor(255, 255, 255)),
                    IsAppIconNeededIfMissing = false
                },
                new IconConversionInfoConfig
                {
                    ViewType = IconViewType.Toolbar,
                    ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.ToolbarIconSize), ThemeManager.Instance.GetColorForIconFactory(ThemeManager.Instance.ToolbarFontStyle.TextColor))
                },
                new IconConversionInfoConfig
                {
                    ViewType = IconViewType.ExtraAction,
                    ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.CardExtraActionIconSize), extraActionColor)
                },
                new IconConversionInfoConfig
                {
                    ViewType = IconViewType.ExtraActionDisabled,
                    ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.CardExtraActionIconSize), extraActionDisabledColor)
                }
            };

            if (!ThemeManager.Instance.IsModernDesign)
            {
                pageIconConversionInfos.Add(new IconConversionInfoConfig
                {
                    ViewType = IconViewType.Titlebar,
                    ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.TitleBarIconSize), ThemeManager.Instance.GetColorForIconFactory(ThemeManager.Instance.TitleFontStyle.TextColor))
                });
            }

            fieldIconConversionInfos = new List<IconConversionInfoConfig>
            {
                new IconConversionInfoConfig
                {
                    ViewType = IconViewType.Toolbar,
                    ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.ToolbarIconSize), ThemeManager.Instance.GetColorForIconFactory(ThemeManager.Instance.ToolbarFontStyle.TextColor))
                },
                new IconConversionInfoConfig
                {
                    ViewType = IconViewType.ExtraAction,
                    ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.CardExtraActionIconSize), extraActionColor)
                },
                new IconConversionInfoConfig
                {
                    ViewType = IconViewType.ExtraActionDisabled,
                    ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.CardExtraActionIconSize), extraActionDisabledColor)
                }
            };
        }

        /// <summary>
        /// Groups stored page image files by page name. The first part of each file name is split
        /// on underscores and needs at least three pieces; the second piece is the page name.
        /// Example: a first part "a_Orders_b" is filed under "Orders", while "a_Orders" is skipped.
        /// Several files for one page share one ImagesInfoStorage.
        /// </summary>
        private static Dictionary<string, ImagesInfoStorage> CollectPageImageInfosFromStorage(IFileHelper fileHelper)
        {
            Trace.LogDebug("PageIconFactory::CollectPageImageInfosFromStorage: called");
            Dictionary<string, ImagesInfoStorage> imagesInfoStorage = new Dictionary<string, ImagesInfoStorage>();
            ISystemFileHelper systemFileHelper = MNPlatform.Inst.SystemFileHelper;

            List<string> pageImages = fileHelper.GetPageImages();
            Trace.LogDebug("PageIconFactory::CollectPageImageInfosFromStorage: GetPageImages finished ({0})", pageImages.Count.ToString());
            foreach (string fileName in pageImages)
            {
                string folderPath;
                string[] fileNameParts;
                SplitImagePath(fileName, out folderPath, out fileNameParts, systemFileHelper);

                string[] pageImageNameParts = StringHelper.Split(fileNameParts[0], "_", false);
                if (pageImageNameParts.Length < 3)
                {
                    continue;
                }

                string pageName = pageImageNameParts[1];
                ImagesInfoStorage pageImageInfoStorage;
                if (!imagesInfoStorage.TryGetValue(pageName, out pageImageInfoStorage))
                {
                    pageImageInfoStorage = new ImagesInfoStorage();
                    imagesInfoStorage[pageName] = pageImageInfoStorage;
                }

                InitImagesInfoStorage(pageImageInfoStorage, fileName, folderPath, fileNameParts);
            }

            return imagesInfoStorage;
        }

        /// <summary>
        /// Groups stored field image files by page name and then by field name. The first part of
        /// the file name needs at least four underscore-separated pieces, and the second piece is
        /// the page name.
        /// </summary>
        private static Dictionary<string, Dictionary<string, ImagesInfoStorage>> CollectFieldImageInfosFromStorage(IFileHelper fileHelper)
        {
            Trace.LogDebug("PageIconFactory::CollectFieldImageInfosFromStorage: called");
            Dictionary<string, Dictionary<string, ImagesInfoStorage>> imagesInfoStorages = new Dictionary<string, Dictionary<string, ImagesInfoStorage>>();
            ISystemFileHelper systemFileHelper = MNPlatform.Inst.SystemFileHelper;

            List<string> imagesOnStorage = fileHelper.GetFieldImages();
            Trace.LogDebug("PageIconFactory::CollectFieldImageInfosFromStorage: GetFieldImages finished ({0})", imagesOnStorage.Count.ToString());
            foreach (string fileName in imagesOnStorage)
            {
                string folderPath;
                string[] fileNameParts;
                SplitImagePath(fileName, out folderPath, out fileNameParts, systemFileHelper);

                string[] fieldImageNameParts = StringHelper.Split(fileNameParts[0], "_", false);
                if (fieldImageNameParts.Length < 4)
                {
                    continue;
                }

                string pageName = fieldImageNameParts[1];
                // The field name is everything between the page name and the last piece, rejoined
                // with underscores, so field names may contain underscores. Example:
                // "a_Orders_Ship_To_b" has five pieces, and Skip(2).Take(2) gives "Ship_To"; with
                // exactly four pieces, the third piece is used.
                string fieldName = fieldImageNameParts.Length > 4 ? string.Join("_", fieldImageNameParts.Skip(2).Take(fieldImageNameParts.Length - 3).ToArray()) : fieldImageNameParts[2];

                Dictionary<string, ImagesInfoStorage> fieldImagesInfoStorage;
                if (!imagesInfoStorages.TryGetValue(pageName, out fieldImagesInfoStorage))
                {
                    fieldImagesInfoStorage = new Dictionary<string, ImagesInfoStorage>();
                    imagesInfoStorages[pageName] = fieldImagesInfoStorage;
                }

                ImagesInfoStorage imagesInfoStorage;
                if (!fieldImagesInfoStorage.TryGetValue(fieldName, out imagesInfoStorage))
                {
                    imagesInfoStorage = new ImagesInfoStorage();
                    fieldImagesInfoStorage[fieldName] = imagesInfoStorage;
                }

                InitImagesInfoStorage(imagesInfoStorage, fileName, folderPath, fileNameParts);
            }
            Trace.LogDebug("PageIconFactory::CollectFieldImageInfosFromStorage: finished");
            return imagesInfoStorages;
        }
        #endregion
    }

    /// <summary>
    /// Conversion settings for one view type, plus whether the fallback logo is used when no stored
    /// image exists; the flag defaults to true.
    /// </summary>
    public class IconConversionInfoConfig : IconConversionInfo
    {
        public bool IsAppIconNeededIfMissing { get; set; }
        public IconConversionInfoConfig()
        {
            IsAppIconNeededIfMissing = true;
        }
    }
}
