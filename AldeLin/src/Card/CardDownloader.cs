/*
 * Produces Card objects for a page from the local database, from the server, or from both, and
 * wraps them in ModificationResult values. LoadOrDownload is the main path: it picks a downloading
 * mode, reads local and/or server data, and in connected-offline mode copies the server record
 * into the backup and main databases. It then passes the chosen data to
 * HandleLoadedOrDownloadedCard, which builds the card, fetches cacheable files for server data and
 * runs on-open logic when requested. The other Load, Download and LoadCards methods are thinner
 * entry points over the same data reading and card creation.
 */
using AldeLin.Card.FieldValues;
using AldeLin.Database;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.WebService.Exceptions;
using AldeLin.Resources.Strings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Card
{
	public class CardDownloader : DataDownloader
	{
		/// <summary>
		/// Resolves the page from param.Page or else by param.PageName, and throws when neither is
		/// set. The card is read by offline id from param.DbManager or, if that is null, from the
		/// session's database manager, and never from the server.
		/// </summary>
		public ModificationResult Load(CardLoadParam param)
		{
			Page page = param.Page;
			if (page == null)
			{
				if (string.IsNullOrEmpty(param.PageName))
				{
					throw new Exception("No page definied");
				}
				page = SessionManager.Instance.Configuration.GetPageByName(param.PageName);
			}

			Data loadedData =
				((param.DbManager) ?? SessionManager.Instance.DatabaseManager).GetCard(page, param.CardId, param.NotDeletedOnly);

			Card theCard;
			try
			{
				// A CardNotFoundException is replaced by one carrying the page name and card id,
				// keeping only the original's inner exception.
				theCard = loadedData.CreateCard(page, page, null, false, param.FillRelatedVisibleValues);
			}
			catch (CardNotFoundException e)
			{
				throw new CardNotFoundException(page.Name, param.CardId, e.InnerException);
			}

			if (param.CallOnOpenFunction)
			{
				return CallOnOpenOffline(theCard, param.ParentCards, param.ParentHierarchy, param.ProgressView);
			}

			return new ModificationResult(theCard, param.ParentHierarchy);
		}

		/// <summary>
		/// Loads a card from the database.
		/// </summary>
		/// <param name="page">The page.</param>
		/// <param name="filters">The filters.</param>
		/// <returns>The card</returns>
		/// <exception cref="AldeLin.WebService.Exceptions.CardNotFoundException"></exception>
		public Card Load(Page page, IList<FilterCriteria> filters)
		{
			Data loadedData = LoadData(page, filters, null, true, null, new List<ListItem>());
			try
			{
				return loadedData.CreateCard(page, page);
			}
			catch (CardNotFoundException e)
			{
				Trace.LogError(e);
				throw new CardNotFoundException(page.Name, filters, e.InnerException);
			}
		}

		public ModificationResult LoadOrDownload(CardDownloadParam param)
		{
			string onOpenFunctionResult;
			
			return LoadOrDownload(param, out onOpenFunctionResult);
		}

		/// <summary>
		/// onOpenFunctionResult stays null unless the server-side on-open function runs. That needs
		/// Online or ConnectedOffline mode, a page with OnOpenFunctionName, CallOnOpenFunction set,
		/// and at least one downloaded record.
		/// </summary>
		public ModificationResult LoadOrDownload(CardDownloadParam param, out string onOpenFunctionResult)
		{
			onOpenFunctionResult = null;

			Page page = param.Page;
			ISessionManager sessionManager = SessionManager.Instance;
			IDatabaseManager databaseManager = sessionManager.DatabaseManager;
			// Offline reads only the local database and Online only the server. ConnectedOffline
			// reads both and then writes the server record into the local stores.
			DownloadingMode downloadingMode = GetDownloadingMode(page, param.ForceOnline, param.IsConnectedOffline);

			Data loadedData = null;
			Data downloadedData = null;

			if (downloadingMode == DownloadingMode.Offline || downloadingMode == DownloadingMode.ConnectedOffline)
			{
				if (param.CardId != null)
				{
					loadedData = databaseManager.GetCard(page, param.CardId, param.NotDeletedOnly);
				}
				else
				{
					// With a key but no filters, the card is first downloaded by key to build
					// filters for the local lookup. Keeping downloadedData lets the online branch
					// skip a second download and makes that data the final result.
					if (param.Filters == null && !string.IsNullOrEmpty(param.Key))
					{					
						Card referenceCard = Download(page, param.Key, true, out downloadedData);
						param.Filters = referenceCard.GetFilters();
					}

					loadedData = LoadData(page, param.Filters, null, true, null, new List<ListItem>());

				}	
			}

			if (downloadingMode == DownloadingMode.Online || downloadingMode == DownloadingMode.ConnectedOffline)
			{
				if (downloadedData == null) //Otherwise the data is already downloaded above.
				{
					// The refresh applies only when the local lookup returned a single row whose
					// OfflineCardId matches param.CardId and filters exist. Each value is read
					// from that row by the filter field's Index.
					if (loadedData != null && loadedData.Items.Count == 1 && loadedData.Items[0].OfflineCardId == param.CardId && param.Filters != null)
					{
						//Update to filters to the latest values which are not updated at all so far.
						foreach (var filter in param.Filters)
						{
							filter.FieldValue.SetReal(loadedData.Items[0].Values[filter.Field.Index]);
						}
					}

					if (param.Filters == null && !string.IsNullOrEmpty(param.Key))
					{
						downloadedData = DownloadData(page, param.Key, true);
					}
					else
					{
						downloadedData = DownloadData(page, param.Filters);
					}
				}

				if (!string.IsNullOrEmpty(page.OnOpenFunctionName) && param.CallOnOpenFunction && downloadedData.Items.Count > 0)
				{
					// The server function runs against the first downloaded record, addressed by
					// its key and by filters built from its key fields. The record is then read
					// again with the same criteria, so the returned data reflects its state after
					// the call.
					FunctionResult functionResult = new FunctionExecuter().ExecuteOnOpen(
						page, downloadedData.Items[0].Key, GetKeyFiltersFromDataItem(page, downloadedData.Items[0]));

					if (param.Filters == null && !string.IsNullOrEmpty(param.Key))
					{
						downloadedData = DownloadData(page, param.Key, true);
					}
					else
					{
						downloadedData = DownloadData(page, param.Filters);
					}

					onOpenFunctionResult = functionResult.ReturnValue;
				}

				if(downloadingMode == DownloadingMode.ConnectedOffline)
				{
					Card theCard;
					DataItem theDataItem;
					// In connected-offline mode the card is always built from the first downloaded
					// record.
					if(loadedData.Items.Count == 0 || loadedData.Items.Count == 1)
					{
						theCard = downloadedData.CreateCard(page, param.ListPage, null, false, false);
						theDataItem = downloadedData.Items[0];
					}
					else
					{
						//this should be impossible as the filters are definied by id which is the key
						throw new Exception(Strings.ERROR_MORE_THAN_1_CARD_IN_GETCARD);
					}

					// Both local stores are changed under the database lock, which the finally
					// block releases even when a key conflict is rethrown.
					databaseManager.AcquireLock();
					try
					{
						if (loadedData.Items.Count == 0)
						{
							//not in localDB, insert into both
							Trace.LogDebug("CardDownloader::LoadOrDownload: calling GetNextCardId");
							// A card missing locally gets a new offline id from the backup
							// database, so both stores hold it under the same id.
							theDataItem.OfflineCardId = sessionManager.BackupDatabaseManager.GetNextCardId(param.Page);
							bool alreadyTriedBackupDbInsertion = false;
							try
							{
								sessionManager.BackupDatabaseManager.InsertDataItem(theDataItem, theDataItem.OfflineCardId, param.Page);
							}
							catch (CardKeyConstraintException e)
							{
								// A key conflict naming exactly one backup row means the card
								// already exists there. That row's id is adopted, the row is
								// overwritten with the server values, and any pending delete mark
								// is cleared.
								if (e.CardIds.Count > 1)
								{
									//This should not happen actually.
									throw;
								}
								Trace.LogError(e);

								alreadyTriedBackupDbInsertion = true;
								theDataItem.OfflineCardId = e.CardIds[0];
								sessionManager.BackupDatabaseManager.UpdateDataItem(theDataItem, theDataItem.OfflineCardId, param.Page);
								sessionManager.BackupDatabaseManager.UnmarkCardForDelete(param.Page, theDataItem.OfflineCardId);
							}
							try
							{
								if (alreadyTriedBackupDbInsertion)
								{
									//At this point the backup DB is already inserted or updated
									sessionManager.DatabaseManager.UpdateDataItem(theDataItem, theDataItem.OfflineCardId, param.Page);
									sessionManager.DatabaseManager.UnmarkCardForDelete(param.Page, theDataItem.OfflineCardId);
								}
								else
								{
									sessionManager.DatabaseManager.InsertDataItem(theDataItem, theDataItem.OfflineCardId, param.Page);
								}
							}
							catch (CardKeyConstraintException e)
							{
								// A main-database conflict is tolerated only when it names one
								// card and, if the backup also collided, the same id. The main row
								// is then overwritten and unmarked just like the backup row.
								if (e.CardIds.Count > 1 || (alreadyTriedBackupDbInsertion && theDataItem.OfflineCardId != e.CardIds[0]))
								{
									//This should not happen actually.
									throw;
								}
								Trace.LogError(e);

								theDataItem.OfflineCardId = e.CardIds[0];

								sessionManager.DatabaseManager.UpdateDataItem(theDataItem, theDataItem.OfflineCardId, param.Page);
								sessionManager.DatabaseManager.UnmarkCardForDelete(param.Page, theDataItem.OfflineCardId);
							}
						}
						else if (loadedData.Items.Count == 1)
						{
							// A card already stored locally keeps its offline id, and both stores
							// are updated from the card built from server data.
							theDataItem.OfflineCardId = loadedData.Items[0].OfflineCardId;
							//update both
							sessionManager.BackupDatabaseManager.UpdateCard(theCard, theDataItem.OfflineCardId);
							sessionManager.DatabaseManager.UpdateCard(theCard, theDataItem.OfflineCardId);
						}
					}
					finally
					{
						sessionManager.DatabaseManager.ReleaseLock();
					}
				}
			}

			// Server data is preferred over local data whenever both exist.
			return HandleLoadedOrDownloadedCard(downloadedData ?? loadedData, downloadingMode, param);
		}

		/// <summary>
		/// Downloads a card from the server and saves it into the database.
		/// </summary>
		/// <param name="page">The page.</param>
		public Card Download(Page page, string key)
		{
			return Download(page, key, true);
		}

		public Card Download(Page page, string key, bool isCancelable)
		{
			Data data;
			return Download(page, key, isCancelable, out data);
		}

		public Card Download(Page page, string key, bool isCancelable, out Data data)
		{
			data = DownloadData(page, key, isCancelable);
			return data.CreateCard(page, null);
		}

		/// <summary>
		/// The records matching the filters, from the server.
		/// </summary>
		private Data DownloadData(Page page, IList<FilterCriteria> filters)
		{
			return DownloadData(page, filters, null);
		}

		public static Data DownloadData(Page page, string key, bool isCancelable)
		{
			return SessionManager.Instance.ServerCaller.ReadByKey(page, key, isCancelable);
		}

		private ModificationResult HandleLoadedOrDownloadedCard(Data data, DownloadingMode downloadingMode, CardDownloadParam param)
		{
			Card theCard;
			try
			{
				// Modified values become a map from field name to new value. Two entries with the
				// same FieldName make ToDictionary throw an ArgumentException.
				theCard = data.CreateCard(param.Page, param.ListPage,
					param.ModifiedValues == null ? null : param.ModifiedValues.ToDictionary(mv => mv.FieldName, mv => mv.NewValue),
					param.SetDefaultToModified,
					param.FillRelatedVisibleValues);
			}
			catch (CardNotFoundException e)
			{
				Trace.LogError(e);
				throw new CardNotFoundException(param.Page.Name, param.Filters, e.InnerException);
			}

			if (downloadingMode == DownloadingMode.Online || downloadingMode == DownloadingMode.ConnectedOffline)
			{
				// Cacheable files are fetched only for data that came from the server, and only
				// when the page has cacheable blob fields and the caller asked for them.
				if (param.Page.GetCacheableBlobFields().Any() && param.DownloadCacheableImages)
				{
					SessionManager.Instance.CacheableFileDownloader.DownloadCardFiles(param.ProgressView, theCard);
				}
			}

			// In Offline mode the page's online on-open function is recorded here for the upload;
			// CallOnOpenOffline below runs the page script's OnOpen event through HandleOnOpen.
			if (downloadingMode == DownloadingMode.Offline && param.CallOnOpenFunction)
			{
				new OfflineLogicExecutor(param.ProgressView).CallOnOpenFunction(theCard, param.ParentCards, param.ParentHierarchy);
			}

			if (downloadingMode == DownloadingMode.Offline || downloadingMode == DownloadingMode.ConnectedOffline)
			{
				if (param.CallOnOpenFunction)
				{
					return CallOnOpenOffline(theCard, param.ParentCards, param.ParentHierarchy, param.ProgressView);
				}
			}


			return new ModificationResult(theCard, param.ParentHierarchy);
		}


		public ModificationResult DownloadReport(IProgressView progressView, Page page, Page listPage, ChangeLogHierarchyItem parentHierarchy)
		{
			// A report page is read from the server without filters and always handled as Online.
			// Of the steps in HandleLoadedOrDownloadedCard, only the cacheable-file download can
			// apply.
			Data data = DownloadData(page, null);

			return HandleLoadedOrDownloadedCard(data,
				DownloadingMode.Online,
				new CardDownloadParam(page)
				{
					ProgressView = progressView,
					ListPage = listPage,
					DownloadCacheableImages = true,
					CallOnOpenFunction = true,
					FillRelatedVisibleValues = true,
					ParentHierarchy = parentHierarchy
				});
		}

		public IList<Card> LoadOrDownloadCards(Page page, IList<FilterCriteria> filters, ChangeLogHierarchyItem parentCardHierarchyItem, bool forceOnline, bool fillRelatedVisibleValue)
		{
			Data loadedData;
			// Local data is used only for offline pages when forceOnline is false; every other
			// case reads the server with the filters.
			if (!forceOnline && page.IsOffline)
			{
				loadedData = LoadData(page, filters, null, true, parentCardHierarchyItem, new List<ListItem>());
			}
			else
			{
				loadedData = DownloadData(page, filters);
			}

			return loadedData.CreateCards(page, fillRelatedVisibleValue);
		}

		public IList<Card> LoadCards(Page page, IList<FilterCriteria> filterCrits)
		{
			return LoadData(page, filterCrits, null, true, null, new List<ListItem>()).CreateCards(page);
		}

		/// <summary>
		/// HandleOnOpen may return its own ModificationResult. A null result falls back to the
		/// unchanged card wrapped with the parent hierarchy item.
		/// </summary>
		private ModificationResult CallOnOpenOffline(Card card, IList<Card> parentCards, ChangeLogHierarchyItem parentHierarchyItem, IProgressView progressView)
		{
			ModificationResult modificationResult = new OfflineLogicExecutor(progressView)
				.HandleOnOpen(card, parentCards, parentHierarchyItem);

			if (modificationResult == null)
			{
				return new ModificationResult(card, parentHierarchyItem);
			}

			return modificationResult;
		}

		/// <summary>
		/// Builds one filter per key field, reading its value from dataItem.Values at the same
		/// position the field has in page.Fields. For fields [Id (key), Name, Code (key)] the
		/// result holds two filters, for Id and Code.
		/// </summary>
		private static List<FilterCriteria> GetKeyFiltersFromDataItem(Page page, DataItem dataItem)
		{
			List<FilterCriteria> filters = new List<FilterCriteria>();

			for (int i = 0; i < page.Fields.Count; i++)
			{
				Field f = page.Fields[i];
				if (f.IsKeyField)
				{
					IFieldValue value = FieldValueFactory.Create(f);
					value.SetReal(dataItem.Values[i]);
					filters.Add(new FilterCriteria(f, value));
				}
			}
			return filters;
		}
	}
}
