/*
 * Obtains cards for a page either from the local database or from the server, building Card
 * objects from the Data returned by the inherited LoadData and DownloadData. LoadOrDownload picks
 * a mode with GetDownloadingMode. In connected-offline mode it reads the local copy, downloads a
 * fresh one and writes it back to both the backup and main local databases under a lock. The
 * card-building paths rethrow CardNotFoundException with the page name and the card id or filters.
 * Offline paths may run the page's on-open logic through OfflineLogicExecutor, whose result
 * replaces the plain one when it returns one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Database;
using AldeLin.Extensions;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Card
{
    public class CardDownloader : DataDownloader
    {
        /// <summary>
        /// Loads a card from the database
        /// </summary>
        public ModificationResult Load(CardLoadParam param)
        {
            // An explicit Page wins; otherwise PageName is looked up in the session configuration,
            // and with neither set an exception is thrown.
            Page screen;
            if (param.Page == null)
            {
                if (string.IsNullOrEmpty(param.PageName))
                {
                    throw new Exception("No page definied");
                }
                screen = SessionManager.Instance.Configuration.GetPageByName(param.PageName);
            }
            else
            {
                screen = param.Page;
            }

            // A caller-supplied database manager lets a card be read from another database;
            // otherwise the session's main database is used.
            IDatabaseManager databaseManager = param.DbManager ?? SessionManager.Instance.DatabaseManager;
            Data data = databaseManager.GetCard(screen, param.CardId, param.NotDeletedOnly);

            Card card;
            try
            {
                // The not-found exception is rethrown with the page name and card id; only the
                // inner exception of the original is kept.
                card = data.CreateCard(screen, screen, createRelatedModelBySetDefault: false, fillRelatedVisibleValues: param.FillRelatedVisibleValues);
            }
            catch (CardNotFoundException e)
            {
                throw new CardNotFoundException(screen.Name, param.CardId, e.InnerException);
            }

            // Without the on-open call the card is returned as loaded; otherwise the offline
            // on-open handling may supply a different result.
            if (!param.CallOnOpenFunction)
            {
                return new ModificationResult(card, param.ParentHierarchy);
            }

            return CallOnOpenOffline(card, param.ParentCards, param.ParentHierarchy, param.ProgressView);
        }

        /// <summary>
        /// Loads a card from the database
        /// In sake of simplicity it is used to create the grid card
        /// </summary>
        public Card Load(Page page, IList<FilterCriteria> filters)
        {
            // Reads all matching local rows with no parent hierarchy and no sort fields, then
            // builds one card using the page as its own list page.
            Data data = LoadData(
                page,
                filters,
                null,
                loadAll: true,
                parentCardHierarchyItem: null,
                sortableFields: new List<ListItem>());

            try
            {
                return data.CreateCard(page, page);
            }
            catch (CardNotFoundException e)
            {
                // Logged here, then rethrown with the filters in place of a card id, since this
                // overload has no id.
                Trace.LogError(e);
                throw new CardNotFoundException(page.Name, filters, e.InnerException);
            }
        }

        /// <summary>
        /// Downloads or loads a card, or creates a card from ModifiedValues in param
        /// if CardId of param is null
        /// creates a card if OpenOffline is true and there is no CardId
        /// </summary>
        public ModificationResult LoadOrDownload(CardDownloadParam param)
        {
            // This overload discards the on-open function's return value.
            string onOpenFunctionResult;
            return LoadOrDownload(param, out onOpenFunctionResult);
        }
        public ModificationResult LoadOrDownload(CardDownloadParam param, out string onOpenFunctionResult)
        {
            // Stays null unless the server-side on-open function runs below.
            onOpenFunctionResult = null;
            // The mode decides the sources: Offline reads only the local database, Online only the
            // server, and ConnectedOffline reads both and then writes the fresh record back
            // locally.
            DownloadingMode downloadingMode = GetDownloadingMode(param.Page, param.ForceOnline, param.IsConnectedOffline);

            Data offlineData = null;
            if (downloadingMode == DownloadingMode.Offline || downloadingMode == DownloadingMode.ConnectedOffline)
            {
                // With a card id the single card is read directly; without one the filters select
                // the local rows.
                if (param.CardId != null)
                {
                    offlineData = SessionManager.Instance.DatabaseManager.GetCard(param.Page, param.CardId, param.NotDeletedOnly);
                }
                else
                {
                    offlineData = LoadData(
                        param.Page,
                        param.Filters,
                        null,
                        loadAll: true,
                        parentCardHierarchyItem: null,
                        sortableFields: new List<ListItem>());
                }
            }

            Data data = null;
            if (downloadingMode == DownloadingMode.Online || downloadingMode == DownloadingMode.ConnectedOffline)
            {
                // When the local result is exactly the requested card, each filter takes that
                // card's stored field value so the download targets the same record. Filters must
                // be non-null on this path.
                if (offlineData != null && offlineData.Items.Count == 1 && offlineData.Items[0].OfflineCardId == param.CardId)
                {
                    foreach (var filter in param.Filters)
                    {
                        filter.FieldValue.SetReal(offlineData.Items[0].Values[filter.Field.Index], preserveCaption: false);
                    }
                }

                data = DownloadData(param.Page, param.Filters, null);
                
                // if page.OnOpenFunctionName exist then we call the onopen function and redownload the page again
                if (param.Page.OnOpenFunctionName != null && param.CallOnOpenFunction && data.Items.Count > 0)
                {
                    // The on-open function runs on the server for the first downloaded item's key.
                    // The page is then downloaded again so the data reflects any changes the
                    // function made, and the function's return value goes back to the caller.
                    FunctionResult functionResult = new FunctionExecuter().ExecuteOnOpen(param.Page, data.Items[0].Key);
                    data = DownloadData(param.Page, param.Filters, null);
                    onOpenFunctionResult = functionResult.ReturnValue;
                }

                // we must update the offline DB
                if (downloadingMode == DownloadingMode.ConnectedOffline)
                {
                    Card newCard;
                    DataItem newDataItem;
                    // offlineData is non-null here because this mode always reads locally. The
                    // local lookup must yield at most one card, and the download must contain at
                    // least one item; its first item is the record written back.
                    if (offlineData.Items.Count == 0 || offlineData.Items.Count == 1)
                    {
                        newCard = data.CreateCard(param.Page, param.ListPage, createRelatedModelBySetDefault: false, fillRelatedVisibleValues: false);
                        newDataItem = data.Items[0];
                    }
                    else
                    {
                        throw new Exception(Strings.ERROR_MORE_THAN_1_CARD_IN_GETCARD);
                    }
                    // The main database manager's lock is held across all the writes below and
                    // released in finally even if one throws.
                    SessionManager.Instance.DatabaseManager.AcquireLock(releaseHandle: false);
                    try
                    {
                        // With no local copy yet, a new id is taken from the backup database and
                        // the record is inserted there marked deleted, then into the main
                        // database.
                        if (offlineData.Items.Count == 0)
                        {
                            newDataItem.OfflineCardId =
                                SessionManager.Instance.BackupDatabaseManager.GetNextCardId(param.Page);
                            bool skipInsert = false;
                            try
                            {
                                SessionManager.Instance.BackupDatabaseManager.InsertDataItem(newDataItem,
                                    newDataItem.OfflineCardId,
                                    param.Page, deleted: true);
                            }
                            catch (CardKeyConstraintException exception)
                            {
                                // A key clash naming several cards is rethrown. With exactly one
                                // card, that card's id is reused, its backup row is updated and
                                // unmarked for delete, and the main-database step becomes an
                                // update.
                                if (exception.CardIds.Count > 1)
                                {
                                    throw;
                                }
                                else
                                {
                                    Trace.LogError(exception);
                                    skipInsert = true;
                                    newDataItem.OfflineCardId = exception.CardIds[0];
                                    SessionManager.Instance.BackupDatabaseManager.UpdateDataItem(newDataItem,
                                        newDataItem.OfflineCardId, param.Page);
                                    SessionManager.Instance.BackupDatabaseManager.UnmarkCardForDelete(param.Page,
                                        newDataItem.OfflineCardId);
                                }
                            }

                            try
                            {
                                // skipInsert = true means that record already exists in the backup database with the new PK values
                                // so we update online DB as it is but there is a small chance that record with the new PK values already exists in the online DB
                                // so, we need to fix this scenario by catching an exception and updating it
                                // this is impossible from UI because PK-changing records are silently deleted from backup DB
                                // so, if someone inserts the same record online there won't be a conflict
                                if (skipInsert)
                                {
                                    SessionManager.Instance.DatabaseManager.UpdateDataItem(newDataItem,
                                        newDataItem.OfflineCardId, param.Page);
                                    SessionManager.Instance.DatabaseManager.UnmarkCardForDelete(param.Page,
                                        newDataItem.OfflineCardId);
                                }
                                else
                                {
                                    SessionManager.Instance.DatabaseManager.InsertDataItem(newDataItem,
                                        newDataItem.OfflineCardId,
                                        param.Page, true);
                                }
                            }
                            catch (CardKeyConstraintException exception)
                            {
                                // Rethrown when several cards clash, or when an update was done
                                // but the clash names a different card. Otherwise the clashing
                                // card's id is adopted and its main row is updated and unmarked
                                // for delete.
                                if (exception.CardIds.Count > 1 || (skipInsert && newDataItem.OfflineCardId != exception.CardIds[0]))
                                {
                                    throw;
                                }
                                else
                                {
                                    Trace.LogError(exception);

                                    newDataItem.OfflineCardId = exception.CardIds[0];
                                    SessionManager.Instance.DatabaseManager.UpdateDataItem(newDataItem,
                                        newDataItem.OfflineCardId, param.Page);
                                    SessionManager.Instance.DatabaseManager.UnmarkCardForDelete(param.Page, newDataItem.OfflineCardId);
                                }
                            }
                        }
                        else if (offlineData.Items.Count == 1)
                        {
                            // An existing local copy keeps its id, and both databases are updated
                            // from the freshly built card.
                            newDataItem.OfflineCardId = offlineData.Items[0].OfflineCardId;
                            SessionManager.Instance.BackupDatabaseManager.UpdateCard(newCard, newDataItem.OfflineCardId);
                            SessionManager.Instance.DatabaseManager.UpdateCard(newCard, newDataItem.OfflineCardId);
                        }
                    }
                    finally
                    {
                        SessionManager.Instance.DatabaseManager.ReleaseLock(releaseHandle: false);
                    }
                }
            }

            // In Offline mode data stays null, so the local data is used; in the other modes the
            // downloaded data is used.
            return HandleLoadedOrDownloadedCard(data ?? offlineData, downloadingMode, param);
        }

        /// <summary>
        /// Downloads a card
        /// </summary>
        public Card Download(Page page, string key)
        {
            // The key is first resolved to a server record id; that record is then read and
            // wrapped as page data, and the card is built with no list page.
            string recordId = SessionManager.Instance.ServerCaller.GetRecordIdFromKey(page, key);
            Data data = CardCreator.CreateData(page,
                SessionManager.Instance.ServerCaller.ReadByRecordId(page, recordId));
            return data.CreateCard(page, null);
        }

        private ModificationResult HandleLoadedOrDownloadedCard(Data data, DownloadingMode downloadingMode, CardDownloadParam param)
        {
            Card card;
            try
            {
                // Modified values become a map keyed by field name, so a repeated field name makes
                // ToDictionary throw.
                card = data.CreateCard(param.Page, param.ListPage,
                    modifiedValues: param.ModifiedValues == null
                        ? null
                        : param.ModifiedValues.ToDictionary(mv => mv.FieldName, mv => mv.NewValue),
                    setDefaultToModified: param.SetDefaultToModified,
                    fillRelatedVisibleValues: param.FillRelatedVisibleValues);
            }
            catch (CardNotFoundException e)
            {
                Trace.LogError(e);
                throw new CardNotFoundException(param.Page.Name, param.Filters, e.InnerException);
            }
            
            if (downloadingMode == DownloadingMode.Online || downloadingMode == DownloadingMode.ConnectedOffline)
            {
                // Cacheable files are fetched only for server data, and only when the page has
                // cacheable blob fields and the caller asked for them.
                if (param.Page.GetCacheableBlobFields().Count > 0 && param.DownloadCacheableImages)
                {
                    SessionManager.Instance.CacheableFileDownloader.DownloadCardFiles(param.ProgressView, card);
                }
            }

            // In Offline mode with the flag set, CallOnOpenFunction runs here, before HandleOnOpen
            // runs in the block below.
            if (downloadingMode == DownloadingMode.Offline && param.CallOnOpenFunction)
            {
                new OfflineLogicExecutor(param.ProgressView).CallOnOpenFunction(card, param.ParentCards,
                    param.ParentHierarchy);
            }

            // offline handling
            if (downloadingMode == DownloadingMode.Offline 
                || downloadingMode == DownloadingMode.ConnectedOffline)
            {
                // For both local modes, the offline on-open result is returned when the flag is
                // set.
                if (param.CallOnOpenFunction)
                {
                    return CallOnOpenOffline(card, param.ParentCards, param.ParentHierarchy, param.ProgressView);
                }
            }

            return new ModificationResult(card, param.ParentHierarchy);
        }

        /// <summary>
        /// Downloads a report 
        /// </summary>
        /// <param name="parentHierarchy">Used only for am OfflineCardId</param>
        /// <returns>A downloaded card</returns>
        public ModificationResult DownloadReport(IProgressView progressView, Page page, Page listPage, ChangeLogHierarchyItem parentHierarchy)
        {
            // Reports are downloaded with null filters and handled as Online, so cacheable images
            // are fetched and no offline on-open logic runs even though the flag is set.
            Data data = DownloadData(page, null);

            return HandleLoadedOrDownloadedCard(data, DownloadingMode.Online, new CardDownloadParam(page)
                                                                                  {
                                                                                      ProgressView = progressView,
                                                                                      ListPage     = listPage,
                                                                                      DownloadCacheableImages = true,
                                                                                      CallOnOpenFunction = true,
                                                                                      FillRelatedVisibleValues = true,                                                    
                                                                                      ParentHierarchy = parentHierarchy
                                                                                  });
        }

        // virtualized grid

        /// <summary>
        /// Loads cards from the database or downloads them
        /// In sake of simplicity it is used to create the grid card
        /// </summary>
        /// <returns>The loaded cards</returns>
        public IList<Card> LoadOrDownloadCards(Page page,
            IList<FilterCriteria> filters,
            ChangeLogHierarchyItem parentCardHierarchyItem,
            bool forceOnline,
            bool fillRelatedVisibleValue)
        {
            Data data;
            // Offline pages are read from the local database unless the caller forces the server;
            // either way the whole result becomes a list of cards.
            if (!forceOnline && page.IsOffline)
            {
                data = LoadData(
                    page,
                    filters,
                    null,
                    loadAll: true,
                    parentCardHierarchyItem: parentCardHierarchyItem,
                    sortableFields: new List<ListItem>()
                    );
            }
            else
            {
                data = DownloadData(
                    page,
                    filters,
                    null);
            }

            return data.CreateCards(page, fillRelatedVisibleValue);
        }

        public IList<Card> LoadCards(Page page, IList<FilterCriteria> filterCrits)
        {
            // Always reads the local database, whatever the page's offline setting.
            Data data = LoadData(
                    page,
                    filterCrits,
                    null,
                    loadAll: true,
                    parentCardHierarchyItem: null,
                    sortableFields: new List<ListItem>()
                    );

            return data.CreateCards(page);
        }

        private ModificationResult CallOnOpenOffline(Card card, IList<Card> parentCards, ChangeLogHierarchyItem parentHierarchyItem, IProgressView progressView)
        {
            // If HandleOnOpen returns null, a plain result wrapping the card is returned instead.
            ModificationResult callOnOpenResult = new OfflineLogicExecutor(progressView).HandleOnOpen(card, parentCards, parentHierarchyItem);
            return callOnOpenResult ?? new ModificationResult(card, parentHierarchyItem);
        }
    }
}
