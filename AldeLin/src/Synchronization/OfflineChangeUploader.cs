/*
 * Sends locally recorded change log items to the server in chunks, and later pulls their
 * server-side statuses, keys and values back into the local database. UploadChangeLogItems runs
 * ThreadUpload either inline or on a background worker. ThreadUpload picks the eligible items,
 * builds one UploadChangeLogInfo per item with a type-specific builder, and hands batches to
 * UploadChunk, which marks each sent item as uploaded and reports progress. RefreshStatusesSync
 * pages through server statuses with a bookmark key, gathers key and state changes, and then
 * writes them in transactions. It finally advances the "ChangeLogLastModified" setting, which in
 * turn filters the next status download.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Synchronization
{
  /// <summary>
  /// Listener callbacks are posted with BeginInvoke. OnUploadFailed, OnUploadFailedUnknown and
  /// OnUploadFinished do nothing once UnregisterListener has cleared the listener.
  /// </summary>
  public class OfflineChangeUploader : OfflineChangeProcessorBase
  {
    /// <summary>
    /// Receives progress, failure, finish and status-refresh results. It is set to null by
    /// UnregisterListener.
    /// </summary>
    IUploadResultListener _UploadListener;

    /// <summary>
    /// Used in three places: as the number of upload infos per upload chunk, as the page size when
    /// downloading statuses, and as the number of state updates per transaction in
    /// RefreshStatusesSync.
    /// </summary>
    private const int STATUS_DOWNLOAD_CHUNK_SIZE = 100;

    public OfflineChangeUploader(IUploadResultListener uploadListener, IProgressView progressView)
      : this(uploadListener, progressView, false)
    {
    }

    /// <summary>
    /// When isSynchronous is true, UploadChangeLogItems runs the upload on the calling thread. The
    /// two-argument constructor passes false, so the upload runs on a background worker.
    /// </summary>
    public OfflineChangeUploader(IUploadResultListener uploadListener, IProgressView progressView, bool isSynchronous)
      : base(progressView, isSynchronous)
    {
      _UploadListener = uploadListener;
    }

    /// <summary>
    /// Work is only scheduled here. Results reach the caller through the listener, not through a
    /// return value or an exception.
    /// </summary>
    public void UploadChangeLogItems(IList<VisibleChangeLogItem> changeLogItems, bool refreshPossible)
    {
      if (_IsSynchronous)
      {
        ThreadUpload(_ProgressView, changeLogItems, refreshPossible);
        return;
      }

      // OnThreadFinished is empty, so ThreadUpload must catch and report its own errors, which it
      // does.
      BackgroundWorkHelper.BackgroundWorkStarter.Start(_ProgressView,
        delegate (IProgressView p)
        {
          ThreadHierarchy.Inst.SetName("upl");
          ThreadUpload(p, changeLogItems, refreshPossible);
        },
        OnThreadFinished);
    }

    /// <summary>
    /// Calls the server directly, not through _Cancellation, so the progress view cannot cancel
    /// this call. The item is identified by device id, item id and creation time.
    /// </summary>
    public void RevertChangeLogItem(ChangeLogItem changeLogItem, bool allOfTheCard)
    {
      var clientInfo = CreateClientInfo();

      SessionManager.Instance.ServerCaller.RevertChangeLogItem(clientInfo.DeviceId, changeLogItem.Id, changeLogItem.CreationTime,
        allOfTheCard);
    }

    public void RevertAllChangeLogItems()
    {
      var clientInfo = CreateClientInfo();

      SessionManager.Instance.ServerCaller.RevertAllChangeLogItems(clientInfo.DeviceId);
    }

    /// <summary>
    /// Returns at once when there is neither a state change nor any field name to upload. Otherwise
    /// it fetches the server copy of the item, overwrites the server values of the named fields
    /// with the local ones, and sends the result back in one UpdateChangeLogItem call.
    /// </summary>
    public void UploadChangeLogModifiedValues(VisibleChangeLogItem changeLogItem, Card.Card card, bool stateUploadNeeded,
      IEnumerable<string> modifiedFieldNames)
    {
      var mValuesNeeded = modifiedFieldNames != null && modifiedFieldNames.Count() > 0;
      if (!stateUploadNeeded && !mValuesNeeded)
        return;

      // Value lines are requested only when field values are to be sent. Otherwise
      // DownloadChangeLogItem adds a Line_No = 0 filter.
      var changeLogItemServer = DownloadChangeLogItem(changeLogItem, mValuesNeeded, out _);

      var modifiedValuesToUpload = new List<ChangeLogModifiedValueUploaded>();

      if (mValuesNeeded)
      {
        foreach (var modifiedValueServer in changeLogItemServer.ModifiedValues)
        {
          if (modifiedFieldNames.Contains(modifiedValueServer.FieldName))
          {
            // First throws if the local item has no value with that field name. Every field named
            // by the caller that the server also returned must therefore exist locally.
            var localModValue =
              changeLogItem
                .ModifiedValues.First(mv => mv.FieldName == modifiedValueServer.FieldName);
            modifiedValueServer.OriginalValue = localModValue.OriginalValue;
            modifiedValueServer.OriginalVisibleValue = localModValue.OriginalVisibleValue;
            modifiedValueServer.NewValue = localModValue.NewValue;
            modifiedValueServer.NewVisibleValue = localModValue.NewVisibleValue;
            modifiedValuesToUpload.Add(modifiedValueServer);
          }
        }
      }

      string cardKey = null;
      // A card key is sent only for a state upload, and only when the local card has a key that
      // differs from the server's. In every other case null is passed.
      if (stateUploadNeeded && card != null && card.Key != null && card.Key != changeLogItemServer.CardKey)
      {
        cardKey = card.Key;
      }

      _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.UpdateChangeLogItem(
         changeLogItemServer.Key, cardKey, changeLogItem, changeLogItemServer,
         modifiedValuesToUpload, stateUploadNeeded, IsMNPrefixInModificationLine()));
    }

    /// <summary>
    /// Unlike uploading, this always runs on a background worker. The RefreshResult it returns is
    /// passed to OnRefreshStatusFinished.
    /// </summary>
    public void RefreshStatuses(IList<VisibleChangeLogItem> changeLogItems)
    {
      BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet(_ProgressView,
        delegate (IProgressView p)
        {
          ThreadHierarchy.Inst.SetName("str");
          return ThreadRefreshStatuses(p, changeLogItems);
        },
        OnRefreshStatusFinished);
    }

    /// <summary>
    /// Runs in three phases. It counts the eligible items, seeds the last-modified setting if
    /// needed, and then builds and sends chunks. A failed chunk reports through OnUploadFailed and
    /// stops the run without calling OnUploadFinished.
    /// </summary>
    private void ThreadUpload(IProgressView progressView, IList<VisibleChangeLogItem> changeLogItems, bool refreshPossible)
    {
      Trace.LogInfo("[::] Change log upload started");
      progressView.ProgressMessage = Strings.OFFLINE_UPLOAD_MESSAGE_PROGRESS;

      try
      {
        var clientInfo = CreateClientInfo();

        var somethingUploaded = false;
        var totalToUploadCount = 0;
        var nonUploadCount = 0;
        var firstForUploadIndex = -1;
        // Example: for items [already uploaded, for upload, for upload], firstForUploadIndex
        // becomes 1, totalToUploadCount becomes 2 and nonUploadCount becomes 1.
        for (var i = 0; i < changeLogItems.Count; i++)
        {
          var changeLogItem = changeLogItems[i];
          if (IsChangeLogItemForUpload(changeLogItem))
          {
            if (firstForUploadIndex == -1)
            {
              firstForUploadIndex = i;
            }

            totalToUploadCount++;
          }
          else if (changeLogItem.IsUploaded)
          {
            nonUploadCount++;
          }
        }

        if (totalToUploadCount > 0)
        {
          // The initial report uses index -1. OnProgress therefore shows "0 / 2" for two items
          // before anything is sent.
          OnProgress(_ProgressView, changeLogItems[firstForUploadIndex], -1, totalToUploadCount, -1);
        }

        // If no item in the list is already uploaded and no last-modified value is stored yet, the
        // stored ServerTime becomes the starting point for later status downloads.
        if (nonUploadCount == 0 && string.IsNullOrEmpty(SessionManager.Instance.SettingsByLogin.LoadSetting("ChangeLogLastModified")))
        {
          string loadSetting = SessionManager.Instance.DatabaseManager.LoadSetting("ServerTime");
          if (!string.IsNullOrEmpty(loadSetting))
          {
            SessionManager.Instance.SettingsByLogin.SaveSetting("ChangeLogLastModified", loadSetting);
          }
        }

        // Throws if the user cancelled. The outer catch then reports this through
        // OnUploadFailedUnknown.
        _Cancellation.Check();

        if (changeLogItems.Count > 0)
        {
          ConnectionStateMonitor.Instance.CheckNow(true);
        }

        var uploadChangeLogInfos = new List<UploadChangeLogInfo>();
        var count = 0;
        for (var index = 0; index < changeLogItems.Count; index++)
        {
          var changeLogItem = changeLogItems[index];
          if (IsChangeLogItemForUpload(changeLogItem))
          {
            UploadChangeLogInfo uploadChangeLogInfo = null;
            switch (changeLogItem.Type)
            {
              case CLType.Update:
                uploadChangeLogInfo = CreateUpdateUploadInfo(changeLogItem, clientInfo);
                break;
              case CLType.Creation:
                uploadChangeLogInfo = CreateCreationUploadInfo(changeLogItem, clientInfo);
                break;
              case CLType.Deletion:
                uploadChangeLogInfo = CreateDeletionUploadInfo(changeLogItem, clientInfo);
                break;
              case CLType.FunctionCall:
              case CLType.OnOpen:
              case CLType.OnClose:
                uploadChangeLogInfo = CreateFunctionCallUploadInfo(changeLogItem, clientInfo);
                break;
              case CLType.BlobUpload:
              case CLType.BlobDeletion:
                uploadChangeLogInfo = CreateUploadOrDeleteBlobUploadInfo(changeLogItem, clientInfo);
                break;
              case CLType.CardRefresh:
                uploadChangeLogInfo = CreateCardRefreshUploadInfo(changeLogItem, clientInfo);
                break;
              case CLType.ListRefresh:
                uploadChangeLogInfo = CreateListRefreshUploadInfo(changeLogItem, clientInfo);
                break;
            }

            // Records the item's position in changeLogItems. UploadChunk uses it to find the item
            // again when marking it uploaded and when reporting progress or failure.
            uploadChangeLogInfo.Index = index;

            // Pending infos are flushed before a blob upload is added, so each blob travels in a
            // chunk of its own. Example: [Update, Update, BlobUpload, Update] is sent as {0,1},
            // then {2}, then {3}.
            if (changeLogItem.Type == CLType.BlobUpload && uploadChangeLogInfos.Count > 0)
            {
              if (!UploadChunk(changeLogItems, refreshPossible, uploadChangeLogInfos,
                    totalToUploadCount, ref somethingUploaded, ref count))
                return;
            }

            uploadChangeLogInfos.Add(uploadChangeLogInfo);
          }

          // If nothing is pending, this index was skipped and there is nothing to flush.
          if (uploadChangeLogInfos.Count == 0)
            continue;

          // A chunk is flushed when 100 infos are pending, when the last list index is reached, or
          // right after a blob upload is added.
          if(uploadChangeLogInfos.Count >= STATUS_DOWNLOAD_CHUNK_SIZE || index == changeLogItems.Count - 1
             || changeLogItem.Type == CLType.BlobUpload)
          {
            if (!UploadChunk(changeLogItems, refreshPossible, uploadChangeLogInfos,
                  totalToUploadCount, ref somethingUploaded, ref count))
              return;
          }
        }

        OnUploadFinished(somethingUploaded, refreshPossible);
      }
      catch (Exception ex)
      {
        // Any error outside UploadChunk, such as one from building an upload info, ends the whole
        // run here.
        Trace.LogError(ex);
        OnUploadFailedUnknown(ex);
      }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||. The item must be marked for upload, and refresh-type items
    /// qualify only when the server add-on supports uploading them. Unsupported refresh items are
    /// left out of both the count and the upload.
    /// </summary>
    private static bool IsChangeLogItemForUpload(ChangeLogItem changeLogItem)
    {
      return changeLogItem.IsForUpload && (SessionManager.Instance.AddonVersionHelper.IsUploadingRefreshChangeLogSupported ||
                                           changeLogItem.Type != CLType.CardRefresh &&
                                           changeLogItem.Type != CLType.ListRefresh);
    }

    /// <summary>
    /// count is the total number of items to upload, used only for progress. countOfSentItems is a
    /// running total that the caller carries across chunks. Returns false after the failure has
    /// been reported.
    /// </summary>
    private bool UploadChunk(IList<VisibleChangeLogItem> changeLogItems, bool refreshPossible,
                             List<UploadChangeLogInfo> changeLogInfosOfChunk, int count, ref bool somethingUploaded,
                             ref int countOfSentItems)
    {
      List<Page> pages;
      try
      {
        // Pages are resolved by name into a list parallel to the infos, because the server call
        // takes both lists.
        pages = new List<Page>();
        foreach (var changeLogInfo in changeLogInfosOfChunk)
        {
          pages.Add(SessionManager.Instance.Configuration.GetPageByName(changeLogInfo.PageName));
        }

        _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.UploadChangeLogsToAdmin(changeLogInfosOfChunk, pages,
          IsMNPrefixInModificationLine(), DeviceHelper.GetDeviceId()));
        // A cancellation detected after the server call also goes to the catch below. In that case
        // the chunk's items are not marked uploaded locally.
        _Cancellation.Check();
        somethingUploaded = true;

      }
      catch (Exception e)
      {
        // The whole chunk's failure is reported against its first item.
        var firstItemInChunk = changeLogInfosOfChunk.First().Index;
        OnUploadFailed(changeLogItems[firstItemInChunk], e, refreshPossible);
        return false;
      }

      // Local states are changed to the uploaded status only after the server call succeeded.
      foreach (var uploadChangeLogInfo in changeLogInfosOfChunk)
      {
        VisibleChangeLogItem changeLogItem = changeLogItems[uploadChangeLogInfo.Index];
        ModifyChangeLogState(changeLogItem, GetUploadedStatus(changeLogItem.Status));
      }

      // Example: with 100 items sent before and a chunk of 5, firstItemIndexInChunk is 100,
      // countOfSentItems becomes 105, and the reported index is 104.
      var firstItemIndexInChunk = countOfSentItems;
      countOfSentItems += changeLogInfosOfChunk.Count;

      OnProgress(_ProgressView, changeLogItems[changeLogInfosOfChunk.Last().Index], countOfSentItems - 1,
        count,
        firstItemIndexInChunk);
      // The caller keeps using the same list for the next chunk, so it must be empty when this
      // returns true.
      changeLogInfosOfChunk.Clear();
      return true;
    }

    /// <summary>
    /// Runs through BeginInvoke. The message is updated only when the item is not the last one.
    /// Example: index 104 of count 105 leaves the previous text in place. Exceptions thrown by the
    /// listener are logged and not rethrown.
    /// </summary>
    private void OnProgress(IProgressView progressView, VisibleChangeLogItem changeLogItem, int index, int count,
                            int firstItemInChunk)
    {
      BeginInvoke(delegate
      {
          try
          {
              if (index != (count - 1))
                  progressView.ProgressMessage = string.Format("{0}\n{1} / {2}",
                    Strings.OFFLINE_UPLOAD_MESSAGE_PROGRESS, (index + 1), count);

              _UploadListener.OnUploadProgress(changeLogItem, index, count, firstItemInChunk);
          }
          catch (Exception e)
          {
              Trace.LogError(e);
          }
      });
    }

    private void OnUploadFailedUnknown(Exception ex)
    {
      BeginInvoke(delegate { _UploadListener?.OnUploadFailedUnknown(ex); });
    }

    private void OnUploadFailed(VisibleChangeLogItem changeLogItem, Exception ex, bool refreshPossible)
    {
      BeginInvoke(delegate { _UploadListener?.OnUploadFailed(changeLogItem, ex, refreshPossible); });
    }

    private void OnUploadFinished(bool somethingUploaded, bool refreshPossible)
    {
      BeginInvoke(delegate { _UploadListener?.OnUploadFinished(somethingUploaded, refreshPossible); });
    }

    /// <summary>
    /// Left empty because ThreadUpload catches and reports its own exceptions.
    /// </summary>
    private void OnThreadFinished(Exception ex)
    {
    }

    /// <summary>
    /// Parent info is built only when the item's parent hierarchy has a parent of its own. It takes
    /// its key from ParentCardKey.
    /// </summary>
    private UploadChangeLogInfo CreateCreationUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
    {
      ParentInfo parentInfo = null;
      if (changeLogItem.ParentHierarchy != null
          && changeLogItem.ParentHierarchy.ParentHierarchy != null)
      {
        parentInfo = new ParentInfo(changeLogItem.ParentHierarchy.ParentHierarchy)
        {
          UnifiedCardId =
          {
            Key = changeLogItem.ParentCardKey
          }
        };

        // A parent created offline may not have a key yet, so its card is loaded to obtain one. If
        // the card is not found, the error is logged and the key stays null.
        if (parentInfo.UnifiedCardId.Key == null && parentInfo.UnifiedCardId.IsOffline)
        {
          // get real key from server
          try
          {
            var parentCard = new CardDownloader().Load(new CardLoadParam(parentInfo.UnifiedCardId.PageName, parentInfo.UnifiedCardId.CardId)).Current.Card;
            parentInfo.UnifiedCardId.Key = parentCard.Key;
          }
          catch (CardNotFoundException e)
          {
            Trace.LogError(e);
          }
        }
      }

      return new CardCreator().CreateUploadInfo(clientInfo, changeLogItem, GetUploadedStatus(changeLogItem.Status),
        parentInfo);
    }

    private UploadChangeLogInfo CreateUpdateUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
    {
      return new CardUpdater().CreateUploadInfo(clientInfo, changeLogItem, GetKey(changeLogItem), GetUploadedStatus(changeLogItem.Status));
    }

    private UploadChangeLogInfo CreateDeletionUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
    {
      return new CardDeleter().CreateUploadInfo(clientInfo, changeLogItem, GetKey(changeLogItem), GetUploadedStatus(changeLogItem.Status));
    }

    private UploadChangeLogInfo CreateFunctionCallUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
    {
      return new FunctionExecuter().CreateFunctionUploadInfo(clientInfo, changeLogItem, GetKey(changeLogItem), GetUploadedStatus(changeLogItem.Status),
        changeLogItem.ModifiedValues);
    }

    /// <summary>
    /// Expects at least one modified value. The first one names the blob field.
    /// </summary>
    private UploadChangeLogInfo CreateUploadOrDeleteBlobUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
    {
      var isDeletion = changeLogItem.Type == CLType.BlobDeletion;
      var page = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);
      var modifiedValue = changeLogItem.ModifiedValues[0];
      var field = page.GetFieldByName(modifiedValue.FieldName);

      string filepath = null;
      string newFileName = null;
      if (!isDeletion)
      {
        // For uploads, the local file path is derived from the change log id. The file name comes
        // from the downloader, or from the path when the downloader gives none. Deletions send
        // both as null.
        filepath = _OfflineFileHelper.GetFilePath(changeLogItem.Id);
        SessionManager.Instance.CacheableFileDownloader.GetFilePathAndName(null, page, changeLogItem.CardId, field,
              out newFileName);
        if (newFileName == null)
          newFileName = MNPlatform.Inst.SystemFileHelper.GetFileName(filepath);
      }

      return new FunctionExecuter().CreateUploadOrDeleteBlobUploadInfo(clientInfo, changeLogItem, GetKey(changeLogItem), GetUploadedStatus(changeLogItem.Status),
        field, isDeletion, filepath, newFileName);
    }

    /// <summary>
    /// Carries only the item's identity, status and error data, with no parameters.
    /// </summary>
    public UploadChangeLogInfo CreateCardRefreshUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
    {
      return new UploadChangeLogInfo
      {
        DeviceId = clientInfo.DeviceId,
        QueryId = clientInfo.QueryId,
        ChangeLogId = changeLogItem.Id,
        CreationTime = changeLogItem.CreationTime,
        PageName = changeLogItem.PageName,
        Id = changeLogItem.CardId,
        Key = GetKey(changeLogItem),
        Type = CLType.CardRefresh,
        Status = GetUploadedStatus(changeLogItem.Status),
        FirstLine = changeLogItem.FirstLine,
        SecondLine = changeLogItem.SecondLine,
        ErrorType = changeLogItem.ErrorType,
        ErrorMessage = changeLogItem.ErrorText,
      };
    }

    /// <summary>
    /// The item's predefined and configured filters are converted into common filters. Each one is
    /// sent as a field name and value pair in Parameters.
    /// </summary>
    public UploadChangeLogInfo CreateListRefreshUploadInfo(VisibleChangeLogItem changeLogItem, ClientInfo clientInfo)
    {
      var page = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);

      var parametersList = new List<ChangeLogModifiedValue>();
      var predefinedRefreshFilters = OfflineChangeSynchronizer.ChangeLogListRefreshFiltersToFilterCriterias(page, changeLogItem.PredefinedFilters);
      var configuredRefreshFilters = OfflineChangeSynchronizer.ChangeLogListRefreshFiltersToFilterCriterias(page, changeLogItem.ConfiguredFilters);
      foreach (var changeLogRefreshFilter in SOAPCaller.ConvertFiltersToCommonFilters(page, predefinedRefreshFilters, configuredRefreshFilters))
      {
        parametersList.Add(new ChangeLogModifiedValue
        {
          FieldName = changeLogRefreshFilter.FieldName,
          NewValue = changeLogRefreshFilter.Value
        });
      }
      return new UploadChangeLogInfo
      {
        DeviceId = clientInfo.DeviceId,
        QueryId = clientInfo.QueryId,
        ChangeLogId = changeLogItem.Id,
        CreationTime = changeLogItem.CreationTime,
        PageName = changeLogItem.PageName,
        Id = changeLogItem.CardId,
        Key = GetKey(changeLogItem),
        Type = CLType.ListRefresh,
        Status = GetUploadedStatus(changeLogItem.Status),
        FirstLine = changeLogItem.FirstLine,
        SecondLine = changeLogItem.SecondLine,
        ErrorType = changeLogItem.ErrorType,
        ErrorMessage = changeLogItem.ErrorText,
        Parameters = parametersList
      };
    }

    /// <summary>
    /// A stored non-empty key is used as it is. Otherwise the card is loaded to read its key. If
    /// the card is not found, the stored key is returned, which may be null or empty.
    /// </summary>
    private static string GetKey(VisibleChangeLogItem changeLogItem)
    {
      try
      {
        if (!string.IsNullOrEmpty(changeLogItem.CardKey))
          return changeLogItem.CardKey;

        return new CardDownloader().Load(new CardLoadParam(changeLogItem.PageName, changeLogItem.CardId)).Current.Card.Key;
      }
      catch (CardNotFoundException e)
      {
        Trace.LogError(e);
        return changeLogItem.CardKey;
      }
    }

    /// <summary>
    /// Exceptions are returned inside the result rather than thrown. In the catch, refreshNeeded is
    /// always still false, because it is set only when RefreshStatusesSync returns.
    /// </summary>
    private RefreshResult ThreadRefreshStatuses(IProgressView progressView,
                                                IList<VisibleChangeLogItem> changeLogItems)
    {
      Trace.LogInfo("[::] Change log status refresh started");
      progressView.ProgressMessage = Strings.OFFLINE_STATUS_REFRESH_PROGRESS_MESSAGE;

      var refreshNeeded = false;
      try
      {
        refreshNeeded = RefreshStatusesSync(changeLogItems, true);
        return new RefreshResult { RefreshNeeded = refreshNeeded };
      }
      catch (Exception e)
      {
        Trace.LogError(e);
        return new RefreshResult { RefreshNeeded = refreshNeeded, Exception = e };
      }
    }

    /// <summary>
    /// Returns true when any local item differs from its server status. Modified values are written
    /// while each page is processed. Key spreads and state changes are collected first and written
    /// in transactions after the last page. Returns false at once if no item is uploaded.
    /// </summary>
    public bool RefreshStatusesSync(IList<VisibleChangeLogItem> changeLogItems, bool connectionCheckNeeded)
    {
      var changeLogsSentToServer =
          changeLogItems.Where(cli => cli.IsUploaded).ToList();
      if (changeLogsSentToServer.Count == 0)
        return false;

      Trace.LogDebug("OfflineChangeUploader::RefreshStatusesSync started");

      if (connectionCheckNeeded)
      {
        ConnectionStateMonitor.Instance.CheckNow(true);
      }

      // The early return above guarantees that changeLogItems is not empty, so Min in
      // CreateDownloadChangeLogItemStatusesFilter has at least one value.
      var downloadChangeLogItemStatusesFilter = CreateDownloadChangeLogItemStatusesFilter(changeLogItems);
      // Items that no longer need uploading are included so that a dismissed creation can also
      // revert the items connected to it.
      var dismissedChangeLogsToCheck = new ChangeLogItemLoader().LoadChangeLogItems(UploadNeededType.NotUploadNeeded);
      var allChangeLogItemsToCheck = changeLogItems.Union(dismissedChangeLogsToCheck);

      // Server cards cached by card id. A null entry records a card that was not found, so it is
      // not downloaded again.
      var fullCardIdToCard = new Dictionary<UnifiedCardId, Card.Card>();
      // Maps the unique id taken from a key to the card id and the new key still to be spread.
      // Entries are spread early when superseded, and the rest are spread after paging ends.
      var fullCardIdToKey = new Dictionary<string, KeyValuePair<UnifiedCardId, string>>();
      var changeLogsToModify = new List<ChangeLogItem>();
      // Shared by every UpdateKeysToCard call in this run.
      var tablesToRemove = new Dictionary<string, Dictionary<string, bool>>();
      var refreshNeeded = false;
      var lastModifiedTime = DateTime.MinValue;
      string bookmarkKey = null;

      int downloads = 0;
      // Stops on an empty page or when DownloadChangeLogItemStatuses clears the bookmark.
      do
      {
        downloads++;
        var downloadedItemsStatuses = DownloadChangeLogItemStatuses(downloadChangeLogItemStatusesFilter, ref bookmarkKey);
        Trace.LogDebug($"OfflineChangeUploader::RefreshStatusesSync processing chunk {downloads} started");
        if(downloadedItemsStatuses.Count == 0)
        {
            break;
        }

        foreach (ChangeLogItem changeLogItem in changeLogsSentToServer)
        {
          // A status matches a local item only when both Id and CreationTime are equal.
          var changeLogStatus =
            downloadedItemsStatuses.FirstOrDefault(
              st => st.Id == changeLogItem.Id && st.CreationTime == changeLogItem.CreationTime);
          if (changeLogStatus == null)
            continue;

          var itemChanged = false;
          var dismissedOnServer = false;
          // dismissedOnServer is set only when the status has just changed to dismissed, so an
          // item already dismissed locally does not delete its card again.
          if (changeLogItem.Status != changeLogStatus.Status)
          {
            itemChanged = true;
            if (changeLogStatus.Status == CLStatus.SynchDismissedServer)
              dismissedOnServer = true;
            changeLogItem.Status = changeLogStatus.Status;
          }

          // Error text and type are copied only for server error or warning statuses, and only
          // when the text differs.
          if (changeLogStatus.Status == CLStatus.SynchErrorServer || changeLogStatus.Status == CLStatus.SynchWarningServer)
          {
            if (changeLogItem.ErrorText != changeLogStatus.ErrorText)
            {
              itemChanged = true;
              changeLogItem.ErrorText = changeLogStatus.ErrorText;
              changeLogItem.ErrorType = changeLogStatus.ErrorType;
            }
          }

          var idF = new UnifiedCardId(changeLogItem);
          Card.Card serverCard;
          if (!fullCardIdToCard.TryGetValue(idF, out serverCard))
          {
            try
            {
              serverCard = new CardDownloader().Load(new CardLoadParam(changeLogItem.PageName, changeLogItem.CardId)).Current.Card;
              fullCardIdToCard[idF] = serverCard;
            }
            catch (CardNotFoundException e)
            {
              Trace.LogError(e);
              fullCardIdToCard[idF] = null;
            }
          }

          // A creation dismissed on the server marks its local card for deletion. Connected items
          // whose reverted entry is true have their cards marked as well.
          if (dismissedOnServer && changeLogItem.Type == CLType.Creation)
          {
            SessionManager.Instance.DatabaseManager.MarkCardForDelete(
              SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName), changeLogItem.CardId);
            foreach (var revertedCard in OfflineChangeSynchronizer.RevertConnectedChangeLogItems(allChangeLogItemsToCheck, changeLogItem))
            {
              if (revertedCard.Value)
              {
                SessionManager.Instance.DatabaseManager.MarkCardForDelete(
                  SessionManager.Instance.Configuration.GetPageByName(revertedCard.Key.PageName), revertedCard.Key.CardId);
              }
            }
          }

          // The current key comes from the server card when one was loaded, otherwise from the
          // item. Null and empty keys count as equal.
          var curKey = serverCard == null ? changeLogItem.CardKey : serverCard.Key;
          if ((curKey ?? string.Empty) != (changeLogStatus.CardKey ?? string.Empty))
          {
            itemChanged = true; // FT41054;
            // If the server has no key, the item is only flagged as changed and no key is
            // rewritten.
            if (!string.IsNullOrEmpty(changeLogStatus.CardKey))
            {
              try
              {
                if (serverCard != null)
                {
                  var page = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);

                  // Only creation items rewrite card keys in the database here. Other types reach
                  // the key replacement and caching below.
                  if (changeLogItem.Type == CLType.Creation)
                  {
                    var filters = serverCard.GetFilters();
                    var allFiltersFilled = true;
                    // Filter values are filled from the status's modified values. If any filter
                    // field is missing, the card is downloaded by its new key and its filters are
                    // used instead.
                    foreach (var cardFilter in filters)
                    {//if changelog already has data about all filters
                      var filter = changeLogStatus.ModifiedValues.Where(mv => mv.FieldName == cardFilter.Field.Name).FirstOrDefault();
                      if (filter == null)
                      {
                        allFiltersFilled = false;
                        break;
                      }
                      else
                      {//no need to download card values, we got all of them from changeLogItems
                        cardFilter.FieldValue.SetReal(filter.NewValue, false);
                      }
                    }
                    if (!allFiltersFilled)
                    {
                      var valueHolderCard = DownloadCardByKey(page, changeLogStatus.CardKey);
                      if (NAVKeyHelper.IsOData)
                      {
                        UpdateKeysToCardForOData(page, serverCard.OfflineCardId, changeLogStatus.CardKey,
                          valueHolderCard.GetFilters());
                      }
                      else
                      {
                        SessionManager.Instance.DatabaseManager.UpdateKeysToCard(page, changeLogItem.CardId,
                          changeLogStatus.CardKey, null, curKey, valueHolderCard.GetFilters(),
                          SessionManager.Instance.Configuration, tablesToRemove);
                      }
                    }
                    else
                    {
                      if (NAVKeyHelper.IsOData)
                      {
                        UpdateKeysToCardForOData(page, serverCard.OfflineCardId, changeLogStatus.CardKey, filters);
                      }
                      else
                      {
                        SessionManager.Instance.DatabaseManager.UpdateKeysToCard(page, changeLogItem.CardId,
                          changeLogStatus.CardKey, null, curKey, filters,
                          SessionManager.Instance.Configuration, tablesToRemove);
                      }
                    }
                  }
                }

                // If this is the same card as we recieved from the server then
                // set card key to real key from change log
                if (serverCard != null)
                  serverCard.ReplaceKey(changeLogStatus.CardKey);
                // The unique id of the new key is used as the map key for later spreading.
                var uId = NAVKeyHelper.GetUniqueIdFromKey(changeLogStatus.CardKey);

                // spread key now even for creating cards
                if (!string.IsNullOrEmpty(curKey))
                {
                  var crdIdFullWithMyUid = NAVKeyHelper.GetUniqueIdFromKey(curKey);
                  KeyValuePair<UnifiedCardId, string> kd;
                  if (crdIdFullWithMyUid != uId && fullCardIdToKey.TryGetValue(crdIdFullWithMyUid, out kd))
                  {
                    SpreadCardKeyToCardsAndChangeLogItems(kd.Key, kd.Value, crdIdFullWithMyUid, changeLogItems);
                    fullCardIdToKey.Remove(crdIdFullWithMyUid);
                  }
                }

                // cache what is possible for cachable cards and hope for the best: instead of finding all descendants
                fullCardIdToKey[uId] = new KeyValuePair<UnifiedCardId, string>(idF, changeLogStatus.CardKey);
              }
              catch (CardNotFoundException)
              {
              }

            }
          }

          // Runs only when both parent keys are non-empty and differ. Example: local parent key A
          // and server parent key B cause any pending entry under A's unique id to be spread, and
          // then B's unique id is recorded.
          if (!string.IsNullOrEmpty(changeLogItem.ParentCardKey) &&
              !string.IsNullOrEmpty(changeLogStatus.ParentCardKey) &&
              changeLogItem.ParentCardKey != changeLogStatus.ParentCardKey)
          {
            itemChanged = true; // FT41054
            var crdParentIdFullWithMyUid = NAVKeyHelper.GetUniqueIdFromKey(changeLogStatus.ParentCardKey);
            var parentUid = NAVKeyHelper.GetUniqueIdFromKey(changeLogItem.ParentCardKey);
            KeyValuePair<UnifiedCardId, string> pair;
            pair = default;
            var isFound = fullCardIdToKey.TryGetValue(parentUid, out pair);
            if (parentUid != crdParentIdFullWithMyUid && isFound)
            {
              SpreadCardKeyToCardsAndChangeLogItems(pair.Key, pair.Value, parentUid, changeLogItems);
              fullCardIdToKey.Remove(parentUid);
              isFound = false;
            }

            // The card id is kept only when the old entry was found and not spread. Otherwise it
            // is null, and SpreadCardKeyToCardsAndChangeLogItems then updates only change logs.
            fullCardIdToKey[crdParentIdFullWithMyUid] =
              new KeyValuePair<UnifiedCardId, string>(isFound ? pair.Key : null, changeLogStatus.ParentCardKey);
          }

          // The queued copy takes its id, status, error and card key from the server status. These
          // are written after paging ends.
          if (itemChanged)
          {
            refreshNeeded = true;

            //there is probably only one visibleChangeLogItem with this log item
            changeLogsToModify.Add(new ChangeLogItem
            {
              Id = changeLogStatus.Id,
              Status = changeLogStatus.Status,
              ErrorType = changeLogStatus.ErrorType,
              ErrorText = changeLogStatus.ErrorText,
              CardKey = changeLogStatus.CardKey,
            });
          }

          // Tracks the largest server LastModifiedTime seen across all pages. It is saved as the
          // next download filter.
          if (changeLogStatus.LastModifiedTime != null &&
              changeLogStatus.LastModifiedTime > lastModifiedTime)
            lastModifiedTime = changeLogStatus.LastModifiedTime.Value;

          // Blob uploads skip value syncing. For other types, a server value replaces a local
          // value only when NewValue differs, and server-only fields are inserted with
          // IsUploadNeeded false.
          if (changeLogItem.Type != CLType.BlobUpload)
          {
            var modifiedValuesToInsert = new List<ChangeLogModifiedValue>();
            var modifiedValuesToUpdate = new List<ChangeLogModifiedValue>();
            foreach (var modifiedValueServer in changeLogStatus.ModifiedValues)
            {
              var localModValue =
                changeLogItem.ModifiedValues.FirstOrDefault(clmv => clmv.FieldName == modifiedValueServer.FieldName);

              var serverNewValue = modifiedValueServer.NewValue;
              var serverVisibleValue = modifiedValueServer.NewVisibleValue;

              if (localModValue != null)
              {
                if (localModValue.NewValue != serverNewValue)
                {
                  localModValue.NewValue = serverNewValue;
                  localModValue.NewVisibleValue = serverVisibleValue;
                  modifiedValuesToUpdate.Add(localModValue);
                }
              }
              else
              {
                modifiedValuesToInsert.Add(new ChangeLogModifiedValue
                {
                  ChangeLogItemId = changeLogItem.Id,
                  FieldName = modifiedValueServer.FieldName,
                  FieldCaption = modifiedValueServer.FieldCaption,
                  NewValue = serverNewValue,
                  NewVisibleValue = serverVisibleValue,
                  IsUploadNeeded = false
                });
              }
            }

            SessionManager.Instance.DatabaseManager.InsertChangeLogModifiedValues(changeLogItem.Id, modifiedValuesToInsert, changeLogItem.ModifiedValues.Count);
            SessionManager.Instance.DatabaseManager.UpdateChangeLogModifiedValues(changeLogItem.Id, modifiedValuesToUpdate);
          }
        }
        Trace.LogDebug($"OfflineChangeUploader::RefreshStatusesSync processing chunk {downloads} finished");
      } while (bookmarkKey != null);

      // Remaining key spreads are written 10 per transaction. Example: 25 entries give
      // transactions for 0–9, 10–19 and 20–24.
      int i = 0;
      var CHUNK_SIZE = 10;
      var cardKeysToSpreadAsList = fullCardIdToKey.ToList();
      while (i < cardKeysToSpreadAsList.Count)
      {
        SessionManager.Instance.DatabaseManager.RunInTransaction(delegate
        {
          for (var j = i; j < i + CHUNK_SIZE && j < cardKeysToSpreadAsList.Count; j++)
          {
            var cardKeyToSpread = cardKeysToSpreadAsList[j];
            SpreadCardKeyToCardsAndChangeLogItems(cardKeyToSpread.Value.Key, cardKeyToSpread.Value.Value,
              cardKeyToSpread.Key, changeLogItems);
          }
        });
        i = i + CHUNK_SIZE;
      }

      i = 0;
      // State changes are written 100 per transaction.
      CHUNK_SIZE = STATUS_DOWNLOAD_CHUNK_SIZE;
      while (i < changeLogsToModify.Count)
      {
        SessionManager.Instance.DatabaseManager.RunInTransaction(delegate
        {
          for (var j = i; j < i + CHUNK_SIZE && j < changeLogsToModify.Count; j++)
          {
            var changeLog = changeLogsToModify[j];
            SessionManager.Instance.DatabaseManager.ModifyChangeLogState(changeLog.Id, changeLog.Status, changeLog.ErrorType, changeLog.ErrorText, changeLog.CardKey);
          }
        });
        i = i + CHUNK_SIZE;
      }

      // If the server reported a LastModifiedTime, it is saved. If not, the stored ServerTime is
      // saved, but only when no value exists yet. Otherwise the setting is left as it is.
      var lastChangeLogModified = SessionManager.Instance.SettingsByLogin.LoadSetting("ChangeLogLastModified");
      string newLastChangeLogModified = null;
      if (lastModifiedTime == DateTime.MinValue)
      {
        if (string.IsNullOrEmpty(lastChangeLogModified))
        {
          newLastChangeLogModified = SessionManager.Instance.DatabaseManager.LoadSetting("ServerTime");
        }
      }
      else
      {
        newLastChangeLogModified = DateTimeFieldValue.DateToRealValue(lastModifiedTime);
      }
      if (!string.IsNullOrEmpty(newLastChangeLogModified))
        SessionManager.Instance.SettingsByLogin.SaveSetting("ChangeLogLastModified", newLastChangeLogModified);

      Trace.LogDebug("OfflineChangeUploader::RefreshStatusesSync finished");
      return refreshNeeded;
    }

    /// <summary>
    /// The card's key is updated in the database only when its card id is known. Change log items
    /// in error, warning or not-synchronized state are updated in every case.
    /// </summary>
    void SpreadCardKeyToCardsAndChangeLogItems(UnifiedCardId cardIdFull, string key, string uniqueId,
      IList<VisibleChangeLogItem> changeLogItems)
    {
      if (cardIdFull != null)
      {
        var page = SessionManager.Instance.Configuration.GetPageByName(cardIdFull.PageName);
        if (NAVKeyHelper.IsOData)
        {
          UpdateKeysToCardForOData(page, cardIdFull.CardId, key, null);
        }
        else
        {
          SessionManager.Instance.DatabaseManager.UpdateKeyToCard(page, cardIdFull.CardId, key, null, uniqueId,
            SessionManager.Instance.Configuration);
        }
      }
      SpreadCardKeyToChangeLogs(cardIdFull, uniqueId, key, changeLogItems, new List<CLStatus> { CLStatus.SynchError, CLStatus.SynchWarning, CLStatus.NotSynchronized }, false, 0);
    }

    /// <summary>
    /// A full page of 100 sets the bookmark to its last key. A shorter page clears it. Example: 230
    /// statuses arrive as 100, 100 and 30. Exactly 100 leads to a second, empty call, which stops
    /// the loop in RefreshStatusesSync.
    /// </summary>
    private static IList<ChangeLogItemUploaded> DownloadChangeLogItemStatuses(Filters filters, ref string bookmarkKey)
    {
      var downloadedItemsStatuses =
        SessionManager.Instance.ServerCaller.GetChangeLogItems(filters, STATUS_DOWNLOAD_CHUNK_SIZE, bookmarkKey);
      if (downloadedItemsStatuses.Count >= STATUS_DOWNLOAD_CHUNK_SIZE)
      {
        bookmarkKey =  downloadedItemsStatuses.Last().Key;
      }
      else
      {
        // we reached the end
        bookmarkKey = null;
      }
      return downloadedItemsStatuses;
    }

    /// <summary>
    /// Asks for this device's items modified after the stored last-modified time, if one is stored,
    /// restricted to Line_No 0 and created no earlier than the oldest local item.
    /// </summary>
    private static Filters CreateDownloadChangeLogItemStatusesFilter(IList<VisibleChangeLogItem> changeLogItems)
    {
      var filters = new Filters();
      filters.Configured.Add(CreateDeviceIdFilter(DeviceHelper.GetDeviceId()));
      var lastModified = SessionManager.Instance.SettingsByLogin.LoadSetting("ChangeLogLastModified");
      if (!string.IsNullOrEmpty(lastModified))
      {
        filters.Configured.Add(FilterHelper.CreateSimpleFilter("Last_Modified_DateTime",
            DateTimeFieldValue.RealValueToDate(lastModified),
            FilterSearchType.Greater, true));
      }
      filters.Configured.Add(CreateHeaderOnlyFilter());

      var firstCreationDate = changeLogItems.Min(cli => cli.CreationTime);
      AddCreationTimeFilter(firstCreationDate, FilterSearchType.GreaterOrEqual, filters);
      return filters;
    }

    /// <summary>
    /// Matches one item by device id, exact creation time and Entry_ID. keyFilter returns the same
    /// Filters object that was sent.
    /// </summary>
    private ChangeLogItemUploaded DownloadChangeLogItem(ChangeLogItem changeLogItem, bool modifiedValuesAlso, out Filters keyFilter)
    {
      var filters = new Filters();
      keyFilter = filters;
      filters.Configured.Add(CreateDeviceIdFilter(DeviceHelper.GetDeviceId()));
      AddCreationTimeFilter(changeLogItem.CreationTime, FilterSearchType.Equal, filters);
      filters.Configured.Add(new FilterCriteria(
        new Model.Configuration.Field { Type = FieldType.Integer, Name = "Entry_ID" },
        new IntegerFieldValue(changeLogItem.Id)
      ));
      if (!modifiedValuesAlso)
      {
        filters.Configured.Add(CreateHeaderOnlyFilter());
      }

      return _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.GetChangeLogItem(filters,
        STATUS_DOWNLOAD_CHUNK_SIZE));
    }

    /// <summary>
    /// Restricts results to rows whose Line_No is 0.
    /// </summary>
    private static FilterCriteria CreateHeaderOnlyFilter()
    {
      return new FilterCriteria(
        new Model.Configuration.Field { Type = FieldType.Integer, Name = "Line_No" },
        new IntegerFieldValue(int.Parse("0"))
      );
    }

    private static FilterCriteria CreateDeviceIdFilter(string deviceId)
    {
      return new FilterCriteria(
        new Model.Configuration.Field { Type = FieldType.Text, Name = "Device_ID" },
        new TextFieldValue(deviceId)
      );
    }

    /// <summary>
    /// Added to the predefined filters, unlike the other criteria, which go into the configured
    /// filters.
    /// </summary>
    private static void AddCreationTimeFilter(DateTime time, FilterSearchType filterType, Filters filters)
    {
      filters.Predefined.Add(FilterHelper.CreateSimpleFilter("Created_DateTime2", time, filterType, false));  // had to use a different field name because of type difference
    }

    /// <summary>
    /// Reads the exception and the flag from the result rather than from the ex parameter.
    /// </summary>
    private void OnRefreshStatusFinished(Exception ex, RefreshResult res)
    {
      _UploadListener?.OnStatusRefreshFinished(res.Exception, res.RefreshNeeded);
    }

    /// <summary>
    /// Either item may be null. In that case null id and creation time are sent for it.
    /// </summary>
    public void CheckoutChangeLogItem(ChangeLogItem checkOutChangeLog, ChangeLogItem checkInChangeLog)
    {
      var clientInfo = CreateClientInfo();

      _Cancellation.CallSoap(() => SessionManager.Instance.ServerCaller.CheckoutChangeLogItem(clientInfo.DeviceId,
        checkOutChangeLog?.Id, checkOutChangeLog?.CreationTime, checkInChangeLog?.Id, checkInChangeLog?.CreationTime));
    }

    /// <summary>
    /// Device id and query id are read anew on each call.
    /// </summary>
    private static ClientInfo CreateClientInfo()
    {
      return new ClientInfo
      {
        DeviceId = DeviceHelper.GetDeviceId(),
        QueryId = SessionManager.Instance.DatabaseManager.LoadSetting(MNPlatform.Inst.PlatformBehavior.SETTINGS_QUERY_ID)
      };
    }

    /// <summary>
    /// After this, the finish and failure callbacks are skipped. OnProgress calls the listener
    /// directly, so an error there is caught and logged.
    /// </summary>
    public void UnregisterListener()
    {
      _UploadListener = null;
    }

    private static bool IsMNPrefixInModificationLine()
    {
      return SessionManager.Instance.AddonVersionHelper.IsMNPrefixInModificationLine;
    }

    /// <summary>
    /// Carries a refresh outcome from the background worker to OnRefreshStatusFinished.
    /// </summary>
    private class RefreshResult
    {
      public Exception Exception { get; set; }
      public bool RefreshNeeded { get; set; }
    }
  }
}
