/*
 * Finds which page and field files (script and printing templates, pictures, icons) are missing or
 * stale and fetches them one by one with progress text. It also runs the licence check with its
 * grace period, builds the encrypted user data sent to the server, and fetches and applies the
 * configuration. CollectBlobsToDownload only decides; the Download methods delete old files and
 * fetch new ones. Every server call goes through _Cancellation.CallSoap and is followed by
 * _Cancellation.Check, so a cancel stops between items. GetConfiguration drives the login path in
 * order: server call, settings adjustment, licence check, then saving when the query ID is
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using AldeLin.WebService.Caller;
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Login;
using AldeLin.Utils;
using AldeLin.List.Filter;
using AldeLin.WebService;
using AldeLin.WebService.Exceptions;
using AldeLin.Synchronization;
using AldeLin.Model;
using AldeLin.Database;
using AldeLin.Utils.UI;

namespace AldeLin
{
    public partial class ConfigurationDownloader : ICancelable
    {
        #region Printing templates

        /// <summary>
        /// Only field-level files are collected, and only for fields whose MobileType is an HTML or
        /// ZPL template. The page list the collector produces stays null and is dropped.
        /// </summary>
        private void CollectPrintingTemplatesToDownload(bool forceRefresh, List<Page> pages, out List<KeyValuePair<Page, Field>> fieldsToDownload)
        {
            List<Page> pagesToDownload;

            CollectBlobsToDownload(
                Strings.LOGIN_DOWNLOAD_PRINTING_TEMPLATES,
                forceRefresh,
                collectPages: false,
                collectFields: true,
                getPageImageVersionFunc: null,
                getPageImagesAll: null,
                getFieldImagesAll: () => _FileHelper.GetPrintingTemplates(),
                getPageImages: null,
                getFieldImages: (Page page, Field field, List<string> fieldImagesAll) => _FileHelper.GetPrintingTemplates(page, field, fieldImagesAll),
                getPageImagePathes: null,
                getFieldImagePathes: new Func<Page, Field, string>[] { (Page page, Field field) => _FileHelper.GetPrintingTemplatePath(page, field) },
                validMobileTypes: new List<MobileType> { MobileType.HTMLTemplate, MobileType.ZplTemplate },
                invalidMobileTypes: null,
                pages: pages,
                pagesToDownload: out pagesToDownload,
                fieldsToDownload: out fieldsToDownload);
        }

        #endregion

        #region Script templates

        /// <summary>
        /// Queues the pages whose script template is missing, or with forceRefresh every page with
        /// a non-zero TemplateVersion, and downloads them. Because hideError is false, any failed
        /// download is rethrown.
        /// </summary>
        private Boolean DownloadScriptTemplates(Boolean forceRefresh, List<Page> pages)
        {
            Trace.LogInfo("ConfigurationDownloader::DownloadScriptTemplates: called");

            List<Page> pagesToDownload;

            CollectJSScriptTemplatesToDownload(forceRefresh, pages, out pagesToDownload);

            // Index starts at 0 and count is the list size, so the progress runs from 0 / n to n /
            // n.
            DownloadPageBlobs(
                Strings.LOGIN_DOWNLOAD_SCRIPT_TEMPLATES,
                0,
                pagesToDownload.Count,
                pagesToDownload,
                page => _FileHelper.GetScriptTemplates(page),
                page => _FileHelper.GetScriptTemplatePath(page),
                (name, path) => SessionManager.Instance.ServerCaller.GetJSTemplate(name, path),
                hideError: false);

            Trace.LogInfo("ConfigurationDownloader::DownloadScriptTemplates: finished");

            // True when at least one page was queued. Reaching this line means every queued
            // download returned without throwing.
            return (pagesToDownload.Count > 0);
        }

        /// <summary>
        /// Pages only: TemplateVersion 0 deletes the page's local templates. Any other version
        /// queues the page when forceRefresh is set or no file exists yet at GetScriptTemplatePath.
        /// </summary>
        private void CollectJSScriptTemplatesToDownload(bool forceRefresh, List<Page> pages, out List<Page> pagesToDownload)
        {
            List<KeyValuePair<Page, Field>> fieldImagesToDownload;

            CollectBlobsToDownload(
                Strings.LOGIN_DOWNLOAD_SCRIPT_TEMPLATES,
                forceRefresh,
                collectPages: true,
                collectFields: false,
                getPageImageVersionFunc: page => page.TemplateVersion,
                getPageImagesAll: () => _FileHelper.GetScriptTemplates(),
                getFieldImagesAll: null,
                getPageImages: (page, pageImagesAll) => _FileHelper.GetScriptTemplates(page, pageImagesAll),
                getFieldImages: null,
                getPageImagePathes: new Func<Page, string>[] { (page) => _FileHelper.GetScriptTemplatePath(page) },
                getFieldImagePathes: null,
                validMobileTypes: null,
                invalidMobileTypes: null,
                pages: pages,
                pagesToDownload: out pagesToDownload,
                fieldsToDownload: out fieldImagesToDownload);
        }

        private Boolean DownloadGlobalScriptTemplate()
        {
            _ProgressView.ProgressMessage = Strings.LOGIN_DOWNLOAD_SCRIPT_TEMPLATES;

            string path = _FileHelper.GetGlobalScriptTemplatePath();

            // The old file is removed first, so a failed call leaves no global template on disk.
            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(path))
            {
                MNPlatform.Inst.SystemFileHelper.DeleteFile(path);
            }

            try
            {
                // An empty page name is passed for the global template.
                _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetJSTemplate(String.Empty, path));
                return true;
            }
            catch (Exception ex)
            {
                // The failure is logged and reported as false rather than thrown, so the rest of
                // the download goes on.
                Trace.LogError(ex);
                Trace.LogError("GetJSTemplate does not exist on server prior 4.4");
                return false;
            }
        }

        #endregion

        #region Collect images

        /// <summary>
        /// Decides, without downloading anything, which pages and fields need their file fetched,
        /// and deletes local files whose version is 0. Delegates for a kind that is not collected
        /// may be null, since they are only called when collectPages or collectFields is set.
        /// Example: with forceRefresh false, a page of version 2 with none of its candidate paths
        /// in the listing is queued, while a version 0 page has its files deleted instead.
        /// </summary>
        private void CollectBlobsToDownload(
            string progressMessage,
            Boolean forceRefresh,
            Boolean collectPages,
            Boolean collectFields,
            Func<Page, Int32> getPageImageVersionFunc,
            Func<List<string>> getPageImagesAll,
            Func<List<string>> getFieldImagesAll,
            Func<Page, List<string>, List<string>> getPageImages,
            Func<Page, Field, List<string>, List<string>> getFieldImages,
            IEnumerable<Func<Page, string>> getPageImagePathes,
            IEnumerable<Func<Page, Field, string>> getFieldImagePathes,
            List<MobileType> validMobileTypes,
            List<MobileType> invalidMobileTypes,
            List<Page> pages,
            out List<Page> pagesToDownload,
            out List<KeyValuePair<Page, Field>> fieldsToDownload)
        {
            _ProgressView.ProgressMessage = progressMessage;
            // The output list for a kind not collected is null, not empty, so callers must only
            // read the list they asked for.
            pagesToDownload = collectPages ? new List<Page>() : null;
            fieldsToDownload = collectFields ? new List<KeyValuePair<Page, Field>>() : null;

            List<string> pageImagesAll = null;
            if (collectPages)
            {
                // One listing of existing files is taken up front, and every presence test is a
                // string Contains on it. A path delegate must therefore build paths in exactly the
                // form the listing returns.
                pageImagesAll = getPageImagesAll();
            }

            List<string> fieldImagesAll = null;
            if (collectFields)
            {
                fieldImagesAll = getFieldImagesAll();
            }

            foreach (Page page in pages)
            {
                if (collectPages)
                {
                    Int32 imageVersion = getPageImageVersionFunc(page);
                    // Version 0 means there is nothing to keep: the page's existing files are
                    // deleted and the page is never queued, even with forceRefresh.
                    if (imageVersion == 0)
                    {
                        List<string> images = getPageImages(page, pageImagesAll);
                        foreach (string item in images)
                        {
                            MNPlatform.Inst.SystemFileHelper.DeleteFile(item);
                        }
                    }
                    else
                    {
                        if (forceRefresh)
                        {
                            // Redownload all pages
                            pagesToDownload.Add(page);
                        }
                        else
                        {
                            Boolean exists = false;
                            // Several candidate paths may be given, and finding any one of them is
                            // enough to treat the page as present.
                            foreach (Func<Page, string> getPageImagePathFunc in getPageImagePathes)
                            {
                                string imagePath = getPageImagePathFunc(page);
                                if (pageImagesAll.Contains(imagePath))
                                {
                                    exists = true;
                                    break;
                                }
                            }

                            if (!exists)
                            {
                                pagesToDownload.Add(page);
                            }
                        }
                    }
                }

                if (collectFields)
                {
                    foreach (Field field in page.Fields)
                    {
                        // A non-empty valid list acts as an allow list and a non-empty invalid
                        // list as a deny list. A null or empty list filters nothing.
                        if (validMobileTypes != null && validMobileTypes.Count > 0 && !validMobileTypes.Contains(field.MobileType))
                        {
                            continue;
                        }

                        if (invalidMobileTypes != null && invalidMobileTypes.Count > 0 && invalidMobileTypes.Contains(field.MobileType))
                        {
                            continue;
                        }

                        // Fields are always versioned by MenuPictureVersion, whatever kind of file
                        // is being collected. As for pages, 0 deletes the field's files and never
                        // queues it.
                        if (field.MenuPictureVersion == 0)
                        {
                            List<string> images = getFieldImages(page, field, fieldImagesAll);
                            foreach (string item in images)
                            {
                                MNPlatform.Inst.SystemFileHelper.DeleteFile(item);
                            }
                        }
                        else
                        {
                            if (forceRefresh)
                            {
                                // Redownload all fields
                                fieldsToDownload.Add(new KeyValuePair<Page, AldeLin.Model.Configuration.Field>(page, field));
                            }
                            else
                            {
                                Boolean exists = false;
                                foreach (Func<Page, Field, string> getFieldImagePathFunc in getFieldImagePathes)
                                {
                                    string imagePath = getFieldImagePathFunc(page, field);
                                    // Same presence rule as for pages: one matching candidate path
                                    // keeps the field off the list.
                                    if (fieldImagesAll.Contains(imagePath))
                                    {
                                        exists = true;
                                        break;
                                    }
                                }

                                if (!exists)
                                {
                                    fieldsToDownload.Add(new KeyValuePair<Page, AldeLin.Model.Configuration.Field>(page, field));
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Download images

        /// <summary>
        /// index lets several calls share one counter: with index 3 and count 10 the first message
        /// ends in "3 / 10", and each page adds one. A page's old files are deleted before its
        /// download, so a failed download leaves no file, which the presence test in
        /// CollectBlobsToDownload then sees as missing.
        /// </summary>
        private void DownloadPageBlobs(string progressMessage, int index, int count, List<Page> pagesToDownload, Func<Page, List<string>> getPageImages, Func<Page, string> getPageImagePath, Action<string, string> downloadPageImage, Boolean hideError)
        {
            if (count > 0)
            {
                _ProgressView.ProgressMessage = progressMessage + String.Format("\n{0} / {1}", index, count);
            }

            foreach (Page page in pagesToDownload)
            {
                List<string> images = getPageImages(page);
                foreach (string item in images)
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(item);
                }

                try
                {
                    string imagePath = getPageImagePath(page);
                    // The delegate receives the page name and target path, and nothing comes back
                    // to this method.
                    _Cancellation.CallSoap(() => downloadPageImage(page.Name, imagePath));
                    // Checking after each item stops the loop between downloads once cancellation
                    // is requested.
                    _Cancellation.Check();
                }
                catch (Exception ex)
                {
                    // With hideError the failure is only logged and the loop goes on. Otherwise
                    // the first failure ends the whole download.
                    if (hideError)
                    {
                        Trace.LogError(ex);
                    }
                    else
                    {
                        throw;
                    }
                }

                // The counter advances for logged failures too, so failed pages still count as
                // done in the progress text.
                index++;
                _ProgressView.ProgressMessage = progressMessage + String.Format("\n{0} / {1}", index, count);
            }
        }

        /// <summary>
        /// Same flow as DownloadPageBlobs, but for fields. Errors are always logged and skipped,
        /// and the first message depends on the list size rather than on count.
        /// </summary>
        private void DownloadFieldBlobs(string progressMessage, int index, int count, List<KeyValuePair<Page, Field>> fieldsToDownload, Func<Page, Field, List<string>> getFieldImages, Func<Page, Field, string> getFieldImagePath)
        {
            if (fieldsToDownload.Count > 0)
            {
                _ProgressView.ProgressMessage = progressMessage + String.Format("\n{0} / {1}", index, count);
            }

            foreach (KeyValuePair<Page, Field> item in fieldsToDownload)
            {
                Page page = item.Key;
                Field field = item.Value;
                List<string> images = getFieldImages(page, field);
                foreach (string oldImage in images)
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(oldImage);
                }

                try
                {
                    string imagePath = getFieldImagePath(item.Key, item.Value);
                    // The picture is requested by page and field name and goes to the path built
                    // for this field.
                    _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetFieldPicture(page.Name, field.Name, imagePath));
                    _Cancellation.Check();
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }

                index++;
                _ProgressView.ProgressMessage = progressMessage + String.Format("\n{0} / {1}", index, count);
            }
        }

        /// <summary>
        /// The whole icons directory is deleted on every call, so icons not in the list disappear,
        /// and it is recreated only when count is above 0. Each icon is saved under its name plus
        /// ".png", so icon "save" becomes save.png in that directory. The server is asked for
        /// GetImageNameWithSize(icon).
        /// </summary>
        private void DownloadResourceBlobs(string progressMessage, int index, int count, IList<string> icons, Action<string, string> downloadPageImage)
        {
            String directory = _FileHelper.GetIconsDirectory();
            MNPlatform.Inst.SystemFileHelper.DeleteDirectory(directory);
            if (count > 0)
            {
                _ProgressView.ProgressMessage = progressMessage + String.Format("\n{0} / {1}", index, count);
                MNPlatform.Inst.SystemFileHelper.CreateDirectory(directory);
            }

            foreach (string icon in icons)
            {
                String imagePath = MNPlatform.Inst.SystemFileHelper.CombinePath(directory, icon) + ".png";

                try
                {
                    _Cancellation.CallSoap(() => downloadPageImage(GetImageNameWithSize(icon), imagePath));
                    _Cancellation.Check();
                }
                catch (Exception ex)
                {
                    // A failed icon is logged and skipped.
                    Trace.LogError(ex);
                }

                index++;
                _ProgressView.ProgressMessage = progressMessage + String.Format("\n{0} / {1}", index, count);
            }
        }

        #endregion

        #region License

        /// <summary>
        /// Checks the licence at most once a month per login: a successful check within the last
        /// month returns at once. Otherwise the server's licence info is fetched and validated. A
        /// failed fetch throws InvalidLicenseException immediately, while a failed validation goes
        /// through the grace period in ShowErrorOrWarningIfNeeded.
        /// </summary>
        public void LicenseHandling(Boolean skipWSCall, Boolean throwGracePeriodWarning)
        {
            if (!IsCheckLicense())
                return;

            // Servers whose address contains the fixed host string in this condition are never
            // checked.
            if (SessionManager.Instance.LoginConfiguration.Server.Contains("demo-server.example"))
                return;

            DateTime oneMonthAgo = DateTime.Now.AddMonths(-1);
            DateTime lastSyncDate = SessionManager.Instance.SettingsByLogin.LoadSettingDateTime("LicLastSyncDate");
            // Example: a last success 10 days ago is later than oneMonthAgo, so no call is made.
            // MinValue means never checked and always goes on.
            if (lastSyncDate != DateTime.MinValue && lastSyncDate >= oneMonthAgo)
                return;

            // skipWSCall treats the check as failed without a server call, so only the grace
            // period decides whether login goes on.
            if (skipWSCall)
            {
                ShowErrorOrWarningIfNeeded(throwGracePeriodWarning, new Exception("Skip web service call"));
                return;
            }

            AldeLinLicenseInfo aldeLinLicenseInfo = null;
            try
            {
                Trace.LogInfo("Calling GetLicenseInfo");
                aldeLinLicenseInfo = _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetLicenseInfo());
                Trace.LogInfo("GetLicenseInfo finished successfully");
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                // Failing to read the licence info gets no grace period.
                throw new InvalidLicenseException(ex);
            }

            try
            {
                LoginConfiguration loginConfig = SessionManager.Instance.LoginConfiguration;
                // The server's values are copied into a new object and sent with the device and
                // login identity. An O365 login sends "O365 " plus its user ID instead of the user
                // name.
                LicenseInfo licenseInfo = new LicenseInfo()
                {
                    DeviceID = DeviceHelper.GetDeviceId(),
                    UserID = loginConfig.IsO365Auth ? String.Format("O365 {0}", loginConfig.O365UserID) : loginConfig.Username,
                    Server = loginConfig.Server,
                    Instance = loginConfig.Instance,
                    Tenant = loginConfig.Tenant,
                    Company = loginConfig.Company,
                    AldeLinLicenseInfo = new AldeLinLicenseInfo()
                    {
                        SerialNo = aldeLinLicenseInfo.SerialNo,
                        ActiveDeviceNo = aldeLinLicenseInfo.ActiveDeviceNo,
                        LicenseKey = aldeLinLicenseInfo.LicenseKey,
                        PartnerLicenseKey = aldeLinLicenseInfo.PartnerLicenseKey,
                        PartnerSerialNo = aldeLinLicenseInfo.PartnerSerialNo,
                        AddonVersion = aldeLinLicenseInfo.AddonVersion,
                        NAVVersion = aldeLinLicenseInfo.NAVVersion
                    }
                };
                Trace.LogInfo("Calling ValidateLicenseInfo");
                // The call type is set only for the validation call and removed in finally, so
                // later calls do not carry it even when validation throws.
                ServerCallTypeContainer.Inst.Set(ServerCallType.LicenceCheck);
                try
                {
                    _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.ValidateLicenseInfo(licenseInfo, false));
                }
                finally
                {
                    ServerCallTypeContainer.Inst.Remove();
                }
                Trace.LogInfo("ValidateLicenseInfo finished successfully");
                SessionManager.Instance.SettingsByLogin.SaveSetting("LicLastSyncDate", DateTime.Now);
                // Resetting the error date to MinValue means the next failure starts a fresh grace
                // period.
                SessionManager.Instance.SettingsByLogin.SaveSetting("LicLastErrorDate", DateTime.MinValue);
                ConnectionStateMonitor.Instance.Reset(forceCallConnectionStateChanged: false);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                // Any failure after the info was fetched, validation included, falls back to the
                // grace period logic.
                ShowErrorOrWarningIfNeeded(throwGracePeriodWarning, ex);
            }
        }

        /// <summary>
        /// Tracks the date of the first failed check in LicLastErrorDate. The first failure stores
        /// today and passes no inner exception, leaving the full GRACE_PERIOD_DAYS. A later failure
        /// throws a non-grace InvalidLicenseException once that date is more than GRACE_PERIOD_DAYS
        /// old. Otherwise the remaining days are the constant minus whole calendar days since, so a
        /// first failure three days ago leaves GRACE_PERIOD_DAYS - 3.
        /// </summary>
        private static void ShowErrorOrWarningIfNeeded(Boolean throwGracePeriodWarning, Exception ex)
        {
            DateTime lastSyncErrorDate = SessionManager.Instance.SettingsByLogin.LoadSettingDateTime("LicLastErrorDate");
            int gracePeriod = GRACE_PERIOD_DAYS;
            Exception gracePeriodException = ex;
            if (lastSyncErrorDate == DateTime.MinValue)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("LicLastErrorDate", DateTime.Now);
                gracePeriodException = null;
            }
            else
            {
                if (lastSyncErrorDate < DateTime.Now.AddDays(-GRACE_PERIOD_DAYS))
                {
                    throw new InvalidLicenseException(ex);
                }

                TimeSpan timeSpan = DateTime.Now.Date - lastSyncErrorDate.Date;
                gracePeriod = GRACE_PERIOD_DAYS - timeSpan.Days;
            }

            ThrowGracePeriodWarningIfNeeeded(throwGracePeriodWarning, gracePeriodException, gracePeriod);
        }

        /// <summary>
        /// Raises the grace warning as an InvalidLicenseException with IsGracePeriod set, at most
        /// once per UTC day. The date is saved before throwing, so a second failure on the same day
        /// returns silently. Nothing is thrown when throwGracePeriodWarning is false.
        /// </summary>
        private static void ThrowGracePeriodWarningIfNeeeded(Boolean throwGracePeriodWarning, Exception ex, int gracePeriod)
        {
            if (!throwGracePeriodWarning)
                return;

            DateTime lastSyncGracePeriodErrorDate = SessionManager.Instance.SettingsByLogin.LoadSettingDateTime("LicLastGracePeriodErrorDate");
            // Compared as a UTC date, so the once-a-day limit follows UTC midnight, not local
            // midnight.
            DateTime today = DateTime.Now.ToUniversalTime().Date;
            if (lastSyncGracePeriodErrorDate == today)
                return;

            SessionManager.Instance.SettingsByLogin.SaveSetting("LicLastGracePeriodErrorDate", today);
            var msg = $"{Strings.LICENSE_FAILED}\n{String.Format(Strings.LICENSE_FAILED_GRACE_PERIOD, gracePeriod)}";
            if (ex != null)
            {
                throw new InvalidLicenseException(msg, ex) { IsGracePeriod = true };
            }

            throw new InvalidLicenseException(msg) { IsGracePeriod = true };
        }

        private static Boolean IsCheckLicense()
        {
            return true;
        }

        #endregion

        #region UserName (UserData) encryption

        /// <summary>
        /// Builds the user data from a given login configuration and O365 result, so it needs no
        /// ConfigurationDownloader instance.
        /// </summary>
        public static string CreateEncryptedUserName(LoginConfiguration loginConfig, O365AuthResult o365Result)
        {
            string userData = CreateUserData(loginConfig, o365Result);
            return CreateEncryptedUserName(userData);
        }

        /// <summary>
        /// Instance variant handed to the server call as a delegate. When invoked it reads this
        /// downloader's login configuration and the session's O365 result.
        /// </summary>
        private string CreateEncryptedUserName()
        {
            String userData = CreateUserData();
            return CreateEncryptedUserName(userData);
        }

        /// <summary>
        /// 32 bytes, the AES-256 key length, shared by every user data encryption.
        /// </summary>
        private static byte[] __Key = new byte[32];

        private static string CreateEncryptedUserName(String userData)
        {
            // Pads with spaces until the text has at least 17 characters. Example: user a,
            // password b, domain c and no token give 7 characters and get 10 spaces. The resulting
            // 17 UTF-8 bytes encrypt with PKCS7 padding to 32 bytes, or 44 Base64 characters.
            while (userData.Length <= 16)
            {
                userData += " ";
            }

            byte[] userDataBytes = Encoding.UTF8.GetBytes(userData);

            MemoryStream input = new MemoryStream(userDataBytes);
            using (MemoryStream output = new MemoryStream())
            {
                MNPlatform.Inst.EncryptionHelper.EncryptAWSWithECB(input, output, __Key);
      
                // The output is read only after EncryptAWSWithECB has returned, by which time its
                // CryptoStream has written the final block.
                String encryptedBase64String = Convert.ToBase64String(output.ToArray());

                return encryptedBase64String;
            }
        }

        private static String CreateUserData(LoginConfiguration loginConfig, O365AuthResult o365Result)
        {
            if (loginConfig.IsO365Auth)
            {
                return CreateUserData(string.Empty, string.Empty, string.Empty, o365Result.Token);
            }
            return CreateUserData(loginConfig.Username, loginConfig.Password, loginConfig.Domain, string.Empty);
        }

        private String CreateUserData()
        {
            return CreateUserData(_LoginConfiguration, SessionManager.Instance.O365AuthResult);
        }

        /// <summary>
        /// Four newline-terminated lines. An O365 login gives three empty lines and then the token;
        /// any other login gives an empty last line.
        /// </summary>
        private static string CreateUserData(string userName, string password, string domain, string o365Token)
        {
            return String.Format("{0}\n{1}\n{2}\n{3}\n", userName, password, domain, o365Token);
        }

        #endregion

        #region Config download

        private Config GetConfiguration(String oldQueryID, LoginInfo loginInfo, InitConfigResult configResult)
        {
            Trace.LogInfo("ConfigurationDownloader::GetConfiguration: called");

            _ProgressView.ProgressMessage = Strings.LOGIN_AUTHENTICATION;
            string flowFiltersStringToUpload = string.Empty;
            long? flowFiltersStringToUploadVersion = null;
            String offlinePagesLastSyncDT = string.Empty;

            // Flow filters are built on every call, and their version is kept for
            // SaveConfiguration.
            flowFiltersStringToUpload = BuildFlowFiltersToUploadString(SessionManager.Instance.BackupDatabaseManager, out flowFiltersStringToUploadVersion);
            // Offline page sync times are sent only to InitConfig4 servers and only when
            // oldQueryID is not "0".
            if (SessionManager.Instance.AddonVersionHelper.IsInitConfig4 && oldQueryID != "0")
            {
                offlinePagesLastSyncDT = BuildOfflinePageLastSyncDTString(SessionManager.Instance.BackupDatabaseManager);
            }

            Config loginForConfig;
            // A null configResult means a fresh server call with all the client-side adjustments
            // below. A non-null one reuses the configuration carried by an earlier
            // LoginModeChangedException and goes straight to the licence check.
            if (configResult == null)
            {
                var functionVersion = CalculateInitConfigFunctionVersion();
                var schemaVersion = GetVersionForAddon(loginInfo.IsLogin);
                loginForConfig = GetConfigurationWithAddonExtensionRetry(oldQueryID, loginInfo, flowFiltersStringToUpload, offlinePagesLastSyncDT, functionVersion, schemaVersion);

                GeneralSetting _GeneralSetting = loginForConfig.GeneralSettings;
                // When the client did not set the connection mode and background sync is off, an
                // auto online/offline server mode turns background sync on.
                if (!_GeneralSetting.IsConnectionModeSetByClient)
                {
                    if (_GeneralSetting.BackgroundSyncClientType == BackgroundSyncClientType.Off)
                    {
                        if (ConnectionModeHelper.IsConnectionModeAutoOnlineOffline(_GeneralSetting.ConnectionModeNAV.Value))
                        {
                            _GeneralSetting.BackgroundSyncClientType = BackgroundSyncClientType.OnByAutoOnlineOffline;
                        }
                    }
                }

                // Server policy overrides the local login: the saved password flag and the PIN are
                // cleared when not allowed.
                if (!_GeneralSetting.SavePasswordEnabled)
                {
                    _LoginConfiguration.SavePassword = false;
                }

                if (!_GeneralSetting.IsPINLoginAllowed)
                {
                    _LoginConfiguration.PIN = string.Empty;
                }

                string companyIdOData = loginForConfig.ConfigInfo.CompanyIdOData ?? "";
                // The company ID is stored, and the login configuration updated, only when it
                // changed. A null server value counts as empty.
                if (_LoginConfiguration.CompanyId != companyIdOData)
                {
                    _LoginConfiguration.CompanyId = companyIdOData;
                    LoginConfigurationManager.Instance.Update(_LoginConfiguration);
                }

                // With no server connection mode, the portal defaults to offline and every other
                // platform to online/offline.
                if (_GeneralSetting.ConnectionModeNAV == null)
                {
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal)
                    {
                        _GeneralSetting.ConnectionMode = ConnectionMode.Offline;
                    }
                    else
                    {
                        _GeneralSetting.ConnectionMode = ConnectionMode.OnlineOffline;
                    }
                }
                else
                {
                    _GeneralSetting.ConnectionMode = _GeneralSetting.ConnectionModeNAV.Value;
                }

                // Device settings from the server are applied only on foreground calls, and only
                // when the hash is non-empty.
                if ((!loginInfo.IsBgSync) && (!String.IsNullOrEmpty(_GeneralSetting.AppSettingHash)))
                {
                    HandleServerAppSettings(_GeneralSetting);
                }

                if (loginForConfig.ConfigInfo.SavedFiltersVersion.HasValue)
                {
                    HandleServerFilterDownloading(loginForConfig.ConfigInfo.SavedFiltersVersion.Value);
                }

                // Runs only at login, and only when the server's skin ID differs from the one in
                // use.
                if (loginForConfig.ConfigInfo.SkinId != IconFactory.Instance.StyleVersion && loginInfo.IsLogin)
                {
                    IconFactory.Instance.ClearAndSave(loginForConfig.ConfigInfo.SkinId, _FileHelper); //Save the new styleVersion
                }

                // A mode that differs from the one the login started with aborts this call. A
                // forced mode fails outright; otherwise the exception carries the downloaded
                // configuration and filter string, so a later call can pass them back as
                // configResult.
                if (loginInfo.ConnectionMode != _GeneralSetting.ConnectionMode)
                {
                    if (loginInfo.ForceCurrentConnectionMode)
                    {
                        throw new Exception(String.Format("Other connection mode received from server: {0} (current: {1})", _GeneralSetting.ConnectionMode.ToString(), loginInfo.ConnectionMode.ToString()));
                    }
                    else
                    {
                        throw new LoginModeChangedException(new InitConfigResult(loginForConfig, flowFiltersStringToUpload));
                    }
                }

                if (loginInfo.IsLogin)
                {
                    // The current O365 token, or an empty string, is stored for this login.
                    SessionManager.Instance.SettingsByLogin.SaveSetting("O365Token", SessionManager.Instance.O365AuthResult?.Token ?? String.Empty);

                    if (_GeneralSetting.IsConnectionModeSetByClient)
                    {
                        // A client-chosen mode only picks online or offline from IsOffline, and
                        // StrictAutoOnlineOffline is left alone.
                        if (loginInfo.CurrentConnMode != CurrentConnectionMode.StrictAutoOnlineOffline)
                        {
                            loginInfo.CurrentConnMode = (loginInfo.IsOffline) ? CurrentConnectionMode.Offline : CurrentConnectionMode.Online;
                        }
                    }
                    else
                    {
                        switch (_GeneralSetting.ConnectionMode)
                        {
                            case ConnectionMode.OnlineOffline:
                                loginInfo.CurrentConnMode = (loginInfo.IsOffline) ? CurrentConnectionMode.Offline : CurrentConnectionMode.Online;
                                break;
                            default:
                                // Server modes 0 to 3 are cast directly to CurrentConnectionMode.
                                // Any other value leaves CurrentConnMode unchanged.
                                if ((int)_GeneralSetting.ConnectionMode >= 0 && (int)_GeneralSetting.ConnectionMode <= 3)
                                {
                                    loginInfo.CurrentConnMode = (CurrentConnectionMode)(int)_GeneralSetting.ConnectionMode;
                                }
                                break;
                        }
                    }
                }
            }
            else
            {
                loginForConfig = configResult.Config;
            }

            try
            {
                try
                {
                    // Grace warnings are thrown only for foreground calls, because
                    // throwGracePeriodWarning is !IsBgSync.
                    LicenseHandling(false, !loginInfo.IsBgSync);
                }
                catch (InvalidLicenseException ex)
                {
                    if (!ex.IsGracePeriod)
                    {
                        throw;
                    }

                    // A grace-period warning is shown and login goes on. Any other licence failure
                    // is rethrown, and during login it is wrapped below.
                    _ProgressView.ShowWarning(ex.Message);
                }

                if (!loginInfo.IsBgSync)
                {
                    SessionManager.Instance.UserInfos = loginForConfig.UserInfo;
                    SessionManager.Instance.GeneralSetting = loginForConfig.GeneralSettings;
                    SessionManager.Instance.Features = loginForConfig.Features;

                    _ProgressView.CheckConfigurationIsProper(SessionManager.Instance.GeneralSetting.OfflineAdminEnabled);
                }

                SessionManager.Instance.ServerCaller.SetServerLocaleId(loginForConfig.ConfigInfo.LocaleId);

                // Logos, icons and saving happen here only when the server's query ID equals
                // oldQueryID. Otherwise the configuration is returned unsaved.
                if (oldQueryID == loginForConfig.ConfigInfo.QueryID)
                {
                    if (!loginInfo.IsBgSync)
                    {
                        if (!loginForConfig.IsLoginOptimized)
                        {
                            DownloadLogos(loginForConfig);
                            _Cancellation.Check();
                        }

                        DownloadAppIcons(loginForConfig, 0, loginForConfig.ConfigInfo.AddonVersion);
                        _Cancellation.Check();
                    }

                    SaveConfiguration(loginForConfig, uploadAlso: true, flowFiltersStringToUploadVersion, loginInfo.IsBgSync);
                    _Cancellation.Check();
                }

                Trace.LogInfo("ConfigurationDownloader::GetConfiguration: finished");
                return loginForConfig;
            }
            catch (Exception ex)
            {
                // Outside login the original exception passes through unchanged. During login it
                // is wrapped in a LoginException with the session's login configuration.
                if (!loginInfo.IsLogin)
                {
                    throw;
                }

                throw new LoginException(true, ex, SessionManager.Instance.LoginConfiguration);
            }
        }

        /// <summary>
        /// OData logins use function version 5, InitConfig4 servers 4, and all others 3.
        /// </summary>
        private int CalculateInitConfigFunctionVersion()
        {
            if (_LoginConfiguration.IsOData)
            {
                return 5;
            }

            if (SessionManager.Instance.AddonVersionHelper.IsInitConfig4)
            {
                return 4;
            }

            return 3;
        }

        private void HandleServerFilterDownloading(int serverVersion)
        {
            // Example: the default stored version 0 and a server version of 2 trigger a download
            // and then store 2. If the download throws, the version is not saved and the next call
            // tries again.
            int directoryVersion = SessionManager.Instance.SettingsByLogin.LoadSettingInt("ServerFilterVersion", 0);
            if (directoryVersion == serverVersion)
            {
                return;
            }

            SessionManager.Instance.ServerCaller.DownloadServerFilters(SavedFiltersManager.GetServerFilePath(_FileHelper));
            SessionManager.Instance.SettingsByLogin.SaveSetting("ServerFilterVersion", serverVersion);
        }

        private void HandleServerAppSettings(GeneralSetting settings)
        {
            // The compression method travels with the app settings into the saved file. The hash
            // is stored only after the save has returned.
            DeviceSettingsFromServer appSetting = new DeviceSettingsFromServer(settings.AppSettings);
            appSetting.CompressionMethod = settings.CompressionMethod;

            String file = DeviceSettingsHelper.GetServerFilePath(SessionManager.Instance.LoginConfiguration);
            appSetting.SaveDeviceSettings(file);

            SessionManager.Instance.SettingsByLogin.SaveSetting("AppSettingsHashServer", settings.AppSettingHash);
        }

        private string GetVersionForAddon(bool isLogin)
        {
            // The schema ID is parsed as a Version, so a string that is not in dotted numeric form
            // throws here. The last argument is true for non-login calls.
            var schemaVersion = new Version(SessionManager.Instance.ServerCaller.GetSchemaId(ConnectionStateMonitor.Instance.TimeoutSec, _LoginConfiguration.IsO365Auth, !isLogin));
            return GetSchemaVersionForAddon(schemaVersion);
        }

        private Config GetConfigurationWithAddonExtensionRetry(String oldQueryID, LoginInfo loginInfo, String flowFiltersStringToUpload, String offlinePagesLastSyncDT, int functionVersion, String schemaVersion)
        {
            try
            {
                // CreateEncryptedUserName is passed as a delegate, so the encrypted user data is
                // built inside the server call rather than here.
                return _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetConfiguration(
                    oldQueryID,
                    DeviceHelper.GetDeviceId(),
                    schemaVersion,
                    loginInfo.IsOffline,
                    loginInfo.IsAutoOnlineOffline,
                    CreateEncryptedUserName,
                    flowFiltersStringToUpload,
                    offlinePagesLastSyncDT,
                    functionVersion));
            }
            catch (Exception ex)
            {
                // Only a failure whose message contains EXTENSION_AUTHENTICATION_ERROR is retried.
                // All others propagate unchanged.
                if (!ex.Message.Contains("EXTENSION_AUTHENTICATION_ERROR"))
                {
                    throw;
                }

                // The flag is saved before the retry, so it stays set whether or not the retry
                // succeeds.
                SessionManager.Instance.SettingsByLogin.SaveSetting("WeakUserNameEncryption", true);
                return GetConfigurationWithWeakEncryption(oldQueryID, loginInfo, flowFiltersStringToUpload, offlinePagesLastSyncDT, functionVersion, schemaVersion);
            }
        }

        #endregion
    }
}
