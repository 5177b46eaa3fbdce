/*
 * Builds, for every image name in ConfigurationDownloader.AppImageNames, an IconInfo that
 * describes which sized and theme-colored variants of that image the UI needs. The public
 * CreateIcons runs three steps in order. First it maps each AppImageType to the view contexts it
 * appears in, such as toolbar, title bar, card extra action or dialog content, each with its own
 * size and theme color. Next it scans the icons directory, grouping files under their base name
 * and copying bundled resource images for names with no files. Last, the private CreateIcons
 * merges both maps through the base class's InitIconInfo. Names with no stored file or no view
 * context get a resource image id instead.
 */
#pragma warning disable RECS0063 // Warns when a culture-aware 'StartsWith' call is used by default.
#pragma warning disable RCS1187 // Use constant instead of field.
#pragma warning disable CS0659 // Type overrides Object.GetHashCode() but not Object.Equals(object o)
#pragma warning disable CS0661 // Type defines operator == or operator != but does not override Object.GetHashCode()
#pragma warning disable CS0660 // Type defines operator == or operator != but does not override Object.Equals(object o) > none
using System;
using System.Collections.Generic;
using AldeLin.ViewModelController;

namespace AldeLin.Utils.UI
{
    internal class AppImageIconFactory : IconTypeFactoryBase
    {
        /// <summary>
        /// Conversion infos are built first because they only read ThemeManager and iconSizes. The
        /// storage scan comes second because it may create the icons directory and copy files into
        /// it. The returned dictionary has an entry for every configured name, even when no image
        /// file could be found.
        /// </summary>
        public static Dictionary<AppImageType, IconInfo> CreateIcons(IconSizes iconSizes, IDictionary<string, string> resourceImages, IFileHelper fileHelper)
        {
            Trace.LogInfo("AppImageIconFactory::CreateIcons: called");
            var conversionInfos = CreateIconConversionInfos(iconSizes);
            var imagesOnStorage = CollectImageInfosFromStorage(resourceImages, fileHelper);
            var retval = CreateIcons(imagesOnStorage, conversionInfos, fileHelper);
            Trace.LogInfo("AppImageIconFactory::CreateIcons: finished");
            return retval;
        }

        /// <summary>
        /// Entries are keyed by the parsed enum value. If two configured names parse to the same
        /// value, the later one replaces the earlier entry.
        /// </summary>
        private static Dictionary<AppImageType, IconInfo> CreateIcons(Dictionary<string, ImagesInfoStorage> imagesOnStorage, Dictionary<AppImageType, List<IconConversionInfo>> conversionInfos, IFileHelper fileHelper)
        {
            var retval = new Dictionary<AppImageType, IconInfo>();
            
            foreach (var appImageTypeText in ConfigurationDownloader.AppImageNames)
            {
                var iconInfo = new IconInfo();
                // Enum.Parse ignores case here, but a name with no matching AppImageType member
                // throws an ArgumentException, which ends the whole build.
                var appImageType = (AppImageType)Enum.Parse(typeof(AppImageType), appImageTypeText, true);
                // The entry is stored before the checks below, so names that take the fallback
                // path still appear in the result.
                retval[appImageType] = iconInfo;

                // imagesOnStorage is looked up by the configured text, not the enum, so it must
                // match the file base name or resource name exactly. Either lookup failing sends
                // the image to the fallback.
                if (!imagesOnStorage.TryGetValue(appImageTypeText, out var storage) || !conversionInfos.TryGetValue(appImageType, out var conversionInfo))
                {
                    // The fallback path is a resource image id rather than a file path, so the
                    // icon is served from the bundled resources.
                    iconInfo.Path = ResourceHelper.CreateImageId(appImageTypeText);
                    continue;
                }
                
                // No id is possible as the icon path is not neccessariliy a valid image path (i.e it could be an URL for download)
                InitIconInfo(iconInfo, storage, conversionInfos[appImageType], (size, r, g, b) => fileHelper.GetAppImagePath(appImageTypeText, size, r, g, b, false), null);
            }

            return retval;
        }
        /// <summary>
        /// Returns, for each image type, every conversion (view type, size and color) it must be
        /// rendered with. A type gets one entry each time it is listed in a group below. For
        /// example, barcode is listed under Toolbar, ExtraAction, ExtraActionDisabled, PageContent
        /// and DialogContent, so its list holds five conversions in that order.
        /// </summary>
        private static Dictionary<AppImageType, List<IconConversionInfo>> CreateIconConversionInfos(IconSizes iconSizes)
        {
            // The extra action color is resolved once and reused by every type in the ExtraAction
            // group.
            var extraInfoGreenColor = ThemeManager.Instance.GetColorForIconFactory(ThemeManager.Instance.GetExtraActionColor());
            var extraActionDisabledConversionColor = ThemeManager.Instance.GetColorWithValues(MNColorType.CardDisabledCaption);
            // This one array is shared by the ExtraAction and ExtraActionDisabled groups, so the
            // enabled and disabled variants always cover the same types.
            var extraActionImageTypes = new[]
                                        {
                                            AppImageType.barcode, AppImageType.barcode_focused, AppImageType.ea_drilldown, AppImageType.ea_mail, AppImageType.ea_map, AppImageType.ea_call, AppImageType.increase, AppImageType.decrease, AppImageType.ea_gallery, AppImageType.ea_hyperlink, AppImageType.ea_excel, AppImageType.ea_excel_no_file, AppImageType.ea_pdf, AppImageType.ea_pdf_no_file, AppImageType.ea_gallery, AppImageType.ea_gallery_no_pic, AppImageType.ea_file, AppImageType.ea_file_no_file, AppImageType.signature, AppImageType.signature_no_sig,
                                            AppImageType.expand_less, AppImageType.expand_more, AppImageType.ch_img_prev, AppImageType.ch_img_next,
                                            AppImageType.quick_action, AppImageType.function_call, AppImageType.edit
                                        };

            var retval = new Dictionary<AppImageType, List<IconConversionInfo>>();

            // A list of pairs is used instead of a dictionary because each conversion info is
            // attached to a whole array of types. The loop further down inverts this into a
            // per-type lookup.
            var iconConversionInfoItems = new List<KeyValuePair<IconConversionInfo, AppImageType[]>>
            {
                new KeyValuePair<IconConversionInfo, AppImageType[]>
                    (
                        new IconConversionInfo
                        {
                            ViewType = IconViewType.Toolbar,
                            ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.ToolbarIconSize), ThemeManager.Instance.GetColorForIconFactory(ThemeManager.Instance.ToolbarFontStyle.TextColor)),
                        },
                        new[]
                        {   
                            AppImageType.add, AppImageType.barcode, AppImageType.barcode_focused, AppImageType.search, AppImageType.filter, AppImageType.filter_empty, AppImageType.sort, AppImageType.delete, 
                            AppImageType.refresh, AppImageType.multiselect, AppImageType.more, 
                            AppImageType.unread_filter_off, AppImageType.unread_filter_on, AppImageType.make_read, AppImageType.make_unread,
                            AppImageType.salesperson_off, AppImageType.salesperson_on, AppImageType.ea_map, AppImageType.close, AppImageType.export_import,
                            AppImageType.selected, AppImageType.ea_excel, AppImageType.ea_excel_no_file, AppImageType.ea_pdf, AppImageType.ea_pdf_no_file, 
                            AppImageType.ea_gallery, AppImageType.ea_gallery_no_pic, AppImageType.ea_file, AppImageType.ea_file_no_file, 
                            AppImageType.signature, AppImageType.signature_no_sig, AppImageType.nav_panel, AppImageType.nav_panel_add, AppImageType.nav_panel_first, AppImageType.nav_panel_last, AppImageType.nav_panel_prev, AppImageType.nav_panel_next, 
                            AppImageType.quick_action, AppImageType.wf_back, AppImageType.wf_next, AppImageType.start_sync, AppImageType.start_sync_svr, AppImageType.revert_all, AppImageType.status_sync, AppImageType.syn_cancel,
                            AppImageType.pending_only_off, AppImageType.pending_only_on, AppImageType.offline_printing, AppImageType.function_call, AppImageType.show_hide_fields, AppImageType.rfid_rssi_panel, AppImageType.rfid_reset,
                            AppImageType.rfid_tag_locate, AppImageType.edit, 
                        }
                    ),
                new KeyValuePair<IconConversionInfo, AppImageType[]>
                    (
                        new IconConversionInfo
                        {
                            ViewType = IconViewType.ExtraAction,
                            ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.CardExtraActionIconSize), extraInfoGreenColor),
                        },
                        extraActionImageTypes
                    ),
                new KeyValuePair<IconConversionInfo, AppImageType[]>
                    (
                        new IconConversionInfo
                        {
                            ViewType = IconViewType.ExtraActionDisabled,
                            ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.CardExtraActionIconSize), extraActionDisabledConversionColor),
                        },
                        extraActionImageTypes
                    ),
                new KeyValuePair<IconConversionInfo, AppImageType[]>
                    (
                        new IconConversionInfo
                        {
                            ViewType = IconViewType.Titlebar,
                            ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.TitleBarIconSize), ThemeManager.Instance.TitleFontStyle.TextColor),
                        },
                        new[]
                        {
                            AppImageType.person, AppImageType.chevron_back, AppImageType.menu, AppImageType.full_screen_off, AppImageType.full_screen_on,
                            AppImageType.rfid_found_off, AppImageType.rfid_found_on, AppImageType.rfid_new_off, AppImageType.rfid_new_on, AppImageType.rfid_failed_off,
                            AppImageType.rfid_failed_on, AppImageType.rfid_expected_off, AppImageType.rfid_expected_on,
                        
                        }
                    ),
                new KeyValuePair<IconConversionInfo, AppImageType[]>
                    (
                        new IconConversionInfo
                        {
                            ViewType = IconViewType.PageContent,
                            ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.ContentIconSize), ThemeManager.Instance.GetColorForIconFactory(ThemeManager.Instance.DefaultCardPageStyle.NameFontStyle.TextColor)),
                        },
                        new[]
                        {
                            AppImageType.barcode, AppImageType.barcode_focused, AppImageType.quick_action, AppImageType.pop_up, AppImageType.selected, AppImageType.signature_clear, 
                            AppImageType.syn_ok, AppImageType.syn_ok_svr, AppImageType.syn_cancel, AppImageType.syn_warning, AppImageType.syn_warning_svr, 
                            AppImageType.syn_error, AppImageType.syn_error_svr, AppImageType.syn_dismissed, AppImageType.syn_dismissed_svr, AppImageType.syn_icon, 
                            AppImageType.syn_notsynch, AppImageType.syn_notsynch_svr, AppImageType.done, AppImageType.close,
                            AppImageType.bgsync_error, AppImageType.bgsync_inprogress, AppImageType.bgsync_warning, AppImageType.filter_empty, AppImageType.edit,
                            AppImageType.selected, AppImageType.add, AppImageType.delete, AppImageType.ea_drilldown,
                        }
                    ),
                new KeyValuePair<IconConversionInfo, AppImageType[]>
                    (
                        new IconConversionInfo
                        {
                            ViewType = IconViewType.DialogContent,
                            ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.ContentIconSize), ThemeManager.Instance.GetColorForIconFactory(ThemeManager.Instance.GetColorWithValues(MNColorType.ButtonTitleBackground))),
                        },
                        new[]
                        {
                            AppImageType.signature_clear, AppImageType.selected, AppImageType.pop_up, AppImageType.barcode, AppImageType.barcode_focused, AppImageType.add,
                            AppImageType.delete, AppImageType.ea_drilldown, AppImageType.edit
                        }
                    ),
                
                new KeyValuePair<IconConversionInfo, AppImageType[]>
                (
                    new IconConversionInfo
                    {
                        ViewType = IconViewType.HomeGroupNormal,
                        ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.HomeCategoryIconSize), ThemeManager.Instance.HomePageStyle.GroupHeaderFontStyle.TextColor)
                    },
                    new[]
                    {
                        AppImageType.expand_more, AppImageType.expand_less
                    }
                ),
                new KeyValuePair<IconConversionInfo, AppImageType[]>
                (
                    new IconConversionInfo
                    {
                        ViewType = IconViewType.ContextMenu,
                        ConversionDescriptor = new IconConversionDescriptor(new IconSize(32), ThemeManager.Instance.GetColorWithValues(MNColorType.PageForeground)),
                    },
                    new[]
                    {
                        AppImageType.ea_drilldown,
                    }
                ),
                new KeyValuePair<IconConversionInfo, AppImageType[]>
                (
                    new IconConversionInfo
                    {
                        ViewType = IconViewType.FocusedContent,
                        ConversionDescriptor = new IconConversionDescriptor(new IconSize(iconSizes.ContentIconSize), ThemeManager.Instance.GetColorWithValues(MNColorType.HighlightForeground)),
                    },
                    new[]
                    {
                        AppImageType.selected,
                    }
                ),
            };

            // Inverts the group list, so each image type ends up with its own list of conversions.
            // The order within each list follows the order of the groups above.
            foreach (var keyValuePair in iconConversionInfoItems)
            {
                foreach (var imageType in keyValuePair.Value)
                {
                    // Lists are created only on first use, so types that no group mentions get no
                    // key at all. That missing key triggers the fallback path in CreateIcons.
                    if (!retval.TryGetValue(imageType, out var conversionInfos))
                    {
                        conversionInfos = new List<IconConversionInfo>();
                        retval[imageType] = conversionInfos;
                    }

                    // The same IconConversionInfo instance is added to the list of every type in
                    // its group; no copy is made here.
                    conversionInfos.Add(keyValuePair.Key);
                }
            }
            return retval;
        }

        /// <summary>
        /// Returns ImagesInfoStorage objects keyed by image base name. They are filled first from
        /// files already in the icons directory, then from bundled resource images for configured
        /// names that have no files yet.
        /// </summary>
        private static Dictionary<string, ImagesInfoStorage> CollectImageInfosFromStorage(IDictionary<string, string> resourceImages, IFileHelper fileHelper)
        {
            var retval = new Dictionary<string, ImagesInfoStorage>();
            var systemFileHelper = MNPlatform.Inst.SystemFileHelper;
            var iconDir = fileHelper.GetIconsDirectory();
            // Creating the directory first means the listing below runs against an existing
            // directory. A freshly created directory is empty, so every configured name then goes
            // through the resource copy loop.
            if (!systemFileHelper.IsDirecoryExists(iconDir))
            {
                systemFileHelper.CreateDirectory(iconDir);
            }

            // Each listed entry is split into its base name and remaining parts. Several files for
            // one image, with different sizes or colors, collect in one shared storage object.
            foreach (var imagePath in systemFileHelper.GetFiles(fileHelper.GetIconsDirectory(), "*.*"))
            {
                // realImagePath = file1_16384_0_0.png
                // firstPart = file1
                // rest = 16384_0_0.png
                SplitImagePath(imagePath, out var realImagePath, out var parseResult, systemFileHelper);
                // Per the example above, the first element of the split is the base name, which
                // becomes the grouping key.
                var firstPart = parseResult[0];

                if (!retval.TryGetValue(firstPart, out var storage))
                {
                    storage = new ImagesInfoStorage();
                    retval[firstPart] = storage;
                }

                // The listed entry is combined with the icons directory to form the full path that
                // the storage object records.
                InitImagesInfoStorage(storage, systemFileHelper.CombinePath(fileHelper.GetIconsDirectory(), imagePath), realImagePath, parseResult);
            }

            // check resource images that have not yet been added. This can happen if the app is reinstalled / cleared, but not all the images has been downloaded to the device.
            foreach (var appImageName in ConfigurationDownloader.AppImageNames)
            {
                // Names that already have at least one file on storage are skipped, so files on
                // disk win over bundled resources.
                if (retval.ContainsKey(appImageName))
                {
                    continue;
                }

                // The resource lookup first tries the file name with the extension from
                // GetImageExtension(true), then with the one from GetImageExtension(false).
                var extension = FileHelper.GetImageExtension(true);
                var fileName = appImageName + "." + extension;
                if (!resourceImages.TryGetValue(fileName, out var url))
                {
                    extension = FileHelper.GetImageExtension(false);
                    fileName = appImageName + "." + extension;
                    resourceImages.TryGetValue(fileName, out url);
                }

                // url is still null only if neither file name is found in resourceImages. The name
                // is then left out of the result, so CreateIcons gives it a resource image id.
                if (url == null)
                {
                    continue;
                }

                // The resource is copied into the icons directory, so any later scan of that
                // directory picks it up in the first loop.
                var realImagePath = CopyResourceFileToDirectory(url, fileHelper.GetIconsDirectory(), fileName);

                var storage = new ImagesInfoStorage();
                retval[appImageName] = storage;
                // The parse result passed here is a one-element array holding null, in place of
                // the split name parts used in the scan loop. The third argument carries the
                // extension.
                InitImagesInfoStorage(storage, realImagePath, extension, new string[1]);
            }

            return retval;
        }

    }
}

#pragma warning restore CS0661 // Type defines operator == or operator != but does not override Object.GetHashCode()
#pragma warning restore CS0659 // Type overrides Object.GetHashCode() but not Object.Equals(object o)
#pragma warning restore RCS1187 // Use constant instead of field.
#pragma warning restore RECS0063 // Warns when a culture-aware 'StartsWith' call is used by default.
