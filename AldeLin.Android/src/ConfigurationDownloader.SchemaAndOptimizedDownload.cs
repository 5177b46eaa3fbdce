/*
 * Downloads the server schema and its attached files (pictures, printing templates, script
 * templates, logos and app icons) into local databases and files, and checks whether the server
 * configuration has moved on. DownloadSchema drives a login: it parses and saves the schema into
 * _Pages, creates card tables from the offline pages, then takes either the per-item download path
 * or the optimized path, which gathers stale items into one batched server call. Both paths first
 * delete the stale local files, so the new ones land in their place. The stored query ID links
 * DownloadSchema, which saves it, and CheckConfiguration, which compares it with the server's
 * current one. Server calls go through _Cancellation.CallSoap, and progress messages go to
 * _ProgressView.
 */
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Linq;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService.Parser;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Exceptions;
using System;
using AldeLin.WebService.SoapRequests;
using UnifiedCardId = AldeLin.Card.UnifiedCardId;
using AldeLin.Card;
using AldeLin.Template;

namespace AldeLin
{
    public partial class ConfigurationDownloader : AldeLin.Synchronization.ICancelable
    {
        /// <summary>
        /// Per-card working state that pairs the server copy of a card with its local live copies.
        /// ServerCardState tells what to do with ServerCard.
        /// </summary>
        private class LoadedCards
        {
            /**
             * Loaded or created card from the server 
             */ 
            public Card.Card ServerCard { get; set; }

            // ServerCardState means, what to do with ServerCard. 
            public ServerCardState ServerCardState { get; set; }

            /** The local variant of the card which have been modified */
            public Card.Card ActiveLiveCard { get; set; }
            
            /**
             * The local variant of the card which have been deleted on the offline. if it was 
             * needed for the offline changes it's not NULL. Only needed so the exception can contain
             * it, for automatic deletion handling
             */
            public Card.Card DeletedActiveLiveCard { get; set; }

            /// <summary>
            /// Flag kept apart from the ActiveLiveCard reference itself.
            /// </summary>
            public bool ActiveLiveCardLoaded { get; set; }

            /// <summary>
            /// A new instance starts as NotLoaded until a server card is looked up.
            /// </summary>
            public LoadedCards()
            {
                ServerCardState = ServerCardState.NotLoaded;
            }
        }

        /// <summary>
        /// Thrown to carry an InitConfigResult out to a caller that catches it.
        /// </summary>
        public class LoginModeChangedException : Exception
        {
            public InitConfigResult InitConfigResult { get; private set; }

            public LoginModeChangedException (InitConfigResult initConfigResult)
            {
                this.InitConfigResult = initConfigResult;
            }
        }

        /// <summary>
        /// Result of configuration initialization; its setters are private, so it cannot change
        /// after construction.
        /// </summary>
        public class InitConfigResult
        {
            public Config Config { get; private set; }
            
            public string FlowFiltersStringToUpload { get; private set; }

            public InitConfigResult(Config config, string flowFiltersStringToUpload)
            {
                Config = config;
                FlowFiltersStringToUpload = flowFiltersStringToUpload;
            }
        }

        /// <summary>
        /// Records how a card came about (created, or created and then deleted) together with the
        /// ID of its parent card.
        /// </summary>
        private class CardCreationDeletionInfo
        {
            public enum CreationType  { Created, CreatedAndDeleted  }

            public CreationType Type { get; set; }
            public UnifiedCardId ParentCardId { get; set; }
        }

        private static byte[] __Key = new byte[32];

        /// <summary>
        /// Order matters: SaveAndAssemble must fill _Pages before CreateTableForCards, which builds
        /// tables only for the offline pages in _Pages. The query ID is saved only after every
        /// download has finished, and SessionManager is marked initialized last.
        /// </summary>
        private void DownloadSchema(string currentQueryID, LoginInfo loginInfo)
        {
            Trace.LogInfo("ConfigurationDownloader::DownloadSchema: called");
            
            _ProgressView.ProgressMessage = Strings.LOGIN_DOWNLOAD_SCHEMA;
            // Always false here, so every download helper below runs in its non-forced mode.
            bool forceRefresh = false;

            // Retreive data from web service
            SchemaItems<AldeLinPage> schemaPages;
            SchemaItems<AldeLinField> schemaFields;
            SchemaItems<AldeLinRelation> schemaRelations;
            SchemaItems<AldeLinCondition> schemaConditions;
            SchemaItems<AldeLinOperation> schemaOperations;
            SchemaItems<AldeLinFilter> schemaFilters;

            // Fills all six schema collections from a single server request for the given query
            // ID.
            _SchemaHandler.DownloadAndParse(currentQueryID, out schemaPages, out schemaFields, out schemaRelations,
                out schemaConditions, out schemaOperations, out schemaFilters);

            _ProgressView.ProgressMessage = Strings.LOGIN_SAVE;

            _Pages = _SchemaHandler.SaveAndAssemble(schemaPages, schemaFields, schemaRelations, schemaConditions,
                                                    schemaOperations, schemaFilters, loginInfo.CurrentConnMode);
            // Card tables are created in both the backup and the active database, so the two share
            // the same schema.
            CreateTableForCards(
                new IDatabaseManager[] { SessionManager.Instance.BackupDatabaseManager, SessionManager.Instance.DatabaseManager });


            // create not synced live card temp table too 
            // It's for preparing the inactive live DB before the log in, so it will be already there for the initial existence check.
            if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal)
            {
                // The type is filled by GetActiveLiveDbType; the manager built from it is disposed
                // at the end of the using block.
                DatabaseType notActiveDbType;
                _DatabaseManagerUtils.GetActiveLiveDbType(out notActiveDbType);
                using (NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(notActiveDbType, _LoginConfiguration))
                {
                    CreateTableForCards(new IDatabaseManager[] { NotActiveLiveDbManager });
                }
            }

            // The last card IDs are merged only on a real login, not on other calls of this
            // method.
            if (loginInfo.IsLogin)
            {
                MergeLastCardIdsToBackupDb();
            }

            // The non-optimized path downloads items one by one; the optimized path collects stale
            // items and fetches them in batched calls.
            if (!_Config.IsLoginOptimized)
            {
                DownloadConfigBlobs(forceRefresh);
                if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                {
                    bool downloadForceRefreshed = DownloadScriptTemplates(forceRefresh);
                    // The global template is downloaded and merged into the pages only when
                    // DownloadScriptTemplates reports a forced refresh.
                    if (downloadForceRefreshed)
                    {
                        DownloadGlobalScriptTemplate();
                        JavaScriptExecutor.MergeScriptTemplates(_Pages);
                    }
                }
            }
            else
            {
                DownloadOptimizedConfigBlobs(forceRefresh);
                if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                {
                    DownloadOptimizedScriptTemplates(forceRefresh);
                }
            }

            // Saving the query ID lets CheckConfiguration later detect whether the server
            // configuration has changed since this download.
            SessionManager.Instance.BackupDatabaseManager.SaveSetting(
                MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID, currentQueryID);
            LoginConfigurationManager.Instance.Update(_LoginConfiguration, currentQueryID,
                                                      _LoginConfiguration.ConfigurationName);

            SessionManager.Instance.Initialized = true;
            
            Trace.LogInfo("ConfigurationDownloader::DownloadSchema: finished");
        }

        /// <summary>
        /// Used by the non-optimized path; pictures are fetched before printing templates.
        /// </summary>
        private void DownloadConfigBlobs(bool forceRefresh)
        {
            DownloadPictures(forceRefresh);
            DownloadPrintingTemplates(forceRefresh);
        }

        /// <summary>
        /// The Where query is lazy, so it runs again against _Pages for each manager, and every
        /// manager gets the same set of offline pages.
        /// </summary>
        private void CreateTableForCards(IDatabaseManager[] dbManagers)
        {
            IEnumerable<Page> offlinePages = _Pages.Where(p => p.IsOffline);
            foreach (var dm in dbManagers)
            {
                dm.CreateTableForCards(offlinePages);
            }
        }

        /// <summary>
        /// With all false the backup database survives, because keepBackup is passed as true. With
        /// all true the backup database and the cached downloaded files are removed as well.
        /// </summary>
        private void DeleteDatabaseAndFiles(bool all)
        {
            RecreateDatabases(false, !all);

            _SchemaHandler.Delete();

            // Removes every app setting whose key starts with HIDDENFIELDS_.
            SessionManager.Instance.AppSettings.ClearSettingStartsWith("HIDDENFIELDS_");            

            OfflineFileHelper offlineFileHelper = 
                new OfflineFileHelper(_FileHelper);
            offlineFileHelper.DeleteAll();

            // Cached downloads are removed only on a full delete.
            if (all){
                SessionManager.Instance.CacheableFileDownloader.DeleteFiles(false);
            }

            // NOTE! custom icons deleted here..
            {
                var images = _FileHelper.GetLogoImagePathes();
                foreach (var image in images){
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(image);   
                }
            }
            {
                var scriptTemplates = _FileHelper.GetScriptTemplates();
                foreach (var script in scriptTemplates){
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(script);
                }
            }
            {
                var iconsDirectory = _FileHelper.GetIconsDirectory();
                MNPlatform.Inst.SystemFileHelper.DeleteDirectory(iconsDirectory);
                //NOTE! imagefoldernames are not deleted here !
            }
        }

        /// <summary>
        /// Each database is closed and then initialized again. With closeOnly true nothing is
        /// deleted, so this only reopens them. The backup database is deleted only when closeOnly
        /// and keepBackup are both false. The main database and the not-active live database are
        /// deleted whenever closeOnly is false.
        /// </summary>
        private void RecreateDatabases(bool closeOnly, bool keepBackup)
        {
            SessionManager.Instance.DatabaseManager.CloseDb();
            if (!closeOnly)
            {
                SessionManager.Instance.DatabaseManager.DatabaseBackupHandler.DeleteDatabase(
                    SessionManager.Instance.DatabaseManager.DbTypePostFix);
            }
            SessionManager.Instance.DatabaseManager.Initialize();

            SessionManager.Instance.BackupDatabaseManager.CloseDb();

            if (!closeOnly && !keepBackup)
            {
                SessionManager.Instance.BackupDatabaseManager.DatabaseBackupHandler.DeleteDatabase(
                    SessionManager.Instance.BackupDatabaseManager.DbTypePostFix);
            }
            SessionManager.Instance.BackupDatabaseManager.Initialize();

            DatabaseType notActiveDbType;
            // The manager is created only for this reset and is disposed when the using block
            // ends.
            _DatabaseManagerUtils.GetActiveLiveDbType(out notActiveDbType);
            using (NotActiveLiveDbManager = MNPlatform.Inst.CreateDatabaseManager(notActiveDbType, _LoginConfiguration))
            {
                NotActiveLiveDbManager.CloseDb();
                if (!closeOnly)
                {
                    NotActiveLiveDbManager.DatabaseBackupHandler.DeleteDatabase(
                        NotActiveLiveDbManager.DbTypePostFix);
                }
                NotActiveLiveDbManager.Initialize();
            }
        }

        /// <summary>
        /// Returns true when there are no pending offline changes, or when the user answers yes.
        /// False means the user chose to keep the changes and not download the schema.
        /// </summary>
        private bool ShowOfflineChangesLoseOnDownloadingSchema()
        {
            if (ArePendingOfflineChanges())
            {
                string confirmMsg = Strings.OFFLINE_CHANGES_LOSE_ON_DOWNLOADING_SCHEMA_CHECK_CONFIGURATION;
                return _ProgressView.ShowYesNoQuestion(Strings.WARNING_TITLE, confirmMsg);
            }
            return true;
        }

        /// <summary>
        /// A null LogoVersions means there are no logos to handle, so nothing is deleted or
        /// downloaded.
        /// </summary>
        private void DownloadLogos(Config config)
        {
            if (config.LogoVersions == null)
            {
                return;
            }

            DownloadNewLogo(config.LogoVersions.Small, LogoSize.Small);
            // On Infobar only the small logo is handled.
            if (MNPlatform.Inst.PlatformType != MNPlatformType.Infobar)
            {
                DownloadNewLogo(config.LogoVersions.Large, LogoSize.Large);
            }
        }

        /// <summary>
        /// Maps each logo size to a verdict. Version 0 gives NoFile. Otherwise the answer is No if
        /// the versioned file path is already among the local logo files, and Yes if it is not.
        /// Example: {Small: 3} with the Small version 3 file on disk gives No, and {Small: 4} gives
        /// Yes.
        /// </summary>
        private IDictionary<LogoSize, DownloadNeeded> IsNewLogosDownloadNeeded(IDictionary<LogoSize, int> versions)
        {
            var dist = new Dictionary<LogoSize, DownloadNeeded>();
            List<string> localFiles = null;
            foreach (var kvp in versions)
            {
                if (kvp.Value == 0)
                {
                    dist[kvp.Key] = DownloadNeeded.NoFile;
                }
                else
                {
                    // Local files are listed lazily: at most once, and only when some version is
                    // nonzero.
                    if (localFiles == null)
                    {
                        localFiles = _FileHelper.GetLogoImagePathes();
                    }
                    string serverPath = _FileHelper.GetLogoImagePath(kvp.Key, kvp.Value);
                    // The match is an exact string comparison on the full path.
                    dist[kvp.Key] = localFiles.Contains(serverPath) ? DownloadNeeded.No : DownloadNeeded.Yes;
                }
            }
            return dist;
        }

        /// <summary>
        /// Downloads a new logo image, if the version number supplied indicates
        /// that a newer version exists on the server
        /// </summary>
        /// <param name="version">Version number of the image on the server</param>
        /// <param name="size">Which logo image to download or remove</param>
        /// <returns>True if download was needed and performed, false otherwise</returns>
        private bool DownloadNewLogo(int version, LogoSize size)
        {
            // The helper is reused with a single-entry dictionary, and the verdict is read back
            // under the same size key.
            DownloadNeeded downloadNeeded = IsNewLogosDownloadNeeded(new Dictionary<LogoSize, int>
                                                                         {
                                                                             {size, version}
                                                                         })[size];

            // When there is no file on the server, or a new version exists, every local file for
            // this size is removed first, so at most the new version remains.
            if (downloadNeeded == DownloadNeeded.NoFile || downloadNeeded == DownloadNeeded.Yes)
            {
                foreach (var filePath in _FileHelper.GetLogoImagePathes(size))
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(filePath);
                }
            }
            if (downloadNeeded != DownloadNeeded.Yes)
            {
                return false;
            }

            string filePath2 = _FileHelper.GetLogoImagePath(size, version);
            // The logo is saved to the path that carries the version, so the next check finds it
            // and answers No.
            _Cancellation.CallSoap(
               () => {
                    //Download new logo
                    SessionManager.Instance.ServerCaller.GetLogoPicture(size, filePath2);
                });
            return true;
        }

        public void CheckConfiguration()
        {
            CheckConfiguration(true);
        }

        /// <summary>
        /// With offlineOnly true, the check runs only when the connection state is offline. A
        /// changed query ID is reported by throwing ConfigChangedException.
        /// </summary>
        public void CheckConfiguration(bool offlineOnly)
        {
            if (offlineOnly && !ConnectionStateManager.Inst.IsOffline){
                return;
            }

            // The stored ID is read from the main database, while DownloadSchema also writes it to
            // the backup database.
            string currentQueryId = SessionManager.Instance.DatabaseManager
                .LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID);

            string newQueryId;
            try
            {
                newQueryId = _Cancellation.CallSoap(
                    () => SessionManager.Instance.ServerCaller.CheckConfiguration(currentQueryId,
                        DeviceHelper.GetDeviceId(), GetSchemaVersionForAddon(),
                        CreateEncryptedUserName()));
            }
            catch (Exception x)
            {
                // When the server reports an invalid method, the error is only logged, and the
                // check ends without reporting a change.
                if (x.Message.Contains("Method") && x.Message.Contains("is invalid!"))
                {
                    Trace.LogError(x);
                    return;
                }

                if (x.Message.Contains("EXTENSION_AUTHENTICATION_ERROR"))
                {
                    // The "encrypted" user name can be garbage, so try the weakly encrypted version too. 
                    newQueryId = _Cancellation.CallSoap(
                    () => SessionManager.Instance.ServerCaller.CheckConfiguration(currentQueryId,
                        DeviceHelper.GetDeviceId(), GetSchemaVersionForAddon(),
                        CreateWeakEncryptedUserName()));
                }
                else
                {
                    // Any other failure, including one from the retry above, propagates to the
                    // caller.
                    throw;
                }
            }

            // Any difference in the query ID counts as a change; which ID is newer is not checked.
            if (currentQueryId != newQueryId)
            {
                throw new ConfigChangedException();
            }
        }

        /// <summary>
        /// Uppercases the name and adds the platform's scale suffix. Example: "Icons" on a
        /// Double-size platform gives "ICONS@2x"; Normal and unknown sizes give "ICONS".
        /// </summary>
        private static string GetImageNameWithSize(string name)
        {
            name = name.ToUpper();
            switch (MNPlatform.Inst.GetImageSize())
            {
                case ImageSize.Normal:
                    return name;
                case ImageSize.Double:
                    return name + "@2x";
                case ImageSize.Triple:
                    return name + "@3x";
                default:
                    return name;
            }
        }

        /// <summary>
        /// A new list is built on each read, so callers can change their copy without affecting
        /// others.
        /// </summary>
        public static List<string> ImageNames
        {
            get
            {
                return new List<string>
                {
                    "add",
                    "barcode",
                    "barcode_focused",
                    "close",
                    "delete",
                    "export_import",
                    "filter",
                    "filter_empty",
                    "function_call",
                    "nav_panel",
                    "nav_panel_add",
                    "nav_panel_first",
                    "nav_panel_last",
                    "nav_panel_next",
                    "nav_panel_prev",
                    "offline_printing",
                    "pending_only_off",
                    "pending_only_on",
                    "refresh",
                    "revert_all",
                    "salesperson_off",
                    "salesperson_on",
                    "search",
                    "show_hide_fields",
                    "signature",
                    "signature_no_sig",
                    "sort",
                    "start_sync",
                    "start_sync_svr",
                    "status_sync",
                    "ea_call",
                    "ea_excel",
                    "ea_excel_no_file",
                    "ea_file",
                    "ea_file_no_file",
                    "ea_gallery",
                    "ea_gallery_no_pic",
                    "ea_hyperlink",
                    "ea_mail",
                    "ea_map",
                    "ea_pdf",
                    "ea_pdf_no_file",
                    "syn_dismissed",
                    "syn_dismissed_svr",
                    "syn_error",
                    "syn_error_svr",
                    "syn_icon",
                    "syn_notsynch",
                    "syn_notsynch_svr",
                    "syn_ok",
                    "syn_ok_svr",
                    "syn_warning",
                    "syn_warning_svr",
                    "syn_cancel",
                    "bgsync_error",
                    "bgsync_inprogress",
                    "bgsync_warning",
                    "edit",
                    "offline",
                    "selected",
                    "signature_clear",
                    "pop_up",
                    "wf_back",
                    "wf_next"
                };
            }
        }

        /// <summary>
        /// Works in three phases: collect the stale page pictures, field pictures and printing
        /// templates; delete their local files; then ask the server for all of them in one
        /// DownloadBlobs call.
        /// </summary>
        private void DownloadOptimizedConfigBlobs(bool forceRefresh)
        {
            List<Page> pagePicturesToDownload;
            List<KeyValuePair<Page, Field>> fieldPicturesToDownload;

            CollectPageAndFieldPicturesToDownload(forceRefresh, out pagePicturesToDownload, out fieldPicturesToDownload);

            List<KeyValuePair<Page, Field>> printingTemplatesToDownload;
            CollectPrintingTemplatesToDownload(forceRefresh, out printingTemplatesToDownload);

            _ProgressView.ProgressMessage = Strings.LOGIN_SAVEPICTURES;

            DownloadAppIcons(_Config, 0);

            // Deleting first means that an item whose download is skipped or fails has no outdated
            // file left behind.
            foreach (var page in pagePicturesToDownload)
            {
                var images = _FileHelper.GetPageImages(page);
                foreach (var image in images)
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(image);
                }
            }

            foreach (var kvp in fieldPicturesToDownload)
            {
                Page page = kvp.Key;
                Field field = kvp.Value;
                var images = _FileHelper.GetFieldImages(page, field);
                foreach (var image in images)
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(image);
                }
            }

            foreach (var kvp in printingTemplatesToDownload)
            {
                Page page = kvp.Key;
                Field field = kvp.Value;
                var templates = _FileHelper.GetPrintingTemplates(page, field);
                foreach (var template in templates)
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(template);
                }
            }

            // Entries are joined by commas as name pairs, with an empty field name for page
            // pictures. Example: page A plus field x on page B gives "A," then "," then "B,x",
            // which is "A,,B,x".
            string requestedBlobs = "";
            foreach (var page in pagePicturesToDownload)
            {
                if (!string.IsNullOrEmpty(requestedBlobs))
                {
                    requestedBlobs += ",";
                }
                requestedBlobs += page.Name + ",";
            }

            foreach (var kvp in fieldPicturesToDownload)
            {
                if (!string.IsNullOrEmpty(requestedBlobs))
                {
                    requestedBlobs += ",";
                }
                requestedBlobs += string.Format("{0},{1}", kvp.Key.Name, kvp.Value.Name);
            }
            foreach (var kvp in printingTemplatesToDownload)
            {
                if (!string.IsNullOrEmpty(requestedBlobs))
                {
                    requestedBlobs += ",";
                }
                requestedBlobs += string.Format("{0},{1}", kvp.Key.Name, kvp.Value.Name);
            }

            _Cancellation.CallSoap(
                () => SessionManager.Instance.ServerCaller.DownloadBlobs(requestedBlobs, _SchemaHandler));
        }

        /// <summary>
        /// The selection itself happens in CollectBlobsToDownload. Page versions come from
        /// MenuPictureVersion, both page and field conditions are applied, and HTMLTemplate and
        /// ZplTemplate are passed as extra mobile types.
        /// </summary>
        private void CollectPageAndFieldPicturesToDownload(
            bool forceRefresh, 
            out List<Page> pagePicturesToDownload, 
            out List<KeyValuePair<Page, Field>> fieldPicturesToDownload)
        {
            CollectBlobsToDownload(
                /* progressMessage                    */ Strings.LOGIN_SAVEPICTURES,
                /* forceRefresh                       */ forceRefresh, 
                /* usePageCondition                   */ true, 
                /* useFieldCondition                  */ true, 
                /* getVersionFromPage                 */ p => p.MenuPictureVersion,
                /* getImagesForAllPage                */ _FileHelper.GetPageImages,
                /* getImagesForAllField               */ _FileHelper.GetFieldImages,
                /* getImagesForPage                   */ _FileHelper.GetPageImages,
                /* getImagesForField                  */ _FileHelper.GetFieldImages,
                /* getPagePath                        */ _FileHelper.GetPageImagePath,
                /* getFieldPath                       */ _FileHelper.GetFieldImagePath,
                /* getIconsDirectoryAndItsContents    */ null,
                /* AdditionalMobileTypesWhateverThisIs*/ new List<MobileType> { MobileType.HTMLTemplate, MobileType.ZplTemplate },
                out pagePicturesToDownload, 
                out fieldPicturesToDownload);
        }

        /// <summary>
        /// Deletes the script templates of each page that needs a new one. If no page needs one, it
        /// returns before the global templates are touched. Otherwise all three global template
        /// files are removed and every template is fetched again in one GetJSTemplates call.
        /// </summary>
        private void DownloadOptimizedScriptTemplates(bool forceRefresh)
        {
            _ProgressView.ProgressMessage = Strings.LOGIN_DOWNLOAD_SCRIPT_TEMPLATES;
            List<Page> jsPagesToDownload;
            CollectJSScriptTemplatesToDownload(forceRefresh, out jsPagesToDownload);
            foreach (var pageToDownload in jsPagesToDownload)
            {
                var scriptTemplates = _FileHelper.GetScriptTemplates(pageToDownload);
                foreach (var scriptTemplate in scriptTemplates)
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(scriptTemplate);
                }
            }

            if (jsPagesToDownload.Count == 0)
            {
                return;
            }

            string globalScriptTemplatePath = _FileHelper.GetGlobalScriptTemplatePath();
            string globalScriptTemplateWithoutDoWorkFilePath = _FileHelper.GetGlobalScriptTemplateWithoutDoWorkFilePath();
            string globalScriptTemplateDoWorkFilePath = _FileHelper.GetGlobalScriptTemplateDoWorkFilePath();

            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(globalScriptTemplatePath))
                MNPlatform.Inst.SystemFileHelper.DeleteFile(globalScriptTemplatePath);

            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(globalScriptTemplateWithoutDoWorkFilePath))
                MNPlatform.Inst.SystemFileHelper.DeleteFile(globalScriptTemplateWithoutDoWorkFilePath);

            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(globalScriptTemplateDoWorkFilePath))
                MNPlatform.Inst.SystemFileHelper.DeleteFile(globalScriptTemplateDoWorkFilePath);
          
            _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetJSTemplates());
        }

        /// <summary>
        /// Builds one request for the logos and icons that are needed. Example: both logos Yes,
        /// icons needed and Double image size give "S,L,ICONS@2x". A size whose version is 0 has
        /// all its local files removed at once.
        /// </summary>
        private void DownloadOptimizedAppIconsAndLogos(Config config, bool needDownloadAppIcons)
        {
            IDictionary<LogoSize, DownloadNeeded > downloadNeededForLogos = IsNewLogosDownloadNeeded(new Dictionary<LogoSize, int>
                                                                                     {
                                                                                         {LogoSize.Small, config.LogoVersions.Small},
                                                                                         {LogoSize.Large, config.LogoVersions.Large}
                                                                                     });
            if (downloadNeededForLogos[LogoSize.Small] == DownloadNeeded.NoFile)
            {
                DeleteAllLogoFiles(LogoSize.Small);
            }            
            if (downloadNeededForLogos[LogoSize.Large] == DownloadNeeded.NoFile)
            {
                DeleteAllLogoFiles(LogoSize.Large);
            }

            // No request is made when neither logo is Yes and the icons are not needed.
            if (downloadNeededForLogos[LogoSize.Small] != DownloadNeeded.Yes && 
                downloadNeededForLogos[LogoSize.Large] != DownloadNeeded.Yes &&
                !needDownloadAppIcons)
            {
                return;
            }

            string requestedImages = "";
            if (downloadNeededForLogos[LogoSize.Small] == DownloadNeeded.Yes)
            { 
                requestedImages += "S";
            }
            // On Infobar the large logo is never requested.
            if (downloadNeededForLogos[LogoSize.Large] == DownloadNeeded.Yes && 
                MNPlatform.Inst.PlatformType != MNPlatformType.Infobar)
            {
                if (!string.IsNullOrEmpty(requestedImages))
                { 
                    requestedImages += ",";
                }
                requestedImages += "L";
            }
            if (needDownloadAppIcons)
            {
                if (!string.IsNullOrEmpty(requestedImages))
                { 
                    requestedImages += ",";
                }
                requestedImages += GetImageNameWithSize("Icons");
            }

            _Cancellation.CallSoap(() =>
            {
                SessionManager.Instance.ServerCaller.GetCustomImages(requestedImages);
            });
            
            // Old versions are removed only after the download call, so the previous logo stays on
            // disk until the new one has been fetched.
            if (downloadNeededForLogos[LogoSize.Small] == DownloadNeeded.Yes)
            {
                DeleteOldLogoFiles(LogoSize.Small, config);
            }
            if (downloadNeededForLogos[LogoSize.Large] == DownloadNeeded.Yes)
            {
                DeleteOldLogoFiles(LogoSize.Large, config);
            }
        }

        /// <summary>
        /// Deletes every logo file of this size except the current version. Paths are lowercased on
        /// both sides, so the comparison ignores case.
        /// </summary>
        private void DeleteOldLogoFiles(LogoSize size, Config config)
        {
            string newFilePath = _FileHelper.GetLogoImagePath(size, config.LogoVersions.Get(size)).ToLower();
            foreach (var path in _FileHelper.GetLogoImagePathes(size))
            {
                if (newFilePath != path.ToLower())
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(path);   
                }
            }
        }

        private void DeleteAllLogoFiles(LogoSize size)
        {
            foreach (var path in _FileHelper.GetLogoImagePathes(size))
            {
                MNPlatform.Inst.SystemFileHelper.DeleteFile(path);
            }
        }

        /// <summary>
        /// Version compares each part as a number, so 4.9 is below 4.10. Example: an add-on at 4.2
        /// gets "4.9", while 4.10 or 5.0 get "4.10".
        /// </summary>
        private string GetSchemaVersionForAddon()
        {
            Version addonVersion = SessionManager.Instance.DatabaseManager.AddonVersion;
            if (addonVersion < new Version("4.10"))
            {
                return "4.9";
            }
            else
            {
                return "4.10";
            }
        }
    }
}
