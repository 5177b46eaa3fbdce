/*
 * Keeps a local cache of downloaded and locally captured files (images, PDFs, other blobs) for
 * cards, indexed in an XML file kept in the card images directory. Two in-memory maps, online
 * entries keyed by page, field and record keys and offline entries keyed by page, field and
 * offline card id, are loaded once by the constructor and written back through SaveIndexFile after
 * each change. Download entry points first build FileDownloadInfo lists by comparing each record's
 * blob-size value with the cached size, then hand them to DownloadFilesWithoutDeletion. That
 * method fetches each file into a temp path and moves batches into the cache directory. Captured
 * files live under change-log ids in OfflineFileHelper until MoveOfflineFileToOnline copies them
 * into the cache. Every read and write of the maps goes through the one static Lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Synchronization;
using AldeLin.Utils;


namespace AldeLin
{
    /// <summary>
    /// Instances share one static Lock and write to the same index file path, so several instances
    /// over the same directory stay serialized.
    /// </summary>
    public class CacheableFileDownloader 
    {
        public const string CARD_IMAGE_DIR = "CardImages";
        public const string INDEX_FILE_NAME = "Index.xml";

        /// <summary>
        /// Static and public, so it guards every instance's maps and the static SaveIndexFile
        /// overload. C# Monitor locks are reentrant, so the nested lock calls made from helper
        /// methods do not deadlock.
        /// </summary>
        public static object Lock = new object();

        /// <summary>
        /// Put before each record key when CreateOnlineFileId joins the keys into one id string.
        /// </summary>
        private const string KEY_SEPARATOR = "#@^%8$*";
        /// <summary>
        /// Page size used by DownloadOfflineFiles when it reads offline cards from the local
        /// database.
        /// </summary>
        private const int MAX_LOAD_ITEM_NUMBER = 100;


        /// <summary>
        /// Online cache entries keyed by the encoded id from CreateOnlineFileId; a matching entry
        /// means a downloaded file with a recorded server size exists under its Name.
        /// </summary>
        private Dictionary<string, OnlineFileXml> _OnlineFiles;
        /// <summary>
        /// Offline entries keyed by CreateOfflineFileId; the actual file for each is found through
        /// its ChangeLogId in _OfflineFileHelper, not through Name.
        /// </summary>
        private Dictionary<string, OfflineFileXml> _OfflineFiles;
        private OfflineFileHelper _OfflineFileHelper;
        private IFileHelper _FileHelper;

        /// <summary>
        /// Loads the index while constructing, so the maps are filled (or empty) before any other
        /// member runs. It also creates the card images directory when it is missing.
        /// </summary>
        public CacheableFileDownloader(IFileHelper fileHelper)
        {
            _FileHelper = fileHelper;
            _OfflineFileHelper = new OfflineFileHelper(fileHelper);

            LoadIndexFile();
        }

        /// <summary>
        /// Records a locally captured file for one page, field and offline card, replacing any
        /// earlier entry for the same triple. The file itself stays with OfflineFileHelper under
        /// changeLogId; only the index entry is written here.
        /// </summary>
        public void AddOfflineFile(int changeLogId, Page page, Field field, OfflineCardId cardId, string filePath, string fileName)
        {
            lock (Lock)
            {
                var offlineFileId = CreateOfflineFileId(page, field, cardId);

                // A card can hold one offline file per field, so the old entry's cached files are
                // removed before the map entry is overwritten.
                var oldFileInfo = GetOfflineFileInfo(offlineFileId);
                if (oldFileInfo != null)
                {
                    // Entries created by this method leave Name unset, so DeleteFile is only
                    // reached for entries read from an index that had a Name.
                    if (oldFileInfo.Name != null)
                    {
                        DeleteFile(oldFileInfo);
                    }
                    _OfflineFiles.Remove(offlineFileId);
                }

                var fileInfo = new OfflineFileXml();

                fileInfo.ChangeLogId = changeLogId;
                fileInfo.Id = offlineFileId;
                // When no display name is passed, the file name part of filePath is kept as the
                // original name shown to the user.
                fileInfo.OriName = fileName == null ? MNPlatform.Inst.SystemFileHelper.GetFileName(filePath) : fileName;

                _OfflineFiles[offlineFileId] = fileInfo;
                SaveIndexFile();
            }
        }

        /// <summary>
        /// Runs after the server accepted an offline card: copies the captured file and its resized
        /// variants into the card images directory under a new random name, records it as an online
        /// entry keyed by the card's server keys, then drops the offline entry and the captured
        /// file. Returns without change when the card has no offline entry for this field.
        /// </summary>
        public void MoveOfflineFileToOnline(Card.Card card, Field field, int changeLogId)
        {
            lock (Lock)
            {
                var fileInfo = GetOfflineFileInfo(card.Page, field, card.OfflineCardId);
                if (fileInfo == null)
                {
                    return;
                }

                var systemFileHelper = MNPlatform.Inst.SystemFileHelper;

                string fileName = fileInfo.Name;
                // The captured file is looked up by the changeLogId passed in, not by the entry's
                // own ChangeLogId; a null path means nothing was captured and only the index
                // entries are switched.
                var sourceFilePath = _OfflineFileHelper.GetFilePath(changeLogId);

                string extension = null;

                // A new name is only generated when the entry has none; the extension is taken
                // from the captured file so viewers can still recognise the type, e.g. a captured
                // "x.jpg" gives "<guid>.jpg".
                if (fileName == null)
                {
                    fileName = CreateRandomFileNameWithoutExt();
                    if (sourceFilePath != null)
                    {
                        extension = systemFileHelper.GetFileExtension(sourceFilePath);
                        if (!string.IsNullOrEmpty(extension))
                        {
                            fileName = fileName + "." + extension;
                        }
                    }
                }

                var destFilePath = CreateFilePath(fileName);

                if (sourceFilePath != null)
                {
                    // Overwrites an existing file at the destination, so a repeated move for the
                    // same card replaces the earlier copy.
                    systemFileHelper.CopyFile(sourceFilePath, destFilePath, true);

                    var sourceFileName = systemFileHelper.GetFileName(sourceFilePath);
                    // Stems of the source and destination names let each resized variant be
                    // renamed by swapping the stem and keeping its own suffix.
                    var sourceNameWithoutExt = systemFileHelper.RemoveExtension(sourceFileName, extension);

                    var destNameWithoutExt = systemFileHelper.RemoveExtension(fileName, extension);

                    foreach (var resizedPath in _OfflineFileHelper.GetResizedFilePathes(changeLogId))
                    {
                        var resizedFileName = systemFileHelper.GetFileName(resizedPath);

                        // Takes everything after the source stem. Example: source "abc.jpg",
                        // resized "abc_small.jpg" gives suffix "_small.jpg"; the extension strip
                        // below turns it into "_small", and the copy is named "<guid>_small.jpg".
                        // That name shares the "<guid>" stem, so DeleteFile removes it together
                        // with the main file.
                        var suffix = resizedFileName.Substring(sourceNameWithoutExt.Length,
                            resizedFileName.Length - sourceNameWithoutExt.Length);

                        if (!string.IsNullOrEmpty(extension))
                        {
                            suffix = suffix.Substring(0, suffix.Length - extension.Length - 1);
                        }
                        var fileNameForResized = destNameWithoutExt + suffix;

                        if (!string.IsNullOrEmpty(extension))
                        {
                            fileNameForResized = fileNameForResized + "." + extension;
                        }

                        systemFileHelper.CopyFile(resizedPath, CreateFilePath(fileNameForResized), true);
                    }
                }

                // The online id is built from the card's server keys, so later downloads and path
                // lookups for the same record find this entry instead of fetching again.
                var newFileId = CreateOnlineFileId(card.Page, card.GetKeys(), field);
                var fileInfoToBeSaved = new OnlineFileXml();
                fileInfoToBeSaved.Name = fileName;
                fileInfoToBeSaved.Id = newFileId;
                // The stored size is the local file size, which later is compared as text with the
                // server size field.
                // Without a captured file nothing was copied, so no size is stored and the next
                // download fetches the file again.
                if (sourceFilePath != null)
                {
                    fileInfoToBeSaved.Size = "" + systemFileHelper.GetFileSize(destFilePath, true);
                }

                // The offline id is rebuilt from the same page, field and offline card id used by
                // the lookup above, so the right entry is removed.
                var oldFileId = CreateOfflineFileId(card.Page, field, card.OfflineCardId);
                _OnlineFiles[newFileId] = fileInfoToBeSaved;
                _OfflineFiles.Remove(oldFileId);

                // Both map changes are done before this delete and the single save, so the index
                // never lists both an offline and an online entry for the moved file once saved.
                _OfflineFileHelper.DeleteFile(changeLogId);

                SaveIndexFile();
            }
        }

        /// <summary>
        /// Variant for list screens that downloads through DownloadFilesWithoutDeletion directly.
        /// </summary>
        public void DownloadImageFiles(IProgressView progressView, Page page, IList<ListItem> listItems)
        {
            DownloadImageFiles(progressView, page, listItems, (progress, showPageName, allFilesToDownload, cancellation) =>
                DownloadFilesWithoutDeletion(progress, showPageName, allFilesToDownload, cancellation));
        }

        /// <summary>
        /// Queues downloads for the visible cacheable image fields of the given list items, using
        /// each item's blob-size field value as the server size. The download step is passed in as
        /// a delegate and is called without a cancellation object and without page names in the
        /// progress text.
        /// </summary>
        public void DownloadImageFiles(IProgressView progressView, Page page, IList<ListItem> listItems,
            Action<IProgressView, bool, Dictionary<Page, List<FileDownloadInfo>>, BackgroundSyncCancellation>
                downloadFilesWithoutDeletionAction)
        {
            // Only visible image fields are checked; with none, the progress message is left
            // untouched and nothing is downloaded.
            var fields = page.GetCacheableImageFields().Where(f => f.IsVisible).ToList();
            if (fields.Count == 0)
            {
                return;
            }
            progressView.ProgressMessage = Strings.DOWNLOADING_CACHEABLE_IMAGES;

            var downloadInfos = new List<FileDownloadInfo>();

            foreach (var listItem in listItems)
            {
                // Only the first visible image field of each item is flagged for a list thumbnail.
                // The flag is cleared after that field even when nothing was queued for it, so
                // later fields never get one.
                var isListThumbnailNeeded = true;
                foreach (var field in fields)
                {
                    // The size is read by the size field's name; an item without that field gives
                    // a null size, which GetDownloadingInfo treats as nothing to do.
                    var sizeFieldItem = listItem.GetFieldByName(page.GetBlobSizeField(field).Name);
                    var sizeFieldValue = sizeFieldItem == null ? null : sizeFieldItem.Value;

                    OnlineFileXml fileInfoToDelete;
                    OnlineFileXml newFileInfo;
                    GetDownloadingInfo(page, field, listItem.Key, listItem.GetKeys(), false, listItem.OfflineCardId, sizeFieldValue, out fileInfoToDelete, out newFileInfo);
                    if (fileInfoToDelete != null || newFileInfo != null)
                    {
                        downloadInfos.Add(new FileDownloadInfo()
                        {
                            Field = field,
                            Key = listItem.Key,
                            KeyFilters = listItem.GetFilters(),
                            OldInfo = fileInfoToDelete,
                            NewInfo = newFileInfo,
                            IsListThumbnailNeeded = isListThumbnailNeeded
                        });
                    }
                    isListThumbnailNeeded = false;
                }
            }

            var allFilesToDownload = new Dictionary<Page, List<FileDownloadInfo>>();
            allFilesToDownload[page] = downloadInfos;

            // Items whose sizes matched the cache produce no info, so the delegate may get an
            // empty list for the page.
            downloadFilesWithoutDeletionAction(progressView, false, allFilesToDownload, null);
        }

        /// <summary>
        /// Compares the server size of one blob with the cached entry and decides what to do. Empty
        /// size: nothing. Size "0": delete the cached entry if there is one. Same size as cached:
        /// nothing. Otherwise: a new entry with a fresh name, plus the old entry for deletion when
        /// one existed. Example: cached "1024" and server "2048" gives both outputs; no cache and
        /// "2048" gives only newFileInfo.
        /// </summary>
        private void GetDownloadingInfo(Page page, Field field, string key, IList<string> keys, bool isInDelayedCreationPhase, OfflineCardId cardId, string newSize, out OnlineFileXml fileInfoToDelete, out OnlineFileXml newFileInfo)
        {
            fileInfoToDelete = null;
            newFileInfo = null;
            // An empty or null size means the record carries no size, so the cache is neither
            // filled nor cleared.
            if (string.IsNullOrEmpty(newSize))
            {
                return;
            }

            var fileId = CreateOnlineFileId(page, keys, field);

            var oldFileInfo = GetOnlineFileInfo(fileId);
            // "0" is compared as text, so a value such as "0.0" falls through to the size
            // comparison below.
            if (newSize == "0")
            {
                if (oldFileInfo == null)
                {
                    return;
                }
                fileInfoToDelete = oldFileInfo;
                return;
            }
            // Sizes are compared as strings; the stored size came either from the server value or
            // from GetFileSize in MoveOfflineFileToOnline.
            if (oldFileInfo != null)
            {
                if (newSize == oldFileInfo.Size)
                {
                    return;
                }
                fileInfoToDelete = oldFileInfo;
            }

            // The name has no extension yet; DownloadFile adds one from the returned file name or
            // the field type, and the final name is written back in DownloadFilesWithoutDeletion.
            var imageFileName = CreateRandomFileNameWithoutExt();

            newFileInfo = new OnlineFileXml();

            newFileInfo.Id = fileId;
            newFileInfo.Size = newSize;
            newFileInfo.Name = imageFileName;
        }

        /// <summary>
        /// Fetches one blob into a new temp path and works out where it should end up in the cache;
        /// nothing is moved here. The original file name from the server is returned through name.
        /// With a cancellation object the call goes through CallSoap; without one it runs directly.
        /// </summary>
        private CacheableFileInfo DownloadFile(Page page, string key, IList<FilterCriteria> keyFilters, Field field,
            string pathWithoutExt, BackgroundSyncCancellation cancellation, out string name)
        {
            // A new GUID per call keeps parallel or repeated downloads from sharing a temp file.
            var tempPath = Path.Combine(_FileHelper.GetTempDirectory(), Guid.NewGuid().ToString());

            if (cancellation == null)
            {
                name = new FunctionExecuter().ExecuteBlob(page, field, key, keyFilters,
                        FunctionExecuter.BlobFunctionMode.EXP, null, null, tempPath, null).FileName;
            }
            else
            {
                name = cancellation.CallSoap(() => new FunctionExecuter().ExecuteBlob(page, field, key, keyFilters,
                        FunctionExecuter.BlobFunctionMode.EXP, null, null, tempPath, null)).FileName;
            }
            string destPath;
            // The extension is taken from the server name when there is one, or always for generic
            // cacheable files. Example: name "report.docx" and path "<dir>/<guid>" give
            // "<dir>/<guid>.docx".
            if (field.IsCacheableFile || !string.IsNullOrEmpty(name))
            {
                destPath = pathWithoutExt + "." + MNPlatform.Inst.SystemFileHelper.GetFileExtension(name);
            }
            else
            {
                // Fallback when no server name is given for image, PDF or other fields: jpg, pdf,
                // and xls for any remaining field type.
                string ext;
                if (field.IsCacheableImage)
                {
                    ext = "jpg";
                }
                else if (field.IsCacheablePDF)
                {
                    ext = "pdf";
                }
                else
                {
                    ext = "xls";
                }
                destPath = pathWithoutExt + "." + ext;
            }

            return new CacheableFileInfo(tempPath, destPath);
        }

        /// <summary>
        /// Marks which thumbnails to create once the file is moved; only image fields get
        /// thumbnails.
        /// </summary>
        private void GenerateThumbnails(Page page, bool isCacheableImage, CacheableFileInfo cInfo, bool isListThumbnailNeeded)
        {
            if (!isCacheableImage)
            {
                return;
            }
            // None and Offline pages count as both card and list pages; OfflineCard only as a card
            // page, List only as a list page.
            var isCardPageCard = page.Type == PageType.Card || page.Type == PageType.None ||
                                 page.Type == PageType.Offline || page.Type == PageType.OfflineCard;
            var isListPageCard = page.Type == PageType.List || page.Type == PageType.None ||
                                 page.Type == PageType.Offline;
            // The list thumbnail also needs the per-item flag, which is only set for the first
            // field of each item.
            cInfo.GenerateListThumbnail = isListPageCard && isListThumbnailNeeded;
            cInfo.GenerateCardThumbnail = isCardPageCard;
        }

        /// <summary>
        /// Variant that reads offline cards from the database in pages of MAX_LOAD_ITEM_NUMBER and
        /// downloads through DownloadFilesWithoutDeletion.
        /// </summary>
        public void DownloadOfflineFiles(IProgressView progressView, IList<Page> pages, BackgroundSyncCancellation cancellation, IDatabaseManager dbManager)
        {
            DownloadOfflineFiles(progressView, pages, cancellation,
                (page, minCardId, limit) => dbManager.GetData(page, minCardId, limit),
                MAX_LOAD_ITEM_NUMBER,
                (page, data, fields) => CollectFileDownloadInfos(page, data, fields),
                (progress, showPageName, allFilesToDownload, downloadCancellation) =>
                    DownloadFilesWithoutDeletion(progress, showPageName, allFilesToDownload, downloadCancellation));
        }

        /// <summary>
        /// Goes through every offline page that has cacheable blob fields, reads its cards in
        /// id-ordered chunks, collects download infos for all pages, then makes one download call
        /// with page names shown. The cancellation object is used directly, so it must not be null
        /// here.
        /// </summary>
        public void DownloadOfflineFiles(IProgressView progressView, IList<Page> pages,
            BackgroundSyncCancellation cancellation, Func<Page, OfflineCardId, int, Data> getDataAction, int limit,
            Func<Page, Data, IList<Field>, IEnumerable<FileDownloadInfo>> collectFileDownloadInfosAction,
            Action<IProgressView, bool, Dictionary<Page, List<FileDownloadInfo>>, BackgroundSyncCancellation>
                downloadFilesWithoutDeletionAction)
        {
            var isProgressViewMessageSet = false;

            var allFilesToDownload = new Dictionary<Page, List<FileDownloadInfo>>();

            foreach (var page in pages)
            {
                if (!page.IsOffline)
                {
                    continue;
                }
                var cacheableFields = page.GetCacheableBlobFields();
                if (cacheableFields.Count == 0)
                {
                    continue;
                }

                if (!isProgressViewMessageSet)
                {
                    progressView.ProgressMessage = Strings.DOWNLOADING_CACHEABLE_FILES;
                    isProgressViewMessageSet = true;
                }

                // Reading starts at offline card id 1 and moves upward.
                var cardId = new OfflineCardId(1);

                while (true)
                {
                    var data = getDataAction(page, cardId, limit);
                    // Checked after every chunk so a cancel stops collection between reads;
                    // nothing has been downloaded yet at that point.
                    cancellation.Check();

                    if (!allFilesToDownload.ContainsKey(page))
                    {
                        allFilesToDownload[page] = new List<FileDownloadInfo>();
                    }

                    allFilesToDownload[page].AddRange(collectFileDownloadInfosAction(page, data, cacheableFields));
                    // A short chunk ends the page. Example with limit 100 and 250 cards: chunks of
                    // 100, 100 and 50, the last one stops the loop. With exactly 200 cards a third
                    // read returns 0 items and stops it.
                    if (data.Items.Count < limit)
                    {
                        break;
                    }
                    // The next chunk starts one past the last card read, so no card is read twice.
                    cardId = new OfflineCardId(data.Items.Last().OfflineCardId.Value + 1);
                }
            }

            // A single call covers all offline pages, so pages are numbered in the progress text.
            downloadFilesWithoutDeletionAction(progressView, true, allFilesToDownload, cancellation);
        }

        /// <summary>
        /// Downloads every entry with a NewInfo, records it in the online map, and moves finished
        /// files from temp into the cache in batches of 10, saving the index after each batch.
        /// Entries that only carry OldInfo are skipped, and old files are not deleted here; a new
        /// entry replaces the old one under the same id. The finally block moves and saves whatever
        /// was downloaded before a failure or cancel.
        /// </summary>
        public void DownloadFilesWithoutDeletion(IProgressView progressView, bool showPageName, Dictionary<Page, List<FileDownloadInfo>> allFilesToDownload, BackgroundSyncCancellation cancellation)
        {
            // Counts only pages with at least one download, so the "page x / y" text skips pages
            // with nothing to fetch.
            int pageNumber = allFilesToDownload.Count(p => p.Value.Any(i => i.NewInfo != null));
            
            var needSaving = false;
            var downloadCounter = 0;
            var cacheableFileInfos = new List<CacheableFileInfo>();
            try
            {
                var processedPageNumber = 0;

                foreach (var page in allFilesToDownload.Keys)
                {
                    // processedPageNumber moves only for pages that have downloads, matching
                    // pageNumber above.
                    var downloadInfos = allFilesToDownload[page].Where(inf => inf.NewInfo != null).ToList();
                    if (downloadInfos.Count > 0)
                    {
                        processedPageNumber++;
                    }

                    for (var i = 0; i < downloadInfos.Count; ++i)
                    {
                        var progressMessage = Strings.DOWNLOADING_CACHEABLE_FILES;
                        if (showPageName)
                        {
                            if (pageNumber > 1)
                            {
                                // Example progress text with two pages shown: the base message, "1
                                // / 2", the page name, then "3 / 12" for the third of twelve
                                // files.
                                progressMessage += string.Format("\n{0} / {1}", processedPageNumber, pageNumber);
                            }
                            progressMessage += string.Format("\n{0}", page.LocalizedName);
                        }
                        progressMessage += string.Format("\n{0} / {1}", i + 1, downloadInfos.Count);

                        var info = downloadInfos[i];
                        progressView.ProgressMessage = progressMessage;

                        // The new entry's name has no extension yet, so it serves as the path stem
                        // passed to DownloadFile.
                        var pathWithoutExt = CreateFilePath(info.NewInfo.Name);

                        string name;
                        var cInfo = DownloadFile(page, info.Key, info.KeyFilters, info.Field, pathWithoutExt, cancellation, out name);

                        GenerateThumbnails(page, info.Field.IsCacheableImage, cInfo, info.IsListThumbnailNeeded);
                        cacheableFileInfos.Add(cInfo);

                        // The name now includes the extension chosen by DownloadFile, which is
                        // what path lookups and DeleteFile use later.
                        info.NewInfo.Name = MNPlatform.Inst.SystemFileHelper.GetFileName(cInfo.DestPath);
                        info.NewInfo.OriName = name;

                        lock (Lock)
                        {
                            // The entry is visible to lookups before its file is moved out of
                            // temp; the move happens at the next batch flush or in the finally
                            // block.
                            _OnlineFiles[info.NewInfo.Id] = info.NewInfo;
                        }
                        needSaving = true;
                        ++downloadCounter;

                        // Example: 23 downloads flush after 10 and 20, and the finally block
                        // flushes the last 3.
                        if (downloadCounter == 10)
                        {
                            MoveCacheableFilesToCardImageDirFromTemp(cacheableFileInfos);

                            SaveIndexFile();
                            needSaving = false;
                            downloadCounter = 0;
                        }
                    }
                }
            }
            finally
            {
                // needSaving is cleared after each batch flush, so a run whose count ends on a
                // multiple of 10 does not save twice.
                if (needSaving)
                {
                    MoveCacheableFilesToCardImageDirFromTemp(cacheableFileInfos);

                    SaveIndexFile();
                }
            }
        }

        /// <summary>
        /// Moves each downloaded file to its destination, overwriting an existing one, then creates
        /// the requested list and card thumbnails from the moved file.
        /// </summary>
        private void MoveCacheableFilesToCardImageDirFromTemp(List<CacheableFileInfo> cacheableFileInfos)
        {
            foreach (var cInfo in cacheableFileInfos)
            {
                MNPlatform.Inst.SystemFileHelper.MoveFile(cInfo.TempPath, cInfo.DestPath, true, false);
                if (cInfo.GenerateListThumbnail)
                {
                    MNPlatform.Inst.GenerateThumbnail(cInfo.DestPath, true);
                }
                if (cInfo.GenerateCardThumbnail)
                {
                    MNPlatform.Inst.GenerateThumbnail(cInfo.DestPath, false);
                }
            }
            // Emptying the list keeps the next batch, or the finally block, from moving the same
            // temp files again.
            cacheableFileInfos.Clear();
        }

        /// <summary>
        /// Builds cards from one chunk of data and returns download infos for the given fields,
        /// using the sizes in the cards' modified values. Used as the collection step for both
        /// offline and online pages.
        /// </summary>
        public IEnumerable<FileDownloadInfo> CollectFileDownloadInfos(Page page, Data data, IList<Field> fields)
        {
            var downloadInfos = new List<FileDownloadInfo>();

            var cards = data.CreateCards(page, false);
            foreach (var card in cards)
            {
                // As with list items, only the first field of each card is flagged for a list
                // thumbnail.
                var isListThumbnailNeeded = true;
                foreach (var field in fields)
                {
                    OnlineFileXml fileInfoToDelete;
                    OnlineFileXml newFileInfo;

                    GetCardFileDownloadingInfo(card, field, out fileInfoToDelete, out newFileInfo);
                    if (fileInfoToDelete != null || newFileInfo != null)
                    {
                        downloadInfos.Add(new FileDownloadInfo()
                            {
                                Field = field,
                                Key = card.Key,
                                KeyFilters = card.GetFilters(),
                                OldInfo = fileInfoToDelete,
                                NewInfo = newFileInfo,
                                IsListThumbnailNeeded = isListThumbnailNeeded
                            }
                        );
                    }
                    isListThumbnailNeeded = false;
                }
            }

            return downloadInfos;
        }

        /// <summary>
        /// Reads the blob-size value from the card's modified value and applies the same size
        /// comparison as for list items. The card must have an item for the size field, since the
        /// result is used without a null check.
        /// </summary>
        private void GetCardFileDownloadingInfo(Card.Card card, Field field, out OnlineFileXml fileInfoToDelete, out OnlineFileXml newFileInfo)
        {
            var cardItem = card.GetCardItemByField(card.Page.GetBlobSizeField(field));
            var newSize = cardItem.ValueModified.GetReal();
            GetDownloadingInfo(card.Page, field, card.Key, card.GetKeys(), card.IsInDelayedCreationPhase(), card.OfflineCardId, newSize, out fileInfoToDelete, out newFileInfo);
        }

        public bool HasOfflineBlob(Card.Card card, Field field)
        {
            return HasOfflineBlob(card.Page, card.OfflineCardId, field, card.GetKeys());
        }

        /// <summary>
        /// True when a cached online file exists for a cacheable blob field, or when an offline
        /// file entry exists for this card and field. For fields that are not cacheable blobs only
        /// the offline entry is checked.
        /// </summary>
        public bool HasOfflineBlob(Page page, OfflineCardId cardId,  Field field, IList<string> keys)
        {
            lock (Lock)
            {
                if (field.IsCacheableBlob)
                {
                    var fileId = CreateOnlineFileId(page, keys, field);
                    if (GetOnlineFileInfo(fileId) != null)
                    {
                        return true;
                    }
                }
                return GetOfflineFileInfo(page, field, cardId) != null;
            }
        }


        /// <summary>
        /// Does nothing when the card's page has no cacheable blob fields.
        /// </summary>
        public void DownloadCardFiles(IProgressView progressView, Card.Card card)
        {
            var cacheableFields = card.Page.GetCacheableBlobFields();
            if (cacheableFields.Count == 0)
            {
                return;
            }

            DownloadCardFiles(progressView, card, cacheableFields);
        }

        /// <summary>
        /// Single-field form; it runs through the same path as a whole-card download.
        /// </summary>
        public void DownloadCardFile(IProgressView progressView, Card.Card card, Field field)
        {
            DownloadCardFiles(progressView, card, new[] { field });
        }

        private void DownloadCardFiles(IProgressView progressView, Card.Card card, IList<Field> fields)
        {
            DownloadCardFiles(progressView, card, fields,
                (progress, showPageName, allFilesToDownload, cancellation) => DownloadFilesWithoutDeletion(progress, showPageName,
                    allFilesToDownload, cancellation));
        }

        /// <summary>
        /// Queues downloads for one card's fields and passes them to the given delegate with no
        /// cancellation object and without page names. The first field in the list is the only one
        /// flagged for a list thumbnail.
        /// </summary>
        public void DownloadCardFiles(IProgressView progressView, Card.Card card, IList<Field> fields,
            Action<IProgressView, bool, Dictionary<Page, List<FileDownloadInfo>>, BackgroundSyncCancellation>
                downloadFilesWithoutDeletionAction)
        {
            progressView.ProgressMessage = Strings.DOWNLOADING_CACHEABLE_FILES;

            var downloadInfos = new List<FileDownloadInfo>();

            // Set before the loop and cleared after the first field, whether or not that field
            // needs a download.
            bool isListThumbnailNeeded = true;
            foreach (var field in fields)
            {
                OnlineFileXml fileInfoToDelete;
                OnlineFileXml newFileInfo;

                GetCardFileDownloadingInfo(card, field, out fileInfoToDelete, out newFileInfo);
                if (fileInfoToDelete != null || newFileInfo != null)
                {
                    downloadInfos.Add(new FileDownloadInfo()
                        {
                            Field = field,
                            Key = card.Key,
                            KeyFilters = card.GetFilters(),
                            OldInfo = fileInfoToDelete,
                            NewInfo = newFileInfo,
                            IsListThumbnailNeeded = isListThumbnailNeeded
                        }
                    );
                }
                isListThumbnailNeeded = false;
            }

            var allFilesToDownload = new Dictionary<Page, List<FileDownloadInfo>>();
            allFilesToDownload[card.Page] = downloadInfos;

            downloadFilesWithoutDeletionAction(progressView, false, allFilesToDownload, null);
        }


        /// <summary>
        /// For each online page with cacheable blob fields, pages through the server data by
        /// bookmark key, collects download infos, then calls the download delegate for that page
        /// before moving on. Pages are handled one by one, so the delegate gets a dictionary
        /// holding only the current page.
        /// </summary>
        public void DownloadCacheableFilesForOnlinePages(IProgressView progressView, IList<Page> pages,
            BackgroundSyncCancellation cancellation, Func<Page, IList<FilterCriteria>, string, Data> downloadDataAction,
            Func<Page, Data, IList<Field>, IEnumerable<FileDownloadInfo>> collectFileDownloadInfosAction,
            Action<IProgressView, Dictionary<Page, List<FileDownloadInfo>>> downloadFilesWithoutDeletionAction)
        {
            var downloadInfos = new Dictionary<Page, List<FileDownloadInfo>>();

            var progressMessageData = Strings.DOWNLOADING_CACHEABLE_FILES_COLLECT_DATA;

            foreach (var page in pages)
            {
                // Cleared at the top of each pass, even for skipped pages, so earlier pages are
                // never passed to the delegate again.
                downloadInfos.Clear();

                if (page.IsOffline)
                {
                    continue;
                }

                var cacheableFields = page.GetCacheableBlobFields();
                if (cacheableFields.Count == 0)
                {
                    continue;
                }

                progressView.ProgressMessage = progressMessageData + "\n" + page.LocalizedName;
                var filters = new List<FilterCriteria>();
                var listFilter = new List.Filter.ListFilter();

                // Pages with a forced own field are read through that field's filter, so only
                // records matching the own filter have their files collected.
                if (OwnFilterHelper.HasForcedOwnField(page))
                {
                    Field forcedOwnField;
                    IFieldValue forcedOwnFieldValue;
                    OwnFilterHelper.GetOwnFieldAndValue(page, out forcedOwnField, out forcedOwnFieldValue);
                    if (forcedOwnField != null)
                    {
                        filters.Add(new FilterCriteria(forcedOwnField, forcedOwnFieldValue));
                    }
                }

                string bookmarkKey = null;
                var itemCount = 0;
                while (true)
                {
                    // The server call runs through CallSoap and is followed by a cancel check, so
                    // a cancel stops between chunks.
                    var data = cancellation.CallSoap(() => downloadDataAction(page, filters, bookmarkKey));
                    cancellation.Check();

                    if (!downloadInfos.ContainsKey(page))
                    {
                        downloadInfos[page] = new List<FileDownloadInfo>();
                    }

                    downloadInfos[page].AddRange(collectFileDownloadInfosAction(page, data, cacheableFields));

                    itemCount += data.Items.Count;
                    progressView.ProgressMessage = progressMessageData + "\n" + page.LocalizedName + "\n" + itemCount;
                    // A chunk smaller than the page's ChunkSize is the last; otherwise the next
                    // read continues after the last item's key.
                    if (data.Items.Count < page.ChunkSize)
                    {
                        break;
                    }
                    bookmarkKey = data.Items.Last().Key;
                }

                // Downloads happen per page, right after that page's infos are collected.
                downloadFilesWithoutDeletionAction(progressView, downloadInfos);
            }
        }


        private void DeleteFile(OnlineFileXml fileInfo)
        {
            DeleteFile(fileInfo.Name);
        }

        private void DeleteFile(OfflineFileXml fileInfo)
        {
            DeleteFile(fileInfo.Name);
        }

        /// <summary>
        /// Deletes every file in the card images directory whose name starts with the stem of name.
        /// Example: "abc.jpg" removes "abc.jpg" and "abc_small.jpg", but also any other file whose
        /// name begins with "abc".
        /// </summary>
        private void DeleteFile(string name)
        {
            var nameWithoutExt = GetFileNameId(name);
            MNPlatform.Inst.SystemFileHelper.DeleteFiles(_FileHelper.GetCardImagesDir(), nameWithoutExt + "*", true);
        }

        public void DeleteOfflineFile(Card.Card card, Field field)
        {
            lock (Lock)
            {
                var fileInfo = GetOfflineFileInfo(card.Page, field, card.OfflineCardId);
                if (fileInfo == null)
                {
                    return;
                }
                var offlineFileId = CreateOfflineFileId(card.Page, field, card.OfflineCardId);
                DeleteOfflineFile(fileInfo, offlineFileId, true);
            }
        }

        /// <summary>
        /// Removes the cached copy (when the entry has a Name), the captured file for the entry's
        /// ChangeLogId and the index entry. Callers that delete many entries pass false and save
        /// once at the end.
        /// </summary>
        private void DeleteOfflineFile(OfflineFileXml fileInfo, string offlineFileId, bool saveIndexFile)
        {
            lock (Lock)
            {
                if (fileInfo.Name != null)
                {
                    DeleteFile(fileInfo);
                }
                _OfflineFileHelper.DeleteFile(fileInfo.ChangeLogId);
                _OfflineFiles.Remove(offlineFileId);
                if (saveIndexFile)
                {
                    SaveIndexFile();
                }
            }
        }

        /// <summary>
        /// Removes all offline entries and their files. The map is copied with ToList because
        /// DeleteOfflineFile removes entries while the loop runs; the finally block saves the index
        /// even when a delete fails.
        /// </summary>
        public void DeleteOfflineFiles()
        {
            lock (Lock)
            {
                try
                {
                    foreach (var keyValuePair in _OfflineFiles.ToList())
                    {
                        DeleteOfflineFile(keyValuePair.Value, keyValuePair.Key, false);
                    }
                }
                finally
                {
                    SaveIndexFile();
                }
            }
        }

        /// <summary>
        /// Deletes only offline entries with the given change-log id. Matches are gathered first
        /// because the map cannot change while being enumerated.
        /// </summary>
        public void DeleteOfflineFiles(int changeLogId)
        {
            lock (Lock)
            {
                try
                {
                    var filesToDelete = new List<KeyValuePair<string, OfflineFileXml>>();

                    foreach (var keyValuePair in _OfflineFiles)
                    {
                        if (keyValuePair.Value.ChangeLogId == changeLogId)
                        {
                            filesToDelete.Add(keyValuePair);
                        }
                    }

                    foreach (var keyValuePair in filesToDelete)
                    {
                        DeleteOfflineFile(keyValuePair.Value, keyValuePair.Key, false);
                    }
                }
                finally
                {
                    SaveIndexFile();
                }
            }
        }

        /// <summary>
        /// With onlineOnly, deletes each online entry's files, clears the online map, then sweeps
        /// the directory and deletes every file that neither is the index nor starts with the stem
        /// of a named offline entry. Without it, clears both maps and deletes all cache files and
        /// the index file.
        /// </summary>
        public void DeleteFiles(bool onlineOnly)
        {
            lock (Lock)
            {
                if (onlineOnly)
                {
                    var needToSave = false;
                    try
                    {
                        foreach (var fileInfo in _OnlineFiles.Values)
                        {
                            needToSave = true;
                            DeleteFile(fileInfo);
                        }

                        // The save in the finally block runs only when at least one online entry
                        // existed, so an empty online map leaves the index file unchanged.
                        _OnlineFiles.Clear();
                    }
                    finally
                    {
                        if (needToSave)
                        {
                            SaveIndexFile();
                        }
                    }


                    // The names are used as bare file names: they are compared with
                    // INDEX_FILE_NAME and combined with the directory before deletion.
                    foreach (var file in MNPlatform.Inst.SystemFileHelper.GetFiles(_FileHelper.GetCardImagesDir(),
                            "*.*"))
                    {
                        if (file == INDEX_FILE_NAME)
                        {
                            continue;
                        }

                        bool myFile = false;

                        // Offline entries without a Name protect no files, so a captured file's
                        // cached copy survives only when its entry has a Name.
                        foreach (var fileInfo in _OfflineFiles.Values.Where(fi => fi.Name != null))
                        {
                            if (file.StartsWith(GetFileNameId(fileInfo.Name)))
                            {
                                myFile = true;
                                break;
                            }
                        }
                        if (!myFile)
                        {
                            MNPlatform.Inst.SystemFileHelper.DeleteFile(MNPlatform.Inst.SystemFileHelper.CombinePath(_FileHelper.GetCardImagesDir(), file));
                        }
                    }
                }
                else
                {
                    // Maps are cleared before the files go; the index file is deleted rather than
                    // rewritten, so the next LoadIndexFile starts empty.
                    _OfflineFiles.Clear();
                    _OnlineFiles.Clear();
                    var systemFileHelper = MNPlatform.Inst.SystemFileHelper;
                    systemFileHelper.DeleteAllFiles(_FileHelper.GetCardImagesDir(), true);
                    systemFileHelper.DeleteFile(CreateIndexFilePath());
                }
            }
        }

        /// <summary>
        /// Removes the cached online file for one card and field, looked up by the card's server
        /// keys, and saves the index. Does nothing when no entry exists.
        /// </summary>
        public void DeleteOnlineFile(Card.Card card, Field field)
        {
            lock (Lock)
            {
                var fileId = CreateOnlineFileId(card.Page, card.GetKeys(), field);

                var fileInfo = GetOnlineFileInfo(fileId);
                if (fileInfo == null)
                {
                    return;
                }

                DeleteOnlineFile(fileInfo, fileId, true);
            }
        }

        /// <summary>
        /// Each field's delete saves the index on its own, so a card with several cached fields
        /// writes the index once per removed entry.
        /// </summary>
        public void DeleteOnlineFiles(Card.Card card)
        {
            lock (Lock)
            {
                foreach (var field in card.Page.GetCacheableBlobFields())
                {
                    DeleteOnlineFile(card, field);
                }
            }
        }

        /// <summary>
        /// Same steps as the offline variant but without any captured file to remove.
        /// </summary>
        private void DeleteOnlineFile(OnlineFileXml fileInfo, string fileId, bool saveIndexFile)
        {
            lock (Lock)
            {
                if (fileInfo.Name != null)
                {
                    DeleteFile(fileInfo);
                }
                _OnlineFiles.Remove(fileId);
                if (saveIndexFile)
                {
                    SaveIndexFile();
                }
            }
        }

        /// <summary>
        /// One id per offline entry, so an id shared by several entries appears more than once. The
        /// keys are copied to an array before indexing into the map.
        /// </summary>
        public IList<int> GetOfflineFileChangeLogIds()
        {
            var changeLogIds = new List<int>();

            lock (Lock)
            {
                foreach (var fileId in _OfflineFiles.Keys.ToArray())
                {
                    OfflineFileXml info = _OfflineFiles[fileId];
                    changeLogIds.Add(info.ChangeLogId);
                }
            }
            return changeLogIds;
        }

        /// <summary>
        /// A GUID string, used both as a new cache file name and as the stem DeleteFile matches on.
        /// </summary>
        private static string CreateRandomFileNameWithoutExt()
        {
            return Guid.NewGuid().ToString();
        }

        private string CreateIndexFilePath()
        {
            return MNPlatform.Inst.SystemFileHelper.CombinePath(_FileHelper.GetCardImagesDir(), INDEX_FILE_NAME);
        }

        private string CreateFilePath(string name)
        {
            return MNPlatform.Inst.SystemFileHelper.CombinePath(_FileHelper.GetCardImagesDir(), name);
        }

        /// <summary>
        /// Prefers an offline file for this card when a card id is given and an entry exists;
        /// otherwise returns the online cached path, which is null unless the cached size matches.
        /// </summary>
        public string GetFilePath(Page page, ListItem listItem, OfflineCardId cardId, Field field)
        {
            lock (Lock)
            {
                if (cardId != null && GetOfflineFileInfo(page, field, cardId) != null)
                {
                    return GetOfflineFilePath(page, field, cardId);
                }
                return GetOnlineFilePath(page, listItem, field);
            }
        }

        /// <summary>
        /// Reads the server size from the list item's blob-size field; without that field the size
        /// stays null and any cached entry is returned.
        /// </summary>
        public string GetOnlineFilePath(Page page, ListItem listItem, Field field)
        {
            lock (Lock)
            {
                string size = null;
                var sizeFieldValue = listItem.GetFieldByName(page.GetBlobSizeField(field).Name);
                if (sizeFieldValue != null)
                {
                    size = sizeFieldValue.Value;
                }

                return GetOnlineFilePath(page, listItem.GetKeys(), field, size);
            }
        }

        public string GetOnlineFilePath(Card.Card card, Field field)
        {
            string name;
            return GetOnlineFilePathAndName(card, field, out name);
        }

        /// <summary>
        /// Returns null when the page has no blob-size field for this field. A missing card item
        /// leaves the size null, which accepts any cached entry.
        /// </summary>
        public string GetOnlineFilePathAndName(Card.Card card, Field field, out string name)
        {
            lock (Lock)
            {
                name = null;
                var blobSizeField = card.Page.GetBlobSizeField(field);
                if (blobSizeField == null)
                {
                    return null;
                }
                string size = null;
                CardItem item = card.GetCardItemByField(blobSizeField);
                if (item != null)
                {
                    size = item.ValueModified.GetReal();
                }

                return GetOnlineFilePathAndName(card.Page, card.GetKeys(), field, size, out name);
            }
        }

        public string GetOnlineFilePath(Page page, IList<string> keys, Field field, string size)
        {
            string name;
            return GetOnlineFilePathAndName(page, keys, field, size, out name);
        }

        /// <summary>
        /// Returns the cached path and original name only while the cache is current. A null size
        /// returns the entry as is; "0" means the server has no file and gives null; a different
        /// size means the cache is stale and gives null. Example: cached "1024" and size "2048"
        /// return null, so the caller does not open an outdated file.
        /// </summary>
        public string GetOnlineFilePathAndName(Page page, IList<string> keys, Field field, string size, out string name)
        {
            lock (Lock)
            {
                name = null;

                var fileId = CreateOnlineFileId(page, keys, field);
            
                var fileInfo = GetOnlineFileInfo(fileId);
                if (fileInfo == null)
                {
                    return null;
                }

                if (size == null)
                {
                    name = fileInfo.OriName;
                    return CreateFilePath(fileInfo.Name);
                }

                if (size == "0")
                {
                    return null;
                }
            
                if (size != fileInfo.Size)
                {
                    return null;
                }

                name = fileInfo.OriName;
                return CreateFilePath(fileInfo.Name);
            }
        }

        public string GetOfflineFilePath(Page page, Field field, OfflineCardId cardId)
        {
            string name;
            return GetOfflineFilePathAndName(page, field, cardId, out name);
        }

        /// <summary>
        /// The path comes from OfflineFileHelper by the entry's change-log id, so it points at the
        /// captured file, not at the cache directory.
        /// </summary>
        public string GetOfflineFilePathAndName(Page page, Field field, OfflineCardId cardId, out string name)
        {
            lock (Lock)
            {
                name = null;
                var offlineFileInfo = GetOfflineFileInfo(page, field, cardId);
                if (offlineFileInfo == null)
                {
                    return null;
                }
                name = offlineFileInfo.OriName;
                return _OfflineFileHelper.GetFilePath(offlineFileInfo.ChangeLogId);
            }
        }

        public string GetFilePath(Card.Card card, Field field)
        {
            string name;
            return GetFilePathAndName(card, field, out name);
        }

        public string GetFilePathAndName(Card.Card card, Field field, out string name)
        {
            return GetFilePathAndName(card, card.Page, card.OfflineCardId, field, out name);
        }

        /// <summary>
        /// Tries the offline entry first; a card still in its delayed creation phase has no server
        /// record yet, so no online lookup is made and null is returned.
        /// </summary>
        public string GetFilePathAndName(Card.Card card, Page page, OfflineCardId cardId, Field field, out string name)
        {
            lock (Lock)
            {
                name = null;
                if (cardId != null && GetOfflineFileInfo(page, field, cardId) != null)
                {
                    return GetOfflineFilePathAndName(page, field, cardId, out name);
                }
                
                if (card.IsInDelayedCreationPhase())
                {
                    return null;
                }
                return GetOnlineFilePathAndName(card, field, out name);
            }
        }

        /// <summary>
        /// Builds the online map key from page name, field name and every record key in order.
        /// Example: page "Orders", field "Photo" and keys "7" and "A" give "Orders_Photo" followed
        /// by the separator and "7", then the separator and "A", before XmlHelper.EncodeString is
        /// applied.
        /// </summary>
        private static string CreateOnlineFileId(Page page, IList<string> keys, Field field)
        {
            var id = new StringBuilder(string.Format("{0}_{1}", page.Name, field.Name));
            foreach (var key in keys)
            {
                id.Append(KEY_SEPARATOR);
                id.Append(key);
            }            
            return XmlHelper.EncodeString(id.ToString());
        }

        /// <summary>
        /// Example: page "Orders", field "Photo", offline card 5 give "Orders_Photo_5". A null card
        /// id uses Int32.MinValue, so all null-id lookups for a page and field share one key.
        /// </summary>
        private static string CreateOfflineFileId(Page page, Field field, OfflineCardId cardId)
        {
            return string.Format("{0}_{1}_{2}", page.Name, field.Name, cardId == null ? Int32.MinValue : cardId.Value);
        }

        /// <summary>
        /// Starts with empty maps and fills them from the index when it exists and is not empty.
        /// When the index lacks the PageNameUsedInOnlineId flag, online entries and unmatched files
        /// are removed through DeleteFiles(true); its save writes the flag as true only if there
        /// was at least one online entry.
        /// </summary>
        private void LoadIndexFile()
        {
            lock (Lock)
            {
                _OnlineFiles = new Dictionary<string, OnlineFileXml>();
                _OfflineFiles = new Dictionary<string, OfflineFileXml>();

                // A missing directory means no cache yet; it is created and loading stops with
                // empty maps.
                if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(_FileHelper.GetCardImagesDir()))
                {
                    MNPlatform.Inst.SystemFileHelper.CreateDirectory(_FileHelper.GetCardImagesDir());
                    return;
                }
                var indexFilePath = CreateIndexFilePath();
                if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(indexFilePath))
                {
                    return;
                }

                CacheableFilesXml files;
                using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(indexFilePath))
                {
                    // A zero-length index would fail to deserialize, so it is treated as an empty
                    // cache.
                    if (stream.Length == 0)
                    {
                        return;
                    }
                    files = CacheableFilesXml.ReadFrom(stream);
                   
                }

                if (files.OnlinePictures != null)
                {
                    foreach (var fileInfo in files.OnlinePictures)
                    {
                        _OnlineFiles[fileInfo.Id] = fileInfo;
                    }
                }

                if (files.OfflinePictures != null)
                {
                    foreach (var fileInfo in files.OfflinePictures)
                    {
                        _OfflineFiles[fileInfo.Id] = fileInfo;
                    }
                }

                // DeleteFiles takes the same Lock again, which the reentrant Monitor allows while
                // this method still holds it.
                if (!files.PageNameUsedInOnlineId)
                {
                    DeleteFiles(true);
                }
            }
        }

        private void SaveIndexFile()
        {
            lock (Lock)
            {
                SaveIndexFile(CreateIndexFilePath(), _OnlineFiles, _OfflineFiles);
            }
        }

        /// <summary>
        /// Writes both maps to the given path as one XML document, replacing its content through
        /// MNFileAccess.WriteNew. Being static, it can write maps other than an instance's own.
        /// </summary>
        public static void SaveIndexFile(string path, Dictionary<string, OnlineFileXml> onlineFiles, Dictionary<string, OfflineFileXml> offlineFiles)
        {
            lock (Lock)
            {
                var files = new CacheableFilesXml();
                files.OnlinePictures = new List<OnlineFileXml>(onlineFiles.Values);
                files.OfflinePictures = new List<OfflineFileXml>(offlineFiles.Values);
                // Always set, so every index saved here is read back without the cleanup in
                // LoadIndexFile.
                files.PageNameUsedInOnlineId = true;

                using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(path, MNFileAccess.WriteNew))
                {
                    files.WriteTo(stream);
                }
            }
        }

        /// <summary>
        /// Cuts the name at its last dot. Examples: "abc.jpg" gives "abc", "a.b.c" gives "a.b", and
        /// "abc" stays "abc".
        /// </summary>
        private static string GetFileNameId(string name)
        {
            var dotIndex = name.LastIndexOf(".");
            if (dotIndex == -1)
            {
                return name;
            }
            return name.Substring(0, dotIndex);
        }

        private OnlineFileXml GetOnlineFileInfo(string fileId)
        {
            lock (Lock)
            {
                if (!_OnlineFiles.ContainsKey(fileId))
                {
                    return null;
                }
                return _OnlineFiles[fileId];
            }
        }

        private OfflineFileXml GetOfflineFileInfo(Page page, Field field, OfflineCardId cardId)
        {
            var offlineFileId = CreateOfflineFileId(page, field, cardId);
            return GetOfflineFileInfo(offlineFileId);
        }

        private OfflineFileXml GetOfflineFileInfo(string fileId)
        {
            lock (Lock)
            {
                if (!_OfflineFiles.ContainsKey(fileId))
                {
                    return null;
                }
                return _OfflineFiles[fileId];
            }
        }


        /// <summary>
        /// Serialized form of the index: a CardPicturesRoot element holding the flag, an Online
        /// list and an Offline list whose items are both named CP.
        /// </summary>
        [XmlRootAttribute("CardPicturesRoot", IsNullable = false)]
        public class CacheableFilesXml
        {
            /// <summary>
            /// False when the element is absent from a loaded index, which triggers the online
            /// cleanup in LoadIndexFile.
            /// </summary>
            public bool PageNameUsedInOnlineId { get; set; }


            [XmlArray("Online", IsNullable = false)]
            [XmlArrayItem(typeof(OnlineFileXml), ElementName = "CP")]
            public List<OnlineFileXml> OnlinePictures
            {
                get;
                set;
            }

            [XmlArray("Offline", IsNullable = false)]
            [XmlArrayItem(typeof(OfflineFileXml), ElementName = "CP")]
            public List<OfflineFileXml> OfflinePictures
            {
                get;
                set;
            }

            public void WriteTo(Stream stream)
            {
                var serializer = new XmlSerializer(typeof(CacheableFilesXml));
                serializer.Serialize(stream, this);
            }

            public static CacheableFilesXml ReadFrom(Stream stream)
            {
                var deserializer = new XmlSerializer(typeof(CacheableFilesXml));

                return (CacheableFilesXml)deserializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// One cached online file: Id is the map key, Name the file name in the cache directory,
        /// OriName the server's file name and Size the server size text used to detect stale files.
        /// </summary>
        public class OnlineFileXml
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string OriName { get; set; }
            public string Size { get; set; }
        }

        /// <summary>
        /// One captured file: Name is only set for entries read from an index that had it, and
        /// ChangeLogId locates the captured file in OfflineFileHelper.
        /// </summary>
        public class OfflineFileXml
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string OriName { get; set; }
            public int ChangeLogId { get; set; }
        }

        /// <summary>
        /// One queued download: Key and KeyFilters identify the server record for the blob call,
        /// NewInfo is the entry to fill, and OldInfo is the entry it replaces.
        /// </summary>
        public class FileDownloadInfo
        {
            public string Key { get; set; }
            public IList<FilterCriteria> KeyFilters { get; set; }

            public Field Field { get; set; }

            public OnlineFileXml OldInfo { get; set; }
            public OnlineFileXml NewInfo { get; set; }
            public bool IsListThumbnailNeeded { get; set; }
        }

        /// <summary>
        /// Pairs a downloaded temp file with its destination in the cache and records which
        /// thumbnails to create after the move.
        /// </summary>
        private class CacheableFileInfo
        {
            public CacheableFileInfo(string tempPath, string destPath)
            {
                TempPath = tempPath;
                DestPath = destPath;
            }

            public string TempPath { get; set; }
            public string DestPath { get; set; }
            public bool GenerateListThumbnail { get; set; }
            public bool GenerateCardThumbnail { get; set; }
        }
    }
}
