/*
 * Lets the user pick categories of per-login and app-wide settings in a checklist dialog, then
 * either writes the checked ones to one XML file or applies them from one. On export, background
 * work fills a DeviceSettingsXML from the managers and databases for each checked category. It
 * writes the result to a temp file or to the login's upload file, then offers the file for saving
 * or hands its path to a callback. On import, the file is parsed into DeviceSettingsXML and a
 * differing server, instance, tenant or company can be confirmed first; the dialog then lists only
 * the categories present in the file, and the checked ones are written back. Both directions rely
 * on ShowSettingsOptions and GetSettingsIsChecked, which tie checklist row ids to DeviceSetting
 * names. Static helpers place the server copy and the upload file in the login config directory.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Card;
using AldeLin.Controls.CheckList;
using AldeLin.Database;
using AldeLin.Favorite;
using AldeLin.List.Filter;
using AldeLin.Login;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Printer;
using AldeLin.Shortcut;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.WebService.Parser;
using AldeLin.Resources.Strings;

#endregion

namespace AldeLin.Utils
{
    public class DeviceSettingsHelper
    {
        #region Export

        /// <summary>
        /// Name of the exported file in the temp directory, and the name passed to the save handler
        /// when a local export is offered to the user.
        /// </summary>
        private const String FILE_NAME = "DeviceSettings.xml";
        /// <summary>
        /// Export target when isForUpload is set, placed in the current login's config directory;
        /// GetUploadToServerFilePath builds the same path.
        /// </summary>
        private const String UPLOAD_FILE_NAME = "AppSettingsXMLToUpload.xml";
        /// <summary>
        /// StartImportFromServer reads from this file, and MoveFileToServerXML writes it;
        /// GetServerFilePath joins it to the login config directory.
        /// </summary>
        public const String SERVER_FILE_NAME = "AppSettingsXMLServer.xml";

        /// <summary>
        /// Opens the category checklist with no file data, so every category is offered, and leaves
        /// all work to okAction until the user presses OK. owner must be a ControllerBase whose
        /// View is an IProgressView, because the background work is started on that view. If the
        /// export fails, the error is shown and finishedAction is not called.
        /// </summary>
        public void StartExport(object owner, LoginConfiguration config, MNRect buttonRect, bool isForUpload, Action<string> finishedAction)
        {
            Action<ICheckListView> okAction = vm =>
            {
                // AllItems holds every row, checked or not; GetSettingsIsChecked picks out the
                // checked ones by id further down.
                IList<ICheckListItem> selectedItems = vm.AllItems;
                // With no row checked, an error is shown and no file is written.
                if (selectedItems.Count(i => i.Checked) == 0)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.DEVICE_SETTINGS_NO_SETTINGS_TO_EXPORT, null, owner);
                    return;
                }

                // The first delegate builds and writes the file and returns its path. The second
                // receives either the exception raised by that work or the returned path.
                BackgroundWorkStarter.StartWithRet<string>((IProgressView)((ControllerBase)owner).View, p =>
                    {
                        p.ProgressMessage = Strings.PLEASE_WAIT;
                        DeviceSettingsXML deviceSettingsXml = new DeviceSettingsXML();
                        // The user name, passwords, PINs and user ids are emptied on the new
                        // configuration object. The file therefore keeps only the other fields,
                        // including the Server, Instance, Tenant and Company that import compares
                        // against.
                        deviceSettingsXml.LoginConfiguration = new LoginConfiguration(config);
                        deviceSettingsXml.LoginConfiguration.Username = "";
                        deviceSettingsXml.LoginConfiguration.Password = "";
                        deviceSettingsXml.LoginConfiguration.O365PIN = "";
                        deviceSettingsXml.LoginConfiguration.PIN = "";
                        deviceSettingsXml.LoginConfiguration.O365User = "";
                        deviceSettingsXml.LoginConfiguration.O365UserID = "";

                        // The helper built for config is handed to each manager below, so every
                        // category is read for this login.
                        IFileHelper fileHelper = MNPlatform.Inst.CreateFileHelper.Invoke(config);
                        String fileName;
                        // An upload export goes into the login's config directory under the upload
                        // name. Otherwise the file goes to the temp directory and is later offered
                        // to the user for saving.
                        if (isForUpload)
                            fileName = MNPlatform.Inst.SystemFileHelper.CombinePath(fileHelper.GetCurrentLoginConfigDir(), UPLOAD_FILE_NAME);
                        else
                            fileName = MNPlatform.Inst.SystemFileHelper.CombinePath(fileHelper.GetTempDirectory(), FILE_NAME);

                        // The login-specific settings database stays open across all categories
                        // and is disposed before the file is written.
                        using (ILoginSettingDatabaseManager loginSettingDBManager = MNPlatform.Inst.CreateLoginSettingDBManager.Invoke(config))
                        {
                            // Shortcuts are read only where the platform supports them, which
                            // matches ShowSettingsOptions: it offers that row only on such
                            // platforms.
                            if (MNPlatform.Inst.PlatformBehavior.IsShortcutsSupported && GetSettingsIsChecked(selectedItems, DeviceSetting.Shortcut))
                            {
                                ShortcutSettingsManager shortcutManager = new ShortcutSettingsManager();
                                shortcutManager.Load(loginSettingDBManager, fileHelper);
                                ShortcutSettings shortcutSettings = new ShortcutSettings();
                                shortcutSettings.Enabled = shortcutManager.ShortcutEnabled;
                                shortcutSettings.CloseWindowOnEnterEscEnabled = shortcutManager.CloseWindowOnEnterEscEnabled;
                                shortcutSettings.Shortcuts = shortcutManager.Settings;

                                deviceSettingsXml.ShortcutSettings = shortcutSettings;
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.SavedFilters))
                            {
                                SavedFiltersManager savedFiltersManager = new SavedFiltersManager();
                                SavedFiltersXml savedFilterXml = savedFiltersManager.LoadXml(fileHelper, false);
                                // A missing or empty saved-filter set leaves SavedFilters
                                // unassigned, and on import ShowSettingsOptions lists the row only
                                // when SavedFilters is not null.
                                if (savedFilterXml != null && savedFilterXml.SavedFilters.Count > 0)
                                    deviceSettingsXml.SavedFilters = savedFilterXml;
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.FilterPreferences))
                            {
                                LastUsedFilterOptionManager lastUsedFilterOptionManager = new LastUsedFilterOptionManager();
                                SavedFiltersXml lastUsedFilterXml = lastUsedFilterOptionManager.LoadXml(fileHelper);
                                // The same rule applies to filter preferences: an empty set is not
                                // assigned, so import can hide the row.
                                if (lastUsedFilterXml != null && lastUsedFilterXml.SavedFilters.Count > 0)
                                    deviceSettingsXml.FilterPreferences = lastUsedFilterXml;
                            }

                            // Favorites are exported even when the list is empty; on import the
                            // row is offered only if the list has at least one entry.
                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.Favorites))
                            {
                                FavoritesManager favoriteManager = new FavoritesManager();
                                favoriteManager.Load(fileHelper);

                                FavoritesXml favoritesXml = new FavoritesXml();
                                favoritesXml.Favorites = favoriteManager.Favorites.Values.ToList();

                                deviceSettingsXml.Favorites = favoritesXml;
                            }

                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.NavigationBarVisibiliy))
                            {
                                NavPanelVisibilityManager navPanelVisibilityManager = new NavPanelVisibilityManager();
                                navPanelVisibilityManager.Load(fileHelper);

                                // The manager's page-name-to-visibility pairs are copied into a
                                // list of KeyValuePairs, the form DeviceSettingsXML stores.
                                List<KeyValuePairs<string, bool>> nabBarVisibility = new List<KeyValuePairs<string, bool>>();

                                foreach (var kvp in navPanelVisibilityManager.VisibilitiesByPageName)
                                {
                                    nabBarVisibility.Add(new KeyValuePairs<string, bool>(kvp.Key, kvp.Value));
                                }

                                deviceSettingsXml.NavBarVisibility = nabBarVisibility;
                            }

                            // A single ShowHideFieldManager file serves both the filter and the
                            // field categories, so it is loaded once when either is checked.
                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideFilter) ||
                                GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideField))
                            {
                                ShowHideFieldManager showHideFieldManager = new ShowHideFieldManager();
                                ShowHideFieldXml showHideFieldXml = showHideFieldManager.LoadXml(fileHelper);
                                // When the manager's XML exists, filters and card fields are taken
                                // from it independently, each only if its own row is checked.
                                if (showHideFieldXml != null)
                                {
                                    if (GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideFilter))
                                        deviceSettingsXml.HiddenFilters = showHideFieldXml.Filters;
                                    if (GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideField))
                                        deviceSettingsXml.HiddenCardFields = showHideFieldXml.Cards;
                                }
                                else if (GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideField))
                                {
                                    // Check for 'old' hidden fields settings
                                    Dictionary<string, string> hiddenFieldsSettings = new Dictionary<string, string>();
                                    // Fallback for the older per-page storage. The pages schema
                                    // file lists the pages whose settings are looked up, and its
                                    // extension depends on config.IsOData.
                                    var schemaPath = fileHelper.GetSchemaFilePath(SchemaFileType.Pages,
                                        PageParser.GetConfigFileExtension(config.IsOData));
                                    // Without a schema file no pages are scanned, and HiddenFields
                                    // is set to an empty list.
                                    if (MNPlatform.Inst.SystemFileHelper.IsFileExists(schemaPath))
                                    {
                                        using (var s = MNPlatform.Inst.SystemFileHelper.GetFileUTF8StreamReader(schemaPath))
                                        {
                                            var parsedPages = PageParser.Parse(s);
                                            foreach (var page in parsedPages.Items)
                                            {
                                                // Each page's hidden field ids are stored as one
                                                // string in the login database, under the id
                                                // CreateHiddenFieldsSettingId builds from the page
                                                // name. Empty or missing strings are skipped.
                                                // Dictionary.Add throws on a repeated key, so two
                                                // pages with the same name would fail the export
                                                // through the error callback.
                                                string hiddenFieldIdsStr = loginSettingDBManager.LoadSetting(
                                                    ShowHideFieldManager.CreateHiddenFieldsSettingId(page.Name));
                                                if (!string.IsNullOrEmpty(hiddenFieldIdsStr))
                                                    hiddenFieldsSettings.Add(
                                                        ShowHideFieldManager.CreateHiddenFieldsSettingId(page.Name), hiddenFieldIdsStr);
                                            }
                                        }
                                    }
                                    // These keys go into the file unchanged. On import, as many
                                    // leading characters as "HIDDENFIELDS_" has are removed from
                                    // each key, and each value is split on '#'.
                                    List<KeyValuePairs<string, string>> hiddenFields = new List<KeyValuePairs<string, string>>();
                                    foreach (var kvp in hiddenFieldsSettings)
                                    {
                                        hiddenFields.Add(new KeyValuePairs<string, string>(kvp.Key, kvp.Value));
                                    }
                                    deviceSettingsXml.HiddenFields = hiddenFields;
                                }
                            }

                            // Barcode settings come from two stores: focus behavior, scanner mode,
                            // NFC and the reader settings are read from the app database, while
                            // the RFID flag comes from the login database.
                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.Barcode))
                            {
                                using (IAppDBManager appDBManager = MNPlatform.Inst.CreateAppDBManager.Invoke())
                                {
                                    BarcodeSettings barcodeSettings = new BarcodeSettings();
                                    barcodeSettings.FocusBehavior = appDBManager.LoadSetting("BarcodeFocusBehavior");
                                    barcodeSettings.ScannerMode = appDBManager.LoadSettingInt("SettingBarcodeScannerMode");
                                    barcodeSettings.NfcEnabled = appDBManager.LoadSettingBool("SettingBarcodeNfcEnabled");
                                    barcodeSettings.IsRfidEnabled = loginSettingDBManager.LoadSettingBool("SettingRFIDEnabled");

                                    // Names are gathered from every available reader handler; the
                                    // same name declared by two handlers would make the Add below
                                    // throw.
                                    List<String> barcodeReaderSettingNames = new List<string>();
                                    foreach (IBarcodeReaderHandler handler in MNPlatform.Inst.GetAvailableBarcodeReaders.Invoke())
                                    {
                                        barcodeReaderSettingNames.AddRange(handler.SettingNames);
                                    }
                                    Dictionary<String, String> barcodeSettingsDictionary = new Dictionary<string, string>();
                                    foreach (String barcodereaderSetting in barcodeReaderSettingNames)
                                    {
                                        // Each reader setting is written into the file with its
                                        // current value from the app database.
                                        barcodeSettingsDictionary.Add(barcodereaderSetting, appDBManager.LoadSetting(barcodereaderSetting));
                                    }
                                    List<KeyValuePairs<String, String>> barcodeSettingsList = new List<KeyValuePairs<string, string>>();
                                    foreach (var kv in barcodeSettingsDictionary)
                                    {
                                        barcodeSettingsList.Add(new KeyValuePairs<string, string>(kv.Key, kv.Value));
                                    }
                                    barcodeSettings.Settings = barcodeSettingsList;
                                    deviceSettingsXml.BarcodeSettings = barcodeSettings;
                                }
                            }

                            // PrinterManager is loaded without config or fileHelper, unlike the
                            // managers above.
                            if (GetSettingsIsChecked(selectedItems, DeviceSetting.Printer))
                            {
                                PrinterManager printerManager = new PrinterManager();
                                printerManager.Load();
                                deviceSettingsXml.Printers = printerManager.Printers;
                            }
                        }
                        // The file is opened with WriteNew at the chosen path, and the stream is
                        // closed before the path is returned to the completion delegate.
                        using (Stream fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(fileName, MNFileAccess.WriteNew))
                        {
                            deviceSettingsXml.WriteTo(fileStream);
                        }
                        return fileName;
                    }, (ex, filePath) =>
                        {
                            // On failure the message is shown against owner, and neither the save
                            // handler nor finishedAction runs.
                            if (ex != null)
                            {
                                MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null, owner);
                                return;
                            }
                            // Only a local export goes to the platform save handler, together with
                            // FILE_NAME and buttonRect. An upload export stays in the config
                            // directory for the caller.
                            if (!isForUpload)
                            {
                                MNPlatform.Inst.FileOpenSaveHandler.SaveFile(filePath, FILE_NAME, buttonRect);
                            }
                            // Both kinds of export end by passing the written path to
                            // finishedAction.
                            ActionHelper.Call(finishedAction, filePath);
                        }
                    );
            };
            // Passes no file data, so every category is listed, plus no cancel action,
            // platform-dependent rows switched on, and isForUpload to choose the dialog title.
            ShowSettingsOptions(owner, null, okAction, null, true, isForUpload);
        }

        #endregion

        #region Import

        /// <summary>
        /// Imports the server copy for config, always checking the configuration and always asking
        /// the user to log in again afterwards. A missing or zero-byte file shows an error with no
        /// owner and returns without calling finishAction.
        /// </summary>
        public void StartImportFromServer(object owner, LoginConfiguration config, Action finishAction, bool isNullOwner)
        {
            string filePath =  GetServerFilePath(config);
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(filePath) || MNPlatform.Inst.SystemFileHelper.GetFileSize(filePath) == 0)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.DEVICE_SETTINGS_NO_SETTINGS_TO_IMPORT, null);
                return;
            }
            StartImport(owner, config, true, true, filePath, finishAction, isNullOwner, true);
        }

        /// <summary>
        /// Imports device settings (including saved filters, navigation bar visibility, favorites list etc.) from file previously exported from another device
        /// </summary>
        /// <param name="owner">owner for messageboxes</param>
        /// <param name="config">login configuration that specifies target for import. if it does not match store config in the exported file, a confirmation question appears</param>
        /// <param name="checkConfiguration">check login config from file and from current config and ask before importing if they do not match</param>
        /// <param name="needLogout">whether need to perfomr logout after import success</param>
        /// <param name="filePath">path to file</param>
        /// <param name="finishAction">what to do when import finished</param>
        public void StartImport(object owner, LoginConfiguration config, bool checkConfiguration, bool needLogout, String filePath, Action finishAction, bool isNullOwner, bool isServer)
        {
            // isNullOwner makes the message boxes and the dialog open without an owner; isServer
            // changes only the dialog title.
            try
            {
                // Any exception from the extension check, the read or the parse lands in the catch
                // below, which passes finishAction to the error box.
                FileOpenSaveHelper.CheckExtension(filePath, OpenFileType.Xml, Strings.IMPORT_FAILED);

                // The whole file is read into memory and parsed while the stream is open; only the
                // parsed object is handed on to Import.
                using (MemoryStream memoryStream = MNPlatform.Inst.SystemFileHelper.ReadFileContentToMemStream(filePath))
                {
                    DeviceSettingsXML deviceSettingsXml = DeviceSettingsXML.ReadFrom(memoryStream);

                    if (checkConfiguration)
                    {
                        // Only these four fields are compared. Example: the same server, instance
                        // and company but another tenant triggers the confirmation question.
                        if (config.Server != deviceSettingsXml.LoginConfiguration.Server ||
                            config.Instance != deviceSettingsXml.LoginConfiguration.Instance ||
                            config.Tenant != deviceSettingsXml.LoginConfiguration.Tenant ||
                            config.Company != deviceSettingsXml.LoginConfiguration.Company)
                        {
                            // Answering no ends the import here, and finishAction is not called.
                            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.DEVICE_SETTINGS_CONFIG_MISMATCH, yes =>
                                    {
                                        if (yes)
                                        {
                                            Import(owner, config, deviceSettingsXml, needLogout, finishAction, isNullOwner, isServer);
                                        }
                                    }, owner);
                        }
                        else
                        {
                            Import(owner, config, deviceSettingsXml, needLogout, finishAction, isNullOwner, isServer);
                        }
                    }
                    else
                    {
                        Import(owner, config, deviceSettingsXml, needLogout, finishAction, isNullOwner, isServer);
                    }
                }
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                // With isNullOwner set, the error box opens without an owner.
                MNPlatform.Inst.MessageBoxHelper.ShowError(e.Message, finishAction, isNullOwner ? null : owner);
            }
        }

        /// <summary>
        /// Asks whether to load newly found server app settings. serverHash is saved as approved
        /// whatever the answer; yes starts the server import with the session's login configuration
        /// and owner-less message boxes, while no just runs finishAction.
        /// </summary>
        public void ShowMessageAppSettingsDifferent(object owner, string serverHash, Action finishAction)
        {
            var showMessageCallback = new Action<bool>(yes =>
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsHashApproved", serverHash);
                if (yes)
                {
                    StartImportFromServer(owner, SessionManager.Instance.LoginConfiguration, finishAction, true);
                }
                else
                {
                    ActionHelper.Call(finishAction);
                }
            });

            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.NEW_SERVER_APPSETTINGS, showMessageCallback);
        }

        public void StartImport(object owner, LoginConfiguration config, bool checkConfiguration, bool needLogout, MNRect buttonRect)
        {
            // The user picks an XML file, anchored at buttonRect, which is then imported with no
            // finish action, owner-bound messages and the non-server title.
            MNPlatform.Inst.FileOpenSaveHandler.Open(filePath => StartImport(owner, config, checkConfiguration, needLogout, filePath, null, false, false), OpenFileType.Xml, buttonRect);
        }

        /// <summary>
        /// Shows the checklist filtered to the categories present in the file and, on OK, writes
        /// each checked category in background work. finishCallback runs on cancel, after an error
        /// box, after the re-login warning when needLogout is set, or directly otherwise. owner is
        /// cast to a controller for the background work even when isNullOwner is true, so it must
        /// still be one.
        /// </summary>
        public void Import(object owner, LoginConfiguration config, DeviceSettingsXML deviceSettingsXML,
            bool needLogout, Action finishCallback, bool isNullOwner, bool isServer)
        {
            Action<ICheckListView> okAction = vm =>
                {
                    IList<ICheckListItem> selectedItems = vm.AllItems;
                    // An empty selection passes finishCallback to the error box, which ends the
                    // import.
                    if (selectedItems.Count(i => i.Checked) == 0)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.DEVICE_SETTINGS_NO_SETTINGS_TO_IMPORT, finishCallback, isNullOwner ? null : owner);
                        return;
                    }

                    BackgroundWorkStarter.Start((IProgressView)((ControllerBase)owner).View, p =>
                        {
                            p.ProgressMessage = Strings.PLEASE_WAIT;
                            // The file helper and the login database are both built for the target
                            // config, so the data lands under that login and not the one recorded
                            // in the file.
                            IFileHelper fileHelper = MNPlatform.Inst.CreateFileHelper.Invoke(config);
                            using (ILoginSettingDatabaseManager loginSettingsManager = MNPlatform.Inst.CreateLoginSettingDBManager.Invoke(config))
                            {
                                // ShortcutSettings is not null here, because ShowSettingsOptions
                                // offers this row only when the file contains it. The manager is
                                // loaded before its Settings are replaced and saved, while the two
                                // flags go straight to the login database.
                                if (MNPlatform.Inst.PlatformBehavior.IsShortcutsSupported && GetSettingsIsChecked(selectedItems, DeviceSetting.Shortcut))
                                {
                                    ShortcutSettingsManager shortcutManager = new ShortcutSettingsManager();
                                    shortcutManager.Load(loginSettingsManager, fileHelper);
                                    loginSettingsManager.SaveSetting("ShortcutEnabled", deviceSettingsXML.ShortcutSettings.Enabled);
                                    loginSettingsManager.SaveSetting("CloseWindowOnEnterEsc", deviceSettingsXML.ShortcutSettings.CloseWindowOnEnterEscEnabled);
                                    shortcutManager.Settings = deviceSettingsXML.ShortcutSettings.Shortcuts;
                                    shortcutManager.Save();
                                }

                                if (GetSettingsIsChecked(selectedItems, DeviceSetting.SavedFilters))
                                {
                                    SavedFiltersManager savedFiltersManager = new SavedFiltersManager();
                                    // SavedFilters is not null whenever this row exists. The
                                    // current filter file and the imported set are both handed to
                                    // ImportAndMergeFilters.
                                    savedFiltersManager.ImportAndMergeFilters(savedFiltersManager.LoadXml(fileHelper), deviceSettingsXML.SavedFilters);
                                }
                                if (GetSettingsIsChecked(selectedItems, DeviceSetting.FilterPreferences))
                                {
                                    LastUsedFilterOptionManager lastUsedFilterOptionManager = new LastUsedFilterOptionManager();
                                    // The loaded result is discarded, and SaveXml then receives
                                    // the imported preferences.
                                    lastUsedFilterOptionManager.LoadXml(fileHelper);
                                    lastUsedFilterOptionManager.SaveXml(deviceSettingsXML.FilterPreferences);
                                }

                                if (GetSettingsIsChecked(selectedItems, DeviceSetting.Favorites))
                                {
                                    FavoritesManager favoriteManager = new FavoritesManager();
                                    favoriteManager.Load(fileHelper);
                                    // Favorites are loaded first, then SaveXml receives the
                                    // imported list.
                                    favoriteManager.SaveXml(deviceSettingsXML.Favorites);
                                }

                                if (GetSettingsIsChecked(selectedItems, DeviceSetting.NavigationBarVisibiliy))
                                {
                                    NavPanelVisibilityManager navPanelVisibilityManager = new NavPanelVisibilityManager();
                                    navPanelVisibilityManager.Load(fileHelper);
                                    // Clearing first means that pages missing from the file lose
                                    // their stored visibility instead of keeping the old value.
                                    navPanelVisibilityManager.VisibilitiesByPageName.Clear();

                                    // NavBarVisibility is not null and not empty whenever this row
                                    // exists.
                                    foreach (KeyValuePairs<string, bool> kvp in deviceSettingsXML.NavBarVisibility)
                                    {
                                        navPanelVisibilityManager.VisibilitiesByPageName.Add(kvp.Key, kvp.Value);
                                    }

                                    navPanelVisibilityManager.Save();
                                }

                                if (GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideField) ||
                                    GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideFilter))
                                {
                                    ShowHideFieldManager showHideFieldManager = new ShowHideFieldManager();
                                    // Loaded once and saved once at the end, so card and filter
                                    // changes are written together.
                                    showHideFieldManager.Load(fileHelper);

                                    if (GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideField))
                                    {
                                        // Card fields are cleared before new ones are applied, so
                                        // the result holds only what the file carries. The old
                                        // per-page HiddenFields are applied first, then
                                        // HiddenCardFields.
                                        showHideFieldManager.ClearHiddenCardFields();
                                        if (deviceSettingsXML.HiddenFields != null)
                                        {
                                            foreach (var kvp in deviceSettingsXML.HiddenFields)
                                            {
                                                // Example: key "HIDDENFIELDS_Customer" with value
                                                // "No#Name#City" becomes page "Customer" with three
                                                // field ids. The first 13 characters are removed
                                                // whatever they are, and a shorter key throws,
                                                // failing the import through the error callback.
                                                ShowHideFields hiddenItem = new ShowHideFields(kvp.Key.Remove(0, "HIDDENFIELDS_".Length), kvp.Value.Split(new[] { '#' }).ToList());
                                                showHideFieldManager.UpdateHiddenCardItem(hiddenItem);
                                            }
                                        }

                                        if (deviceSettingsXML.HiddenCardFields != null)
                                        {
                                            foreach (ShowHideFields hiddenCardFields in deviceSettingsXML.HiddenCardFields)
                                                showHideFieldManager.UpdateHiddenCardItem(hiddenCardFields);
                                        }
                                    }

                                    if (GetSettingsIsChecked(selectedItems, DeviceSetting.ShowHideFilter))
                                    {
                                        // HiddenFilters is not null here, because
                                        // ShowSettingsOptions lists this row only when it has
                                        // entries.
                                        showHideFieldManager.ClearHiddenFilterFields();
                                        foreach (ShowHideFields showHideFilter in deviceSettingsXML.HiddenFilters)
                                            showHideFieldManager.UpdateHiddenFilterItem(showHideFilter);
                                    }

                                    showHideFieldManager.Save();
                                }

                                if (GetSettingsIsChecked(selectedItems, DeviceSetting.Barcode))
                                {
                                    using (IAppDBManager appDBManager = MNPlatform.Inst.CreateAppDBManager.Invoke())
                                    {
                                        // Barcode values go back to the stores they were read from
                                        // at export: the app database for everything except the
                                        // RFID flag, which goes to the login database.
                                        appDBManager.SaveSetting("BarcodeFocusBehavior", deviceSettingsXML.BarcodeSettings.FocusBehavior);
                                        appDBManager.SaveSetting("SettingBarcodeScannerMode", deviceSettingsXML.BarcodeSettings.ScannerMode);
                                        appDBManager.SaveSetting("SettingBarcodeNfcEnabled", deviceSettingsXML.BarcodeSettings.NfcEnabled);
                                        loginSettingsManager.SaveSetting("SettingRFIDEnabled", deviceSettingsXML.BarcodeSettings.IsRfidEnabled);
                                        // Every reader setting in the file is written, including
                                        // names that no reader on this device declares.
                                        foreach (var keyValuePair in deviceSettingsXML.BarcodeSettings.Settings)
                                        {
                                            appDBManager.SaveSetting(keyValuePair.Key, keyValuePair.Value);
                                        }
                                    }
                                }

                                if (GetSettingsIsChecked(selectedItems, DeviceSetting.Printer))
                                {
                                    PrinterManager printerManager = new PrinterManager();
                                    printerManager.Load();
                                    // The imported list replaces the loaded printers before Save.
                                    printerManager.Printers = deviceSettingsXML.Printers;
                                    printerManager.Save();
                                }
                            }
                        }, ex =>
                            {
                                if (ex != null)
                                {
                                    MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, finishCallback, isNullOwner ? null : owner);
                                    return;
                                }

                                // With needLogout set, the re-login warning is shown and
                                // finishCallback is passed to it.
                                if (needLogout)
                                {
                                    MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.DEVICE_SETTINGS_APPLY_CONFIG_RELOGIN, finishCallback, isNullOwner ? null : owner);
                                }
                                else
                                {
                                    if (finishCallback != null)
                                        finishCallback();
                                }
                            });
                };
            // Platform-dependent rows appear only when the file's platform type equals this
            // device's. The cancel action runs finishCallback.
            ShowSettingsOptions(isNullOwner ? null : owner, deviceSettingsXML, okAction, () =>
                {
                    if (finishCallback != null)
                        finishCallback();
                }, deviceSettingsXML.MNPlatformType == MNPlatform.Inst.PlatformType, isServer);
        }
     
        #endregion

        #region Private

        /// <summary>
        /// Finds the row whose Id equals the enum name. A row that was never offered counts as
        /// unchecked, so its category is skipped.
        /// </summary>
        private bool GetSettingsIsChecked(IList<ICheckListItem> selectedItems, DeviceSetting settings)
        {
            var selectedItem = selectedItems.FirstOrDefault(x => x.Id == settings.ToString());
            return selectedItem != null && selectedItem.Checked;
        }

        /// <summary>
        /// Builds one initially checked row per category. With deviceSettingsXML null (export)
        /// every row is added; with data (import) a row appears only when the file holds that
        /// category, which is what lets Import read those properties without null checks. Shortcut,
        /// barcode and printer rows need showPlatformDependentItems.
        /// </summary>
        private void ShowSettingsOptions(object owner, DeviceSettingsXML deviceSettingsXML, Action<ICheckListView> okAction, Action cancelAction,
            bool showPlatformDependentItems, bool isServer)
        {
            List<ICheckListItem> settingsItems = new List<ICheckListItem>();

            // Saved filters and filter preferences only need to be present, whether empty or not.
            if (deviceSettingsXML == null || deviceSettingsXML.SavedFilters != null)
            {
                settingsItems.Add(new CheckListItem()
                {
                    Index = 1,
                    Id = DeviceSetting.SavedFilters.ToString(),
                    Text = Strings.MENU_SAVED_FILTERS,
                    Checked = true
                });
            }

            if (deviceSettingsXML == null || deviceSettingsXML.FilterPreferences != null)
            {
                settingsItems.Add(new CheckListItem()
                {
                    Index = 2,
                    Id = DeviceSetting.FilterPreferences.ToString(),
                    Text = Strings.DEVICE_SETTINGS_OPTION_FILTER_PREF,
                    Checked = true
                });
            }

            // && binds tighter than ||, so this reads: no data, or favorites present with at least
            // one entry.
            if (deviceSettingsXML == null || deviceSettingsXML.Favorites != null && deviceSettingsXML.Favorites.Favorites.Count > 0)
            {
                settingsItems.Add(new CheckListItem()
                {
                    Index = 3,
                    Id = DeviceSetting.Favorites.ToString(),
                    Text = Strings.MAIN_CATEGORY_FAVORITES,
                    Checked = true
                });
            }

            if (deviceSettingsXML == null || deviceSettingsXML.NavBarVisibility != null && deviceSettingsXML.NavBarVisibility.Count > 0)
            {
                settingsItems.Add(new CheckListItem()
                {
                    Index = 4,
                    Id = DeviceSetting.NavigationBarVisibiliy.ToString(),
                    Text = Strings.DEVICE_SETTINGS_OPTION_NAV_BAR_VISIBILITY,
                    Checked = true
                });
            }

            // Either the old per-page HiddenFields or the newer HiddenCardFields enables the field
            // row; HiddenFilters has its own row below.
            if (deviceSettingsXML == null || (deviceSettingsXML.HiddenFields != null && deviceSettingsXML.HiddenFields.Count > 0) ||
                (deviceSettingsXML.HiddenCardFields != null && deviceSettingsXML.HiddenCardFields.Count > 0))
            {
                settingsItems.Add(new CheckListItem()
                {
                    Index = 6,
                    Id = DeviceSetting.ShowHideField.ToString(),
                    Text = Strings.DEVICE_SETTINGS_OPTION_SHOW_HIDE_FIELDS,
                    Checked = true
                });
            }

            // Index values do not follow insertion order: this row is 5 but is added after 6, and
            // the shortcut row (0) is added later still.
            if (deviceSettingsXML == null || (deviceSettingsXML.HiddenFilters != null && deviceSettingsXML.HiddenFilters.Count > 0))
            {
                settingsItems.Add(new CheckListItem()
                {
                    Index = 5,
                    Id = DeviceSetting.ShowHideFilter.ToString(),
                    Text = Strings.SHOW_HIDE_FILTER,
                    Checked = true,
                });
            }

            //platform dependent settings
            if (showPlatformDependentItems)
            {
                // The shortcut row also depends on platform support, matching the checks in export
                // and import.
                if (MNPlatform.Inst.PlatformBehavior.IsShortcutsSupported)
                {
                    if (deviceSettingsXML == null || deviceSettingsXML.ShortcutSettings != null)
                    {
                        settingsItems.Add(new CheckListItem()
                        {
                            Index = 0,
                            Id = DeviceSetting.Shortcut.ToString(),
                            Text = Strings.MENU_SHORTCUT,
                            Checked = true,
                        });
                    }
                }
                // Barcode settings only need to be present, while printers need at least one
                // entry.
                if (deviceSettingsXML == null || deviceSettingsXML.BarcodeSettings != null)
                {
                    settingsItems.Add(new CheckListItem()
                    {
                        Index = 7,
                        Id = DeviceSetting.Barcode.ToString(),
                        Text = Strings.DEVICE_SETTINGS_OPTION_BARCODE_SETTINGS,
                        Checked = true
                    });
                }

                if (deviceSettingsXML == null || deviceSettingsXML.Printers != null && deviceSettingsXML.Printers.Count > 0)
                {
                    settingsItems.Add(new CheckListItem()
                    {
                        Index = 8,
                        Id = DeviceSetting.Printer.ToString(),
                        Text = Strings.PRINT_PRINTER_CONFIGURATION,
                        Checked = true
                    });
                }
            }

            // Every category was filtered out, which can only happen on import; the message is
            // shown and no dialog opens. The cancel action runs when the message closes.
            if (settingsItems.Count == 0)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.DEVICE_SETTINGS_NO_SETTINGS_TO_IMPORT, cancelAction, owner);
                return;
            }

            // The controller gets the rows, and okAction receives the view vm, reading the user's
            // checks from vm.AllItems.
            ICheckListView vm = MNPlatform.Inst.ViewFactory.CreateCheckListView();
            CheckListController controller = new CheckListController(vm, true, settingsItems, false, true);

            // Four titles in all: export or import, each with a server variant chosen by isServer.
            var title = deviceSettingsXML == null ? 
                (isServer ? Strings.APP_SETTINGS_SAVE_AS_DEFAULT : Strings.DEVICE_SETTINGS_EXPORT) : 
                (isServer ? Strings.APP_SETTINGS_LOAD_FROM_DEFAULT : Strings.DEVICE_SETTINGS_IMPORT);

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner,
                title,
                controller, ModalDialogButtonListHelper.GetOKCancelButtons(rect =>
                    {
                        // okAction decides what happens next; with no row checked it shows an
                        // error instead of starting work.
                        okAction(vm);
                    }, rect =>
                        {
                            // The cancel action may be null, as it is for export.
                            if (cancelAction != null) cancelAction();
                        }),
                ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue);
        }

        #endregion

        /// <summary>
        /// Replaces the server copy with filePath: it deletes the old server file, copies the new
        /// one in, then deletes the source, so filePath no longer exists afterwards.
        /// </summary>
        public static void MoveFileToServerXML(LoginConfiguration config, String filePath)
        {
            String serverFilePath = GetServerFilePath(config);
            MNPlatform.Inst.SystemFileHelper.DeleteFile(serverFilePath);
            MNPlatform.Inst.SystemFileHelper.CopyFile(filePath, serverFilePath);
            MNPlatform.Inst.SystemFileHelper.DeleteFile(filePath);
        }

        /// <summary>
        /// Same directory as the upload file, differing only in file name.
        /// </summary>
        public static String GetServerFilePath(LoginConfiguration config)
        {
            IFileHelper fileHelper = MNPlatform.Inst.CreateFileHelper.Invoke(config);
            return MNPlatform.Inst.SystemFileHelper.CombinePath(fileHelper.GetCurrentLoginConfigDir(), SERVER_FILE_NAME);
        }

        /// <summary>
        /// Returns the path StartExport writes to when isForUpload is true.
        /// </summary>
        public static String GetUploadToServerFilePath(LoginConfiguration config)
        {
            IFileHelper fileHelper = MNPlatform.Inst.CreateFileHelper.Invoke(config);
            return MNPlatform.Inst.SystemFileHelper.CombinePath(fileHelper.GetCurrentLoginConfigDir(), UPLOAD_FILE_NAME);
        }
    }
}
