/*
 * Keeps a local cache of blob files (images, PDFs and other files) for records of pages, tracked
 * in two dictionaries. The online dictionary holds files downloaded from the server, keyed by
 * page, field and record keys. The offline dictionary holds files attached to local change-log
 * entries, keyed by page, field and offline card id. Both dictionaries are loaded from an XML
 * index file in the card images directory at construction and are rewritten to it after most
 * changes. Downloads first build FileDownloadInfo entries by comparing the size reported in each
 * field's blob size field with the cached Size, then fetch every new file and register it. All
 * access to the dictionaries is serialized through the static Lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.Card;
using AldeLin.Offline;
using AldeLin.Database;
using AldeLin.List;
using System.IO;
using AldeLin.Resources.Helper;
using AldeLin.Resources.ResourceUtils;
using AldeLin.Synchronization;

namespace AldeLin
{
    /// <summary>
    /// Each instance has its own dictionaries, filled from the index file when it is constructed,
    /// but every instance shares the one static Lock and the same index file path.
    /// </summary>
    public class CacheableFileDownloader
    {
        /// <summary>
        /// Batch size for dbManager.GetData in DownloadOfflineFiles; a batch shorter than this is
        /// treated as the last one.
        /// </summary>
        private const int MAX_LOAD_ITEM_NUMBER = 100;
        public const string CARD_IMAGE_DIR = "CardImages";
        public const string INDEX_FILE_NAME = "Index.xml";
        /// <summary>
        /// Written before each key value in online ids, so the page_field prefix and all key values
        /// are joined into a single string.
        /// </summary>
        private const string KEY_SEPARATOR = "#@^%8$*";

        /// <summary>
        /// Keyed by CreateOnlineFileId. Name is the file name inside the card images directory, and
        /// Size is the server size string used to detect a changed file.
        /// </summary>
        private Dictionary<string, OnlineFileXml> _OnlineFiles;
        /// <summary>
        /// Keyed by CreateOfflineFileId; the file itself is located through the entry's ChangeLogId
        /// via OfflineFileHelper.
        /// </summary>
        private Dictionary<string, OfflineFileXml> _OfflineFiles;

        private OfflineFileHelper _OfflineFileHelper;

        /// <summary>
        /// Static, so all instances and the static SaveIndexFile are serialized together. C# locks
        /// are reentrant, so the nested lock calls here (for example DeleteOfflineFiles calling
        /// DeleteOfflineFile and SaveIndexFile) do not deadlock on the same thread.
        /// </summary>
        public static object Lock = new object();
        private readonly IFileHelper _FileHelper;

        /// <summary>
        /// One pending change for one field of one record. OldInfo is the cached entry being
        /// replaced or cleared and NewInfo is the entry to fetch; an entry is only collected when
        /// at least one of them is set.
        /// </summary>
        private class FileDownloadInfo
        {
            public string Key { get; set; }
            public Model.Configuration.Field Field { get; set; }
            public CacheableFileDownloader.OnlineFileXml OldInfo { get; set; }
            public CacheableFileDownloader.OnlineFileXml NewInfo { get; set; }
        }

        /// <summary>
        /// LoadIndexFile runs here, so both dictionaries exist before any other method is called.
        /// </summary>
        public CacheableFileDownloader(IFileHelper fileHelper)
        {
            _FileHelper = fileHelper;
            _OfflineFileHelper = new OfflineFileHelper(fileHelper);
            LoadIndexFile();
        }
        /// <summary>
        /// Registers a file attached offline for a page, field and card, replacing any earlier
        /// entry for the same id and deleting that entry's cached file if it has a Name. The new
        /// entry leaves Name unset, so its path is later resolved from changeLogId; filePath is
        /// only read to get the original name when fileName is null.
        /// </summary>
        public void AddOfflineFile(int changeLogId, Page page, Field field, OfflineCardId cardId, String filePath, String fileName)
        {
            lock (Lock)
            {
                string offlineFileId = CreateOfflineFileId(page, field, cardId);

                OfflineFileXml fileInfo = GetOfflineFileInfo(offlineFileId);
                if (fileInfo != null)
                {
                    if (fileInfo.Name != null)
                    {
                        DeleteFile(fileInfo);
                    }
                    _OfflineFiles.Remove(offlineFileId);
                }

                fileInfo = new OfflineFileXml();
                fileInfo.ChangeLogId = changeLogId;
                fileInfo.Id = offlineFileId;
                fileInfo.OriName = fileName == null ? MNPlatform.Inst.SystemFileHelper.GetFileName(filePath) : fileName;
                _OfflineFiles[offlineFileId] = fileInfo;
                this.SaveIndexFile();
            }
        }

        /// <summary>
        /// Turns the offline file of a synced card into an online cache entry. The file is copied
        /// from the change-log location into the card images directory, registered under an id
        /// built from the card's keys, and the source file is deleted afterwards. Nothing happens
        /// if the card has no offline entry for this field.
        /// </summary>
        public void MoveOfflineFileToOnline(Card.Card card, Field field, int changeLogId)
        {
            lock (Lock)
            {
                OfflineFileXml offlineFileInfo = GetOfflineFileInfo(card.Page, field, card.OfflineCardId);
                if (offlineFileInfo == null)
                {
                    return;
                }

                var name = offlineFileInfo.Name;
                // The source path comes from the changeLogId argument, not from the offline
                // entry's own ChangeLogId.
                var sourcePath = _OfflineFileHelper.GetFilePath(changeLogId);

                // Offline entries normally have no Name, so a GUID name is created and the source
                // path's extension is appended after a dot when there is one.
                if (name == null)
                {
                    name = CreateRandomFileNameWithoutExt();
                    if (sourcePath != null)
                    {
                        var ext = MNPlatform.Inst.SystemFileHelper.GetFileExtension(sourcePath);
                        if (!string.IsNullOrEmpty(ext))
                        {
                            name = name + "." + ext;
                        }
                    }
                }
                var destinationPath = CreateFilePath(name);

                // When the change log has no file path, nothing is copied and Size stays null, but
                // the online entry is still registered and the offline entry is removed.
                if (sourcePath != null)
                {
                    MNPlatform.Inst.SystemFileHelper.CopyFile(sourcePath, destinationPath, true);
                }
                
                var onlineFileId = CreateOnlineFileId(card.Page, card.GetKeys(), field);
                var onlineFileInfo = new OnlineFileXml();
                onlineFileInfo.Name = name;
                onlineFileInfo.Id = onlineFileId;
                if (sourcePath != null)
                {
                    // Size is taken from the copied destination file and stored as a string,
                    // because it is later compared verbatim with the size string from the server.
                    onlineFileInfo.Size = string.Empty + MNPlatform.Inst.SystemFileHelper.GetFileSize(destinationPath, true);
                }

                string offlineFileId = CreateOfflineFileId(card.Page, field, card.OfflineCardId);

                // An existing online entry with the same id is overwritten.
                _OnlineFiles[onlineFileId] = onlineFileInfo;
                _OfflineFiles.Remove(offlineFileId);
                if (sourcePath != null)
                {
                    // The source is only deleted after the copy, so a failed copy leaves it in
                    // place.
                    MNPlatform.Inst.SystemFileHelper.DeleteFile(sourcePath);
                }

                this.SaveIndexFile();
            }
        }

        /// <summary>
        /// Used for list views. Only visible cacheable image fields are checked, and the size comes
        /// from the list item's blob size field. A missing size field gives a null size, which
        /// GetDownloadingInfo treats as nothing to do.
        /// </summary>
        public void DownloadImageFiles(IProgressView progressView, Page page, IList<ListItem> listItems)
        {
            var cacheableImageFields = page.GetCacheableImageFields().Where(f => f.IsVisible).ToList();
            if (cacheableImageFields.Count == 0)
            {
                return;
            }

            progressView.ProgressMessage = Resources.Strings.Strings.DOWNLOADING_CACHEABLE_IMAGES;

            // collect fileinfo to delete and file info to download
            List<CacheableFileDownloader.FileDownloadInfo> allFilesToDownload = new List<FileDownloadInfo>();
            foreach (var listItem in listItems)
            {
                foreach (var field in cacheableImageFields)
                {
                    ListItemField customFileSizeField = listItem.GetFieldByName(page.GetBlobSizeField(field).Name);
                    string size = customFileSizeField == null ? null : customFileSizeField.Value;
                    OnlineFileXml fileInfoToDelete, newFileInfo;
                    GetDownloadingInfo(page, field, listItem.Key, listItem.GetKeys(), false, listItem.OfflineCardId, size, out fileInfoToDelete, out newFileInfo);

                    if (fileInfoToDelete != null || newFileInfo != null)
                    {
                        allFilesToDownload.Add(new FileDownloadInfo
                        {
                            Field = field,
                            Key = listItem.Key,
                            OldInfo = fileInfoToDelete,
                            NewInfo = newFileInfo
                        });
                    }
                }
            }

            // Wrapped as a single-page batch with no page name in the progress text and no
            // cancellation.
            DownloadFilesWithoutDeletion(progressView, false, new Dictionary<Page, List<FileDownloadInfo>> { { page, allFilesToDownload } }, null);
        }

        /// <summary>
        /// Decides what to do for one field of one record from the server size string. If the size
        /// is null or empty, nothing happens. If it is "0", any cached entry is marked for deletion
        /// and nothing is fetched. If it equals the cached Size, nothing happens. In every other
        /// case a new entry is created, with the cached entry (if any) as the old one. Example:
        /// cached Size "2048" and newSize "4096" give OldInfo = the cached entry and NewInfo with
        /// Size "4096".
        /// </summary>
        private void GetDownloadingInfo(Page page, Field field, string key, IList<string> keys, bool isInDelayedCreationPhase, OfflineCardId cardId, string newSize, out OnlineFileXml fileInfoToDelete, out OnlineFileXml newFileInfo)
        {
            fileInfoToDelete = null;
            newFileInfo = null;
            if (string.IsNullOrEmpty(newSize))
            {
                return;
            }

            var onlineFileId = CreateOnlineFileId(page, keys, field);
            OnlineFileXml fileInfo = GetOnlineFileInfo(onlineFileId);
            if (newSize == "0")
            {
                if (fileInfo == null)
                {
                    return;
                }
                fileInfoToDelete = fileInfo;
                return;
            }

            if (fileInfo != null)
            {
                if (newSize == fileInfo.Size)
                {
                    return;
                }
                fileInfoToDelete = fileInfo;
            }

            // The name has no extension yet; DownloadFile adds it once the server file name is
            // known.
            var name = CreateRandomFileNameWithoutExt();

            newFileInfo = new OnlineFileXml();
            newFileInfo.Id = onlineFileId;
            newFileInfo.Size = newSize;
            newFileInfo.Name = name;
        }

        /// <summary>
        /// Downloads the blob into a GUID-named file in the temp directory, chooses an extension,
        /// then moves the file to pathWithoutExt plus that extension and returns the final path.
        /// When a cancellation is given, the request runs through cancellation.CallSoap. The name
        /// out value is the file name reported by the server.
        /// </summary>
        private string DownloadFile(Page page, string key, Field field, string pathWithoutExt, BackgroundSyncCancellation cancellation, out string name)
        {
            string path;
            string tempPath = Path.Combine(_FileHelper.GetTempDirectory(), Guid.NewGuid().ToString());

            if (cancellation == null)
            {
                name = new FunctionExecuter().ExecuteBlob(page.Name, field, key, FunctionExecuter.BlobFunctionMode.EXP, null, null, tempPath).FileName;
            }
            else
            {
                name = cancellation.CallSoap(() => new FunctionExecuter().ExecuteBlob(page.Name, field, key, FunctionExecuter.BlobFunctionMode.EXP, null, null, tempPath)).FileName;
            }

            // When a field that is not a cacheable file comes back without a name, the extension
            // is chosen by field kind: jpg for images, pdf for PDFs, and xls otherwise.
            if (!field.IsCacheableFile && string.IsNullOrEmpty(name))
            {
                // inline image file
                string type;

                if (field.IsCacheableImage)
                {
                    type = "jpg";
                }
                else if (field.IsCacheablePDF)
                {
                    type = "pdf";
                }
                else
                {
                    type = "xls";
                }

                path = pathWithoutExt + "." + type;
            }
            else
            {
                // In all other cases the extension comes from the server-reported name, for
                // example "report.pdf" gives pathWithoutExt + ".pdf".
                var ext = MNPlatform.Inst.SystemFileHelper.GetFileExtension(name);
                path = pathWithoutExt + "." + ext;
            }
            
            MNPlatform.Inst.SystemFileHelper.MoveFile(tempPath, path, true, false);

            return path;
        }

        /// <summary>
        /// Scans every offline page that has cacheable blob fields. Records are read from the local
        /// database in batches, starting at offline card id 1, and the files they need are then
        /// downloaded in one pass. cancellation is dereferenced directly here, so callers must pass
        /// a non-null instance.
        /// </summary>
        public void DownloadOfflineFiles(IProgressView progressView, IList<Page> pages, BackgroundSyncCancellation cancellation, IDatabaseManager dbManager)
        {
            bool hasFileToDownloadProgressMessage = false;

            // collect fileinfo to delete and file info to download
            Dictionary<Page, List<FileDownloadInfo>> allFilesToDownload = new Dictionary<Page, List<FileDownloadInfo>>();
            foreach (var page in pages)
            {
                if (!page.IsOffline)
                {
                    continue;
                }
                var cacheableBlobFields = page.GetCacheableBlobFields();
                if (cacheableBlobFields.Count == 0)
                {
                    continue;
                }

                // The progress message is set once, on the first page that has blob fields.
                if (!hasFileToDownloadProgressMessage)
                {
                    progressView.ProgressMessage = Resources.Strings.Strings.DOWNLOADING_CACHEABLE_FILES;
                    hasFileToDownloadProgressMessage = true;
                }

                var offlineCardId = new OfflineCardId(1);
                while (true)
                {
                    var data = dbManager.GetData(page, offlineCardId, MAX_LOAD_ITEM_NUMBER);
                    // Checked after each batch, so a cancel takes effect before more cards are
                    // collected.
                    cancellation.Check();
                    if (!allFilesToDownload.ContainsKey(page))
                    {
                        allFilesToDownload[page] = new List<FileDownloadInfo>();
                    }
                    allFilesToDownload[page].AddRange(CollectFileDownloadInfos(page, data, cacheableBlobFields));

                    if (data.Items.Length < MAX_LOAD_ITEM_NUMBER)
                    {
                        break;
                    }

                    // The next batch starts just after the last id read; for example, a full batch
                    // ending at id 250 makes the next one start at 251.
                    offlineCardId = new OfflineCardId(data.Items.Last().OfflineCardId.Value + 1);
                }
            }

            DownloadFilesWithoutDeletion(progressView, true, allFilesToDownload, cancellation);
        }

        /// <summary>
        /// Downloads only the entries with a NewInfo and registers each one right after it arrives;
        /// entries with only an OldInfo are not acted on here. The progress text is the base
        /// message, then "page / pages" when showPageName is set and more than one page has files,
        /// then the page name, then "file / files". Example: 3 pages with files, the 2nd page
        /// holding 5 files, at its 3rd file gives "...\n2 / 3\n&lt;page&gt;\n3 / 5".
        /// </summary>
        private void DownloadFilesWithoutDeletion(IProgressView progressView, bool showPageName, Dictionary<Page, List<FileDownloadInfo>> allFilesToDownload,  BackgroundSyncCancellation cancellation)
        {
            // Counts only pages with at least one file to fetch, so that pageCount and
            // numberOfPages agree.
            int numberOfPages = allFilesToDownload.Count(p => p.Value.Any(i => i.NewInfo != null));
            bool indexFileShouldBeSaved = false;
            try
            {
                int pageCount = 0;
                foreach (var page in allFilesToDownload.Keys)
                {
                    var filesToDownload = allFilesToDownload[page].Where(inf => inf.NewInfo != null).ToList();
                    if (filesToDownload.Count > 0)
                    {
                        pageCount++;
                    }
                    for (int j = 0; j < filesToDownload.Count; j++)
                    {
                        string progressMessage = Resources.Strings.Strings.DOWNLOADING_CACHEABLE_FILES;
                        if (showPageName)
                        {
                            if (numberOfPages > 1)
                            {
                                progressMessage += String.Format("\n{0} / {1}", pageCount, numberOfPages);
                            }
                            progressMessage += String.Format("\n{0}", page.LocalizedName);
                        }
                        progressMessage += String.Format("\n{0} / {1}", j + 1, filesToDownload.Count);
                        var info = filesToDownload[j];

                        progressView.ProgressMessage = progressMessage;

                        // The GUID name chosen in GetDownloadingInfo becomes the path prefix of
                        // the stored file.
                        string pathWithoutExt = CreateFilePath(info.NewInfo.Name);
                        string name;
                        string path = DownloadFile(page, info.Key, info.Field, pathWithoutExt, cancellation, out name);
                        // Name is replaced by the final file name including its extension, and
                        // OriName keeps the server's name for display.
                        info.NewInfo.Name = MNPlatform.Inst.SystemFileHelper.GetFileName(path);
                        info.NewInfo.OriName = name;

                        // save a new guid
                        lock (Lock)
                        {
                            // The new entry has the same Id as any old one, so this replaces the
                            // stale entry in the index.
                            _OnlineFiles[info.NewInfo.Id] = info.NewInfo;
                        }
                        indexFileShouldBeSaved = true;
                    }
                }
            }
            finally
            {
                // Runs even when a download throws or is cancelled, so the files already fetched
                // stay registered in the index.
                if (indexFileShouldBeSaved)
                {
                    this.SaveIndexFile();
                }
            }
        }

        /// <summary>
        /// Builds cards from one database batch and collects a FileDownloadInfo for each card and
        /// field that needs one.
        /// </summary>
        private IEnumerable<FileDownloadInfo> CollectFileDownloadInfos(Page page, Model.Data data, IList<Field> fields)
        {
            var fileDownloadInfos = new List<FileDownloadInfo>();

            foreach (var card in data.CreateCards(page, false))
            {
                foreach (var field in fields)
                {
                    CacheableFileDownloader.OnlineFileXml fileInfoToDelete, newFileInfo;
                    GetCardFileDownloadingInfo(card, field, out fileInfoToDelete, out newFileInfo);

                    if (fileInfoToDelete != null || newFileInfo != null)
                    {
                        fileDownloadInfos.Add(new FileDownloadInfo
                        {
                            Field = field,
                            Key = card.Key,
                            OldInfo = fileInfoToDelete,
                            NewInfo = newFileInfo
                        });
                    }
                }
            }

            return fileDownloadInfos;
        }

        /// <summary>
        /// Reads the size from the current modified value of the card's blob size item, then
        /// applies the same rules as for list items.
        /// </summary>
        private void GetCardFileDownloadingInfo(Card.Card card, Field field, out OnlineFileXml oldInfo, out OnlineFileXml newInfo)
        {
            var customFileSizeField = card.Page.GetBlobSizeField(field);
            var customFileSizeItem = card.GetCardItemByField(customFileSizeField);
            string size = customFileSizeItem.ValueModified.GetReal();

            GetDownloadingInfo(card.Page, field, card.Key, card.GetKeys(), card.IsInDelayedCreationPhase(), card.OfflineCardId, size, out oldInfo, out newInfo);
        }

        /// <summary>
        /// Uses the card's own page, offline id and keys.
        /// </summary>
        public bool HasOfflineBlob(Card.Card card, Field field)
        {
            return HasOfflineBlob(card.Page, card.OfflineCardId, field, card.GetKeys());
        }

        /// <summary>
        /// True when a cacheable blob field has an online index entry for these keys, or when an
        /// offline entry exists for the card id. Only index entries are checked; the files on disk
        /// are not.
        /// </summary>
        public bool HasOfflineBlob(Page page, OfflineCardId cardId, Field field, IList<string> keys)
        {
            lock (Lock)
            {
                if (field.IsCacheableBlob)
                {
                    var onlineFileId = CreateOnlineFileId(page, keys, field);
                    OnlineFileXml onlineFileInfo = GetOnlineFileInfo(onlineFileId);
                    if (onlineFileInfo != null)
                    {
                        return true;
                    }
                }

                OfflineFileXml offlineFileInfo = GetOfflineFileInfo(page, field, cardId);
                return offlineFileInfo != null;
            }
        }

        /// <summary>
        /// Returns without touching the progress view when the page has no cacheable blob fields.
        /// </summary>
        public void DownloadCardFiles(IProgressView progressView, Card.Card card)
        {
            var cacheableBlobFields = card.Page.GetCacheableBlobFields();
            if (cacheableBlobFields.Count == 0)
            {
                return;
            }

            DownloadCardFiles(progressView, card, cacheableBlobFields);
        }

        /// <summary>
        /// Downloads a single field of the card, regardless of whether the page lists it as
        /// cacheable.
        /// </summary>
        public void DownloadCardFile(IProgressView progressView, Card.Card card, Field field)
        {
            DownloadCardFiles(progressView, card, new Field[] { field });
        }

        /// <summary>
        /// Runs with no cancellation, so downloads are made by calling ExecuteBlob directly.
        /// </summary>
        private void DownloadCardFiles(IProgressView progressView, Card.Card card, IList<Field> fields)
        {
            progressView.ProgressMessage = Resources.Strings.Strings.DOWNLOADING_CACHEABLE_FILES;

            var allFilesToDownload = new List<FileDownloadInfo>();
            foreach (var field in fields)
            {
                GetCardFileDownloadingInfo(card, field, out var fileInfoToDelete, out var newFileInfo);

                if (fileInfoToDelete != null || newFileInfo != null)
                {
                    allFilesToDownload.Add(new FileDownloadInfo
                    {
                        Field = field,
                        Key = card.Key,
                        OldInfo = fileInfoToDelete,
                        NewInfo = newFileInfo
                    });
                }
            }

            DownloadFilesWithoutDeletion(progressView, false, new Dictionary<Page, List<FileDownloadInfo>> { { card.Page, allFilesToDownload } }, null);
        }

        /// <summary>
        /// Deletes the file stored under the entry's Name.
        /// </summary>
        private void DeleteFile(OnlineFileXml fileInfo)
        {
            DeleteFile(fileInfo.Name);
        }

        private void DeleteFile(OfflineFileXml fileInfo)
        {
            DeleteFile(fileInfo.Name);
        }

        /// <summary>
        /// Deletes every file in the card images directory whose name starts with the name minus
        /// its extension. For example, "abc.jpg" removes all files matching "abc*".
        /// </summary>
        private void DeleteFile(string name)
        {
            var fileNameId = GetFileNameId(name);
            MNPlatform.Inst.SystemFileHelper.DeleteFiles(_FileHelper.GetCardImagesDir(), fileNameId + "*", true);
        }

        /// <summary>
        /// Removes the card's offline entry and its file, then saves the index; does nothing when
        /// there is no entry.
        /// </summary>
        public void DeleteOfflineFile(Card.Card card, Field field)
        {
            lock (Lock)
            {
                OfflineFileXml fileInfo = GetOfflineFileInfo(card.Page, field, card.OfflineCardId);
                if (fileInfo == null)
                {
                    return;
                }
                var offlineFileId = CreateOfflineFileId(card.Page, field, card.OfflineCardId);
                DeleteOfflineFile(fileInfo, offlineFileId, true);
            }
        }

        /// <summary>
        /// saveIndexFile lets batch callers write the index once at the end instead of once per
        /// entry.
        /// </summary>
        private void DeleteOfflineFile(OfflineFileXml fileInfo, string offlineFileId, bool saveIndexFile)
        {
            lock (Lock)
            {
                if (fileInfo.Name != null)
                {
                    DeleteFile(fileInfo);
                }
                _OfflineFiles.Remove(offlineFileId);
                if (saveIndexFile)
                {
                    this.SaveIndexFile();
                }
            }
        }

        /// <summary>
        /// Works on a snapshot from ToList, because DeleteOfflineFile removes entries from the
        /// dictionary inside the loop. The index is saved in the finally block even if a deletion
        /// throws.
        /// </summary>
        public void DeleteOfflineFiles()
        {
            lock (CacheableFileDownloader.Lock)
            {
                try
                {
                    foreach (var pair in _OfflineFiles.ToList())
                    {
                        DeleteOfflineFile(pair.Value, pair.Key, false);
                    }
                }
                finally
                {
                    this.SaveIndexFile();
                }
            }
        }

        /// <summary>
        /// The matches are collected first and deleted afterwards, because the dictionary cannot
        /// change while it is being enumerated.
        /// </summary>
        public void DeleteOfflineFiles(int changeLogId)
        {
            lock (Lock)
            {
                try
                {
                    var list = new List<KeyValuePair<string, OfflineFileXml>>();
                    foreach (var pair in _OfflineFiles)
                    {
                        if (pair.Value.ChangeLogId == changeLogId)
                        {
                            list.Add(pair);
                        }
                    }

                    foreach (var pair in list)
                    {
                        DeleteOfflineFile(pair.Value, pair.Key, false);
                    }
                }
                finally
                {
                    this.SaveIndexFile();
                }
            }
        }

        /// <summary>
        /// With onlineOnly, deletes each online file, clears the online entries and saves the index
        /// only if there were any. Otherwise, clears both dictionaries, deletes all files in the
        /// card images directory and deletes the index file without writing a new one.
        /// </summary>
        public void DeleteFiles(bool onlineOnly)
        {
            lock (Lock)
            {
                if (onlineOnly)
                {
                    var indexFileShouldBeSaved = false;
                    try
                    {
                        foreach (var fileInfo in _OnlineFiles.Values.ToArray())
                        {
                            indexFileShouldBeSaved = true;
                            DeleteFile(fileInfo);
                        }
                        _OnlineFiles.Clear();
                    }
                    finally
                    {
                        if (indexFileShouldBeSaved)
                        {
                            this.SaveIndexFile();
                        }
                    }
                    return;
                }

                _OfflineFiles.Clear();
                _OnlineFiles.Clear();
                MNPlatform.Inst.SystemFileHelper.DeleteAllFiles(_FileHelper.GetCardImagesDir(), true);
                MNPlatform.Inst.SystemFileHelper.DeleteFile(CreateIndexFilePath());
            }
        }

        /// <summary>
        /// Returns one id per offline entry, so an id appears more than once when several entries
        /// share a change log.
        /// </summary>
        public IList<int> GetOfflineFileChangeLogIds()
        {
            var changeLogIds = new List<int>();
            lock (Lock)
            {
                foreach (var id in _OfflineFiles.Keys.ToArray())
                {
                    var offlineFileInfo = _OfflineFiles[id];
                    changeLogIds.Add(offlineFileInfo.ChangeLogId);
                }
            }
            return changeLogIds;
        }

        // file name
        private static string CreateRandomFileNameWithoutExt()
        {
            // A fresh GUID string, so names of stored files do not collide.
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The index file lives in the same directory as the cached files.
        /// </summary>
        private string CreateIndexFilePath()
        {
            return MNPlatform.Inst.SystemFileHelper.CombinePath(_FileHelper.GetCardImagesDir(), INDEX_FILE_NAME);
        }

        private string CreateFilePath(string name)
        {
            return MNPlatform.Inst.SystemFileHelper.CombinePath(_FileHelper.GetCardImagesDir(), name);
        }

        /// <summary>
        /// An offline entry takes precedence when a card id is given; otherwise the online path is
        /// found through the list item.
        /// </summary>
        public string GetFilePath(Page page, ListItem listItem, OfflineCardId cardId, Field field)
        {
            lock (Lock)
            {
                if (cardId != null)
                {
                    var offlineFileInfo = GetOfflineFileInfo(page, field, cardId);
                    if (offlineFileInfo != null)
                    {
                        return GetOfflineFilePath(page, field, cardId);
                    }
                }
                return GetOnlineFilePath(page, listItem, field);
            }
        }

        /// <summary>
        /// A list item without a blob size field gives a null size, which returns any cached file
        /// without a size check.
        /// </summary>
        public string GetOnlineFilePath(Page page, ListItem listItem, Field field)
        {
            lock (Lock)
            {
                string size = null;
                var customFileSizeField = listItem.GetFieldByName(page.GetBlobSizeField(field).Name);
                if (customFileSizeField != null)
                {
                    size = customFileSizeField.Value;
                }

                var result = GetOnlineFilePath(page, listItem.GetKeys(), field, size);
                return result;
            }
        }

        public string GetOnlineFilePath(Card.Card card, Field field)
        {
            string name;
            return GetOnlineFilePathAndName(card, field, out name);
        }

        /// <summary>
        /// Returns null with a null name when the page has no blob size field for this field. A
        /// missing size item gives a null size.
        /// </summary>
        public string GetOnlineFilePathAndName(Card.Card card, Field field, out string name)
        {
            lock (Lock)
            {
                name = null;
                var customFileSizeField = card.Page.GetBlobSizeField(field);
                if (customFileSizeField == null)
                {
                    return null;
                }
                string size = null;
                var customFileSizeItem = card.GetCardItemByField(customFileSizeField);
                if (customFileSizeItem != null)
                {
                    size = customFileSizeItem.ValueModified.GetReal();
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
        /// Returns null when there is no entry. A null size returns the cached path with no check.
        /// A size of "0" returns null because the server reports no file. A size different from the
        /// stored Size returns null because the cache is stale. Example: stored "2048" and size
        /// "4096" give null until the file is downloaded again.
        /// </summary>
        public string GetOnlineFilePathAndName(Page page, IList<string> keys, Field field, string size, out string name)
        {
            lock (Lock)
            {
                name = null;
                var idOnline = CreateOnlineFileId(page, keys, field);
                var fileInfoOnline = GetOnlineFileInfo(idOnline);
                if (fileInfoOnline == null)
                {
                    return null;
                }
                if (size == null)
                {
                    name = fileInfoOnline.OriName;
                    return CreateFilePath(fileInfoOnline.Name);
                }
                if (size == "0")
                {
                    return null;
                }
                if (size != fileInfoOnline.Size)
                {
                    return null;
                }
                name = fileInfoOnline.OriName;
                return CreateFilePath(fileInfoOnline.Name);
            }
        }

        public string GetOfflineFilePath(Page page, Field field, OfflineCardId cardId)
        {
            string name;
            return GetOfflineFilePathAndName(page, field, cardId, out name);
        }

        /// <summary>
        /// The offline path comes from the change log through OfflineFileHelper, not from the card
        /// images directory.
        /// </summary>
        public string GetOfflineFilePathAndName(Page page, Field field, OfflineCardId cardId, out string name)
        {
            lock (Lock)
            {
                name = null;
                OfflineFileXml fileInfo = GetOfflineFileInfo(page, field, cardId);
                if (fileInfo == null)
                {
                    return null;
                }
                name = fileInfo.OriName;
                return _OfflineFileHelper.GetFilePath(fileInfo.ChangeLogId);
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
        /// An offline entry for the card id takes precedence. Cards in the delayed creation phase
        /// get no online lookup and return null.
        /// </summary>
        public string GetFilePathAndName(Card.Card card, Page page, OfflineCardId cardId, Field field, out string name)
        {
            lock (Lock)
            {
                name = null;
                if (cardId != null)
                {
                    var offlineFileInfo = GetOfflineFileInfo(page, field, cardId);
                    if (offlineFileInfo != null)
                    {
                        return GetOfflineFilePathAndName(page, field, cardId, out name);
                    }
                }
                if (card.IsInDelayedCreationPhase())
                {
                    return null;
                }
                return GetOnlineFilePathAndName(card, field, out name);
            }
        }

        // file id
        private static string CreateOnlineFileId(Page page, IList<string> keys, Field field)
        {
            // Builds "page_field", appends the separator and each key in order, then XML-encodes
            // the result. Example: page "Orders", field "Photo" and keys ["7"] give
            // "Orders_Photo", then the separator, then "7", all encoded.
            var sb = new StringBuilder(String.Format("{0}_{1}", page.Name, field.Name));
            foreach (var key in keys)
            {
                sb.Append(KEY_SEPARATOR);
                sb.Append(key);
            }
            return XmlHelper.EncodeString(sb.ToString());
        }

        private static string CreateOfflineFileId(Page page, Field field, OfflineCardId cardId)
        {
            // Produces "page_field_cardId", for example "Orders_Photo_12". A null card id uses
            // int.MinValue, so all null-id cards of the same page and field share one id.
            return String.Format("{0}_{1}_{2}",
                                 page.Name, field.Name, cardId != null ? cardId.Value : int.MinValue);
        }

        // Indexfile read/write
        // Populate _OnlineFiles and _OfflineFiles
        private void LoadIndexFile()
        {
            // Always starts from empty dictionaries. A missing directory is created and left
            // empty, and a missing or zero-length index file also leaves them empty. Otherwise,
            // entries are loaded by Id, and a later duplicate Id overwrites an earlier one. If
            // PageNameUsedInOnlineId is false, which includes an index with that element absent
            // because bools deserialize as false, all online entries and their files are removed.
            lock (Lock)
            {
                _OnlineFiles = new Dictionary<string, OnlineFileXml>();
                _OfflineFiles = new Dictionary<string, OfflineFileXml>();

                if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(_FileHelper.GetCardImagesDir()))
                {
                    MNPlatform.Inst.SystemFileHelper.CreateDirectory(_FileHelper.GetCardImagesDir());
                    return;
                }

                var fileName = CreateIndexFilePath();
                if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(fileName))
                {
                    return;
                }

                CacheableFilesXml root;
                using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(fileName))
                {
                    if (stream.Length == 0)
                    {
                        return;
                    }
                    root = CacheableFilesXml.ReadFrom(stream);
                }

                if (root.OnlinePictures != null)
                {
                    foreach (var fileInfo in root.OnlinePictures)
                    {
                        _OnlineFiles[fileInfo.Id] = fileInfo;
                    }
                }

                if (root.OfflinePictures != null)
                {
                    foreach (var fileInfo in root.OfflinePictures)
                    {
                        _OfflineFiles[fileInfo.Id] = fileInfo;
                    }
                }

                if (!root.PageNameUsedInOnlineId)
                {
                    //project is upgraded to be able to use blob fields
                    DeleteFiles(true);
                }
            }
        }

        /// <summary>
        /// Writes this instance's dictionaries to its own index path.
        /// </summary>
        private void SaveIndexFile()
        {
            lock (Lock)
            {
                SaveIndexFile(CreateIndexFilePath(), _OnlineFiles, _OfflineFiles);
            }
        }

        /// <summary>
        /// Rewrites the whole index file with WriteNew and always sets PageNameUsedInOnlineId to
        /// true, so an index saved here keeps its online entries on the next load.
        /// </summary>
        public static void SaveIndexFile(string path, Dictionary<string, OnlineFileXml> onlineFiles, Dictionary<string, OfflineFileXml> offlineFiles)
        {
            lock (Lock)
            {
                var root = new CacheableFilesXml();
                root.OnlinePictures = onlineFiles.Values.ToList();
                root.OfflinePictures = offlineFiles.Values.ToList();
                root.PageNameUsedInOnlineId = true;
                using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(path, MNFileAccess.WriteNew))
                {
                    root.WriteTo(stream);
                }
            }
        }

        /// <summary>
        /// Only the last dot counts, so "a.b.jpg" gives "a.b", and a name without a dot is returned
        /// whole.
        /// </summary>
        private static string GetFileNameId(string name)
        {
            //names such as 123.jpg, file id is 123 in this case
            int lastIndex = name.LastIndexOf(".");
            if (lastIndex == -1)
            {
                return name;
            }
            return name.Substring(0, lastIndex);
        }

        /// <summary>
        /// Returns null when the id is missing, instead of throwing.
        /// </summary>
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

        /// <summary>
        /// Builds the offline id with CreateOfflineFileId, so a null cardId maps to the shared
        /// int.MinValue id.
        /// </summary>
        private OfflineFileXml GetOfflineFileInfo(Page page, Field field, OfflineCardId cardId)
        {
            var fileId = CreateOfflineFileId(page, field, cardId);
            return GetOfflineFileInfo(fileId);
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
        /// XmlSerializer maps the online and offline lists to the "Online" and "Offline" elements,
        /// with each entry written as "CP".
        /// </summary>
        [XmlRootAttribute("CardPicturesRoot", IsNullable = false)]
        public class CacheableFilesXml
        {
            public bool PageNameUsedInOnlineId { get; set; }

            [XmlArrayAttribute("Online", IsNullable = false)]
            [XmlArrayItemAttribute("CP", typeof(OnlineFileXml))]
            public List<OnlineFileXml> OnlinePictures { get; set;}
            [XmlArrayAttribute("Offline", IsNullable = false)]
            [XmlArrayItemAttribute("CP", typeof(OfflineFileXml))]
            public List<OfflineFileXml> OfflinePictures { get; set; }

            public void WriteTo(Stream stream)
            {
                var ser = new XmlSerializer(typeof(CacheableFilesXml));
                ser.Serialize(stream, this);
            }
            public static CacheableFilesXml ReadFrom(Stream stream)
            {
                var ser = new XmlSerializer(typeof(CacheableFilesXml));
                return (CacheableFilesXml)ser.Deserialize(stream);
            }
        }

        /// <summary>
        /// Size is compared with the server value as an exact string, so different spellings of the
        /// same number count as a change.
        /// </summary>
        public class OnlineFileXml
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string OriName { get; set; }
            public string Size { get; set; }
        }

        /// <summary>
        /// AddOfflineFile leaves Name null; such entries are located only through ChangeLogId.
        /// </summary>
        public class OfflineFileXml
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string OriName { get; set; }
            public int ChangeLogId { get; set; }
        }
    }
}
