/*
 * Builds list rows for a page from the local database, from the online service or from both, and
 * turns each raw data item into a ListItem. LoadOrDownload asks GetDownloadingMode where the data
 * should come from. Both offline modes first read local data through LoadData. In ConnectedOffline
 * mode it also downloads, reconciles the two sets with SaveOnlineDataToDb and then uses the online
 * set. After CreateList has built the items, the method may fetch cacheable images, refresh the
 * calendar and set read states. CreateList maps each item's values onto the page's fields by
 * position, so the data must list its values in page field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Calendar;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.RFID;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;
using Field = AldeLin.Model.Configuration.Field;

namespace AldeLin.List
{
  public class ListDownloader : DataDownloader
  {
    public IList<ListItem> Load(ListLoadParam param)
    {
      // These are the AldeLinKey rows that match this page's table number and the user's selected
      // key number, or null when the page is AldeLinKey itself.
      var keyParams = CollectAldeLinKeyFilters(param);
      // Unlike LoadOrDownload, this does not look at the downloading mode.
      var data = LoadData(param.Page, param.PredefinedFilters, param.ConfiguredFilters, param.AllField, param.ParentCardHierarchyItem, keyParams, param.OnlineOnly);
      return CreateList(param.Page, data);      
    }

    /// <summary>
    /// Returns null for the AldeLinKey page itself, so loading that page never recurses into
    /// looking up its own key filters.
    /// </summary>
    private IList<ListItem> CollectAldeLinKeyFilters(ListLoadParam param)
    {
      if (param.Page.Name == "AldeLinKey")
        return null;

      var userKeySelection = SessionManager.Instance.DatabaseManager.GetUserKeySelection(param.Page);
      // The session configuration takes priority; the parameter's configuration is used only when
      // the session has none.
      var configuration = SessionManager.Instance.Configuration ?? param.Configuration;
      return LoadAldeLinKey(
        new List<FilterCriteriaCommon>
        {
          new FilterCriteriaCommon("TableNo", param.Page.TableNo.ToString()),
          new FilterCriteriaCommon("No", userKeySelection.KeyNo.ToString())
        }, configuration);
    }

    /// <summary>
    /// This overload builds the filters from the page itself and hands them back through the out
    /// parameters, so the caller can reuse the exact criteria that produced the list.
    /// </summary>
    public IList<ListItem> LoadOrDownload(
      Page page,
      Configuration config,
      IProgressView progressView,
      out IList<FilterCriteria> predefinedFilters,
      out IList<FilterCriteria> configuredFilters)
    {
      var listFilter = new ListFilter();

      // A forced own-field criterion goes into the configured filters, kept apart from the
      // predefined filters that are added next.
      if (OwnFilterHelper.HasForcedOwnField(page))
        OwnFilterHelper.AddOwnCriteria(listFilter, page, ListFilterType.ConfiguredSingle);

      FilterHelper.AddPagePredefinedFilters(page, listFilter);

      // ForceDownload and IsConnectedOffline stay false, so the page alone decides the mode; image
      // downloading stays on from the ListDownloadParam constructor.
      var param = new ListDownloadParam(page) 
      {
        ProgressView = progressView, 
        PredefinedFilters = listFilter.Predefined.Cast<FilterCriteria>().ToList(),
        ConfiguredFilters = listFilter.Configured.Cast<FilterCriteria>().ToList(),
        ParentCardHierarchyItem = null,
        IsConnectedOffline = false,
        Configuration = config
      };
      // The out parameters receive the same list instances that the parameter object holds, not
      // copies.
      predefinedFilters = param.PredefinedFilters;
      configuredFilters = param.ConfiguredFilters;
      return LoadOrDownload(param);
    }

    /// <exception cref="ConnectionLostServiceException">Thrown when the connection to the service was interrupted while loading data.</exception>
    public IList<ListItem> LoadOrDownload(ListDownloadParam param)
    {
      DownloadingMode mode = GetDownloadingMode(param.Page, param.ForceDownload, param.IsConnectedOffline);
      
      Data data;
      // Both offline modes read local data first; only ConnectedOffline also goes to the server.
      if (mode == DownloadingMode.Offline || mode == DownloadingMode.ConnectedOffline)
      {
        var keyParams = CollectAldeLinKeyFilters(param);
        data = LoadData(param.Page, param.PredefinedFilters, param.ConfiguredFilters, param.AllField, param.ParentCardHierarchyItem, keyParams, param.OnlineOnly);
        if (mode == DownloadingMode.ConnectedOffline)
        {
          // The local data is needed only as the other side of the merge; after SaveOnlineDataToDb
          // the online data replaces it, so the list shows the server's rows.
          var onlineData = DownloadData(param.Page, param.PredefinedFilters, param.ConfiguredFilters);
          SaveOnlineDataToDb(param.Page, data, onlineData);
          data = onlineData;
        }
      }
      else
      {
        // Every other mode skips the local read and key filter lookup and takes the server data
        // directly.
        data = DownloadData(param.Page, param.PredefinedFilters, param.ConfiguredFilters);
      }

      IList<ListItem> items = CreateList(param.Page, data);

      // Images are fetched only when the items came from the server, and only if the parameter
      // asks for it.
      if (param.IsCacheableImagesDownloadingNeeded && (mode == DownloadingMode.Online || mode == DownloadingMode.ConnectedOffline))
      {
        SessionManager.Instance.CacheableFileDownloader.DownloadImageFiles(param.ProgressView, param.Page, items);
      }

      // The calendar is refreshed only when calendar integration is enabled for the login and the
      // page supports it.
      if (CalendarIntegration.IsEnabled(SessionManager.Instance.SettingsByLogin) &&
          param.Page.IsCalendarSupported)
        MNPlatform.Inst.CalendarManager.Refresh(param.Page, items, param.PredefinedFilters, param.ConfiguredFilters, SessionManager.Instance.AppDataBaseManager);

      // The read state of each item comes from the read-state tracking of its card page.
      if (UnreadStateTrackingManager.IsUnreadStateTrackingEnabledForList(param.Page, false))
        ListController.UpdateListItemIsReadState(param.Page, items);

      return items;
    }

    /// <summary>
    /// Each common filter becomes a predefined filter on the AldeLinKey page; the value is parsed
    /// with that page field's real-value rules.
    /// </summary>
    public IList<ListItem> LoadAldeLinKey(IList<FilterCriteriaCommon> filtersCommon, Configuration configuration)
    {
      // Each filter field name must exist on the AldeLinKey page, because the field found here
      // types the filter value.
      var idKeyPage = configuration.GetPageByName("AldeLinKey");
      var predefinedFilters = new List<FilterCriteria>();
      foreach (var filterCommon in filtersCommon)
      {
        var field = idKeyPage.GetFieldByName(filterCommon.FieldName);
        predefinedFilters.Add(new FilterCriteria(field, Card.FieldValues.FieldValueFactory.CreateWithRealValue(field, filterCommon.Value)));
      }
      // No key parameters are passed, so this lookup does not itself look up key filters.
      var data = LoadData(idKeyPage, predefinedFilters, null, true, null, null);
      return CreateList(idKeyPage, data); 
    }

    /// <summary>
    /// Items get indices 0, 1, 2… in data order, and each item's values are matched to page.Fields
    /// by position.
    /// </summary>
    public static IList<ListItem> CreateList(Page page, Data data)
    {
      var es = new List<ListItem>(data.Items.Count);
      
      int index = 0;
      // This holds the position of the first field with MobileType.FieldControl; once found it is
      // reused for every later item.
      int? fieldControlIndex = null; //possibly not found
      List<ListItemFieldVisibility> fieldValueVisibilities = null;
      RFIDFieldIndices rfidFieldIndices = null;
      foreach (DataItem di in data.Items)
      {
        var fieldValues = new List<ListItemField>(di.Values.Length);

        // Visibility flags are computed once, from the first item's value count, and the same list
        // instance is shared by every item; entry i records whether field i's name and value
        // placeholders appear in any of the page's text formats.
        if (fieldValueVisibilities == null)
        {
          fieldValueVisibilities = new List<ListItemFieldVisibility>();
          for (var i = 0; i < di.Values.Length; i++)
          {
            var valueVisibility =
              new ListItemFieldVisibility(
                Page.IsReplaceTextInLineFormat(page.TextFormats.All, Page.GetLineFormatNameReplaceText(i)),
                Page.IsReplaceTextInLineFormat(page.TextFormats.All, Page.GetLineFormatValueReplaceText(i)));
            fieldValueVisibilities.Add(valueVisibility);
          }
        }

        for (var i = 0; i < di.Values.Length; i++)
        {
          // This assumes an item has no more values than the page has fields.
          var field = page.Fields[i];          
          var fieldValue = FieldValueFactory.Create(field);
          string originalValue;
          try
          {
            // A value that does not parse for its field is reported as a configuration mismatch;
            // the message combines the mismatch text, a description of the item and field, and the
            // parser's message, and the original exception is kept as the inner one.
            fieldValue.SetReal(di.Values[i]);
          }
          catch (FormatException e)
          {
            throw new Exception(string.Format("{0}\n\n{1}\n\n{2}",Strings.ERROR_CONFIGURATION_MISMATCH, Data.GetErrorDesc(di, page.Fields, field), e.Message), e);
          }
          originalValue = fieldValue.GetRealNullable();
          
          // The current value and the original value start out equal and the visible value starts
          // null, so a new item counts as unmodified.
          fieldValues.Add(new ListItemField(field, originalValue, null, originalValue));
          if (fieldControlIndex == null && field.MobileType == MobileType.FieldControl)
            fieldControlIndex = fieldValues.Count - 1;
        }

        // RFID value positions are worked out from the first item's values and shared by all later
        // items.
        if (page.IsRFIDPage && rfidFieldIndices == null)
        {
          rfidFieldIndices = PageActionRFID.GetRFIDValueIndices(page, fieldValues);
        }

        es.Add(ListItemCreator.Create(page, index++, di.Key, fieldValues, fieldValueVisibilities, di.OfflineCardId, fieldControlIndex, rfidFieldIndices));
      }
      return es;
    }

    /// <summary>
    /// Updates the offline database item properties to the ones found in the online one.
    /// Inserted and deleted items (based on the key field values connection) are added / marked for deletion in the offline database.
    /// </summary>
    /// <param name="page"></param>
    /// <param name="dataOffline"></param>
    /// <param name="dataOnline"></param>
    private static void SaveOnlineDataToDb(Page page, Data dataOffline, Data dataOnline)
    {
      // The copy lets processed items be removed without changing dataOnline.Items.
      var onlineItems = new List<DataItem>(dataOnline.Items);
      //list of offline data, minus "new lines" (where key set to NULL)
      var offlineDataItemsWithKeys = dataOffline.Items.Where(di => !string.IsNullOrEmpty(di.Key)).ToList();

      // compare data based on key values
      for (var index = onlineItems.Count - 1; index >= 0; index--)  // important! Iterate from end to be able to remove the processed items
      {
        // The lock is held for each online item separately, so its matching and database writes
        // happen together; finally releases it even when a write throws.
        SessionManager.Instance.DatabaseManager.AcquireLock();
        try
        {
          var onlineDataItem = onlineItems[index];
          bool processed = false;
          
          for (int i = 0; i < offlineDataItemsWithKeys.Count; i++)
          {
            var offlineDataItem = offlineDataItemsWithKeys[i];
            // An identical key means the record is already stored locally; the online item only
            // takes over the offline card id, and no database write is needed.
            if (offlineDataItem.Key == onlineDataItem.Key)
            {
              // existing record updated via action online
              onlineDataItem.OfflineCardId = offlineDataItem.OfflineCardId;
              // RemoveAt(i) is fine because the inner loop breaks right after it, and
              // RemoveAt(index) is fine because the outer loop counts down.
              offlineDataItemsWithKeys.RemoveAt(i);
              onlineItems.RemoveAt(index);
              processed = true;
              break;
            }
            // If the key strings differ but NAVKeyHelper yields the same unique id for both, this
            // is the same record with a changed key, so its values are written to both databases.
            if (NAVKeyHelper.GetUniqueIdFromKey(offlineDataItem.Key) == NAVKeyHelper.GetUniqueIdFromKey(onlineDataItem.Key))
            {
              //existing record, update values in both offline and backup dbs so that that version tracking is reset
              onlineDataItem.OfflineCardId = offlineDataItem.OfflineCardId;
              SessionManager.Instance.BackupDatabaseManager.UpdateDataItem(onlineDataItem, offlineDataItem.OfflineCardId, page);
              SessionManager.Instance.DatabaseManager.UpdateDataItem(onlineDataItem, offlineDataItem.OfflineCardId, page);
              onlineItems.RemoveAt(index);
              offlineDataItemsWithKeys.RemoveAt(i);
              processed = true;
              break;
            }
          }

          //new record
          if (!processed)
          {
            Trace.LogDebug("ListDownloader::SaveOnlineDataToDb: calling GetNextCardId");
            // A record with no local match gets the next card id from the backup database.
            onlineDataItem.OfflineCardId = SessionManager.Instance.BackupDatabaseManager.GetNextCardId(page);
            var cardIdConflict = false;
            try
            {
              SessionManager.Instance.BackupDatabaseManager.InsertDataItem(onlineDataItem, onlineDataItem.OfflineCardId, page, true);
            }
            catch (CardKeyConstraintException e)
            {
              // A constraint error that names several cards is passed on. If it names exactly one,
              // the item takes that card's id, updates it and unmarks it for deletion, and
              // cardIdConflict records the change for the offline step below.
              if (e.CardIds.Count > 1)
                throw;

              Trace.LogError(e);
              cardIdConflict = true;
              onlineDataItem.OfflineCardId = e.CardIds[0];
              SessionManager.Instance.BackupDatabaseManager.UpdateDataItem(onlineDataItem, onlineDataItem.OfflineCardId, page);
              SessionManager.Instance.BackupDatabaseManager.UnmarkCardForDelete(page, onlineDataItem.OfflineCardId);
            }

            try
            {
              try
              {
                // If Load succeeds, the existing row is updated and unmarked for deletion; if it
                // throws CardNotFoundException, the row is inserted instead.
                new CardDownloader().Load(new CardLoadParam(page, onlineDataItem.OfflineCardId) { NotDeletedOnly = false });
                //we want to update the list item in the offline db so that it matches to the one in the backup db
                SessionManager.Instance.DatabaseManager.UpdateDataItem(onlineDataItem, onlineDataItem.OfflineCardId, page);
                SessionManager.Instance.DatabaseManager.UnmarkCardForDelete(page, onlineDataItem.OfflineCardId);
              }
              catch (CardNotFoundException)
              {
                SessionManager.Instance.DatabaseManager.InsertDataItem(onlineDataItem, onlineDataItem.OfflineCardId, page, true);
              }
            }
            catch (CardKeyConstraintException e)
            {
              // This catches constraint errors from both the update path and the insert path. If
              // the backup step already changed the id, a conflict with a different card is passed
              // on so both databases keep one id; for example, if backup chose 7, a conflict
              // naming 7 is accepted and one naming 9 is rethrown.
              if (e.CardIds.Count > 1 || (cardIdConflict && onlineDataItem.OfflineCardId != e.CardIds[0]))
                throw;

              Trace.LogError(e);
              onlineDataItem.OfflineCardId = e.CardIds[0];
              SessionManager.Instance.DatabaseManager.UpdateDataItem(onlineDataItem, onlineDataItem.OfflineCardId, page);
              SessionManager.Instance.DatabaseManager.UnmarkCardForDelete(page, onlineDataItem.OfflineCardId);
            }
          }
        }
        finally
        {
          SessionManager.Instance.DatabaseManager.ReleaseLock();
        }
      }

      //check remaining offline items online, if not found, the item was removed online -> remove it from offline and backup dbs
      foreach (var offlineDataItem in offlineDataItemsWithKeys)
      {
        try
        {
          // The offline items still left had no online match, so each is looked up on the server
          // by its key.
          new CardDownloader().Download(page, offlineDataItem.Key, false);
          //success - can happen when backup is not synchronized when LookupWithContext is called!
        }
        catch (CardNotFoundException)
        {
          // A card that is missing on the server is marked for deletion in the backup and offline
          // databases under a single lock.
          SessionManager.Instance.DatabaseManager.AcquireLock();
          try
          {
            SessionManager.Instance.BackupDatabaseManager.MarkCardForDelete(page, offlineDataItem.OfflineCardId);
            SessionManager.Instance.DatabaseManager.MarkCardForDelete(page, offlineDataItem.OfflineCardId);
          }
          finally
          {
            SessionManager.Instance.DatabaseManager.ReleaseLock();
          }
        }
      }
    }
  }
}
