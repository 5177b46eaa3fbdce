/*
 * Runs the delete, download and upload actions for blob fields (files, images, signatures, PDF and
 * Excel) on an opened card. Each action has two steps. The Init method runs first and handles
 * prompts, file pickers or a local copy that is already present. The main method then does the
 * work. On offline pages it goes through the local database, change log and file cache; otherwise
 * it calls FunctionExecuter.ExecuteBlob in DEL, EXP or IMP mode. Afterwards it appends result
 * items to Result and refreshes the card. Failures in the main work go through HandleError, which
 * logs and rethrows, so code after the catch blocks only runs on success.
 */
#region

using System;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using System.Collections.Generic;
using System.Linq;
using AldeLin.GPSTracking;
using AldeLin.ViewModelController;
using AldeLin.WebService.Exceptions;

#endregion

namespace AldeLin.ListAndCard.ActionProcessing
{
    /// <summary>
    /// Relies on inherited state and helpers: PageInfosManager, ProgressView, Result, InitParams,
    /// RefreshedInfos, CheckOnlineCall, SpreadModificationResult and
    /// IsStartedInConnectedOfflineMode.
    /// </summary>
    internal class PageActionBlob : PageActionBase
    {
        public PageActionBlob(PageActionParams actionParams) : base(actionParams) { }

        public PageActionBlob(IList<AldeLin.ViewModelController.PageControllerBase> controllers,
            IProgressView progressView) : base(controllers, progressView)
        { }

        #region Delete

        /// <summary>
        /// Runs deleteAction at once when yesAnswered is true. A null or false yesAnswered falls
        /// through to the remembered "don't ask" setting, which is keyed by page and field. If that
        /// setting is not stored, a question dialog with a checkbox is shown, and deleteAction runs
        /// only from its callback.
        /// </summary>
        public void DeletionInit(int cardPageIndex, AldeLin.Card.CardItem cardItem, bool? yesAnswered, Action deleteAction)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            if (yesAnswered != null && yesAnswered.Value)
            {
                deleteAction();
            }
            else
            {
                var rememberId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.DeleteBlob,
                    cardPageInfo.Page, cardItem.Field);
                if (SessionManager.Instance.SettingsByLogin.LoadSettingBool(rememberId))
                {
                    deleteAction();
                }
                else
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(Strings.WARNING_TITLE,
                        Strings.DELETE_QUESTION, Strings.QUESTION_DIALOG_DONT_ASK, false,
                        (yes, isChecked) =>
                        {
                            // When the user declines, the checkbox is ignored, so the question
                            // comes back on the next delete even if the box was ticked.
                            if (!yes) return;
                            
                            if (isChecked)
                            {
                                // Stored only on a yes answer, so later deletes of this field on
                                // this page skip the dialog through the LoadSettingBool check
                                // above.
                                SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, true);
                            }

                            deleteAction();
                        });
                }
            }
        }

        /// <summary>
        /// On offline pages the deletion is recorded locally for later synchronisation. On online
        /// pages it is sent straight to the server in DEL mode. Either way the result items and
        /// card refresh follow only if no exception was raised.
        /// </summary>
        public void Delete(int cardPageIndex, AldeLin.Card.CardItem cardItem, string caption, GPSTrackingPosition gps)
        {
            ProgressView.ProgressMessage = Strings.CALL_BLOB_FUNCTION_DELETION_IN_PROGRESS;

            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            try
            {
                if (cardPageInfo.Card.Page.IsOffline)
                {
                    // Runs before the deletion is recorded, so an earlier pending upload for this
                    // field is dropped together with its stored file instead of being synchronised
                    // after the delete.
                    DeleteOldOfflineBlobChangeLogItem(cardPageInfo.Card, cardItem);
                    SessionManager.Instance.DatabaseManager.DeleteBlob(cardPageInfo.Card.Page, cardItem.Field,
                        caption, cardPageInfo.Card.OfflineCardId, cardPageInfo.HierarchyItem, cardPageInfo.Card.Key, gps);
                }
                else
                {
                    // The settings id is specific to online blob deletion, so a remembered answer
                    // for downloads does not apply here.
                    CheckOnlineCall(DontAskOrRememberHelper.MakeSettingsId(
                        DontAskOrRememberHelper.Id.OnlineCallDeleteBlob, cardPageInfo.Page, cardItem.Field));

                    new FunctionExecuter().ExecuteBlob(cardPageInfo.Card.Page, cardItem.Field,
                        cardPageInfo.Card.Key, cardPageInfo.Card.GetFilters(), FunctionExecuter.BlobFunctionMode.DEL, null, null, null, gps);

                    if (cardItem.Field.IsCacheableBlob)
                    {
                        // Cacheable blobs also have a local cached copy, which is removed so the
                        // deleted file is not shown from the cache.
                        SessionManager.Instance.CacheableFileDownloader.DeleteOnlineFile(cardPageInfo.Card,
                            cardItem.Field);
                    }
                }
            }
            catch (Exception exc)
            {
                // HandleError always throws, so the lines below run only when the deletion
                // succeeded.
                HandleError(exc, FunctionExecuter.BlobFunctionMode.DEL);
            }

            Result.Items.Add(new DeletedFileResultItem(cardPageInfo, cardItem.Field));
            Result.Items.Add(new SuccessToastResultItem(cardPageInfo,
                Strings.FUNCTION_BLOB_DELETED + cardPageInfo.GetFieldCaptionByFC(cardItem), SuccessToastMessageType.BlobDeletion));

            // The card itself is refreshed first, then any other opened pages affected by the
            // update.
            new PageActionRefresh(InitParams).RefreshCard(cardPageIndex, true);
            new PageActionFieldControl(InitParams).RefreshPagesOnUpdate(cardPageInfo, RefreshedInfos);
        }
        #endregion

        #region Download

        /// <summary>
        /// Returns true when the request was fully handled from local data, or when there is
        /// nothing to fetch. Returns false when the caller must go on to Download. Example: for an
        /// online card with a non-cacheable field that has a blob, hasBlobLocally stays null, the
        /// HasBlob check at the end is true, and the method returns false.
        /// </summary>
        public bool DownloadInit(int cardPageIndex, AldeLin.Card.CardItem cardItem, BlobActionOption option, string currentCacheableImagePath, MNRect rect)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            bool? hasBlobLocally = null;
            if (cardItem.Field.IsCacheableImage)
            {
                // Cacheable images are already shown from a local file, so that path is used as it
                // is; a null path becomes an empty string.
                HandleDownloadedBlob(cardPageInfo, cardItem.Field, null, currentCacheableImagePath ?? string.Empty, option, rect);
                return true;
            }

            // Because of short-circuiting, hasBlobLocally is assigned only for offline pages whose
            // field is not a cacheable blob. It stays null in every other case.
            if (cardItem.Field.IsCacheableBlob ||
                (cardPageInfo.Card.Page.IsOffline && (hasBlobLocally = CardToolbarItemCollector.HasBlob(cardPageInfo.Card, cardItem.Field, true)).Value))
            {
                string name;
                // CopyCacheableFileToTempDir returns null when the cache holds no file. In that
                // case the code falls through to the checks below.
                var tempPath = CopyCacheableFileToTempDir(cardPageInfo.Card, cardItem.Field, out name);
                if (tempPath != null)
                {
                    HandleDownloadedBlob(cardPageInfo, cardItem.Field, name, tempPath, option, rect);
                    return true;
                }
            }

            // && binds tighter than ||. A known false from the offline check returns true without
            // calling HasBlob again; otherwise HasBlob decides. In both cases a field with no blob
            // needs no download.
            if (hasBlobLocally != null && !hasBlobLocally.Value ||
                !CardToolbarItemCollector.HasBlob(cardPageInfo.Card, cardItem.Field, true))
            {
                // No need to get
                return true;
            }

            return false;
        }

        /// <summary>
        /// Resolves a file path and name, either from the local cache or from the server, then
        /// passes them to HandleDownloadedBlob. If no path results, an error toast is added
        /// instead.
        /// </summary>
        public void Download(int cardPageIndex, AldeLin.Card.CardItem cardItem, BlobActionOption option, GPSTrackingPosition gps, MNRect rect)
        {
            ProgressView.ProgressMessage = Strings.CALL_BLOB_FUNCTION_DOWNLOAD_IN_PROGRESS;
            
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            string path = null;
            string name = null;

            try
            {
                bool getFromServer = false;
                if (cardPageInfo.Card.Page.IsOffline)
                {
                    string tmpName;
                    // A null path from the cache becomes an empty string, so the check below
                    // covers both cases.
                    path = SessionManager.Instance.CacheableFileDownloader.GetFilePathAndName(cardPageInfo.Card,
                        cardItem.Field, out tmpName) ?? string.Empty;
                    name = tmpName;
                    if (string.IsNullOrEmpty(path))
                    {
                        CheckOnlineCall(DontAskOrRememberHelper.MakeSettingsId(
                            DontAskOrRememberHelper.Id.OnlineCallDownloadBlob, cardPageInfo.Page, cardItem.Field));
                        // An offline card without a cached file is fetched from the server only
                        // when the session started in connected offline mode. Otherwise path stays
                        // empty and the no-file toast below is shown.
                        if (IsStartedInConnectedOfflineMode)
                            getFromServer = true;
                    }
                }
                else
                {
                    CheckOnlineCall(DontAskOrRememberHelper.MakeSettingsId(
                        DontAskOrRememberHelper.Id.OnlineCallDownloadBlob, cardPageInfo.Page, cardItem.Field));
                    getFromServer = true;
                }

                if (getFromServer)
                {
                    if (cardItem.Field.IsCacheableBlob)
                    {
                        // Cacheable blobs are downloaded into the cache first and then copied to a
                        // temp file, the same way DownloadInit serves them locally.
                        SessionManager.Instance.CacheableFileDownloader.DownloadCardFile(ProgressView, cardPageInfo.Card, cardItem.Field);
                        path = CopyCacheableFileToTempDir(cardPageInfo.Card, cardItem.Field, out name);
                    }
                    else
                    {
                        var result = new FunctionExecuter().ExecuteBlob(cardPageInfo.Card.Page, cardItem.Field, 
                            cardPageInfo.Card.Key, cardPageInfo.Card.GetFilters(), FunctionExecuter.BlobFunctionMode.EXP,
                            null, null, null, gps);

                        // Path and name of the "tempPath"
                        path = result.FilePath;
                        name = result.FileName;
                    }
                    // Refreshes after any server fetch. RefreshCard swallows refresh errors in
                    // connected offline mode, so the downloaded file is still handled.
                    RefreshCard(cardPageInfo);
                }
            }
            catch (Exception ex)  /* Preventing crash cause of error with blob download */
            {
                // HandleError always throws, so only successful runs reach the path check below.
                HandleError(ex, FunctionExecuter.BlobFunctionMode.EXP);
            }

            // Example: an offline card with no cached file in a session not started in connected
            // offline mode leaves path as an empty string and shows ERROR_NO_FILE_SPECIFIED.
            if (string.IsNullOrEmpty(path))
            {
                Result.Items.Add(new ToastResultItem(cardPageInfo, Strings.ERROR_NO_FILE_SPECIFIED));
                return;
            }
            HandleDownloadedBlob(cardPageInfo, cardItem.Field, name, path, option, rect);
        }
        #endregion

        #region Upload
        /// <summary>
        /// Starts the picker that matches the field kind. The chosen path, name and OpenFileType
        /// reach the caller through uploadAction, which runs later from the picker's callback. The
        /// image and generic-file branches always return false. The signature branch returns
        /// whatever CreateSignature returns.
        /// </summary>
        public bool UploadInit(int cardPageIndex, AldeLin.Card.CardItem cardItem, BlobActionOption option, Action<string, string, OpenFileType> uploadAction, MNRect rect)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            if (cardItem.Field.IsImage || cardItem.Field.IsCacheableImage)
            {
                // Only UploadByCamera opens the camera; any other option selects an existing
                // picture.
                if (option == BlobActionOption.UploadByCamera)
                {
                    new PictureImporter().TakePicture((imagePath, fileName) =>
                        {
                            uploadAction(imagePath, fileName, OpenFileType.Image);
                        }, cardPageInfo.Page, cardItem.Field);
                }
                else
                {
                    new PictureImporter().SelectPicture((imagePath, fileName) =>
                        {
                            uploadAction(imagePath, fileName, OpenFileType.Image);
                        }, cardPageInfo.Page, cardItem.Field, rect);
                }
                return false;
            }

            if (cardItem.Field.IsSignature)
            {
                // The signature file lives at a path fixed by tag name, page and field name. The
                // previous file is deleted so the new drawing does not start from or reuse the old
                // one. The callback passes no file name, and HandleDownloadedBlob-style consumers
                // fall back to the file name from the path.
                var path = SessionManager.Instance.FileHelper.GetSignaturePath(cardPageInfo.TagName,
                    cardPageInfo.Page, cardItem.Field.Name);
                MNPlatform.Inst.SystemFileHelper.DeleteFile(path);

                return MNPlatform.Inst.SignatureHandler.CreateSignature(path, () =>
                    {
                        uploadAction(path, null, OpenFileType.Image);
                    });
            }

            // Handle other blob types

            var openFileType = OpenFileType.All;
            // Narrows the file dialog to PDF or Excel for those field kinds; all other fields
            // accept any file type.
            if (cardItem.Field.IsPDF || cardItem.Field.IsCacheablePDF)
                openFileType = OpenFileType.PDF;
            else if (cardItem.Field.IsExcel || cardItem.Field.IsCacheableExcel)
                openFileType = OpenFileType.Excel;

            MNPlatform.Inst.FileOpenSaveHandler.Open(filePath =>
            {
                uploadAction(filePath, MNPlatform.Inst.SystemFileHelper.GetFileName(filePath), openFileType);
                return;
            }, openFileType, rect);
            return false;
        }

        /// <summary>
        /// Offline pages queue the upload in the local change log and keep a copy of the file.
        /// Online pages send the file in IMP mode. The success toast differs between the two, and
        /// the card is refreshed unless spreading a script result closed it.
        /// </summary>
        public void Upload(int cardPageIndex, AldeLin.Card.CardItem cardItem, BlobActionOption option, string caption, string tempPath, string fileName, GPSTrackingPosition gps)
        {
            ProgressView.ProgressMessage = Strings.CALL_BLOB_FUNCTION_UPLOAD_IN_PROGRESS;
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            ModificationResult uploadResult = null;

            try
            {
                if (cardPageInfo.Card.Page.IsOffline)
                {
                    // On platforms with script support, the field's on-pressed script or operation
                    // runs first. Its ModificationResult is spread after the result items below
                    // are added.
                    if (MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                    {
                        uploadResult = new PageActionFunctionExecution(InitParams)
                            .ExecuteOnPressedScriptOrOperation(cardPageInfo, cardItem.Field, false, false, gps);
                    }
                    
                    // Removes any earlier pending upload for this field, so only one queued blob
                    // change remains per field.
                    DeleteOldOfflineBlobChangeLogItem(cardPageInfo.Card, cardItem);
                    ulong fileSize = MNPlatform.Inst.SystemFileHelper.GetFileSize(tempPath);
                    
                    // The returned change log id keys both the stored file copy and the cache
                    // entry. DeleteOldOfflineBlobChangeLogItem later uses this same id to delete
                    // the file.
                    int changeLogId = SessionManager.Instance.DatabaseManager.UploadBlob(cardPageInfo.Card.Page,
                        cardItem.Field, caption, cardPageInfo.Card.OfflineCardId, cardPageInfo.HierarchyItem, fileSize, cardPageInfo.Card.Key, gps);

                    new OfflineFileHelper(SessionManager.Instance.FileHelper).SaveFile(changeLogId, tempPath);

                    SessionManager.Instance.CacheableFileDownloader.AddOfflineFile(changeLogId, cardPageInfo.Card.Page, cardItem.Field, cardPageInfo.Card.OfflineCardId, tempPath, fileName);
                }
                else
                {
                    new FunctionExecuter().ExecuteBlob(cardPageInfo.Card.Page, cardItem.Field, cardPageInfo.Card.Key,
                        cardPageInfo.Card.GetFilters(), FunctionExecuter.BlobFunctionMode.IMP, tempPath, fileName, null, gps);
                }
            }
            catch (Exception exc)
            {
                HandleError(exc, FunctionExecuter.BlobFunctionMode.IMP);
            }
            finally
            {
                // The finally block also runs when HandleError throws, so with UploadAndDelete the
                // temp file is removed whether or not the upload succeeded.
                if (option == BlobActionOption.UploadAndDelete)
                {
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(tempPath);
                }
            }

            // Reached only when no exception occurred, because HandleError always throws.
            Result.Items.Add(new UploadedFileResultItem(cardPageInfo, cardItem.Field, tempPath));
            if (cardPageInfo.Card.Page.IsOffline)
            {
                Result.Items.Add(new SuccessToastResultItem(cardPageInfo,
                    Strings.FUNCTION_BLOB_UPLOADED_OFFLINE + cardPageInfo.GetFieldCaptionByFC(cardItem), SuccessToastMessageType.BlobUpload));
            }
            else
            {
                Result.Items.Add(new SuccessToastResultItem(cardPageInfo,
                    Strings.FUNCTION_BLOB_UPLOADED + cardPageInfo.GetFieldCaptionByFC(cardItem), SuccessToastMessageType.BlobUpload));
            }

            // Requests a Validate stage manipulation for the uploaded field.
            Result.Items.Add(new StageManipulationResultItem(cardPageInfo, cardItem.Field,
                        StageManipulationType.Validate));

            // Spread uploadResult
            if (uploadResult != null)
            {
                SpreadModificationResult(uploadResult);

                // Spreading the script result can close the card. In that case the refresh is
                // skipped, because this page info is no longer opened.
                if (!PageInfosManager.IsOpened(cardPageInfo))
                    return;
            }

            RefreshCard(cardPageInfo);
        }
        #endregion
        
        #region Private
        /// <summary>
        /// Refreshes the card and dependent pages. Errors are logged, then rethrown unless the
        /// session started in connected offline mode, where they are swallowed so the finished blob
        /// action still returns its results.
        /// </summary>
        private void RefreshCard(CardPageInfo cardPageInfo)
        {
            try
            {
                new PageActionRefresh(InitParams).RefreshCard(cardPageInfo.Index, true);
                new PageActionFieldControl(InitParams).RefreshPagesOnUpdate(cardPageInfo, RefreshedInfos);
            }
            catch (Exception exc)
            {
                Trace.LogError(exc);
                // We may no longer have download permissions, and we're disconnected
                if (!IsStartedInConnectedOfflineMode)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Turns a local file into result items based on the option and the field kind. The name
        /// falls back to the file name taken from the path. Combinations not handled here add
        /// nothing. Example: a PDF field with DownloadAndView adds a PDF display item, while a PDF
        /// field with UploadByCamera adds none.
        /// </summary>
        private void HandleDownloadedBlob(CardPageInfo cardPageInfo, AldeLin.Model.Configuration.Field field, string name,
            string path, BlobActionOption option, MNRect rect)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = MNPlatform.Inst.SystemFileHelper.GetFileName(path);
            }

            // Send is checked before the field kind, so it applies to every field type.
            if (option == BlobActionOption.Send) // Send button clicked, not from Attachments dropdown
            {
                Result.Items.Add(new FileToDisplayResultItem(cardPageInfo,
                    FileToDisplayType.Send, path, name, false, field.IsCacheableImage, rect, false));
            }
            else if (field.IsImage || field.IsCacheableImage || field.IsSignature)
            {
                // Default behaves like DownloadAndView and shows the picture with the field's
                // localized name as its title.
                if (option == BlobActionOption.DownloadAndView || option == BlobActionOption.Default)
                {
                    Result.Items.Add(new FileToDisplayResultItem(cardPageInfo,
                        FileToDisplayType.Picture, path, field.LocalizedName, false, field.IsCacheableImage, rect, false));
                }
                else if (option == BlobActionOption.DownloadAndSave)
                {
                    // DownloadAndSave reads the file as base64 and hands the content to a save
                    // item under the resolved name.
                    var content = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(path, field.IsCacheableImage);
                    Result.Items.Add(new FileToSaveResultItem(cardPageInfo, content, name, rect));
                }
            }
            else if (field.IsCacheablePDF || field.IsPDF || field.IsCacheableExcel || field.IsExcel)
            {
                // PDF and Excel share this branch; only the display type differs.
                var isPdf = field.IsCacheablePDF || field.IsPDF;
                if (option == BlobActionOption.DownloadAndView || option == BlobActionOption.Default)
                {
                    Result.Items.Add(new FileToDisplayResultItem(cardPageInfo,
                        isPdf ? FileToDisplayType.PDF : FileToDisplayType.Excel, path, false));
                }
                else if (option == BlobActionOption.DownloadAndSave)
                {
                    var content = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(path, field.IsCacheableImage);
                    Result.Items.Add(new FileToSaveResultItem(cardPageInfo, content, name, rect));
                }
            }
            else if (field.IsFile || (field.IsCacheableFile && MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles))
            {
                var content = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(path, field.IsCacheableImage);
                Result.Items.Add(new FileToSaveResultItem(cardPageInfo, content, name, rect));
            }
        }

        /// <summary>
        /// Scans the card's change log for an entry whose first modified value is this field. An
        /// uploaded entry stops the scan untouched. A blob upload entry has its stored file and
        /// cached offline file deleted. The entry itself is removed, ending the scan, only while it
        /// is neither synchronised nor dismissed; otherwise scanning continues to later entries.
        /// </summary>
        private void DeleteOldOfflineBlobChangeLogItem(Card.Card card, AldeLin.Card.CardItem cardItem)
        {
            foreach (var cl in SessionManager.Instance.DatabaseManager.GetChangeLogItems(card.Page.Name, card.OfflineCardId, UploadNeededType.All, true))
            {
                // The Count check keeps the index access safe for entries without modified values.
                if (cl.ModifiedValues.Count >= 1 &&
                    cl.ModifiedValues[0].FieldName == cardItem.Field.Name)
                {
                    if (cl.IsUploaded) return;
                    if (cl.Type == CLType.BlobUpload)
                    {
                        new OfflineFileHelper(SessionManager.Instance.FileHelper).DeleteFile(cl.Id);
                        SessionManager.Instance.CacheableFileDownloader.DeleteOfflineFile(card, cardItem.Field);
                    }

                    if (!cl.IsStatusSynchronized && !cl.IsStatusDismissed)
                    {
                        SessionManager.Instance.DatabaseManager.DeleteChangeLogItem(cl);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the cached file of the field into a temp location and returns the temp path, so
        /// callers work on a copy rather than the cache file. Returns null when the cache has no
        /// file; name is then whatever GetFilePathAndName set.
        /// </summary>
        private string CopyCacheableFileToTempDir(AldeLin.Card.Card card, AldeLin.Model.Configuration.Field field, out string name)
        {
            string filePath = SessionManager.Instance.CacheableFileDownloader.GetFilePathAndName(card, field, out name);
            if (filePath == null) return null;

            var toFilePath = FunctionExecuter.GetDownloadedTempFilePath(field, name, null, filePath);

            // In case of external storage it contains external storage root in its path
            if (!filePath.StartsWith(SessionManager.Instance.FileHelper.GetOfflineDir()) && MNPlatform.Inst.SystemFileHelper.UseExternalStorageForCacheableFiles)
            {
                // We need to use the root of the external storage on Xamarin.Android, * Try Get SD CARD*
                filePath = MNPlatform.Inst.SystemFileHelper.CombinePath(MNPlatform.Inst.SystemFileHelper.GetSDCardFolder(), filePath);
            }

            // The target directory may not exist yet, so it is created before the copy.
            MNPlatform.Inst.SystemFileHelper.CreateDirectory(
                MNPlatform.Inst.SystemFileHelper.GetDirectory(toFilePath));
            MNPlatform.Inst.SystemFileHelper.CopyFile(filePath, toFilePath);
            return toFilePath;
        }

        /// <summary>
        /// Logs the exception and always throws. An upload rejected as a bad request is rethrown as
        /// the same type with the too-big-file text appended, keeping the original inner exception.
        /// An out-of-memory error, detected by type or by message text, becomes a generic
        /// too-big-file exception. Anything else is rethrown unchanged.
        /// </summary>
        private void HandleError(Exception ex, FunctionExecuter.BlobFunctionMode mode)
        {
            Trace.LogError(ex);

            if (mode == FunctionExecuter.BlobFunctionMode.IMP &&
                ex is InvalidServerOrInstanceException &&
                ((InvalidServerOrInstanceException)ex).IsBadRequest)
            {
                throw new InvalidServerOrInstanceException(
                    ex.Message + Strings.ERROR_TOO_BIG_FILE, ex.InnerException);
            }

            if (ex is OutOfMemoryException || ex.Message == "OutOfMemoryException")
            {
                throw new Exception(Strings.ERROR_BLOB_TOO_BIG_FILE);
            }

            throw ex;
        }
        #endregion
    }
}
