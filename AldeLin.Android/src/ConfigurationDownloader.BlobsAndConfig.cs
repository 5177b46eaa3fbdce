/*
 * Downloads the binary resources a configuration refers to: app icons and logos, page and field
 * pictures, printing templates and script templates. It also checks the license against the server
 * and fetches the configuration itself. Each resource kind follows the same two steps. First a
 * Collect method compares the pages and fields in _Pages with the files already on disk and
 * returns what to fetch. Then a Download*Blobs method deletes the old files, calls the server
 * through _Cancellation.CallSoap and advances a shared "index / count" progress message.
 * GetConfiguration ties login, license grace-period state (kept in SettingsByLogin) and the
 * re-save of an unchanged configuration together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using AldeLin.Database;
using AldeLin.Login;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Monitoring;
using MNConfig = AldeLin.Model.Configuration.Config;

namespace AldeLin
{
    public partial class ConfigurationDownloader : ICancelable
    {
        /// <summary>
        /// The three download steps share one progress counter so the user sees a single running
        /// total. Example: 3 icons, 2 pages and 4 fields give a total of 9. Icons count 0..3, pages
        /// continue from "3 / 9" and fields from "5 / 9".
        /// </summary>
        private void DownloadPictures(bool forceRefresh)
        {
            Trace.LogInfo("ConfigurationDownloader::DownloadPictures: called");

            List<Page> pagesToDownload;
            List<KeyValuePair<Page, Field>> fieldsToDownload;
            CollectPageAndFieldPicturesToDownload(forceRefresh, out pagesToDownload, out fieldsToDownload);
            // The page and field counts are passed in so the icon progress shows the total of all
            // three steps, not just the icons.
            var iconCount = DownloadAppIcons(_Config, pagesToDownload.Count + fieldsToDownload.Count());

            // hideError is true here, so one failed page picture is logged and the remaining pages
            // still download.
            DownloadPageBlobs(Strings.LOGIN_SAVEPICTURES, iconCount, iconCount + pagesToDownload.Count + fieldsToDownload.Count,
                pagesToDownload,
                _FileHelper.GetPageImages,
                _FileHelper.GetPageImagePath,
                SessionManager.Instance.ServerCaller.GetPagePicture,
                true);
            DownloadFieldBlobs(Strings.LOGIN_SAVEPICTURES, iconCount + pagesToDownload.Count, iconCount + pagesToDownload.Count + fieldsToDownload.Count,
                fieldsToDownload,
                _FileHelper.GetFieldImages,
                _FileHelper.GetFieldImagePath);

            Trace.LogInfo("ConfigurationDownloader::DownloadPictures: finished");
        }

        /// <summary>
        /// Returns how many icon slots were processed so the caller can offset later progress. This
        /// is ImageNames.Count after an icon download, or 0 when icons were current or unavailable.
        /// </summary>
        private int DownloadAppIcons(MNConfig config, int otherDownloadableCount)
        {
            var currentAppIconVersion = SessionManager.Instance.SettingsByLogin.LoadSettingInt("AppIconVersion");
            var iconDir = _FileHelper.GetIconsDirectory();

            var scalefactor = SessionManager.Instance.SettingsByLogin.LoadSettingInt("ScaleFactor");
            // A changed image size makes the stored icons unusable even when the version matches,
            // so it forces a new download.
            var isScalefactorChanged = scalefactor != (int)MNPlatform.Inst.GetImageSize();

            var downloadIcons = true;
            if (!config.AppIcon.Available)
            {
                // Icons the server no longer offers are removed from disk, so stale icons are
                // never shown.
                MNPlatform.Inst.SystemFileHelper.DeleteDirectory(iconDir);
                downloadIcons = false;
            }
            // Icons are skipped only when all three hold: same version, same scale, and the
            // directory still exists. A deleted directory therefore triggers a new download.
            if (currentAppIconVersion == config.AppIcon.Version
                && !isScalefactorChanged
                && MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(iconDir))
            {
                downloadIcons = false;
            }
            if (!config.IsLoginOptimized)
            {
                if (!downloadIcons)
                {
                    return 0;
                }
                DownloadResourceBlobs(Strings.LOGIN_SAVEPICTURES, 0, ImageNames.Count + otherDownloadableCount,
                                       ImageNames,
                                       SessionManager.Instance.ServerCaller.GetLogoPicture);
            }
            else
            {
                // In optimized mode this call runs even when downloadIcons is false, with that
                // flag passed on, so logos can still be handled when icons are current.
                DownloadOptimizedAppIconsAndLogos(config, downloadIcons);
                if (!downloadIcons)
                {
                    return 0;
                }
            }
            // The version and scale are stored only after a download attempt. The next login then
            // skips icons unless the server version or device scale changes. Single icon failures
            // inside DownloadResourceBlobs are only logged and do not block this save.
            SessionManager.Instance.SettingsByLogin.SaveSetting("AppIconVersion", config.AppIcon.Version);
            SessionManager.Instance.SettingsByLogin.SaveSetting("ScaleFactor", (int)MNPlatform.Inst.GetImageSize());
            return ImageNames.Count;
        }
        
        /// <summary>
        /// Printing templates have their own progress range starting at 0. Their failures are only
        /// logged, because DownloadFieldBlobs never rethrows.
        /// </summary>
        private void DownloadPrintingTemplates(bool forceRefresh)
        {
            Trace.LogInfo("ConfigurationDownloader::DownloadPrintingTemplates: called");
            List<KeyValuePair<Page, Field>> fieldsToDownload;
            CollectPrintingTemplatesToDownload(forceRefresh, out fieldsToDownload);

            DownloadFieldBlobs(Strings.LOGIN_DOWNLOAD_PRINTING_TEMPLATES, 0, fieldsToDownload.Count,
                fieldsToDownload,
                _FileHelper.GetPrintingTemplates,
                _FileHelper.GetPrintingTemplatePath);

            Trace.LogInfo("ConfigurationDownloader::DownloadPrintingTemplates: finished");
        }
        
        private void CollectPrintingTemplatesToDownload(bool forceRefresh, out List<KeyValuePair<Page, Field>> fieldsToDownload)
        {
            var progressMessage = Strings.LOGIN_DOWNLOAD_PRINTING_TEMPLATES;
            bool hideWarnings = forceRefresh;
            bool collectPages = false;
            bool collectFields = true;
            // GetPrintingTemplates is overloaded, and the compiler picks the overload that matches
            // each delegate type. That gives both the "all files" list and the per-field list from
            // one name.
            Func<List<string>> getFieldImagesAll = _FileHelper.GetPrintingTemplates;
            Func<Page, Field, List<string>, List<string>> getFieldImages = _FileHelper.GetPrintingTemplates;
            Func<Page, Field, string> getFieldImagePath = _FileHelper.GetPrintingTemplatePath;
            List<Page> ignoredPages;
            // Only HTML and ZPL template fields are collected. A non-empty valid list acts as an
            // allow list in CollectBlobsToDownload.
            List<MobileType> validMobileTypeList = new List<MobileType>();
            validMobileTypeList.Add(MobileType.HTMLTemplate);
            validMobileTypeList.Add(MobileType.ZplTemplate);
            List<MobileType> ignoredMobileTypeList = null;
            CollectBlobsToDownload(progressMessage, hideWarnings, collectPages, collectFields,
            null,
            null,
            getFieldImagesAll,
            null,
            getFieldImages,
            null,
            getFieldImagePath,
            validMobileTypeList,
            ignoredMobileTypeList,
            out ignoredPages,
            out fieldsToDownload);
        }

        /// <summary>
        /// Returns true only if at least one page template was queued. Because hideError is false,
        /// any download failure throws before this return, so true also means every queued template
        /// was fetched.
        /// </summary>
        private bool DownloadScriptTemplates(bool forceRefresh)
        {
            Trace.LogInfo("ConfigurationDownloader::DownloadScriptTemplates: called");
            List<Page> pagesToDownload;
            CollectJSScriptTemplatesToDownload(forceRefresh, out pagesToDownload);

            DownloadPageBlobs(Strings.LOGIN_DOWNLOAD_SCRIPT_TEMPLATES, 0, pagesToDownload.Count,
                pagesToDownload,
                _FileHelper.GetScriptTemplates,
                _FileHelper.GetScriptTemplatePath,
                SessionManager.Instance.ServerCaller.GetJSTemplate,
                false);

            Trace.LogInfo("ConfigurationDownloader::DownloadScriptTemplates: finished");
            return pagesToDownload.Count > 0;
        }

        private void CollectJSScriptTemplatesToDownload(bool forceRefresh, out List<Page> pagesToDownload)
        {
            List<KeyValuePair<Page, Field>> ignoredFieldsToDownload;

            // Only pages are collected. The page's TemplateVersion decides whether a template
            // exists, so a page with version 0 has its template files deleted rather than queued.
            CollectBlobsToDownload(Strings.LOGIN_DOWNLOAD_SCRIPT_TEMPLATES, forceRefresh, true, false,
                                   p => p.TemplateVersion,
                                   _FileHelper.GetScriptTemplates,
                                    null,
                                   _FileHelper.GetScriptTemplates,
                                    null,
                                   _FileHelper.GetScriptTemplatePath,
                                    null,
                                   null, null,
                                   out pagesToDownload, out ignoredFieldsToDownload);
        }

        /// <summary>
        /// The old global template is deleted before the request, so after a failed call no stale
        /// file remains. Any exception is logged and reported as false instead of stopping the
        /// caller.
        /// </summary>
        private bool DownloadGlobalScriptTemplate()
        {
            _ProgressView.ProgressMessage = Strings.LOGIN_DOWNLOAD_SCRIPT_TEMPLATES;
            var globalTemplatePath = _FileHelper.GetGlobalScriptTemplatePath();
            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(globalTemplatePath))
            {
                MNPlatform.Inst.SystemFileHelper.DeleteFile(globalTemplatePath);
            }
            try
            {
                // An empty page name is what asks GetJSTemplate for the global template rather
                // than a page's template.
                _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetJSTemplate(string.Empty, globalTemplatePath));
                return true;
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                Trace.LogError("GetJSTemplate does not exist on server prior 4.4");
                return false;
            }
        }


        /// <summary>
        /// Builds the download lists for one resource kind from caller-supplied delegates. A list
        /// whose collect flag is false is returned as null, so callers must read only the kind they
        /// asked for. Presence on disk, not a stored version number, decides whether an item is
        /// queued. A nonzero version with an existing file is skipped unless forceRefresh is set.
        /// </summary>
        private void CollectBlobsToDownload(string progressMessage, bool forceRefresh, bool collectPages, bool collectFields,
            Func<Page, int> getPageImageVersionFunc,
            Func<List<string>> getPageImagesAll,
            Func<List<string>> getFieldImagesAll,
            Func<Page, List<string>, List<string>> getPageImages,
            Func<Page, Field, List<string>, List<string>> getFieldImages,
            Func<Page, string> getPageImagePath,
            Func<Page, Field, string> getFieldImagePath,
            List<MobileType> validMobileTypes,
            List<MobileType> invalidMobileTypes,
            out List<Page> pagesToDownload,
            out List<KeyValuePair<Page, Field>> fieldsToDownload)
        {
            _ProgressView.ProgressMessage = progressMessage;
            pagesToDownload = collectPages ? new List<Page>() : null;
            fieldsToDownload = collectFields ? new List<KeyValuePair<Page, Field>>() : null;

            List<String> pageImages = null;
            if (collectPages) 
            {
                // The existing-file lists are read once before the loop and then searched with
                // Contains for every page and field.
                pageImages = getPageImagesAll();
            }
            
            List<String> fieldImages = null;
            if (collectFields)
            {
                fieldImages = getFieldImagesAll();
            }

            foreach (Page p in _Pages)
            {
                // if collectPages... if collect menu pictures
                if (collectPages)
                {
                    // if getPageImageVersionFunc.Invoke(p) == 0... if there is no picture for the page
                    if (getPageImageVersionFunc.Invoke(p) == 0)
                    {
                        // delete all pictures of the page
                        foreach (var image in getPageImages.Invoke(p, pageImages))
                        {
                            MNPlatform.Inst.SystemFileHelper.DeleteFile(image);
                        }
                    }
                    else
                    {
                        var img = getPageImagePath.Invoke(p);

                        // Example: a page with version 2 whose image path is not in pageImages is
                        // queued. The same page with the file present is queued only when
                        // forceRefresh is true.
                        if (forceRefresh || !pageImages.Contains(img))
                        {
                            pagesToDownload.Add(p);
                        }
                    }
                }

                // if collectFields... if collect additional pictures
                if (collectFields)
                {
                    foreach (Field f in p.Fields)
                    {
                        // A null or empty valid list disables filtering, so every MobileType
                        // passes. Otherwise a field whose type is not listed is skipped.
                        if (validMobileTypes != null && validMobileTypes.Count > 0 && !validMobileTypes.Contains(f.MobileType))
                        {
                            continue;
                        }

                        // The invalid list works the other way round: when non-empty, fields whose
                        // type is in it are skipped.
                        if (invalidMobileTypes != null && invalidMobileTypes.Count > 0 && invalidMobileTypes.Contains(f.MobileType))
                        {
                            continue;
                        }

                        // if f.MenuPictureVersion == 0... if there is no picture for the field
                        if (f.MenuPictureVersion == 0)
                        {
                            // delete the picture of the deleted menu item
                            foreach (var image in getFieldImages.Invoke(p, f, fieldImages))
                            {
                                MNPlatform.Inst.SystemFileHelper.DeleteFile(image);
                            }
                        }
                        else
                        {
                            if (forceRefresh)
                            {
                                // if the service function is called any image will be downloaded to ensure the exact list "fieldsToDownload"
                                fieldsToDownload.Add(new KeyValuePair<Page, Field>(p, f));
                            }
                            else
                            {
                                // add it only if the image does not exist yet
                                var imageName = getFieldImagePath.Invoke(p, f);
                                if (!fieldImages.Contains(imageName))
                                {
                                    fieldsToDownload.Add(new KeyValuePair<Page, Field>(p, f));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each page's existing files, then downloads the new one to the path from
        /// getPageImagePath. The progress counter starts at index and rises by one per page,
        /// whether or not the call succeeded, when errors are hidden.
        /// </summary>
        private void DownloadPageBlobs(string progressMessage, int index, int count, 
            List<Page> pagesToDownload,
            Func<Page, List<string>> getPageImages,
            Func<Page, string> getPageImagePath,
            Action<string, string> downloadPageImage,
            bool hideError)
        {
            if (count > 0)
            {
                // Example: index 3 and count 9 show "3 / 9", and after the first page the message
                // reads "4 / 9".
                _ProgressView.ProgressMessage = progressMessage + string.Format("\n{0} / {1}", index, count);
            }
            foreach (Page page in pagesToDownload)
            {
                foreach (var image in getPageImages.Invoke(page))
                {
                    // Old files are removed before the call, so a failed download leaves the page
                    // with no file rather than an outdated one.
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(image);
                }

                try
                {
                    // This server call has 2 exception cases
                    //  1) when there is no chart (it's valid case)
                    //  2) when there is chart image, but failed to download (it's also stores the exception in the field.
                    //     So every chart image downloading failure fill be logged to the server)
                    // This is why we have to wrap this server call in a try-catch
                    string imagePath = getPageImagePath.Invoke(page);
                    // Check runs after each server call, so a cancellation stops the loop between
                    // pages.
                    _Cancellation.CallSoap(() => downloadPageImage(page.Name, imagePath));
                    _Cancellation.Check();
                }
                catch (Exception any)
                {
                    if (hideError)
                    {
                        Trace.LogError(any);
                    }
                    else
                    {
                        // With hideError false the first failure propagates and the remaining
                        // pages are not downloaded.
                        throw;
                    }
                }

                index += 1;
                _ProgressView.ProgressMessage = progressMessage + string.Format("\n{0} / {1}", index, count);
            }
        }

        /// <summary>
        /// Used for both field pictures and printing templates. Both go through GetFieldPicture,
        /// and only the target path delegate differs. Every failure is logged and the loop
        /// continues, so this method never throws for a single field.
        /// </summary>
        private void DownloadFieldBlobs(string progressMessage, int index, int count, List<KeyValuePair<Page, Field>> fieldsToDownload, Func<Page, Field, List<string>> getFieldImages, Func<Page, Field, string> getFieldImagePath)
        {
            // Unlike DownloadPageBlobs, the initial message depends on whether this step has
            // items, not on the overall count.
            if (fieldsToDownload.Count > 0)
            {
                _ProgressView.ProgressMessage = progressMessage + string.Format("\n{0} / {1}", index, count);
            }
            foreach (var pf in fieldsToDownload)
            {
                Page page = pf.Key;
                Field field = pf.Value;

                foreach (var image in getFieldImages.Invoke(page, field))
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(image);
                }


                try
                {
                    string imagePath = getFieldImagePath.Invoke(pf.Key, pf.Value);
                    _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetFieldPicture(page.Name, field.Name, imagePath));
                    _Cancellation.Check();
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }

                index += 1;
                _ProgressView.ProgressMessage = progressMessage + string.Format("\n{0} / {1}", index, count);
            }
        }

        /// <summary>
        /// Always deletes the whole icons directory first and recreates it only when count is
        /// positive, so every call starts from an empty directory.
        /// </summary>
        private void DownloadResourceBlobs(string progressMessage, int index, int count, List<string> icons, Action<string, string> downloadPageImage)
        {
            var directory = _FileHelper.GetIconsDirectory();
            MNPlatform.Inst.SystemFileHelper.DeleteDirectory(directory);
            if (count > 0)
            {
                _ProgressView.ProgressMessage = progressMessage + string.Format("\n{0} / {1}", index, count);
                MNPlatform.Inst.SystemFileHelper.CreateDirectory(directory);
            }
            foreach (string icon in icons)
            {
                try
                {
                    // The file is saved under the plain icon name plus ".png", while the server is
                    // asked for the name returned by GetImageNameWithSize.
                    string imagePath = MNPlatform.Inst.SystemFileHelper.CombinePath(directory, icon) + ".png";
                    _Cancellation.CallSoap(() => downloadPageImage(GetImageNameWithSize(icon), imagePath));
                    _Cancellation.Check();
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                }
                index += 1;
                _ProgressView.ProgressMessage = progressMessage + string.Format("\n{0} / {1}", index, count);
            }
        }

        /// <summary>
        /// Checks the license at most about once a month. If LicLastSyncDate is missing or more
        /// than one month old, the license info is fetched and validated. Failures of validation
        /// fall into grace-period handling, which is based on LicLastErrorDate.
        /// </summary>
        public void LicenseHandling(bool skipWSCall, bool throwGracePeriodWarning)
        {
            if (IsCheckLicense() && !SessionManager.Instance.LoginConfiguration.Server.Contains("licensing.vendor.example"))
            {
                var halfYearAgo = DateTime.Now.AddMonths(-1);
                var lastSyncDate = SessionManager.Instance.SettingsByLogin.LoadSettingDateTime("LicLastSyncDate");
                if (lastSyncDate == DateTime.MinValue || lastSyncDate < halfYearAgo)
                {
                    AldeLinConfiguration.AldeLinLicenseInfo aldeLinLicenseInfo = null;
                    // A failure to fetch license info is turned directly into
                    // InvalidLicenseException, with no grace period.
                    if (!skipWSCall)
                    {
                        // Get license info
                        try
                        {
                            Trace.LogInfo("Calling GetLicenseInfo");
                            aldeLinLicenseInfo = _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetLicenseInfo());
                            Trace.LogInfo("GetLicenseInfo finished successfully");
                        }
                        catch (Exception ex)
                        {
                            Trace.LogError(ex);
                            throw new InvalidLicenseException(ex);
                        }
                    }

                    try
                    {
                        // With skipWSCall set, no license info exists, so the method goes straight
                        // into the grace-period path below as if validation had failed.
                        if (skipWSCall)
                        {
                            throw new Exception("Skip web service call");
                        }

                        // Validate license
                        LoginConfiguration loginConfig = SessionManager.Instance.LoginConfiguration;
                        var licenseInfo = new AldeLinConfiguration.LicenseInfo
                        {
                            DeviceID = DeviceHelper.GetDeviceId(),
                            UserID = (loginConfig.IsO365Auth ? loginConfig.O365UserID : loginConfig.Username),
                            Server = loginConfig.Server,
                            Instance = loginConfig.Instance,
                            Tenant = loginConfig.Tenant,
                            Company = loginConfig.Company,
                            AldeLinLicenseInfo = new AldeLinConfiguration.AldeLinLicenseInfo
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
                        // The call type is switched only around validation, and the finally block
                        // restores Normal even when validation throws.
                        SessionManager.Instance.ServerCaller.SetCallType(AldeLin.WebService.Caller.ServerCallType.LicenceCheck);
                        try
                        {
                            _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.ValidateLicenseInfo(licenseInfo));
                        }
                        finally
                        {
                            SessionManager.Instance.ServerCaller.SetCallType(AldeLin.WebService.Caller.ServerCallType.Normal);
                        }
                        Trace.LogInfo("ValidateLicenseInfo finished successfully");
                        // After a success the sync date is recorded and the error date is reset to
                        // MinValue, so the next failure starts a fresh grace period.
                        SessionManager.Instance.SettingsByLogin.SaveSetting("LicLastSyncDate", DateTime.Now);
                        SessionManager.Instance.SettingsByLogin.SaveSetting("LicLastErrorDate", DateTime.MinValue);
                        ConnectionStateMonitor.Instance.Reset();
                    }
                    catch (Exception ex)
                    {
                        Trace.LogError(ex);
                        DateTime gracePeriodErrorDate = SessionManager.Instance.SettingsByLogin.LoadSettingDateTime("LicLastErrorDate");
                        // MinValue means no failure is on record. The first failure stores today
                        // and warns with the full GRACE_PERIOD_DAYS left, without an inner
                        // exception.
                        if (gracePeriodErrorDate == DateTime.MinValue)
                        {
                            SessionManager.Instance.SettingsByLogin.SaveSetting("LicLastErrorDate", DateTime.Now);
                            int gracePeriod = GRACE_PERIOD_DAYS;
                            ThrowGracePeriodWarningIfNeeeded(throwGracePeriodWarning, null, gracePeriod);
                        }
                        else
                        {
                            // Once the first recorded failure is more than GRACE_PERIOD_DAYS old,
                            // the login is refused.
                            if (gracePeriodErrorDate < DateTime.Now.AddDays(-GRACE_PERIOD_DAYS))
                            {
                                throw new InvalidLicenseException(ex);
                            }
                            else
                            {
                                // Remaining days count whole calendar days. Example: a failure
                                // first recorded 10 days ago leaves GRACE_PERIOD_DAYS minus 10.
                                TimeSpan gracePeriodUsed = DateTime.Now.Date - gracePeriodErrorDate.Date;
                                int gracePeriod = GRACE_PERIOD_DAYS - gracePeriodUsed.Days;
                                ThrowGracePeriodWarningIfNeeeded(throwGracePeriodWarning, ex, gracePeriod);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Throws the warning at most once per UTC day. The day is saved before the throw, so later
        /// calls on the same day return silently. When throwGracePeriodWarning is false it always
        /// returns and the caller proceeds as if the check passed.
        /// </summary>
        private static void ThrowGracePeriodWarningIfNeeeded(bool throwGracePeriodWarning, Exception ex, int gracePeriod)
        {
            if (!throwGracePeriodWarning)
            {
                return;
            }
            DateTime lastErrorDate = SessionManager.Instance.SettingsByLogin.LoadSettingDateTime("LicLastGracePeriodErrorDate");
            DateTime date = DateTime.Now.ToUniversalTime().Date;
            if (lastErrorDate != date)
            {
                SessionManager.Instance.SettingsByLogin.SaveSetting("LicLastGracePeriodErrorDate", date);
                string message = $"{Strings.LICENSE_FAILED}\n{string.Format(Strings.LICENSE_FAILED_GRACE_PERIOD, gracePeriod)}";
                if (ex != null)
                {
                    // IsGracePeriod marks this exception as a warning. GetConfiguration shows its
                    // message and continues instead of failing the login.
                    throw new InvalidLicenseException(message, ex) { IsGracePeriod = true };
                }
                else
                {
                    throw new InvalidLicenseException(message) { IsGracePeriod = true };
                }
            }
        }

        private static bool IsCheckLicense()
        {
            return true;
        }

        /// <summary>
        /// Produces a Base64 string of the encrypted user data. Password logins carry user name,
        /// password and domain, while O365 logins carry only the token.
        /// </summary>
        public static string CreateEncryptedUserName(LoginConfiguration loginConfig, O365AuthResult o365Result)
        {
            return CreateEncryptedUserName(CreateUserData(loginConfig, o365Result));
        }

        private string CreateEncryptedUserName()
        {
            return CreateEncryptedUserName(CreateUserData());
        }

        private static string CreateEncryptedUserName(string userData)
        {
            // appending spaces used to prolong the the data to be encypted to the 128 bit boundary
            while (userData.Length <= 16)
            {
                userData += " ";
            }
            // The UTF-8 bytes are encrypted with __Key into an in-memory stream, and the resulting
            // bytes are returned as Base64.
            byte[] byteArray = Encoding.UTF8.GetBytes(userData);
            using (var outStream = new MemoryStream())
            {
                MNPlatform.Inst.EncryptionHelper.EncryptAWSWithECB(new MemoryStream(byteArray), outStream, __Key);
                return Convert.ToBase64String(outStream.ToArray());
            }
        }

        private static string CreateUserData(LoginConfiguration loginConfig, O365AuthResult o365Result)
        {
            if (loginConfig.IsO365Auth)
            {
                return CreateUserData(string.Empty, string.Empty, string.Empty, o365Result.Token);
            }
            else
            {
                return CreateUserData(loginConfig.Username, loginConfig.Password, loginConfig.Domain, string.Empty);
            }
        }

        private string CreateUserData()
        {
            return CreateUserData(_LoginConfiguration, _O365AuthResult);
        }

        /// <summary>
        /// Always four newline-terminated lines in this fixed order, with unused fields left empty.
        /// </summary>
        private static string CreateUserData(string userName, string password, string domain, string o365Token)
        {
            return $"{userName}\n{password}\n{domain}\n{o365Token}\n";
        }

        /// <summary>
        /// Fetches the configuration from the server, or reuses one passed in through configResult,
        /// then applies connection mode, license and user settings. The configuration is saved here
        /// only when its QueryID equals oldQueryID. During login any failure is wrapped in
        /// LoginException.
        /// </summary>
        private MNConfig GetConfiguration(string oldQueryID, LoginInfo loginInfo, InitConfigResult configResult = null)
        {
            Trace.LogInfo("ConfigurationDownloader::GetConfiguration: called");
            MNConfig config;
            _ProgressView.ProgressMessage = Strings.LOGIN_AUTHENTICATION;
            string unvalidFilters = string.Empty;
            long? filterSize;
            filterSize = null;
            string oLastSyncDateTimes = string.Empty;
            // The flow filters from the backup database are built in every case, because they are
            // also needed for LoginModeChangedException.
            unvalidFilters = BuildFlowFiltersToUploadString(SessionManager.Instance.BackupDatabaseManager, out filterSize);
            // Offline last-sync times are sent only to add-on versions from 4.8 on, and not when
            // oldQueryID is "0".
            if ((SessionManager.Instance.DatabaseManager.AddonVersion >= new Version("4.8")) && oldQueryID != "0")
            {
                oLastSyncDateTimes = BuildOfflinePageLastSyncDTString(SessionManager.Instance.BackupDatabaseManager);
            }
            if (configResult == null)
            {
                int getQuerycsMethodVersion;
                if (SessionManager.Instance.DatabaseManager.AddonVersion >= new Version("4.8"))
                {
                    getQuerycsMethodVersion = 4;
                }
                else
                {
                    getQuerycsMethodVersion = 3;
                }
                // Version compares numerically, so "4.10" is newer than "4.9". Example: a server
                // reporting "4.9.2" is below 4.10, so schema 4.9 is requested.
                string receivedSchemaId = "4.10";
                string schemaId = SessionManager.Instance.ServerCaller.GetSchemaId(5, _LoginConfiguration.IsO365Auth, true);
                if (new Version(schemaId) < new Version(receivedSchemaId))
                {
                    receivedSchemaId = "4.9";
                }
                config = GetConfigurationWithAddonExtensionRetry(oldQueryID, loginInfo, unvalidFilters, oLastSyncDateTimes, getQuerycsMethodVersion, receivedSchemaId);
                // The server can forbid saving passwords. It can only clear SavePassword here,
                // never set it.
                if (!config.GeneralSettings.SavePasswordEnabled)
                {
                    _LoginConfiguration.SavePassword = false;
                }
                if (config.GeneralSettings.ConnectionModeNAV == null)
                {
                    if (MNPlatform.Inst.PlatformType == MNPlatformType.Portal) // Force offline as a default on the portal - we do not support sync now
                        config.GeneralSettings.ConnectionMode = ConnectionMode.Offline;
                    else
                        config.GeneralSettings.ConnectionMode = ConnectionMode.OnlineOffline;
                }
                else
                {
                    config.GeneralSettings.ConnectionMode = config.GeneralSettings.ConnectionModeNAV.Value;
                }
                // Connection Mode handling
                if (loginInfo.ConnectionMode != config.GeneralSettings.ConnectionMode)
                {
                    if (loginInfo.ForceCurrentConnectionMode)
                    {
                        // should not be here, because with the event
                        throw new Exception(string.Format("Other connection mode received from server: {0} (current: {1})", config.GeneralSettings.ConnectionMode.ToString(), loginInfo.ConnectionMode.ToString()));
                    }
                    else
                    {
                        throw new LoginModeChangedException(new InitConfigResult(config, unvalidFilters));
                    }
                }
                if (loginInfo.IsLogin)
                {
                    SessionManager.Instance.SettingsByLogin.SaveSetting("O365Token", _O365AuthResult != null ? _O365AuthResult.Token ?? string.Empty : string.Empty);
                    if (config.GeneralSettings.IsConnectionModeSetByClient)
                    {
                        if (loginInfo.CurrentConnMode != CurrentConnectionMode.StrictAutoOnlineOffline)
                        {
                            // StrictAutoOnlineOffline set earlier is kept. Otherwise the client's
                            // choice follows the current offline state.
                            loginInfo.CurrentConnMode = loginInfo.IsOffline ? CurrentConnectionMode.Offline : CurrentConnectionMode.Online;
                        }
                    }
                    else
                    {
                        switch (config.GeneralSettings.ConnectionMode)
                        {
                            case ConnectionMode.Online:
                            case ConnectionMode.Offline:
                            case ConnectionMode.AutoOnlineOffline:
                            case ConnectionMode.StrictAutoOnlineOffline:
                                // An enum cast maps by underlying value, so these four members
                                // must have the same numbers in ConnectionMode and
                                // CurrentConnectionMode.
                                loginInfo.CurrentConnMode = (CurrentConnectionMode)config.GeneralSettings.ConnectionMode;
                                break;
                            case ConnectionMode.OnlineOffline:
                                loginInfo.CurrentConnMode = loginInfo.IsOffline ? CurrentConnectionMode.Offline : CurrentConnectionMode.Online;
                                break;
                        }
                    }
                }
            }
            else
            {
                config = configResult.Config;
            }
            try
            {
                // license handling
                try
                {
                    // Background syncs pass false, so they never raise the once-a-day grace
                    // warning.
                    LicenseHandling(false, !loginInfo.IsBgSync);
                }
                catch (InvalidLicenseException ex)
                {
                    if (!ex.IsGracePeriod)
                    {
                        throw;
                    }
                    else
                    {
                        _ProgressView.ShowWarning(ex.Message);
                    }
                }

                if (!loginInfo.IsBgSync)
                {
                    // Override some user information to prevent user changes
                    SessionManager.Instance.UserInfos = config.UserInfo;
                    SessionManager.Instance.GeneralSetting = config.GeneralSettings;
                    _ProgressView.CheckConfigurationIsProper(SessionManager.Instance.GeneralSetting.OfflineAdminEnabled);
                }

                // if there is no any changes in the config no need to re-save everything
                if (oldQueryID == config.ConfigInfo.QueryID)
                {
                    // For an unchanged configuration the logos and icons are still refreshed
                    // during an interactive login. Each download has its own version checks, so
                    // this may fetch nothing.
                    if (!loginInfo.IsBgSync)
                    {
                        if (!config.IsLoginOptimized)
                        {
                            DownloadLogos(config);
                            _Cancellation.Check();
                        }
                        // Get app icons
                        DownloadAppIcons(config, 0);
                        _Cancellation.Check();
                    }
                    // The configuration is saved here only on the unchanged path. A changed
                    // QueryID returns without saving.
                    SaveConfiguration(config, true, filterSize, loginInfo.IsBgSync);
                    _Cancellation.Check();
                }
                Trace.LogInfo("ConfigurationDownloader::GetConfiguration: finished");
                return config;
            }
            catch (Exception ex)
            {
                // Login failures are wrapped with the current login configuration. Other callers
                // receive the original exception.
                if (loginInfo.IsLogin)
                {
                    throw new LoginException(true, ex, SessionManager.Instance.LoginConfiguration);
                }
                else
                {
                    throw ex;
                }
            }
        }
    }
}
