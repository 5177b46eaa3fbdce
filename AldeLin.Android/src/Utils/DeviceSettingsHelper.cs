/*
 * Exports and imports a chosen subset of per-login and device-wide settings as a single XML file.
 * Both directions first show a modal check list built by ShowSettingsOptions, then run the chosen
 * categories in background work, testing each one with GetSettingsIsChecked. Export gathers each
 * checked category from its manager or settings database into a DeviceSettingsXML with credentials
 * blanked, writes it to a temporary file and hands that file to the platform save handler. Import
 * lets the user pick a file and parses it, may ask for confirmation when its server, instance,
 * tenant or company differ from the current login, and writes each checked section back through
 * the same managers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using AldeLin.Database;
using AldeLin.Barcode;
using AldeLin.Shortcut;
using AldeLin.Login;
using AldeLin.Utils.Modal;
using AldeLin.Card;
using AldeLin.ViewModelController;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Resources.Strings;
using AldeLin.Favorite;
using AldeLin.List.Filter;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.WebService.Parser;
using AldeLin.Model;
using AldeLin.Model.AldeLinRest;
using AldeLin.Controls.CheckList;
using AldeLin.Controls;
using AldeLin.Utils.OData;

namespace AldeLin.Utils
{
    /// <summary>
    /// Holds no state of its own; every call gets its platform services through MNPlatform.Inst and
    /// its login context from the LoginConfiguration passed in.
    /// </summary>
    public class DeviceSettingsHelper
    {
        /// <summary>
        /// Name of the temporary file written on export and the suggested name passed to the save
        /// handler; import reads whatever file the user picks.
        /// </summary>
        const String FILE_NAME = "DeviceSettings.xml";

        /// <summary>
        /// Offers every category, including the platform-dependent ones, because it passes no
        /// imported data and true to ShowSettingsOptions. The actual export runs in okAction once
        /// the user confirms, and buttonRect is only passed on to the save handler.
        /// </summary>
        public void StartExport(Object owner, LoginConfiguration config, MNRect buttonRect)
        {
            System.Action<ICheckListView> okAction = delegate(ICheckListView vm)
            {
                var selectedItems = vm.AllItems;
                // With nothing checked the user gets an error and no background work starts.
                if (selectedItems.Count(i => i.Checked) == 0)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.DEVICE_SETTINGS_NO_SETTINGS_TO_EXPORT, null, owner);
                    return;
                }

                // StartWithRet runs the export body with a progress view and passes the returned
                // file path, or an exception, to the completion callback. The owner is cast to
                // ControllerBase and its View to IProgressView, so the owner must be a controller
                // whose view supports progress.
                BackgroundWorkStarter.StartWithRet((IProgressView) ((ControllerBase)owner).View,
                    p =>
                    {
                        p.ProgressMessage = Strings.PLEASE_WAIT;

                        var deviceSettingsXML = new DeviceSettingsXML();
                        // Built from config through its constructor. The credential fields below
                        // are blanked on this new object, so the file carries the server,
                        // instance, tenant and company that import compares, but not the user
                        // name, password or O365 values.
                        deviceSettingsXML.LoginConfiguration = new LoginConfiguration(config);
                        deviceSettingsXML.LoginConfiguration.Username = "";
                        deviceSettingsXML.LoginConfiguration.Password = "";
                        deviceSettingsXML.LoginConfiguration.O365PIN = "";
                        deviceSettingsXML.LoginConfiguration.O365User = "";
                        deviceSettingsXML.LoginConfiguration.O365UserID = "";

                        var fileHelper = MNPlatform.Inst.CreateFileHelper(config);
                        // The file is built in the temp directory of this login's file helper and
                        // only handed to the save handler after the background work succeeds.
                        var filePath = MNPlatform.Inst.SystemFileHelper.CombinePath(fileHelper.GetTempDirectory(), FILE_NAME);

                        // One login-settings database manager serves every category that needs it,
                        // and it is disposed before the file is written; barcode settings use a
                        // separate settings database manager.
                        using (var dbMgr = MNPlatform.Inst.CreateLoginSettingDBManager(config))
                        {
                            // Shortcuts are exported only on platforms that support them.
                            // Otherwise the section stays null, and import then does not offer it.
                            if (MNPlatform.Inst.PlatformBehavior.IsShortcutsSupported && GetSettingsIsChecked(selectedItems, DeviceSetting.Shortcut))
                            {
                                var shortcutMgr = new ShortcutSettingsManager();
                                shortcutMgr.Load(dbMgr, fileHelper);

                                var shortcutSettings = new ShortcutSettings()
                                {
                                    Enabled = shortcutMgr.ShortcutEnabled,
                                    CloseWindowOnEnterEscEnabled = shortcutMgr.CloseWindowOnEnterEscEnabled,
                                    Shortcuts = shortcutMgr.Settings
                                };
                                deviceSettingsXML.ShortcutSettings = shortcutSettings;
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.SavedFilters))
                            {
                                var savedFiltersMgr = new SavedFiltersManager();
                                var filtersXml = savedFiltersMgr.LoadXml(fileHelper);
                                // Saved filters and filter preferences are stored as the XML their
                                // managers load, without further conversion.
                                deviceSettingsXML.SavedFilters = filtersXml;
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.FilterPreferences))
                            {
                                var lastUsedFilterOptionMgr = new LastUsedFilterOptionManager();
                                var filterPrefsXml = lastUsedFilterOptionMgr.LoadXml(fileHelper);
                                deviceSettingsXML.FilterPreferences = filterPrefsXml;
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.Favorites))
                            {
                                var favoritesManager = new FavoritesManager();
                                favoritesManager.Load(fileHelper);

                                var favoritesXml = new FavoritesXml();
                                // Only the values of the Favorites dictionary are exported; its
                                // keys are not stored.
                                favoritesXml.Favorites = favoritesManager.Favorites.Values.ToList();
                                deviceSettingsXML.Favorites = favoritesXml;
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.NavigationBarVisibiliy))
                            {
                                var navPanelVisibilityManager = new NavPanelVisibilityManager();
                                navPanelVisibilityManager.Load(fileHelper);

                                // The page-name-to-visibility pairs are copied into a list of
                                // KeyValuePairs entries, the form the NavBarVisibility section
                                // holds.
                                var list = new List<KeyValuePairs<String, bool>>();
                                foreach (var pair in navPanelVisibilityManager.VisibilitiesByPageName)
                                {
                                    list.Add(new KeyValuePairs<string, bool>(pair.Key, pair.Value));
                                }
                                deviceSettingsXML.NavBarVisibility = list;
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideField))
                            {
                                var dict = new Dictionary<String, String>();

                                // Hidden fields are read page by page: the Pages schema file lists
                                // the pages, and for each one the id from
                                // CardController.CreateHiddenFieldsSettingId is looked up in the
                                // login database. Without a schema file the section is an empty
                                // list, and import then does not offer it.
                                var schemaPath = fileHelper.GetSchemaFilePath(SchemaFileType.Pages);
                                if (MNPlatform.Inst.SystemFileHelper.IsFileExists(schemaPath))
                                {
                                    using (var reader = MNPlatform.Inst.SystemFileHelper.GetFileUTF8StreamReader(schemaPath))
                                    {
                                        var aldelinConf = PageParser.Parse(reader);
                                        foreach (var element in aldelinConf.Items)
                                        {
                                            var settingValue = dbMgr.LoadSetting(CardController.CreateHiddenFieldsSettingId(element.Name));
                                            // Empty or missing values are skipped, so only pages
                                            // that have stored hidden fields end up in the file.
                                            // Two schema elements with the same name would make
                                            // dict.Add throw.
                                            if (!String.IsNullOrEmpty(settingValue))
                                            {
                                                dict.Add(CardController.CreateHiddenFieldsSettingId(element.Name),
                                                    settingValue);
                                            }
                                        }
                                    }
                                }

                                var list = new List<KeyValuePairs<String, String>>();
                                foreach (var pair in dict)
                                {
                                    list.Add(new KeyValuePairs<string, string>(pair.Key, pair.Value));
                                }
                                deviceSettingsXML.HiddenFields = list;
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.Barcode))
                            {
                                // Barcode settings come from CreateSettingDBManager rather than
                                // the login database used above, and import writes them back
                                // there.
                                using (var mgr = MNPlatform.Inst.CreateSettingDBManager())
                                {
                                    var barcodeSettings = new BarcodeSettings();
                                    barcodeSettings.FocusBehavior = mgr.LoadSetting("BarcodeFocusBehavior");
                                    barcodeSettings.ScannerMode = mgr.LoadSettingInt("SettingBarcodeScannerMode");
                                    barcodeSettings.NfcEnabled = mgr.LoadSettingBool("SettingBarcodeNfcEnabled");

                                    // Besides the three fixed values, every setting name of every
                                    // available barcode reader is exported with its current value.
                                    // A name reported by two readers would make dict.Add throw.
                                    var names = new List<String>();
                                    foreach (var reader in MNPlatform.Inst.GetAvailableBarcodeReaders())
                                    {
                                        names.AddRange(reader.SettingNames);
                                    }

                                    var dict = new Dictionary<String, String>();
                                    foreach (var name in names)
                                    {
                                        dict.Add(name, mgr.LoadSetting(name));
                                    }

                                    var list = new List<KeyValuePairs<String, String>>();
                                    foreach (var pair in dict)
                                    {
                                        list.Add(new KeyValuePairs<string, string>(pair.Key, pair.Value));
                                    }
                                    barcodeSettings.Settings = list;
                                    deviceSettingsXML.BarcodeSettings = barcodeSettings;
                                }
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.Printer))
                            {
                                var printerManager = new AldeLin.Printer.PrinterManager();
                                // Printers are loaded without the login configuration, unlike most
                                // categories here.
                                printerManager.Load();
                                deviceSettingsXML.Printers = printerManager.Printers;
                            }
                        }

                        // The file is written only after the database manager above has been
                        // disposed.
                        using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(filePath, MNFileAccess.WriteNew))
                        {
                            deviceSettingsXML.WriteTo(stream);
                        }
                        return filePath;
                    }, (ex, filePath) =>
                    {
                        // On failure the exception message is shown. On success the temp file is
                        // passed to the platform save handler under FILE_NAME, together with
                        // buttonRect.
                        if (ex != null)
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null, owner);
                        }
                        else
                        {
                            MNPlatform.Inst.FileOpenSaveHandler.SaveFile(filePath, FILE_NAME, buttonRect);
                        }
                    });
            };

            // cancelAction is null, so dismissing the dialog on export does nothing further.
            ShowSettingsOptions(owner, null, okAction, null, true);
        }

        /// <summary>
        /// checkConfiguration enables the server comparison below. needLogout is passed on to
        /// Import, which shows a relogin notice when it is set.
        /// </summary>
        public void StartImport(Object owner, LoginConfiguration config, Boolean checkConfiguration, Boolean needLogout, MNRect buttonRect)
        {
            MNPlatform.Inst.FileOpenSaveHandler.Open(filePath =>
            {
                try
                {
                    // This call is inside the try, so whatever CheckExtension, the file read or
                    // ReadFrom throws ends in the catch, which logs the exception and shows its
                    // message.
                    FileOpenSaveHelper.CheckExtension(filePath, OpenFileType.Xml, Strings.IMPORT_FAILED);

                    using (var stream = MNPlatform.Inst.SystemFileHelper.ReadFileContentToMemStream(filePath))
                    {
                        // The file is fully parsed while the memory stream is open; the parsed
                        // object stays usable in the question callback below after the stream is
                        // disposed.
                        var deviceSettingsXML = DeviceSettingsXML.ReadFrom(stream);

                        // Only Server, Instance, Tenant and Company are compared, the fields
                        // export keeps after blanking credentials. Example: with
                        // checkConfiguration true, a file exported for another company makes the
                        // user confirm first, and answering no imports nothing.
                        if (checkConfiguration &&
                            (config.Server != deviceSettingsXML.LoginConfiguration.Server ||
                                config.Instance != deviceSettingsXML.LoginConfiguration.Instance ||
                                config.Tenant != deviceSettingsXML.LoginConfiguration.Tenant ||
                                config.Company != deviceSettingsXML.LoginConfiguration.Company))
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(
                                Strings.DEVICE_SETTINGS_CONFIG_MISMATCH,
                                (yes) =>
                                {
                                    if (yes)
                                    {
                                        // Import shows its own check list next, so this
                                        // confirmation only decides whether that dialog appears.
                                        Import(owner, config, deviceSettingsXML, needLogout);
                                    }
                                }, owner);
                        }
                        else
                        {
                            Import(owner, config, deviceSettingsXML, needLogout);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                    MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null, owner);
                }
            }, OpenFileType.Xml, buttonRect);
        }
        
        /// <summary>
        /// finishCallback is either invoked directly or passed as the close callback of a message
        /// on each exit path: cancel, no options, nothing checked, failure and success.
        /// </summary>
        public void Import(Object owner, LoginConfiguration config, DeviceSettingsXML deviceSettingsXML, Boolean needLogout, Action finishCallback = null)
        {
            System.Action<ICheckListView> okAction = delegate (ICheckListView vm)
            {
                var selectedItems = vm.AllItems;
                // Same guard as export, but the error message also gets finishCallback so the
                // caller is still notified.
                if (selectedItems.Count(i => i.Checked) == 0)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.DEVICE_SETTINGS_NO_SETTINGS_TO_IMPORT, finishCallback, owner);
                    return;
                }

                // Start runs the writes with a progress view and returns nothing. As on export,
                // the owner must be a controller whose View is an IProgressView.
                BackgroundWorkStarter.Start((IProgressView)((ControllerBase)owner).View, p =>
                {
                    p.ProgressMessage = Strings.PLEASE_WAIT;

                    var fileHelper = MNPlatform.Inst.CreateFileHelper(config);

                    using (var dbMgr = MNPlatform.Inst.CreateLoginSettingDBManager(config))
                    {
                        // The platform check repeats a condition of the dialog, which offers
                        // shortcuts only when the file came from the same platform type and
                        // carried a ShortcutSettings section.
                        if (MNPlatform.Inst.PlatformBehavior.IsShortcutsSupported && GetSettingsIsChecked(selectedItems, DeviceSetting.Shortcut))
                        {
                            var shortcutMgr = new ShortcutSettingsManager();
                            shortcutMgr.Load(dbMgr, fileHelper);

                            // The two flags go straight to the login database, while the shortcut
                            // list goes through the manager loaded just before.
                            dbMgr.SaveSetting("ShortcutEnabled", deviceSettingsXML.ShortcutSettings.Enabled);
                            dbMgr.SaveSetting("CloseWindowOnEnterEsc", deviceSettingsXML.ShortcutSettings.CloseWindowOnEnterEscEnabled);

                            shortcutMgr.Settings = deviceSettingsXML.ShortcutSettings.Shortcuts;
                            shortcutMgr.Save();
                        }

                        if (GetSettingsIsChecked(selectedItems, DeviceSetting.SavedFilters))
                        {
                            var savedFiltersMgr = new SavedFiltersManager();
                            // The loaded result is discarded; the manager then saves the imported
                            // XML.
                            savedFiltersMgr.LoadXml(fileHelper);
                            savedFiltersMgr.SaveXml(deviceSettingsXML.SavedFilters);
                        }

                        if (GetSettingsIsChecked(selectedItems, DeviceSetting.FilterPreferences))
                        {
                            var lastUsedFilterOptionMgr = new LastUsedFilterOptionManager();
                            lastUsedFilterOptionMgr.LoadXml(fileHelper);
                            lastUsedFilterOptionMgr.SaveXml(deviceSettingsXML.FilterPreferences);
                        }

                        if (GetSettingsIsChecked(selectedItems, DeviceSetting.Favorites))
                        {
                            var favoritesManager = new FavoritesManager();
                            favoritesManager.Load(fileHelper);
                            favoritesManager.SaveXml(deviceSettingsXML.Favorites);
                        }

                        if (GetSettingsIsChecked(selectedItems, DeviceSetting.NavigationBarVisibiliy))
                        {
                            var navPanelVisibilityManager = new NavPanelVisibilityManager();
                            navPanelVisibilityManager.Load(fileHelper);

                            // Existing visibilities are cleared first, so the saved set holds only
                            // the pages listed in the file.
                            navPanelVisibilityManager.VisibilitiesByPageName.Clear();
                            foreach (var pair in deviceSettingsXML.NavBarVisibility)
                            {
                                navPanelVisibilityManager.VisibilitiesByPageName.Add(pair.Key, pair.Value);
                            }
                            navPanelVisibilityManager.Save();
                        }

                        if (GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideField))
                        {
                            // Each pair is written under its stored key and nothing is cleared
                            // first, so hidden-field settings for pages not in the file stay as
                            // they were.
                            foreach (var pair in deviceSettingsXML.HiddenFields)
                            {
                                dbMgr.SaveSetting(pair.Key, pair.Value);
                            }
                        }

                        if (GetSettingsIsChecked(selectedItems, DeviceSetting.Barcode))
                        {
                            using (var mgr = MNPlatform.Inst.CreateSettingDBManager())
                            {
                                // Writes to the same settings database export read from, under the
                                // same keys. This includes every reader setting the file carries,
                                // even if no current reader uses it.
                                mgr.SaveSetting("BarcodeFocusBehavior", deviceSettingsXML.BarcodeSettings.FocusBehavior);
                                mgr.SaveSetting("SettingBarcodeScannerMode", deviceSettingsXML.BarcodeSettings.ScannerMode);
                                mgr.SaveSetting("SettingBarcodeNfcEnabled", deviceSettingsXML.BarcodeSettings.NfcEnabled);

                                foreach (var pair in deviceSettingsXML.BarcodeSettings.Settings)
                                {
                                    mgr.SaveSetting(pair.Key, pair.Value);
                                }
                            }
                        }

                        if (GetSettingsIsChecked(selectedItems, DeviceSetting.Printer))
                        {
                            var printerManager = new AldeLin.Printer.PrinterManager();
                            printerManager.Load();
                            // The loaded printer list is replaced by the file's list before
                            // saving.
                            printerManager.Printers = deviceSettingsXML.Printers;
                            printerManager.Save();
                        }
                    }
                },
                ex =>
                {
                    // On failure the message is shown with finishCallback as its close callback.
                    // On success needLogout shows the relogin notice through ShowError before
                    // finishCallback; otherwise finishCallback is called directly.
                    if (ex != null)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, finishCallback, owner);
                    }
                    else
                    {
                        if (needLogout)
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.DEVICE_SETTINGS_APPLY_CONFIG_RELOGIN, finishCallback, owner);
                        }
                        else if (finishCallback != null)
                        {
                            finishCallback();
                        }
                    }
                });
                };

            // Platform-dependent options are offered only when the file's MNPlatformType equals
            // the running platform's type. Cancelling the dialog runs finishCallback.
            ShowSettingsOptions(owner, deviceSettingsXML, okAction, () => { if (finishCallback != null) { finishCallback(); } }, deviceSettingsXML.MNPlatformType == MNPlatform.Inst.PlatformType);
        }
        /// <summary>
        /// Looks up the item whose Index equals the enum value; an item the dialog never listed
        /// counts as unchecked. Example: a file with no Printers produces no Printer item, so the
        /// lookup yields null and the Printer block is skipped.
        /// </summary>
        private Boolean GetSettingsIsChecked(IList<ICheckListItem> selectedItems, DeviceSetting settings)
        {
            var item = (from x in selectedItems where x.Index == (Int32)settings select x).FirstOrDefault();
            return item != null && item.Checked;
        }

        /// <summary>
        /// show the dialog where user can select which settings to import/export
        /// </summary>
        /// <param name="deviceSettingsXML">The imported deviceSettingsXML, null if exporting.</param>
        private void ShowSettingsOptions(Object owner, DeviceSettingsXML deviceSettingsXML, System.Action<ICheckListView> okAction, System.Action cancelAction, Boolean showPlatformDependentItems)
        {
            // On export deviceSettingsXML is null and every common category is listed. On import a
            // category appears only when its section exists; favorites, navigation bar visibility,
            // hidden fields and printers also need at least one entry. Every item starts checked.
            // Index carries the DeviceSetting value that GetSettingsIsChecked matches, and Id is a
            // fixed string per category.
            var options = new List<ICheckListItem>();
            if (deviceSettingsXML == null || deviceSettingsXML.SavedFilters != null)
            {
                options.Add(new CheckListItem()
                {
                    Index = (Int32)DeviceSetting.SavedFilters,
                    Id = "0",
                    Text = Strings.MENU_SAVED_FILTERS,
                    Checked = true
                });
            }
            if (deviceSettingsXML == null || deviceSettingsXML.FilterPreferences != null)
            {
                options.Add(new CheckListItem()
                {
                    Index = (Int32)DeviceSetting.FilterPreferences,
                    Id = "1",
                    Text = Strings.DEVICE_SETTINGS_OPTION_FILTER_PREF,
                    Checked = true
                });
            }
            if (deviceSettingsXML == null || (deviceSettingsXML.Favorites != null && deviceSettingsXML.Favorites.Favorites.Count > 0))
            {
                options.Add(new CheckListItem()
                {
                    Index = (Int32)DeviceSetting.Favorites,
                    Id = "2",
                    Text = Strings.MAIN_CATEGORY_FAVORITES,
                    Checked = true
                });
            }
            if (deviceSettingsXML == null || (deviceSettingsXML.NavBarVisibility != null && deviceSettingsXML.NavBarVisibility.Count > 0))
            {
                options.Add(new CheckListItem()
                {
                    Index = (Int32)DeviceSetting.NavigationBarVisibiliy,
                    Id = "3",
                    Text = Strings.DEVICE_SETTINGS_OPTION_NAV_BAR_VISIBILITY,
                    Checked = true
                });
            }
            if (deviceSettingsXML == null || (deviceSettingsXML.HiddenFields != null && deviceSettingsXML.HiddenFields.Count > 0))
            {
                options.Add(new CheckListItem()
                {
                    Index = (Int32)DeviceSetting.ShowHideField,
                    Id = "4",
                    Text = Strings.DEVICE_SETTINGS_OPTION_SHOW_HIDE_FIELDS,
                    Checked = true
                });
            }

            // Shortcuts, barcode and printer settings are listed only when the caller allows
            // platform-dependent items, and shortcuts also need platform support.
            if (showPlatformDependentItems)
            {
                if (MNPlatform.Inst.PlatformBehavior.IsShortcutsSupported)
                {
                    if (deviceSettingsXML == null || deviceSettingsXML.ShortcutSettings != null)
                    {
                        options.Add(new CheckListItem()
                        {
                            Index = (Int32)DeviceSetting.Shortcut,
                            Id = "5",
                            Text = Strings.MENU_SHORTCUT,
                            Checked = true
                        });
                    }
                }
                if (deviceSettingsXML == null || deviceSettingsXML.BarcodeSettings != null)
                {
                    options.Add(new CheckListItem()
                    {
                        Index = (Int32)DeviceSetting.Barcode,
                        Id = "6",
                        Text = Strings.DEVICE_SETTINGS_OPTION_BARCODE_SETTINGS,
                        Checked = true
                    });
                }
                if (deviceSettingsXML == null || (deviceSettingsXML.Printers != null && deviceSettingsXML.Printers.Count > 0))
                {
                    options.Add(new CheckListItem()
                    {
                        Index = (Int32)DeviceSetting.Printer,
                        Id = "7",
                        Text = Strings.PRINT_PRINTER_CONFIGURATION,
                        Checked = true
                    });
                }
            }

            // Only reachable on import, since export always adds options. The dialog is not shown,
            // and cancelAction runs when the error message closes.
            if (options.Count == 0)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.DEVICE_SETTINGS_NO_SETTINGS_TO_IMPORT, cancelAction, owner);
                return;
            }

            // The view model is created here because okAction receives it and reads its AllItems.
            var vm = MNPlatform.Inst.ViewFactory.CreateCheckListView();
            var ctrl = new CheckListController(vm, true, options, false, true);

            // The title depends on whether import data was given. OK passes the view model to
            // okAction, and Cancel runs cancelAction when one was given.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, deviceSettingsXML == null ? Strings.DEVICE_SETTINGS_EXPORT : Strings.DEVICE_SETTINGS_IMPORT, ctrl,
                ModalDialogButtonListHelper.GetOKCancelButtons(rect =>
                {
                    okAction(vm);
                }, rect =>
                {
                    if (cancelAction != null)
                    {
                        cancelAction();
                    }
                }), ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }
    }
}
