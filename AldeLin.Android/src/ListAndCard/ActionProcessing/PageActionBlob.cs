/*
 * Carries out blob actions on an opened card: confirming and deleting, downloading for viewing or
 * saving, and picking a file then uploading it. The Init methods run first. DeletionInit ends by
 * calling the delete callback, and UploadInit hands a chosen file to the upload callback.
 * DownloadInit returns true when it has already dealt with the download, so Download is needed
 * only when it returns false. Each action branches on the page type: offline pages use the local
 * database and cached files, and online pages call FunctionExecuter.ExecuteBlob. Outcomes are
 * reported as items added to Result.
 */
using System;
using System.Collections.Generic;

namespace AldeLin.ListAndCard.ActionProcessing
{
    class PageActionBlob : PageActionBase
    {
        public PageActionBlob(PageActionParams actionParams)
            : base(actionParams)
        {
        }

        public PageActionBlob(IList<ViewModelController.PageControllerBase> controllers, IProgressView progressView)
            : base(controllers, progressView)
        {
        }

        /// <summary>
        /// A true yesAnswered skips both the stored don't-ask flag and the dialog; null or false
        /// goes on to check them.
        /// </summary>
        public void DeletionInit(int cardPageIndex, Card.CardItem cardItem, bool? yesAnswered, Action deleteAction)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            if (yesAnswered != null && yesAnswered.Value)
            {
                deleteAction();
                return;
            }

            // The don't-ask flag is stored per page and field. Ticking the checkbox once silences
            // the question only for deletions of this field.
            var rememberId = Utils.DontAskOrRememberHelper.MakeSettingsId(Utils.DontAskOrRememberHelper.Id.DeleteBlob, cardPageInfo.Page, cardItem.Field);
            var dontAsk = SessionManager.Instance.SettingsByLogin.LoadSettingBool(rememberId);
            if (dontAsk)
            {
                deleteAction();
                return;
            }
            
            Utils.MNPlatform.Inst.MessageBoxHelper.ShowQuestionWithCheckbox(Resources.Strings.Strings.WARNING_TITLE, Resources.Strings.Strings.DELETE_QUESTION, Resources.Strings.Strings.QUESTION_DIALOG_DONT_ASK, false, (yes, isChecked) =>
            {
                // A No answer ends here, without calling deleteAction or saving the checkbox
                // state.
                if (!yes)
                {
                    return;
                }

                if (isChecked)
                {
                    SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, true);
                }

                deleteAction();
            });
        }

        public void Delete(int cardPageIndex, Card.CardItem cardItem, string caption)
        {
            _ProgressView.ProgressMessage = Resources.Strings.Strings.CALL_BLOB_FUNCTION_DELETION_IN_PROGRESS;
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            try
            {
                // Offline deletion first removes any pending change-log entry for this field, then
                // records the deletion locally. Online deletion calls the server-side blob
                // function directly.
                if (cardPageInfo.Card.Page.IsOffline)
                {
                    DeleteOldOfflineBlobChangeLogItem(cardPageInfo.Card, cardItem);

                    SessionManager.Instance.DatabaseManager.DeleteBlob(cardPageInfo.Card.Page, cardItem.Field, caption, cardPageInfo.Card.OfflineCardId, cardPageInfo.HierarchyItem, cardPageInfo.Card.Key);
                }
                else
                {
                    CheckOnlineCall(Utils.DontAskOrRememberHelper.MakeSettingsId(Utils.DontAskOrRememberHelper.Id.OnlineCallDeleteBlob, cardPageInfo.Page, cardItem.Field));
                    new Card.FunctionExecuter().ExecuteBlob(cardPageInfo.Card.Page.Name, cardItem.Field, cardPageInfo.Card.Key, Card.FunctionExecuter.BlobFunctionMode.DEL);
                }
            }
            catch (Exception ex)
            {
                // HandleError always throws, so the result items below are added only when the
                // deletion succeeded.
                HandleError(ex, Card.FunctionExecuter.BlobFunctionMode.DEL);
            }

            Result.Items.Add(new DeletedFileResultItem(cardPageInfo, cardItem.Field));
            Result.Items.Add(new ToastResultItem(cardPageInfo, Resources.Strings.Strings.FUNCTION_BLOB_DELETED + cardPageInfo.GetItemCaption(cardItem)));
            new PageActionRefresh(InitParams).RefreshCard(cardPageIndex, true);
        }

        /// <summary>
        /// Returns true when nothing more is needed: either the file was passed to
        /// HandleDownloadedBlob from a local copy, or HasBlob reports no blob. False tells the
        /// caller to run Download.
        /// </summary>
        public bool DownloadInit(int cardPageIndex, Card.CardItem cardItem, BlobActionOption option, string currentCacheableImagePath, ViewModelController.MNRect rect)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            if (cardItem.Field.IsCacheableImage)
            {
                // A cacheable image is shown from the path the caller already holds; null is
                // turned into an empty string.
                HandleDownloadedBlob(cardPageInfo, cardItem.Field, null, currentCacheableImagePath ?? string.Empty, option, rect);
                return true;
            }

            // Because || and && short-circuit, hasBlob is assigned only when the field is not a
            // cacheable blob and the page is offline. The check below reuses that answer instead
            // of calling HasBlob a second time.
            bool? hasBlob = null;
            if (cardItem.Field.IsCacheableBlob || (cardPageInfo.Card.Page.IsOffline && (hasBlob = Card.CardToolbarItemCollector.HasBlob(cardPageInfo.Card, cardItem.Field, true)).Value))
            {
                string name;
                var path = CopyCacheableFileToTempDir(cardPageInfo.Card, cardItem.Field, out name);
                if (path != null)
                {
                    HandleDownloadedBlob(cardPageInfo, cardItem.Field, name, path, option, rect);
                    return true;
                }
            }

            // Reached when no local copy was made. If a blob exists this returns false so Download
            // fetches it; otherwise it returns true because there is nothing to download.
            if ((hasBlob != null && !hasBlob.Value) || !Card.CardToolbarItemCollector.HasBlob(cardPageInfo.Card, cardItem.Field, true))
            {
                return true;
            }

            return false;
        }

        public void Download(int cardPageIndex, Card.CardItem cardItem, BlobActionOption option)
        {
            _ProgressView.ProgressMessage = Resources.Strings.Strings.CALL_BLOB_FUNCTION_DOWNLOAD_IN_PROGRESS;
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            string path = null;
            string name = null;

            try
            {
                bool doOnlineDownload = false;
                // Offline pages use the cached file first. Only when there is none is the online
                // call checked, and it goes ahead only in connected offline mode. Otherwise path
                // stays empty and the no-file toast follows.
                if (cardPageInfo.Card.Page.IsOffline)
                {
                    string fileName;
                    // ?? turns a missing path into an empty string, so the IsNullOrEmpty checks
                    // cover both cases.
                    path = SessionManager.Instance.CacheableFileDownloader.GetFilePathAndName(cardPageInfo.Card, cardItem.Field, out fileName) ?? string.Empty;
                    name = fileName;
                    
                    if (string.IsNullOrEmpty(path))
                    {
                        CheckOnlineCall(Utils.DontAskOrRememberHelper.MakeSettingsId(Utils.DontAskOrRememberHelper.Id.OnlineCallDownloadBlob, cardPageInfo.Page, cardItem.Field));
                        if (IsStartedInConnectedOfflineMode)
                        {
                            doOnlineDownload = true;
                        }
                    }
                }
                else
                {
                    CheckOnlineCall(Utils.DontAskOrRememberHelper.MakeSettingsId(Utils.DontAskOrRememberHelper.Id.OnlineCallDownloadBlob, cardPageInfo.Page, cardItem.Field));
                    doOnlineDownload = true;
                }

                if (doOnlineDownload)
                {
                    // Cacheable blobs are fetched into the cache and then copied to a temp file.
                    // Other blobs come back from the EXP function with their own path and name.
                    if (cardItem.Field.IsCacheableBlob)
                    {
                        SessionManager.Instance.CacheableFileDownloader.DownloadCardFile(_ProgressView, cardPageInfo.Card, cardItem.Field);
                        path = CopyCacheableFileToTempDir(cardPageInfo.Card, cardItem.Field, out name);
                    }
                    else
                    {
                        var functionResult = new Card.FunctionExecuter().ExecuteBlob(cardPageInfo.Card.Page.Name, cardItem.Field, cardPageInfo.Card.Key, Card.FunctionExecuter.BlobFunctionMode.EXP);
                        path = functionResult.FilePath;
                        name = functionResult.FileName;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, Card.FunctionExecuter.BlobFunctionMode.EXP);
            }

            // Also reached when the online result carries no file path.
            if (string.IsNullOrEmpty(path))
            {
                Result.Items.Add(new ToastResultItem(cardPageInfo, Resources.Strings.Strings.ERROR_NO_FILE_SPECIFIED));

                return;
            }

            HandleDownloadedBlob(cardPageInfo, cardItem.Field, name, path, option, null);
        }

        /// <summary>
        /// Only starts selection or capture; the chosen file reaches uploadAction through a
        /// callback, along with its name and the OpenFileType that matches the field kind. Returns
        /// false in every case except signatures, where it returns CreateSignature's result.
        /// </summary>
        public bool UploadInit(int cardPageIndex, Card.CardItem cardItem, BlobActionOption option, Action<string, string, Card.OpenFileType> uploadAction, ViewModelController.MNRect rect)
        {
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);

            if (cardItem.Field.IsImage || cardItem.Field.IsCacheableImage)
            {
                if (option == BlobActionOption.UploadByCamera)
                {
                    var importer = new Card.PictureImporter();
                    importer.TakePicture((imagePath, fileName) => uploadAction(imagePath, fileName, Card.OpenFileType.Image), cardPageInfo.Page, cardItem.Field);
                }
                else
                {
                    var importer = new Card.PictureImporter();
                    importer.SelectPicture((imagePath, fileName) => uploadAction(imagePath, fileName, Card.OpenFileType.Image), cardPageInfo.Page, cardItem.Field, rect);
                }

                return false;
            }

            if (cardItem.Field.IsSignature)
            {
                // Any earlier signature file at this path is deleted first, so the new signature
                // is written to an empty path. The callback passes a null file name.
                var path = SessionManager.Instance.FileHelper.GetSignaturePath(cardPageInfo.TagName, cardPageInfo.Page, cardItem.Field.Name);
                Utils.MNPlatform.Inst.SystemFileHelper.DeleteFile(path);

                var result = Utils.MNPlatform.Inst.SignatureHandler.CreateSignature(path, () => uploadAction(path, null, Card.OpenFileType.Image));
                return result;
            }

            // PDF and Excel fields, plain or cacheable, restrict the file picker to their type;
            // every other field allows all types.
            var openFileType = Card.OpenFileType.All;
            if (cardItem.Field.IsPDF || cardItem.Field.IsCacheablePDF)
            {
                openFileType = Card.OpenFileType.PDF;
            }
            else if (cardItem.Field.IsExcel || cardItem.Field.IsCacheableExcel)
            {
                openFileType = Card.OpenFileType.Excel;
            }

            Utils.MNPlatform.Inst.FileOpenSaveHandler.Open(filePath => uploadAction(filePath, Utils.MNPlatform.Inst.SystemFileHelper.GetFileName(filePath), openFileType), openFileType, rect);
            return false;
        }

        public void Upload(int cardPageIndex, Card.CardItem cardItem, BlobActionOption option, string caption, string tempPath, string fileName)
        {
            _ProgressView.ProgressMessage = Resources.Strings.Strings.CALL_BLOB_FUNCTION_UPLOAD_IN_PROGRESS;
            var cardPageInfo = PageInfosManager.GetOpenedCard(cardPageIndex);
            Offline.ModificationResult resultOfOnPressedFunction = null;

            try
            {
                if (cardPageInfo.Card.Page.IsOffline)
                {
                    // The OnPressed script runs before the blob is stored. Its result is kept and
                    // applied only after the result items below.
                    if (Utils.MNPlatform.Inst.PlatformBehavior.IsJSSupported)
                    {
                        var functionProcessingCardCloneResult = new PageActionFunctionExecution(InitParams).ExecuteOnPressedScriptOrOperation(cardPageInfo, cardItem.Field, false, false);

                        resultOfOnPressedFunction = functionProcessingCardCloneResult;
                    }

                    // An earlier pending upload or deletion for the same field is removed first,
                    // so only this new blob change stays pending.
                    DeleteOldOfflineBlobChangeLogItem(cardPageInfo.Card, cardItem);

                    var fileSize = Utils.MNPlatform.Inst.SystemFileHelper.GetFileSize(tempPath);
                    // The returned id keys both the stored offline file and its cache entry, so
                    // SaveFile and AddOfflineFile must run after UploadBlob and use this same id.
                    var id = SessionManager.Instance.DatabaseManager.UploadBlob(cardPageInfo.Card.Page, cardItem.Field, caption, cardPageInfo.Card.OfflineCardId, cardPageInfo.HierarchyItem, fileSize, cardPageInfo.Card.Key);
                    new Offline.OfflineFileHelper(SessionManager.Instance.FileHelper).SaveFile(id, tempPath);
                    SessionManager.Instance.CacheableFileDownloader.AddOfflineFile(id, cardPageInfo.Card.Page, cardItem.Field, cardPageInfo.Card.OfflineCardId, tempPath, fileName);
                }
                else
                {
                    new Card.FunctionExecuter().ExecuteBlob(cardPageInfo.Card.Page.Name, cardItem.Field, cardPageInfo.Card.Key, Card.FunctionExecuter.BlobFunctionMode.IMP, tempPath, fileName);
                }
            }
            finally
            {
                // Runs even if the upload throws, so with UploadAndDelete the temp file is deleted
                // either way. There is no catch here, so exceptions reach the caller unchanged.
                if (option == BlobActionOption.UploadAndDelete)
                {
                    Utils.MNPlatform.Inst.SystemFileHelper.DeleteFile(tempPath);
                }
            }

            Result.Items.Add(new UploadedFileResultItem(cardPageInfo, cardItem.Field, tempPath));

            if (cardPageInfo.Card.Page.IsOffline)
            {
                Result.Items.Add(new ToastResultItem(cardPageInfo, Resources.Strings.Strings.FUNCTION_BLOB_UPLOADED_OFFLINE + cardPageInfo.GetItemCaption(cardItem)));
            }
            else
            {
                Result.Items.Add(new ToastResultItem(cardPageInfo, Resources.Strings.Strings.FUNCTION_BLOB_UPLOADED + cardPageInfo.GetItemCaption(cardItem)));
            }
            // Queues validation of the field now that its value has changed.
            Result.Items.Add(new StageManipulationResultItem(cardPageInfo, cardItem.Field, StageManipulationType.Validate));

            //check blob's OnPressed functions
            if (resultOfOnPressedFunction != null)
            {
                SpreadModificationResult(resultOfOnPressedFunction);

                // Applying the script's result can close this card; if it did, the refresh is
                // skipped because the card is no longer opened.
                if (!PageInfosManager.IsOpened(cardPageInfo))
                {
                    return;
                }
            }

            new PageActionRefresh(InitParams).RefreshCard(cardPageIndex, true);
        }

        /// <summary>
        /// Turns a local file into display or save result items according to the field kind. name
        /// falls back to the file name taken from path.
        /// </summary>
        private void HandleDownloadedBlob(CardPageInfo cardPageInfo, Model.Configuration.Field field, string name, string path, BlobActionOption option, ViewModelController.MNRect rect)
        {
            if (string.IsNullOrEmpty(name))
            {
                name = Utils.MNPlatform.Inst.SystemFileHelper.GetFileName(path);
            }

            if (field.IsImage || field.IsCacheableImage || field.IsSignature)
            {
                // Images and signatures are shown for View or Default and saved as Base64 for
                // Save; any other option adds nothing.
                if (option == BlobActionOption.DownloadAndView || option == BlobActionOption.DownloadAndDefault)
                {
                    Result.Items.Add(new FileToDisplayResultItem(cardPageInfo, FileToDisplayType.Picture, path, field.LocalizedName, false, field.IsCacheableImage));
                }
                else if (option == BlobActionOption.DownloadAndSave)
                {
                    var fileContent = Utils.MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(path);

                    Result.Items.Add(new FileToSaveResultItem(cardPageInfo, fileContent, name, rect));
                }

                return;
            }

            if (field.IsCacheablePDF || field.IsPDF || field.IsCacheableExcel || field.IsExcel)
            {
                var isPDF = field.IsCacheablePDF || field.IsPDF;

                if (option == BlobActionOption.DownloadAndView || option == BlobActionOption.DownloadAndDefault)
                {
                    Result.Items.Add(new FileToDisplayResultItem(cardPageInfo, isPDF ? FileToDisplayType.DocumentPDF : FileToDisplayType.DocumentExcel, path, false));
                }
                else if (option == BlobActionOption.DownloadAndSave)
                {
                    var fileContent = Utils.MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(path);

                    Result.Items.Add(new FileToSaveResultItem(cardPageInfo, fileContent, name, rect));
                }

                return;
            }

            // Plain files are always offered for saving, whatever the option. Cacheable files are
            // offered only where the platform can browse custom files; otherwise nothing is added.
            if (field.IsFile || (field.IsCacheableFile && Utils.MNPlatform.Inst.PlatformBehavior.CanBrowseCustomFiles))
            {
                var fileContent = Utils.MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(path);

                Result.Items.Add(new FileToSaveResultItem(cardPageInfo, fileContent, name, rect));
            }
        }

        /// <summary>
        /// Walks the card's change-log items and acts on those whose first modified value belongs
        /// to this field. An uploaded item stops the walk and is left untouched. A BlobUpload item
        /// has its stored offline file and cache entry deleted. An item that is neither
        /// synchronized nor dismissed is removed from the log, which also ends the walk.
        /// </summary>
        private void DeleteOldOfflineBlobChangeLogItem(Card.Card card, Card.CardItem cardItem)
        {
            foreach (var clItem in SessionManager.Instance.DatabaseManager.GetChangeLogItems(card.Page.Name, card.OfflineCardId, Database.UploadNeededType.All, true))
            {
                if (clItem.ModifiedValues.Count >= 1 && clItem.ModifiedValues[0].FieldName == cardItem.Field.Name)
                {
                    if (clItem.IsUploaded)
                    {
                        return;
                    }

                    if (clItem.Type == Offline.CLType.BlobUpload)
                    {
                        new Offline.OfflineFileHelper(SessionManager.Instance.FileHelper).DeleteFile(clItem.Id);
                        SessionManager.Instance.CacheableFileDownloader.DeleteOfflineFile(card, cardItem.Field);
                    }

                    if (!clItem.IsStatusSynchronized && !clItem.IsStatusDismissed)
                    {
                        SessionManager.Instance.DatabaseManager.DeleteChangeLogItem(clItem);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a temp copy of the cached file, or null when the cache has no path for it. name
        /// comes from the same cache lookup.
        /// </summary>
        private string CopyCacheableFileToTempDir(Card.Card card, Model.Configuration.Field field, out string name)
        {
            var path = SessionManager.Instance.CacheableFileDownloader.GetFilePathAndName(card, field, out name);
            if (path == null)
            {
                return null;
            }

            // The temp path is derived from the path as returned by the cache, before the SD card
            // folder is prepended below.
            var pathOfCopiedFile = Card.FunctionExecuter.GetDownloadedTempFilePath(field, name, null, path);

            // When external storage is used, cached paths outside the offline folder are combined
            // with the SD card folder to reach the file.
            if (!path.StartsWith(SessionManager.Instance.FileHelper.GetOfflineDir()) && Utils.MNPlatform.Inst.SystemFileHelper.UseExternalStorageForCacheableFiles)
            {
                path = Utils.MNPlatform.Inst.SystemFileHelper.CombinePath(Utils.MNPlatform.Inst.SystemFileHelper.GetSDCardFolder(), path);
            }

            Utils.MNPlatform.Inst.SystemFileHelper.CreateDirectory(Utils.MNPlatform.Inst.SystemFileHelper.GetDirectory(pathOfCopiedFile));
            Utils.MNPlatform.Inst.SystemFileHelper.CopyFile(path, pathOfCopiedFile);

            return pathOfCopiedFile;
        }

        /// <summary>
        /// Logs the exception, then always throws. A bad-request InvalidServerOrInstanceException
        /// in IMP mode gets the too-big-file text appended to its message. An OutOfMemoryException,
        /// or any exception whose message is exactly OutOfMemoryException, becomes a plain
        /// Exception with the blob-too-big message and no inner exception. Anything else is
        /// rethrown as is.
        /// </summary>
        private void HandleError(Exception ex, Card.FunctionExecuter.BlobFunctionMode mode)
        {
            Utils.Trace.LogError(ex);

            if (mode == Card.FunctionExecuter.BlobFunctionMode.IMP && ex is WebService.Exceptions.InvalidServerOrInstanceException && ((WebService.Exceptions.InvalidServerOrInstanceException)ex).IsBadRequest)
            {
                throw new WebService.Exceptions.InvalidServerOrInstanceException(ex.Message + Resources.Strings.Strings.ERROR_TOO_BIG_FILE, ex.InnerException);
            }

            if (ex is OutOfMemoryException || ex.Message == "OutOfMemoryException")
            {
                throw new Exception(Resources.Strings.Strings.ERROR_BLOB_TOO_BIG_FILE);
            }

            throw ex;
        }
    }
}
