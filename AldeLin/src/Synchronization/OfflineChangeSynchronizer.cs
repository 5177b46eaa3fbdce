/*
 * Pushes offline change log items to the server one at a time and dismisses (reverts) them on
 * request. The public entry points run ThreadSync or ThreadRevert, on a background worker unless
 * the instance was built as synchronous. ThreadSync sends each pending item to a Sync* method
 * chosen by its type. That method loads the local and/or server card, picks the key to address,
 * calls the server, downloads the result and writes the new keys back through UpdateKeysToCard.
 * Outcomes reach the result listener through BeginInvoke. ChangeLogItems is the shared working
 * list: SetChangeLogItems fills it before a sync, and both sync and revert read it.
 */
using AldeLin.Database;
using AldeLin.WebService.Caller;
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.List;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.Common;
using AldeLin.WebService;
using AldeLin.WebService.Exceptions;
using AldeLin.WebService.Parser;
using AldeLin.List.Filter;
using FilterSearchType = AldeLin.Model.FilterSearchType;

namespace AldeLin.Synchronization
{
	/// <summary>
	/// Both sync and revert report through the listener, and both share the ChangeLogItems list.
	/// </summary>
	public class OfflineChangeSynchronizer : OfflineChangeProcessorBase
	{
		/// <summary>
		/// Receives progress, success, failure and list-changed callbacks. UnregisterListener sets
		/// it to null, after which the failure callbacks are skipped.
		/// </summary>
		private ISynchResultListener _ResultListener;

		/// <summary>
		/// Fills in the details of change log items that are not yet Filled before they are
		/// synchronized, and again after a restart replaces their values.
		/// </summary>
		private ChangeLogItemLoader _ChangeLogItemLoader;

		/// <summary>
		/// Mirrors uploaded items on the server: it refreshes their statuses, checks them out and
		/// in, uploads modified values and reverts them.
		/// </summary>
		private OfflineChangeUploader _Uploader;

		/// <summary>
		/// The items a sync run walks in order and a full revert dismisses. Replace it with
		/// SetChangeLogItems before starting a run.
		/// </summary>
		public List<VisibleChangeLogItem> ChangeLogItems { get; private set; }

		public OfflineChangeSynchronizer(ISynchResultListener resultListener, IProgressView progressView, OfflineChangeUploader uploader) : this(resultListener, progressView, uploader, false)
		{
		}

		/// <summary>
		/// When isSynchronous is true, SynchChangeLogItems runs on the calling thread. Revert and
		/// Restart always use a background worker.
		/// </summary>
		public OfflineChangeSynchronizer(ISynchResultListener resultListener, IProgressView progressView, OfflineChangeUploader uploader, bool isSynchronous) : base(progressView, isSynchronous)
		{
			_ResultListener = resultListener;
			ChangeLogItems = new List<VisibleChangeLogItem>();
			_ChangeLogItemLoader = new ChangeLogItemLoader();
			_Uploader = uploader;
		}

		/// <summary>
		/// Stores a new list holding the same item references, so later changes to the caller's
		/// list do not change the order the sync walks.
		/// </summary>
		public void SetChangeLogItems(IList<VisibleChangeLogItem> changeLogItems)
		{
			ChangeLogItems = new List<VisibleChangeLogItem>(changeLogItems);
		}

		public void SynchChangeLogItems(bool isManual)
		{
			SynchChangeLogItems(isManual, false);
		}

		/// <summary>
		/// isManual turns on license and configuration checks and lets warning items go through.
		/// isPromptSync turns off follow-up refreshes and writes each resulting card straight into
		/// the local and backup databases.
		/// </summary>
		public void SynchChangeLogItems(bool isManual, bool isPromptSync)
		{
			// The synchronous path has no completion callback, so any exception that escapes
			// ThreadSync reaches the caller.
			if (_IsSynchronous)
			{
				ThreadSync(_ProgressView, null, null, null, isManual, isPromptSync);
				return;
			}
			BackgroundWorkStarter.Start(_ProgressView, delegate(IProgressView p)
			{
				ThreadHierarchy.Inst.SetName("syn");
				ThreadSync(p, null, null, null, isManual, isPromptSync);
			}, delegate(Exception ex)
			{
				OnThreadFinished(ex);
			});
		}

		/// <summary>
		/// An empty or null list dismisses every item marked for revert. Otherwise only the given
		/// items are reverted, plus the items connected to them. allOfTheCard extends an Update
		/// item to the other items of the same card.
		/// </summary>
		public void RevertChangeLogItems(IList<ChangeLogItem> changeLogItems, bool allOfTheCard, bool callRefreshAfterFinished)
		{
			BackgroundWorkStarter.Start(_ProgressView, delegate(IProgressView p)
			{
				ThreadHierarchy.Inst.SetName("rev");
				ThreadRevert(p, changeLogItems, allOfTheCard, callRefreshAfterFinished);
			}, delegate(Exception ex)
			{
				OnThreadRevertFinished(ex, callRefreshAfterFinished);
			});
		}

		/// <summary>
		/// Runs a manual sync in which modifiedValues replace the stored values of changeLogItem.
		/// The online key is passed on only when it is non-empty and the item failed because
		/// another user modified the card. In every other case the key is worked out again from the
		/// cards.
		/// </summary>
		public void Restart(ChangeLogItem changeLogItem, IList<ChangeLogModifiedValue> modifiedValues, string onlineKey)
		{
			BackgroundWorkStarter.Start(_ProgressView, delegate(IProgressView p)
			{
				ThreadHierarchy.Inst.SetName("srs");
				// ThreadSync applies the restart key only to the first item of the run, index 0.
				ThreadSync(p, !string.IsNullOrEmpty(onlineKey) && changeLogItem.ErrorType == CLErrorType.OtherUserHasModified ? onlineKey : null, changeLogItem, modifiedValues, true, false);
			}, delegate(Exception exc)
			{
				OnThreadFinished(exc);
			});
		}

		private void OnThreadFinished(Exception ex)
		{
		}

		/// <summary>
		/// Logs a failure and reports it as unknown. The list-changed notification is then sent in
		/// two cases: when no refresh was requested, whatever the outcome, or when a refresh was
		/// requested and no exception occurred. When a refresh was requested and the revert failed,
		/// only the failure is reported.
		/// </summary>
		private void OnThreadRevertFinished(Exception ex, bool callRefreshAfterFinished)
		{
			if (ex != null)
			{
				Trace.LogError(ex);
				OnSynchFailedUnknown(ex);
			}
			if (!callRefreshAfterFinished || (ex == null & callRefreshAfterFinished))
			{
				OnChangeLogItemsChanged(true, callRefreshAfterFinished);
			}
		}

		/// <summary>
		/// The shared opening steps also appear in deletion, function call and blob handling. They
		/// load the cards, choose the result card, take the server key if another user changed the
		/// card, and require a usable key. Here the modified values are then sent against the
		/// chosen key and the card's filters. The returned server card becomes the result, and its
		/// key and filters are written back to the local card.
		/// </summary>
		private void SyncUpdate(VisibleChangeLogItem changeLogItem, Page page, string onlineKey, Dictionary<string, Dictionary<string, bool>> shortKeysByPage, out Card.Card resCard, out string resKey)
		{
			Card.Card clientCard = null;
			Card.Card serverCard = null;
			LoadCards(changeLogItem, page, ref clientCard, ref serverCard);
			// Sets resCard before anything can throw, so ThreadSync's error handling still has a
			// card to record the error against.
			SetResultCard(clientCard, serverCard, out resCard);
			// This step can download the server card, so the result card is chosen again right
			// after it.
			onlineKey = DownloadOnlineKeyIfOtherUserHasModified(changeLogItem, page, clientCard, ref serverCard, onlineKey);
			SetResultCard(clientCard, serverCard, out resCard);
			// Throws CardNotFoundException when a local card has neither an online key nor a key
			// of its own, because the server could not be addressed.
			CheckKey(clientCard, onlineKey);
			string currentKey = GetCurrentKey(onlineKey, changeLogItem, serverCard, clientCard);
			serverCard = new CardUpdater().SynchOfflineUpdate(page, changeLogItem.ModifiedValuesForUpload, currentKey, resCard.GetFilters());
			UpdateKeysToCard(page, changeLogItem, serverCard, changeLogItem.CardKey, serverCard.GetFilters(), shortKeysByPage);
			resCard = serverCard;
			resKey = serverCard.Key;
		}

		/// <summary>
		/// Runs the same card loading and key selection as SyncUpdate, then deletes the card on the
		/// server. It returns a null card and key, so the item is marked synchronized with a null
		/// key and no key is spread to later items.
		/// </summary>
		private void SyncDeletion(VisibleChangeLogItem changeLogItem, Page page, string onlineKey, out Card.Card resCard, out string resKey)
		{
			Card.Card clientCard = null;
			Card.Card serverCard = null;
			LoadCards(changeLogItem, page, ref clientCard, ref serverCard);
			SetResultCard(clientCard, serverCard, out resCard);
			onlineKey = DownloadOnlineKeyIfOtherUserHasModified(changeLogItem, page, clientCard, ref serverCard, onlineKey);
			SetResultCard(clientCard, serverCard, out resCard);
			CheckKey(clientCard, onlineKey);
			string currentKey = GetCurrentKey(onlineKey, changeLogItem, serverCard, clientCard);
			new CardDeleter().SyncOfflineDeletion(page, currentKey, resCard.GetFilters());
			// Checks for cancellation once the server deletion call has returned.
			_Cancellation.Check();
			resCard = null;
			resKey = null;
		}

		/// <summary>
		/// Builds the field values for a new card from the uploaded modified values and creates the
		/// card on the server. The server-assigned key then goes to the later items in
		/// currentChangeLogItems (from index+1), to the local card, and to this item's stored
		/// modified values.
		/// </summary>
		private void SyncCreation(VisibleChangeLogItem changeLogItem, Page page, List<VisibleChangeLogItem> currentChangeLogItems, int index, Dictionary<string, Dictionary<string, bool>> shortKeysByPage, out Card.Card resCard, out string resKey)
		{
			List<FieldAndValue> keysAndFieldValues = new List<FieldAndValue>();
			foreach (ChangeLogModifiedValue changeLogModifiedValue in changeLogItem.ModifiedValuesForUpload)
			{
				keysAndFieldValues.Add(new FieldAndValue(page.GetFieldByName(changeLogModifiedValue.FieldName), changeLogModifiedValue.NewValue));
			}
			ParentInfo parentInfo = null;
			// The grandparent hierarchy entry identifies the parent card only when it carries a
			// UnifiedCardId. Only then are the relation's predefined filters applied.
			if (changeLogItem.ParentHierarchy != null && changeLogItem.ParentHierarchy.ParentHierarchy != null && changeLogItem.ParentHierarchy.ParentHierarchy.UnifiedCardId != null)
			{
				parentInfo = new ParentInfo(changeLogItem.ParentHierarchy.ParentHierarchy);
				Page pageByName = SessionManager.Instance.Configuration.GetPageByName(parentInfo.UnifiedCardId.PageName);
				Relation relation = pageByName.GetFieldByName(parentInfo.FieldName).Relations[parentInfo.RelationNo];
				Card.Card card2;
				// For an offline parent page, the local copy supplies the filters, and the card is
				// then downloaded with ForceOnline so the current server values are used.
				// Otherwise the parent is downloaded directly by its stored key.
				if (pageByName.IsOffline)
				{
					Card.Card card = new CardDownloader().Load(new CardLoadParam(parentInfo.UnifiedCardId.PageName, parentInfo.UnifiedCardId.CardId)).Current.Card;
					card2 = new CardDownloader().LoadOrDownload(new CardDownloadParam(pageByName)
					{
						ListPage = pageByName.RelatedPage,
						Filters = card.GetFilters(),
						ForceOnline = true
					}).Current.Card;
				}
				else
				{
					card2 = DownloadCardByKey(pageByName.RelatedPage, parentInfo.UnifiedCardId.Key);
				}
				// Only Equal filters pin a field to a single value, so only those are copied into
				// the new card. Being a deferred query, it is evaluated again in each loop below.
				IEnumerable<FilterCriteria> enumerable = from f in FilterHelper.GetCardPredefinedFiltersForCreation(card2, relation)
				where f.SearchType == FilterSearchType.Equal
				select f;
				// A value fixed by the parent relation overrides the value the user entered for
				// the same field.
				foreach (FieldAndValue fieldAndValue in keysAndFieldValues)
				{
					foreach (FilterCriteria filterCriteria in enumerable)
					{
						if (!(fieldAndValue.Field.Name != filterCriteria.Field.Name))
						{
							fieldAndValue.Value = filterCriteria.FieldValue.GetReal();
							break;
						}
					}
				}
				// Relation fields that the user never entered are appended, so the server receives
				// every linking value.
				foreach (FilterCriteria filterCriteria2 in enumerable)
				{
					bool flag = false;
					foreach (FieldAndValue fieldAndValue2 in keysAndFieldValues)
					{
						if (!(fieldAndValue2.Field.Name != filterCriteria2.Field.Name))
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						keysAndFieldValues.Add(filterCriteria2.ToFieldNameAndValue());
					}
				}
			}
			// Runs backwards so that RemoveAt does not shift the entries still to be visited. Text
			// and code fields with a null or empty value are left out of the creation request. For
			// example, with entries [Name="", No="A"], where both are text fields, only No is
			// sent.
			for (int i = keysAndFieldValues.Count - 1; i >= 0; i--)
			{
				FieldAndValue fieldAndValue3 = keysAndFieldValues[i];
				if (fieldAndValue3.Field.IsText || fieldAndValue3.Field.IsCode)
				{
					if (string.IsNullOrEmpty(fieldAndValue3.Value))
					{
						keysAndFieldValues.RemoveAt(i);
					}
				}
			}
			Card.Card card3 = new CardCreator().SynchOfflineCreation(page, keysAndFieldValues);
			// Has to run before the keys are written, so that later items in the same run already
			// refer to the server-assigned value, not the temporary offline one.
			ReplaceTemporaryOfflineKey(currentChangeLogItems, index, page.GetTemporaryOfflineKey(changeLogItem.CardId.Value), card3);
			IList<FilterCriteria> filters = card3.GetFilters();
			UpdateKeysToCard(page, changeLogItem, card3, null, filters, shortKeysByPage);
			resCard = card3;
			resKey = card3.Key;
			List<ChangeLogModifiedValue> list = new List<ChangeLogModifiedValue>();
			List<ChangeLogModifiedValue> list2 = new List<ChangeLogModifiedValue>();
			// Compares each key field the server returned with the item's stored values. Changed
			// values are collected for update. Key fields the item never had are collected for
			// insertion with IsUploadNeeded false, so they are stored locally but not uploaded
			// again.
			foreach (FilterCriteria keyCriteria in filters)
			{
				ChangeLogModifiedValue changeLogModifiedValue2 = changeLogItem.ModifiedValues.Where(delegate(ChangeLogModifiedValue clmv)
				{
					return clmv.FieldName == keyCriteria.Field.Name;
				}).FirstOrDefault();
				string real = keyCriteria.FieldValue.GetReal();
				string visible = keyCriteria.FieldValue.GetVisible(true, false);
				if (changeLogModifiedValue2 != null)
				{
					if (changeLogModifiedValue2.NewValue != real)
					{
						changeLogModifiedValue2.NewValue = real;
						changeLogModifiedValue2.NewVisibleValue = visible;
						list2.Add(changeLogModifiedValue2);
					}
				}
				else
				{
					list.Add(new ChangeLogModifiedValue
					{
						ChangeLogItemId = changeLogItem.Id,
						FieldName = keyCriteria.Field.Name,
						FieldCaption = keyCriteria.Field.LocalizedName,
						NewValue = real,
						NewVisibleValue = visible,
						IsUploadNeeded = false
					});
				}
			}
			// Passes the current count of modified values along with the new rows to insert.
			SessionManager.Instance.DatabaseManager.InsertChangeLogModifiedValues(changeLogItem.Id, list, changeLogItem.ModifiedValues.Count);
			SessionManager.Instance.DatabaseManager.UpdateChangeLogModifiedValues(changeLogItem.Id, list2);
		}

		/// <summary>
		/// Handles the FunctionCall, OnOpen and OnClose types. For FunctionCall, the first modified
		/// value names the action field and the rest are its parameters. With three modified
		/// values, for example, the field comes from entry 0 and two parameters come from entries 1
		/// and 2. The return text is returned so ThreadSync can pass it to the progress callback.
		/// </summary>
		private string SyncFunctionCall(VisibleChangeLogItem changeLogItem, Page page, string onlineKey, List<UnifiedCardId> refreshedCards, List<KeyValuePair<Page, IEnumerable<FilterCriteria>>> refreshedLists, Dictionary<string, Dictionary<string, bool>> shortKeysByPage, bool runRefreshes, out Card.Card resCard, out string resKey)
		{
			Card.Card clientCard = null;
			Card.Card card = null;
			LoadCards(changeLogItem, page, ref clientCard, ref card);
			SetResultCard(clientCard, card, out resCard);
			onlineKey = DownloadOnlineKeyIfOtherUserHasModified(changeLogItem, page, clientCard, ref card, onlineKey);
			SetResultCard(clientCard, card, out resCard);
			CheckKey(clientCard, onlineKey);
			IList<FieldAndValue> parameters = new List<FieldAndValue>();
			Field fieldByName = null;
			if (changeLogItem.Type == CLType.FunctionCall)
			{
				// Assumes a FunctionCall item always has at least one modified value, since entry
				// 0 is read without a check.
				ChangeLogModifiedValue changeLogModifiedValue = changeLogItem.ModifiedValues[0];
				fieldByName = page.GetFieldByName(changeLogModifiedValue.FieldName);
				if (changeLogItem.ModifiedValues.Count > 1)
				{
					for (int i = 1; i < changeLogItem.ModifiedValues.Count; i++)
					{
						ChangeLogModifiedValue changeLogModifiedValue2 = changeLogItem.ModifiedValues[i];
						parameters.Add(new FieldAndValue(page.GetFieldByName(changeLogModifiedValue2.FieldName), changeLogModifiedValue2.NewValue));
					}
				}
			}
			string currentKey = GetCurrentKey(onlineKey, changeLogItem, card, clientCard);
			string text = null;
			if (changeLogItem.Type == CLType.FunctionCall)
			{
				// The text out-argument receives the function's return value. OnClose returns its
				// value through ReturnValue, and OnOpen leaves text null.
				new FunctionExecuter().Execute(page, fieldByName, currentKey, resCard.GetFilters(), parameters, changeLogItem.GPSPosition, false, out text);
			}
			else if (changeLogItem.Type == CLType.OnOpen)
			{
				new FunctionExecuter().ExecuteOnOpen(page, currentKey, resCard.GetFilters(), false);
			}
			else if (changeLogItem.Type == CLType.OnClose)
			{
				text = new FunctionExecuter().ExecuteOnClose(page, currentKey, resCard.GetFilters(), false).ReturnValue;
			}
			// The card is downloaded again because the function may have changed it on the server.
			// If it cannot be downloaded, the result falls back to the item's stored CardKey.
			card = DownloadAndSaveKey(changeLogItem, page, clientCard, shortKeysByPage);
			resCard = card;
			resKey = ((card == null) ? changeLogItem.CardKey : card.Key);
			// Refreshes run only for FunctionCall items with a downloaded card, and only when the
			// caller allows them (ThreadSync passes false during a prompt sync). A refresh failure
			// is only logged, so it cannot turn a successful call into an error.
			if ((changeLogItem.Type == CLType.FunctionCall && card != null) & runRefreshes)
			{
				try
				{
					RefreshByFunctionExecutionResult(card, changeLogItem, text, refreshedCards, refreshedLists, shortKeysByPage);
				}
				catch (Exception exc)
				{
					Trace.LogError(exc);
				}
			}
			return text;
		}

		/// <summary>
		/// Parses the function's return text as a fields-control instruction, then refreshes
		/// whatever it asks for: parent, grandparent, child, or the list behind a drill-down field.
		/// Each refresh is recorded in refreshedCards and refreshedLists so it is not repeated.
		/// </summary>
		private void RefreshByFunctionExecutionResult(Card.Card card, VisibleChangeLogItem changeLogItem, string fieldControlValue, List<UnifiedCardId> refreshedCards, List<KeyValuePair<Page, IEnumerable<FilterCriteria>>> refreshedLists, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			FieldsControl fieldsControl = new FieldsControlParser().Parse(fieldControlValue);
			if (fieldsControl.RefreshParent)
			{
				RefreshParent(changeLogItem.ParentHierarchy, refreshedCards, refreshedLists, shortKeysByPage);
			}
			if (fieldsControl.RefreshGrandParent)
			{
				ChangeLogHierarchyItem parentCardHierarchyItem = GetParentCardHierarchyItem(changeLogItem.ParentHierarchy);
				if (parentCardHierarchyItem != null && parentCardHierarchyItem.ParentHierarchy != null)
				{
					RefreshParent(parentCardHierarchyItem.ParentHierarchy, refreshedCards, refreshedLists, shortKeysByPage);
				}
			}
			if (fieldsControl.RefreshChild && changeLogItem.ChildParentHierarchy != null)
			{
				RefreshChild(card, changeLogItem.ChildParentHierarchy, refreshedCards, refreshedLists, shortKeysByPage);
			}
			if (fieldsControl.RefreshDrillDownFieldName != null)
			{
				Field field;
				CardItem item;
				Relation relation;
				// If the drill-down field cannot be resolved on the card, the drill-down refresh
				// is dropped without an error.
				if (!PageActionFieldControl.GetRefreshDrillDownInfo(card, fieldsControl.RefreshDrillDownFieldName, out field, out item, out relation))
				{
					return;
				}
				List<FilterCriteria> predefinedFilters = FilterHelper.CalculateChildListPredefinedFilter(card, field, relation);
				RefreshList(relation.RelatedPage, predefinedFilters, null, refreshedLists, shortKeysByPage);
			}
		}

		/// <summary>
		/// A hierarchy entry with a PageName is a card, and that card is refreshed. An entry
		/// without one is a list, so its parent card is refreshed (or loaded locally if it was
		/// already refreshed). The list is then refreshed under the filters that card's relation
		/// defines.
		/// </summary>
		private void RefreshParent(ChangeLogHierarchyItem hierarchyItem, List<UnifiedCardId> refreshedCards, List<KeyValuePair<Page, IEnumerable<FilterCriteria>>> refreshedLists, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			if (hierarchyItem == null)
			{
				return;
			}
			if (!string.IsNullOrEmpty(hierarchyItem.PageName))
			{
				RefreshCard(hierarchyItem.PageName, hierarchyItem.UnifiedCardId.CardId, refreshedCards, shortKeysByPage);
				return;
			}
			if (hierarchyItem.ParentHierarchy != null)
			{
				Card.Card card = RefreshCard(hierarchyItem.ParentHierarchy.PageName, hierarchyItem.ParentHierarchy.UnifiedCardId.CardId, refreshedCards, shortKeysByPage);
				// RefreshCard returns null for a card already refreshed in this pass, so the local
				// copy is loaded to compute the list filters.
				if (card == null)
				{
					card = new CardDownloader().Load(new CardLoadParam(hierarchyItem.ParentHierarchy.PageName, hierarchyItem.ParentHierarchy.UnifiedCardId.CardId)).Current.Card;
				}
				Field field;
				Page item;
				IList<FilterCriteria> predefinedFilters = FilterHelper.CalculateChildListPredefinedFilter(card, hierarchyItem, out field, out item);
				RefreshList(item, predefinedFilters, null, refreshedLists, shortKeysByPage);
			}
		}

		/// <summary>
		/// When the child entry is a card, that card is refreshed. If its parent entry names a list
		/// page, the list holding it is refreshed as well. When the child entry is itself a list,
		/// only that list is refreshed, filtered from the given card.
		/// </summary>
		private void RefreshChild(Card.Card card, ChangeLogHierarchyItem hierarchyItem, List<UnifiedCardId> refreshedCards, List<KeyValuePair<Page, IEnumerable<FilterCriteria>>> refreshedLists, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			if (!string.IsNullOrEmpty(hierarchyItem.PageName))
			{
				RefreshCard(hierarchyItem.PageName, hierarchyItem.UnifiedCardId.CardId, refreshedCards, shortKeysByPage);
				// This code reads ParentHierarchy of a card entry without a null check.
				if (hierarchyItem.ParentHierarchy.ListPageName != null)
				{
					List<FilterCriteria> predefinedFilters = FilterHelper.CalculateChildListPredefinedFilter(card, hierarchyItem.ParentHierarchy, out var _, out var page);
					RefreshList(page, predefinedFilters, null, refreshedLists, shortKeysByPage);
				}
				return;
			}
			List<FilterCriteria> predefinedFilters2 = FilterHelper.CalculateChildListPredefinedFilter(card, hierarchyItem, out var _, out var page2);
			RefreshList(page2, predefinedFilters2, null, refreshedLists, shortKeysByPage);
		}

		/// <summary>
		/// A PageName marks a card entry. When the direct parent is a list entry instead, the card
		/// is one level further up. Returns null when there is no parent at all.
		/// </summary>
		private static ChangeLogHierarchyItem GetParentCardHierarchyItem(ChangeLogHierarchyItem hierarchyItem)
		{
			if (hierarchyItem.ParentHierarchy == null)
			{
				return null;
			}
			if (!string.IsNullOrEmpty(hierarchyItem.ParentHierarchy.PageName))
			{
				return hierarchyItem.ParentHierarchy;
			}
			return hierarchyItem.ParentHierarchy.ParentHierarchy;
		}

		/// <summary>
		/// Handles BlobUpload and BlobDeletion. The blob field comes from the first modified value.
		/// An upload sends the locally stored file under its cached name, or under the file's own
		/// name when no cached name exists. A deletion sends no file.
		/// </summary>
		private void SyncUploadOrDeleteBlob(VisibleChangeLogItem changeLogItem, Page page, string onlineKey, Dictionary<string, Dictionary<string, bool>> shortKeysByPage, out Card.Card resCard, out string resKey)
		{
			bool flag = changeLogItem.Type == CLType.BlobDeletion;
			Card.Card clientCard = null;
			Card.Card card = null;
			LoadCards(changeLogItem, page, ref clientCard, ref card);
			SetResultCard(clientCard, card, out resCard);
			onlineKey = DownloadOnlineKeyIfOtherUserHasModified(changeLogItem, page, clientCard, ref card, onlineKey);
			SetResultCard(clientCard, card, out resCard);
			CheckKey(clientCard, onlineKey);
			ChangeLogModifiedValue changeLogModifiedValue = changeLogItem.ModifiedValues[0];
			Field fieldByName = page.GetFieldByName(changeLogModifiedValue.FieldName);
			string text = null;
			string text2 = null;
			if (!flag)
			{
				// The offline copy of the file is looked up by the change log item's id.
				text = _OfflineFileHelper.GetFilePath(changeLogItem.Id);
				SessionManager.Instance.CacheableFileDownloader.GetFilePathAndName(null, page, changeLogItem.CardId, fieldByName, out text2);
				if (text2 == null)
				{
					text2 = MNPlatform.Inst.SystemFileHelper.GetFileName(text);
				}
			}
			string currentKey = GetCurrentKey(onlineKey, changeLogItem, card, clientCard);
			new FunctionExecuter().ExecuteBlob(page, fieldByName, currentKey, resCard.GetFilters(), flag ? FunctionExecuter.BlobFunctionMode.DEL : FunctionExecuter.BlobFunctionMode.IMP, text, text2, null, changeLogItem.GPSPosition, false);
			// After a successful upload of a cacheable blob, the local offline file is moved to
			// the online cache of the client card (or the server card when no client card was
			// loaded).
			if (fieldByName.IsCacheableBlob && !flag)
			{
				SessionManager.Instance.CacheableFileDownloader.MoveOfflineFileToOnline(clientCard ?? card, fieldByName, changeLogItem.Id);
			}
			card = DownloadAndSaveKey(changeLogItem, page, clientCard, shortKeysByPage);
			resCard = card;
			resKey = ((card == null) ? changeLogItem.CardKey : card.Key);
		}

		/// <summary>
		/// Rebuilds the stored filters of a ListRefresh item. The refresh is skipped, without
		/// error, when any predefined or configured filter value is null. A null filter list means
		/// there are no filters of that kind and does not block the refresh.
		/// </summary>
		private void SyncListRefresh(VisibleChangeLogItem changeLogItem, Page page, List<KeyValuePair<Page, IEnumerable<FilterCriteria>>> refreshedLists, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			IList<FilterCriteria> list = ChangeLogListRefreshFiltersToFilterCriterias(page, changeLogItem.PredefinedFilters);
			if (list != null && list.Any((FilterCriteria f) => f.FieldValue.IsNull))
			{
				return;
			}
			IList<FilterCriteria> list2 = ChangeLogListRefreshFiltersToFilterCriterias(page, changeLogItem.ConfiguredFilters);
			if (list2 != null && list2.Any((FilterCriteria f) => f.FieldValue.IsNull))
			{
				return;
			}
			RefreshList(page, list, list2, refreshedLists, shortKeysByPage);
		}

		/// <summary>
		/// Joins the filters and skips the download when this page was already refreshed in this
		/// pass with the same number of filters and every recorded filter matches one of the new
		/// ones. Otherwise the local list is read and the list is downloaded in connected-offline
		/// mode. Keys are written for local items whose Identifier the downloaded list also
		/// contains, and the list is recorded as refreshed.
		/// </summary>
		private void RefreshList(Page page, IList<FilterCriteria> predefinedFilters, IList<FilterCriteria> configuredFilters, List<KeyValuePair<Page, IEnumerable<FilterCriteria>>> refreshedLists, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			List<KeyValuePair<FilterCriteria, bool>> list = FilterHelper.JoinFilters(predefinedFilters, configuredFilters);
			foreach (KeyValuePair<Page, IEnumerable<FilterCriteria>> keyValuePair in refreshedLists)
			{
				if (!(keyValuePair.Key.Name != page.Name))
				{
					IEnumerable<FilterCriteria> value = keyValuePair.Value;
					if (list.Count == value.Count<FilterCriteria>())
					{
						bool flag = false;
						foreach (FilterCriteria filterCriteria in value)
						{
							flag = false;
							foreach (KeyValuePair<FilterCriteria, bool> keyValuePair2 in list)
							{
								if (filterCriteria.Compare(keyValuePair2.Key))
								{
									flag = true;
									break;
								}
							}
							if (!flag)
							{
								break;
							}
						}
						if (flag)
						{
							return;
						}
					}
				}
			}
			// The local list is read before the download so that each item's old key and offline
			// card id are still known when the new keys are written.
			IList<ListItem> list3 = new ListDownloader().Load(new ListDownloadParam(page)
			{
				ProgressView = _ProgressView,
				PredefinedFilters = predefinedFilters,
				ConfiguredFilters = configuredFilters
			});
			IList<ListItem> list4 = new ListDownloader().LoadOrDownload(new ListDownloadParam(page)
			{
				ProgressView = _ProgressView,
				PredefinedFilters = predefinedFilters,
				ConfiguredFilters = configuredFilters,
				IsConnectedOffline = true
			});
			ListItemsManager listItemsManager = new ListItemsManager(page, list4, false);
			foreach (ListItem listItem in list3)
			{
				ListItem listItem2 = listItemsManager.FindListItemByIdentifier(listItem.Identifier);
				if (listItem2 != null)
				{
					UpdateKeysToCard(page, listItem.OfflineCardId, listItem2.Key, listItem.Key, listItem2.GetFilters(), shortKeysByPage);
				}
			}
			refreshedLists.Add(new KeyValuePair<Page, IEnumerable<FilterCriteria>>(page, from f in FilterHelper.JoinFilters(predefinedFilters, configuredFilters)
			select f.Key));
		}

		/// <summary>
		/// Converts stored refresh filters with parseAsFilter true, so values are read as filter
		/// expressions. Returns null for a null list.
		/// </summary>
		public static IList<FilterCriteria> ChangeLogListRefreshFiltersToFilterCriterias(Page page, IList<ChangeLogListRefreshFilter> filters)
		{
			return ChangeLogListRefreshFiltersToFilterCriterias(page, filters, true);
		}

		/// <summary>
		/// ReplaceTemporaryOfflineKey passes false so that values are set as raw field values. A
		/// null list gives null, not an empty list.
		/// </summary>
		public static IList<FilterCriteria> ChangeLogListRefreshFiltersToFilterCriterias(Page page, IList<ChangeLogListRefreshFilter> filters, bool parseAsFilter)
		{
			if (filters == null)
			{
				return null;
			}
			List<FilterCriteria> list = new List<FilterCriteria>();
			foreach (ChangeLogListRefreshFilter changeLogListRefreshFilter in filters)
			{
				Field fieldByName = page.GetFieldByName(changeLogListRefreshFilter.FieldName);
				IFieldValue fieldValue = FieldValueFactory.Create(fieldByName);
				fieldValue.SetReal(changeLogListRefreshFilter.Value, parseAsFilter);
				list.Add(new FilterCriteria(fieldByName, fieldValue, changeLogListRefreshFilter.SearchType, false, changeLogListRefreshFilter.FilterType));
			}
			return list;
		}

		private void SyncCardRefresh(VisibleChangeLogItem changeLogItem, List<UnifiedCardId> refreshedCards, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			RefreshCard(changeLogItem.PageName, changeLogItem.CardId, refreshedCards, shortKeysByPage);
		}

		/// <summary>
		/// Returns null, without downloading, when this page and card id were already refreshed in
		/// this pass. Otherwise it reads the local card, downloads it again in connected-offline
		/// mode with its cacheable images, and writes the new key in place of the old local key. It
		/// then records the card and returns the downloaded copy.
		/// </summary>
		private Card.Card RefreshCard(string pageName, OfflineCardId cardId, List<UnifiedCardId> refreshedCards, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			foreach (UnifiedCardId unifiedCardId in refreshedCards)
			{
				if (unifiedCardId.PageName == pageName && unifiedCardId.CardId == cardId)
				{
					return null;
				}
			}
			Card.Card card = new CardDownloader().Load(new CardLoadParam(pageName, cardId)).Current.Card;
			Card.Card card2 = new CardDownloader().LoadOrDownload(new CardDownloadParam(card.Page)
			{
				ProgressView = _ProgressView,
				CardId = cardId,
				Filters = card.GetFilters(),
				DownloadCacheableImages = true,
				IsConnectedOffline = true
			}).Current.Card;
			UpdateKeysToCard(card.Page, cardId, card2.Key, card.Key, card2.GetFilters(), shortKeysByPage);
			refreshedCards.Add(new UnifiedCardId(card));
			return card2;
		}

		/// <summary>
		/// Downloads the card again after a server call and stores its key and filters locally,
		/// starting from the client card's key or else the stored CardKey. If the server no longer
		/// has the card, it is marked for deletion in both the main and the backup database. Any
		/// failure is logged and gives null, so callers fall back to the stored key.
		/// </summary>
		private Card.Card DownloadAndSaveKey(VisibleChangeLogItem changeLogItem, Page page, Card.Card clientCard, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			try
			{
				string key = ((clientCard == null) ? changeLogItem.CardKey : clientCard.Key);
				Card.Card card;
				try
				{
					card = DownloadCardByKey(page, key, false);
				}
				catch (CardNotFoundException ex)
				{
					Trace.LogError(ex);
					SessionManager.Instance.DatabaseManager.MarkCardForDelete(page, clientCard.OfflineCardId);
					SessionManager.Instance.BackupDatabaseManager.MarkCardForDelete(page, clientCard.OfflineCardId);
					return null;
				}
				UpdateKeysToCard(page, changeLogItem, card, key, card.GetFilters(), shortKeysByPage);
				return card;
			}
			catch (Exception ex2)
			{
				Trace.LogError(ex2);
				return null;
			}
		}

		private void UpdateKeysToCard(Page page, VisibleChangeLogItem changeLogItem, Card.Card serverCard, string oldKey, IList<FilterCriteria> keyCriterias, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			UpdateKeysToCard(page, changeLogItem, serverCard.Key, oldKey, keyCriterias, shortKeysByPage);
		}

		private void UpdateKeysToCard(Page page, VisibleChangeLogItem changeLogItem, string newKey, string oldKey, IList<FilterCriteria> keyCriterias, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			UpdateKeysToCard(page, changeLogItem.CardId, newKey, oldKey, keyCriterias, shortKeysByPage);
		}

		/// <summary>
		/// OData configurations store the keys by their own routine. Other configurations go
		/// through the database manager with the old key and shortKeysByPage. If another local card
		/// already holds the key, those cards are marked for deletion and the write is tried once
		/// more. A second failure propagates.
		/// </summary>
		private void UpdateKeysToCard(Page page, OfflineCardId cardId, string newKey, string oldKey, IList<FilterCriteria> keyCriterias, Dictionary<string, Dictionary<string, bool>> shortKeysByPage)
		{
			Action action = delegate
			{
				if (NAVKeyHelper.IsOData)
				{
					UpdateKeysToCardForOData(page, cardId, newKey, keyCriterias);
				}
				else
				{
					SessionManager.Instance.DatabaseManager.UpdateKeysToCard(page, cardId, newKey, null, oldKey, keyCriterias, SessionManager.Instance.Configuration, shortKeysByPage);
				}
			};
			try
			{
				action();
			}
			catch (CardKeyConstraintException ex)
			{
				foreach (OfflineCardId offlineCardId in ex.CardIds)
				{
					SessionManager.Instance.DatabaseManager.MarkCardForDelete(ex.Page, offlineCardId);
				}
				action();
			}
		}

		private void CheckKey(Card.Card card, string onlineKey)
		{
			if (card == null)
			{
				return;
			}
			if (!string.IsNullOrEmpty(onlineKey) || !string.IsNullOrEmpty(card.Key))
			{
				return;
			}
			throw new CardNotFoundException(card.Page.Name, card.GetFilters(), null);
		}

		/// <summary>
		/// Chooses the key used to address the server. A non-empty online key wins. Otherwise it
		/// takes the key of the fourth argument if that is not null, then the key of the third, and
		/// finally the item's stored CardKey.
		/// </summary>
		private static string GetCurrentKey(string onlineKey, VisibleChangeLogItem changeLogItem, Card.Card clientCard, Card.Card serverCard)
		{
			if (!string.IsNullOrEmpty(onlineKey))
			{
				return onlineKey;
			}
			if (serverCard != null)
			{
				return serverCard.Key;
			}
			if (clientCard != null)
			{
				return clientCard.Key;
			}
			return changeLogItem.CardKey;
		}

		/// <summary>
		/// Loads the local card for the item. If it is missing and the item has no stored CardKey,
		/// the CardNotFoundException is thrown again. Otherwise the card is downloaded by that key.
		/// If the server also lacks it, a plain Exception with the same message is thrown, so
		/// ThreadSync's CardNotFoundException handler does not catch it.
		/// </summary>
		private void LoadCards(VisibleChangeLogItem changeLogItem, Page page, ref Card.Card clientCard, ref Card.Card serverCard)
		{
			try
			{
				clientCard = new CardDownloader().Load(new CardLoadParam(changeLogItem.PageName, changeLogItem.CardId)).Current.Card;
			}
			catch (CardNotFoundException ex)
			{
				Trace.LogError(ex);
				if (string.IsNullOrEmpty(changeLogItem.CardKey))
				{
					throw;
				}
				try
				{
					serverCard = DownloadCardByKey(page, changeLogItem.CardKey);
				}
				catch (CardNotFoundException ex2)
				{
					throw new Exception(ex2.Message);
				}
			}
		}

		/// <summary>
		/// Runs one synchronization pass. It checks the connection and, when manual, the license.
		/// It refreshes server statuses if any item is uploaded, collects the items that are
		/// neither synchronized nor dismissed, and processes them in list order. The first failing
		/// item is marked as an error and ends the run. Connection loss, cancellation and HTML
		/// errors escape to the outer handler. Deferred key saves are flushed on every exit path
		/// except the early return for warnings.
		/// </summary>
		private void ThreadSync(IProgressView progressView, string restartOnlineKey, ChangeLogItem restartedChangeLogItem, IList<ChangeLogModifiedValue> modifiedValues, bool isManual, bool isPromptSync)
		{
			Trace.LogInfo("[::] Change log sync started");
			progressView.ProgressMessage = Resources.Strings.Strings.OFFLINE_SYNC_MESSAGE_PROGRESS;
			List<VisibleChangeLogItem> changeLogItemsToSync = new List<VisibleChangeLogItem>();
			// Shared across all items of the run and passed to every key update as
			// shortKeysByPage.
			Dictionary<string, Dictionary<string, bool>> shortKeysByPage = new Dictionary<string, Dictionary<string, bool>>();
			try
			{
				AldeLin.WebService.ConnectionStateMonitor.Instance.CheckNow(true);
				if (isManual)
				{
					try
					{
						new ConfigurationDownloader(_ProgressView, SessionManager.Instance.LoginConfiguration).LicenseHandling(false, true);
					}
					catch (InvalidLicenseException ex)
					{
						// An invalid license ends a manual sync unless it is still in its grace
						// period. In that case only a warning is shown.
						if (!ex.IsGracePeriod)
						{
							throw;
						}
						progressView.ShowWarning(ex.Message);
					}
				}
				// flag makes the server status refresh happen at most once. flag2 records whether
				// that refresh changed anything. changeLogItem2 ends up as the last uploaded item
				// in the list, which is checked back in after it is processed.
				bool flag = false;
				bool flag2 = false;
				ChangeLogItem changeLogItem2 = null;
				Dictionary<Guid, int> dictionary = new Dictionary<Guid, int>();
				foreach (VisibleChangeLogItem visibleChangeLogItem in ChangeLogItems)
				{
					if (visibleChangeLogItem.IsUploaded)
					{
						changeLogItem2 = visibleChangeLogItem;
						if (!flag)
						{
							flag2 = _Uploader.RefreshStatusesSync(ChangeLogItems, false);
							flag = true;
						}
					}
					if (!visibleChangeLogItem.IsStatusSynchronized && !visibleChangeLogItem.IsStatusDismissed)
					{
						changeLogItemsToSync.Add(visibleChangeLogItem);
						if (isPromptSync && visibleChangeLogItem.GroupId != null)
						{
							dictionary[visibleChangeLogItem.GroupId.Value] = visibleChangeLogItem.Id;
						}
					}
				}
				if (flag2)
				{
					BeginInvoke(delegate()
					{
						OnChangeLogItemsChanged(false, false);
					});
				}
				// In an automatic run, a pending item in warning state stops the whole run before
				// anything is sent. The item is reported as a CardModifiedException so the user
				// can decide. Manual runs go ahead.
				if (!isManual)
				{
					VisibleChangeLogItem warningChangeLogItem = changeLogItemsToSync.FirstOrDefault((VisibleChangeLogItem cli) => cli.IsStatusWarning);
					if (warningChangeLogItem != null)
					{
						BeginInvoke(delegate()
						{
							OnSynchFailed(warningChangeLogItem, new CardModifiedException());
						});
						return;
					}
				}
				_Cancellation.Check();
				if (isManual && changeLogItemsToSync.Count > 0)
				{
					new ConfigurationDownloader(_ProgressView, SessionManager.Instance.LoginConfiguration).CheckConfiguration();
				}
				bool somethingSynched = false;
				ChangeLogItem currentGroupReferenceItem = null;
				// The index matters: a restart key applies only at i == 0, SyncCreation rewrites
				// temporary keys only in items after i, and key spreading starts at i + 1.
				for (int i = 0; i < changeLogItemsToSync.Count; i++)
				{
					_Cancellation.Check();
					VisibleChangeLogItem changeLogItem = changeLogItemsToSync[i];
					if (!changeLogItem.Filled)
					{
						_ChangeLogItemLoader.FillVisibleChangeLogItem(changeLogItem, false);
						changeLogItem.Filled = true;
					}
					bool isUploadNeeded;
					// For an uploaded item, the item is checked out on the server, with the
					// previously processed uploaded item passed as the reference. That item then
					// becomes the reference for the next uploaded item.
					if (isUploadNeeded = changeLogItem.IsUploaded)
					{
						_Uploader.CheckoutChangeLogItem(changeLogItem, currentGroupReferenceItem);
						currentGroupReferenceItem = changeLogItem;
					}
					string restartOnlineKey2 = null;
					if (i == 0)
					{
						restartOnlineKey2 = restartOnlineKey;
					}
					// For the item being restarted, the replacement values are saved to the
					// database, copied by field name onto the in-memory values, and the item is
					// filled again. The values sent to the server therefore match what the user
					// edited.
					if (restartedChangeLogItem != null && changeLogItem.Id == restartedChangeLogItem.Id)
					{
						SessionManager.Instance.DatabaseManager.UpdateChangeLogModifiedValues(changeLogItem.Id, modifiedValues);
						foreach (ChangeLogModifiedValue changeLogModifiedValue in changeLogItem.ModifiedValues)
						{
							foreach (ChangeLogModifiedValue changeLogModifiedValue2 in modifiedValues)
							{
								if (changeLogModifiedValue.FieldName == changeLogModifiedValue2.FieldName)
								{
									changeLogModifiedValue.NewValue = changeLogModifiedValue2.NewValue;
									changeLogModifiedValue.NewVisibleValue = changeLogModifiedValue2.NewVisibleValue;
									break;
								}
							}
						}
						_ChangeLogItemLoader.FillVisibleChangeLogItem(changeLogItem, true);
					}
					Trace.LogDebug("[::] Synchronizing change log: {0}", changeLogItem.ToString());
					Card.Card card = null;
					string functionCallReturnValue = null;
					// Created anew for each item, so the duplicate checks in RefreshCard and
					// RefreshList only apply to refreshes triggered by a single item.
					List<UnifiedCardId> refreshedCards = new List<UnifiedCardId>();
					List<KeyValuePair<Page, IEnumerable<FilterCriteria>>> refreshedLists = new List<KeyValuePair<Page, IEnumerable<FilterCriteria>>>();
					try
					{
						// The key before synchronization is kept, so SpreadCardKeyToChangeLogs can
						// replace it in later items.
						string cardKey = changeLogItem.CardKey;
						string resKey = null;
						if (changeLogItem.Type != CLType.CardRefresh && changeLogItem.Type != CLType.ListRefresh)
						{
							refreshedCards.Clear();
							refreshedLists.Clear();
						}
						Page pageByName = SessionManager.Instance.Configuration.GetPageByName(changeLogItem.PageName);
						try
						{
							if (changeLogItem.Type == CLType.Update)
							{
								SyncUpdate(changeLogItem, pageByName, restartOnlineKey2, shortKeysByPage, out card, out resKey);
							}
							else if (changeLogItem.Type == CLType.Creation)
							{
								SyncCreation(changeLogItem, pageByName, changeLogItemsToSync, i, shortKeysByPage, out card, out resKey);
							}
							else if (changeLogItem.Type == CLType.Deletion)
							{
								SyncDeletion(changeLogItem, pageByName, restartOnlineKey2, out card, out resKey);
							}
							else if (changeLogItem.Type == CLType.FunctionCall || changeLogItem.Type == CLType.OnOpen || changeLogItem.Type == CLType.OnClose)
							{
								functionCallReturnValue = SyncFunctionCall(changeLogItem, pageByName, restartOnlineKey2, refreshedCards, refreshedLists, shortKeysByPage, !isPromptSync, out card, out resKey);
							}
							else if (changeLogItem.Type == CLType.BlobUpload || changeLogItem.Type == CLType.BlobDeletion)
							{
								SyncUploadOrDeleteBlob(changeLogItem, pageByName, restartOnlineKey2, shortKeysByPage, out card, out resKey);
							}
							else if (changeLogItem.Type == CLType.CardRefresh)
							{
								SyncCardRefresh(changeLogItem, refreshedCards, shortKeysByPage);
							}
							else if (changeLogItem.Type == CLType.ListRefresh)
							{
								SyncListRefresh(changeLogItem, pageByName, refreshedLists, shortKeysByPage);
							}
						}
						catch (CardNotFoundException ex2)
						{
							Trace.LogError(ex2);
							// A missing card is fatal unless the item comes from an OnClose and
							// its page allows skipping deleted cards. In that case the item is
							// dismissed locally, and on the server too when it was uploaded and
							// offline admin is enabled.
							if (!changeLogItem.IsInitiatedByOnClose || !pageByName.SkipOnCloseIfDeleted)
							{
								throw;
							}
							Trace.LogInfo("Revert change log item because CardNotFoundException caught but SkipOnCloseIfDeleted set");
							if (SessionManager.Instance.GeneralSetting.OfflineAdminEnabled && changeLogItem.IsUploaded)
							{
								_Uploader.RevertChangeLogItem(changeLogItem, false);
							}
							RevertChangeLogItem(changeLogItem);
						}
						// Skipped for dismissed items. Otherwise the item becomes synchronized
						// with the result key, and a non-deletion card with a filled key has that
						// key written into the later items of the run whose status is still an
						// error, warning or not-synchronized one.
						if (!changeLogItem.IsStatusDismissed)
						{
							ModifyChangeLogStateToSynchronized(changeLogItem, resKey);
							if (card != null && card.KeyFilled && changeLogItem.Type != CLType.Deletion)
							{
								SpreadCardKeyToChangeLogs(new UnifiedCardId(changeLogItem), cardKey, card.Key, changeLogItemsToSync, new List<CLStatus>
								{
									CLStatus.SynchError,
									CLStatus.SynchErrorServer,
									CLStatus.SynchWarning,
									CLStatus.SynchWarningServer,
									CLStatus.NotSynchronized,
									CLStatus.NotSynchronizedServer
								}, true, i + 1);
							}
							// A prompt sync writes the server result straight into the local and
							// backup databases. A deletion marks the card for deletion in both. A
							// creation inserts the card into the backup database, and other types
							// update it.
							if (isPromptSync)
							{
								if (changeLogItem.Type == CLType.Deletion)
								{
									SessionManager.Instance.DatabaseManager.MarkCardForDelete(pageByName, changeLogItem.CardId);
									SessionManager.Instance.BackupDatabaseManager.MarkCardForDelete(pageByName, changeLogItem.CardId);
								}
								else if (card != null)
								{
									SessionManager.Instance.DatabaseManager.UpdateCard(card, changeLogItem);
									if (changeLogItem.Type == CLType.Creation)
									{
										SessionManager.Instance.BackupDatabaseManager.CreateCard(card, changeLogItem);
									}
									else
									{
										SessionManager.Instance.BackupDatabaseManager.UpdateCard(card, changeLogItem);
									}
								}
							}
						}
						// Modified values are uploaded for items that were checked out. A restart
						// passes the names of the fields it replaced for the first item. An upload
						// failure is only logged.
						if (isUploadNeeded)
						{
							if (!changeLogItem.IsStatusDismissed)
							{
								try
								{
									_Uploader.UploadChangeLogModifiedValues(changeLogItem, card, true, (i == 0 && modifiedValues != null) ? modifiedValues.Select((ChangeLogModifiedValue mv) => mv.FieldName) : null);
								}
								catch (Exception ex3)
								{
									Trace.LogError(ex3);
								}
							}
							// The last uploaded item of the list is checked in after it is
							// processed.
							if (ReferenceEquals(changeLogItem, changeLogItem2))
							{
								_Uploader.CheckoutChangeLogItem(null, changeLogItem);
							}
						}
					}
					catch (AldeLin.Common.CancelledException)
					{
						throw;
					}
					catch (HtmlException)
					{
						throw;
					}
					catch (Exception ex4)
					{
						if (AldeLinServiceCaller.IsDisconnectedException(ex4))
						{
							throw;
						}
						Trace.LogError(ex4);
						// The previous state is kept so that the server upload below is told to
						// update the status only when the error handling changed status, error
						// type or error text.
						CLStatus status = changeLogItem.Status;
						CLErrorType errorType = changeLogItem.ErrorType;
						string errorText = changeLogItem.ErrorText;
						ModifyChangeLogStateToError(changeLogItem, card, ex4);
						if (isUploadNeeded)
						{
							try
							{
								_Uploader.UploadChangeLogModifiedValues(changeLogItem, card, status != changeLogItem.Status || errorType != changeLogItem.ErrorType || errorText != changeLogItem.ErrorText, (i == 0 && modifiedValues != null) ? modifiedValues.Select((ChangeLogModifiedValue mv) => mv.FieldName) : null);
							}
							catch (Exception ex5)
							{
								Trace.LogError(ex5);
							}
							try
							{
								_Uploader.CheckoutChangeLogItem(null, changeLogItem);
							}
							catch (Exception ex6)
							{
								Trace.LogError(ex6);
							}
						}
						ProcessDeferredSaveChangeLogs(changeLogItemsToSync);
						BeginInvoke(delegate()
						{
							OnSynchFailed(changeLogItem, ex4);
						});
						// Stops the whole run at the first failing item, so later items stay
						// pending for the next run.
						return;
					}
					somethingSynched = true;
					// The index is passed as a boxed object, so the callback reads the value of i
					// at the time of queuing, not a later one.
					BeginInvokeWithParam(delegate(object index)
					{
						try
						{
							OnSynchProgress(_ProgressView, changeLogItem, functionCallReturnValue, (int)index, changeLogItemsToSync.Count);
						}
						catch (Exception ex7)
						{
							Trace.LogError(ex7);
						}
					}, i);
				}
				ProcessDeferredSaveChangeLogs(changeLogItemsToSync);
				BeginInvoke(delegate()
				{
					try
					{
						OnSynchFinished(somethingSynched);
					}
					catch (Exception ex8)
					{
						Trace.LogError(ex8);
					}
				});
			}
			catch (Exception ex9)
			{
				// Losing the connection switches the application's connection state to offline
				// before the failure is reported.
				if (AldeLinServiceCaller.IsDisconnectedException(ex9))
				{
					ConnectionStateManager.Inst.OnConnectionStateChanged(false, ex9);
				}
				Trace.LogError(ex9);
				ProcessDeferredSaveChangeLogs(changeLogItemsToSync);
				BeginInvoke(delegate()
				{
					OnSynchFailedUnknown(ex9);
				});
			}
		}

		/// <summary>
		/// Writes the card key and parent key of the items flagged DeferredSaveNeeded to the
		/// database.
		/// </summary>
		private static void ProcessDeferredSaveChangeLogs(List<VisibleChangeLogItem> changeLogItemsToSync)
		{
			foreach (VisibleChangeLogItem visibleChangeLogItem in changeLogItemsToSync.Where((VisibleChangeLogItem cli) => cli.DeferredSaveNeeded))
			{
				SessionManager.Instance.DatabaseManager.SetChangeLogKeyAndParentKey(visibleChangeLogItem.Id, visibleChangeLogItem.CardKey, visibleChangeLogItem.ParentCardKey);
			}
		}

		/// <summary>
		/// Does nothing unless the page uses a temporary offline key and the server replaced it
		/// with a different value. In that case, any modified value in a later item that still
		/// equals the temporary key is rewritten with the server value. Its visible text is rebuilt
		/// through the card item. If the card's original value was the temporary key too, the local
		/// card is updated. Filters of later ListRefresh items are rewritten the same way.
		/// </summary>
		private static void ReplaceTemporaryOfflineKey(List<VisibleChangeLogItem> currentChangeLogItems, int index, string tempOfflineKey, Card.Card serverCard)
		{
			if (!serverCard.Page.HasTemporaryOfflineKey)
			{
				return;
			}
			// The server value is taken from the created card's filter on the configured temporary
			// key field. First throws if the filters do not include that field.
			string real = serverCard.GetFilters().First((FilterCriteria f) => f.Field.Name == serverCard.Page.TemporaryOfflineKeyFieldName).FieldValue.GetReal();
			if (tempOfflineKey == real)
			{
				return;
			}
			for (int i = index + 1; i < currentChangeLogItems.Count; i++)
			{
				VisibleChangeLogItem visibleChangeLogItem = currentChangeLogItems[i];
				Card.Card card = null;
				bool flag = false;
				List<ChangeLogModifiedValue> list = new List<ChangeLogModifiedValue>();
				foreach (ChangeLogModifiedValue changeLogModifiedValue in visibleChangeLogItem.ModifiedValues)
				{
					if (!(changeLogModifiedValue.NewValue != tempOfflineKey))
					{
						// Each later item's local card is loaded at most once, and only when one
						// of its values matches.
						if (card == null)
						{
							card = new CardDownloader().Load(new CardLoadParam(visibleChangeLogItem.PageName, visibleChangeLogItem.CardId)).Current.Card;
						}
						CardItem cardItemByField = card.GetCardItemByField(changeLogModifiedValue.FieldName);
						changeLogModifiedValue.NewValue = real;
						IFieldValue fieldValue = cardItemByField.ValueModified.Clone();
						fieldValue.SetReal(real, false);
						changeLogModifiedValue.NewVisibleValue = cardItemByField.GetVisibleValue(fieldValue, true);
						if (!(cardItemByField.ValueOriginal.GetReal() != tempOfflineKey))
						{
							flag = true;
							list.Add(new ChangeLogModifiedValue
							{
								FieldName = cardItemByField.Field.Name,
								NewValue = real
							});
						}
					}
				}
				// The modified values are saved for every later item, whether or not any of them
				// changed.
				SessionManager.Instance.DatabaseManager.UpdateChangeLogModifiedValues(visibleChangeLogItem.Id, visibleChangeLogItem.ModifiedValues);
				if (flag)
				{
					SessionManager.Instance.DatabaseManager.UpdateCard(card.Page, card.OfflineCardId, list);
				}
				if (visibleChangeLogItem.Type == CLType.ListRefresh)
				{
					Page pageByName = SessionManager.Instance.Configuration.GetPageByName(visibleChangeLogItem.PageName);
					List<KeyValuePair<FilterCriteria, bool>> list2 = FilterHelper.JoinFilters(ChangeLogListRefreshFiltersToFilterCriterias(pageByName, visibleChangeLogItem.PredefinedFilters, false), ChangeLogListRefreshFiltersToFilterCriterias(pageByName, visibleChangeLogItem.ConfiguredFilters, false));
					List<FilterCriteria> list3 = new List<FilterCriteria>();
					foreach (KeyValuePair<FilterCriteria, bool> keyValuePair in list2)
					{
						FilterCriteria filter = keyValuePair.Key;
						if (!(filter.FieldValue.GetReal() != tempOfflineKey))
						{
							// The value is set on the filter object that the database update below
							// receives. The matching stored filter, predefined or configured as
							// the join flag says, is updated in memory.
							filter.FieldValue.SetReal(real, true);
							((keyValuePair.Value ? visibleChangeLogItem.PredefinedFilters : visibleChangeLogItem.ConfiguredFilters).First((ChangeLogListRefreshFilter lrf) => lrf.FieldName == filter.Field.Name)).Value = real;
							list3.Add(filter);
						}
					}
					if (list3.Count > 0)
					{
						SessionManager.Instance.DatabaseManager.UpdateChangeLogListRefreshFilters(visibleChangeLogItem.Id, list3);
					}
				}
			}
		}

		/// <summary>
		/// With no list given, every item marked for revert is dismissed: all at once in the
		/// database, and on the server when offline admin is enabled and any of them was uploaded.
		/// Otherwise each requested item is dismissed together with its connected items. Creations
		/// also have their local card marked for deletion. The dictionary keeps any item from being
		/// handled twice.
		/// </summary>
		private void ThreadRevert(IProgressView progressView, IList<ChangeLogItem> changeLogItems, bool allOfTheCard, bool callRefreshAfterFinished)
		{
			Trace.LogInfo("[::] Change log revert started");
			progressView.ProgressMessage = Resources.Strings.Strings.OFFLINE_SYNC_MESSAGE_PROGRESS;
			if (changeLogItems == null || changeLogItems.Count == 0)
			{
				bool flag = ChangeLogItems.Any((VisibleChangeLogItem cli) => cli.IsForRevert && cli.IsUploaded);
				if (SessionManager.Instance.GeneralSetting.OfflineAdminEnabled & flag)
				{
					_Uploader.RevertAllChangeLogItems();
				}
				SessionManager.Instance.DatabaseManager.ModifyChangesLogStateToDismissed();
				foreach (VisibleChangeLogItem visibleChangeLogItem in ChangeLogItems)
				{
					if (visibleChangeLogItem.IsForRevert)
					{
						if (visibleChangeLogItem.IsUploaded)
						{
							visibleChangeLogItem.Status = CLStatus.SynchDismissedServer;
						}
						else
						{
							visibleChangeLogItem.Status = CLStatus.SynchDismissed;
						}
					}
				}
				return;
			}
			// Items that do not need upload are loaded and combined with ChangeLogItems, so
			// connected items outside the current list can be found too.
			IList<VisibleChangeLogItem> list = new ChangeLogItemLoader().LoadChangeLogItemsWithoutModifiedValues(UploadNeededType.NotUploadNeeded);
			IEnumerable<VisibleChangeLogItem> enumerable = ChangeLogItems.Union(list);
			Dictionary<int, ChangeLogItem> dictionary = new Dictionary<int, ChangeLogItem>();
			foreach (ChangeLogItem changeLogItem in changeLogItems)
			{
				if (!dictionary.ContainsKey(changeLogItem.Id))
				{
					List<ChangeLogItem> list2 = new List<ChangeLogItem>
					{
						changeLogItem
					};
					// Only the requested item is reverted on the server, with allOfTheCard passed
					// along. Its connected items are dismissed only locally.
					list2.AddRange(CollectConnectedChangeLogItemsForRevert(changeLogItem, allOfTheCard, enumerable));
					if (SessionManager.Instance.GeneralSetting.OfflineAdminEnabled && changeLogItem.IsUploaded)
					{
						_Uploader.RevertChangeLogItem(changeLogItem, allOfTheCard);
					}
					foreach (ChangeLogItem changeLogItem2 in list2)
					{
						if (!dictionary.ContainsKey(changeLogItem2.Id))
						{
							RevertChangeLogItem(changeLogItem2);
							if (changeLogItem2.Type == CLType.Creation)
							{
								Page pageByName = SessionManager.Instance.Configuration.GetPageByName(changeLogItem2.PageName);
								SessionManager.Instance.DatabaseManager.MarkCardForDelete(pageByName, changeLogItem2.CardId);
							}
							dictionary[changeLogItem2.Id] = changeLogItem2;
						}
					}
				}
			}
		}

		/// <summary>
		/// Only a Creation, or an Update with allOfTheCard, has connected items. These are the
		/// other items marked for revert on the same page and card. A Creation also adds its
		/// children recursively. Remove followed by Add keeps each item only once and moves it to
		/// the end.
		/// </summary>
		private static IList<ChangeLogItem> CollectConnectedChangeLogItemsForRevert(ChangeLogItem changeLogItem, bool allOfTheCard, IEnumerable<VisibleChangeLogItem> changeLogItems)
		{
			List<ChangeLogItem> list = new List<ChangeLogItem>();
			if (changeLogItem.Type != CLType.Creation && !(changeLogItem.Type == CLType.Update & allOfTheCard))
			{
				return list;
			}
			foreach (VisibleChangeLogItem visibleChangeLogItem in changeLogItems)
			{
				if (visibleChangeLogItem.Id != changeLogItem.Id && visibleChangeLogItem.IsForRevert && visibleChangeLogItem.CardId != null && visibleChangeLogItem.CardId == changeLogItem.CardId && !(visibleChangeLogItem.PageName != changeLogItem.PageName))
				{
					list.Remove(visibleChangeLogItem);
					list.Add(visibleChangeLogItem);
				}
			}
			if (changeLogItem.Type == CLType.Creation)
			{
				AddChildrenForRevert(changeLogItem, list, changeLogItems);
			}
			return list;
		}

		/// <summary>
		/// Uploaded items get the server-side dismissed status and others the local one. The status
		/// is saved and also set on the object.
		/// </summary>
		private static void RevertChangeLogItem(ChangeLogItem changeLogItem)
		{
			CLStatus clstatus = (changeLogItem.IsUploaded ? CLStatus.SynchDismissedServer : CLStatus.SynchDismissed);
			SessionManager.Instance.DatabaseManager.ModifyChangeLogState(changeLogItem.Id, clstatus);
			changeLogItem.Status = clstatus;
		}

		/// <summary>
		/// Finds the items that depend on the given card. Refresh items are matched by their parent
		/// page and parent card id. Other items are matched when their grandparent hierarchy entry
		/// is this card itself, not a list. Matching items marked for revert are collected, and
		/// each match is searched again for its own children.
		/// </summary>
		private static void AddChildrenForRevert(ChangeLogItem changeLogItem, IList<ChangeLogItem> collectedItems, IEnumerable<VisibleChangeLogItem> changeLogItems)
		{
			foreach (VisibleChangeLogItem visibleChangeLogItem in changeLogItems)
			{
				if (visibleChangeLogItem.Id != changeLogItem.Id && !collectedItems.Contains(visibleChangeLogItem))
				{
					if (visibleChangeLogItem.Type == CLType.ListRefresh || visibleChangeLogItem.Type == CLType.CardRefresh)
					{
						if (visibleChangeLogItem.ParentPageName != changeLogItem.PageName)
						{
							continue;
						}
						if (visibleChangeLogItem.ParentCardId != changeLogItem.CardId)
						{
							continue;
						}
					}
					else if (visibleChangeLogItem.ParentHierarchy == null || visibleChangeLogItem.ParentHierarchy.ParentHierarchy == null || visibleChangeLogItem.ParentHierarchy.ParentHierarchy.ListPageName != null || visibleChangeLogItem.ParentHierarchy.ParentHierarchy.UnifiedCardId != new UnifiedCardId(changeLogItem))
					{
						continue;
					}
					if (visibleChangeLogItem.IsForRevert)
					{
						collectedItems.Remove(visibleChangeLogItem);
						collectedItems.Add(visibleChangeLogItem);
					}
					AddChildrenForRevert(visibleChangeLogItem, collectedItems, changeLogItems);
				}
			}
		}

		/// <summary>
		/// Dismisses the items connected to the given item without allOfTheCard. Returns, for each
		/// affected card, whether any of its dismissed items was a creation. The value only changes
		/// from false to true. For example, an Update followed by a Creation on the same card gives
		/// true, and a later Update leaves it true.
		/// </summary>
		public static IDictionary<UnifiedCardId, bool> RevertConnectedChangeLogItems(IEnumerable<VisibleChangeLogItem> changeLogItems, ChangeLogItem changeLogItem)
		{
			Dictionary<UnifiedCardId, bool> dictionary = new Dictionary<UnifiedCardId, bool>();
			foreach (ChangeLogItem changeLogItem2 in CollectConnectedChangeLogItemsForRevert(changeLogItem, false, changeLogItems))
			{
				RevertChangeLogItem(changeLogItem2);
				UnifiedCardId key = new UnifiedCardId(changeLogItem2);
				bool flag;
				if (!(dictionary.TryGetValue(key, out flag) & flag))
				{
					dictionary[key] = changeLogItem2.Type == CLType.Creation;
				}
			}
			return dictionary;
		}

		/// <summary>
		/// The counter message is skipped for the last item. For example, with count 5, indexes 0
		/// to 3 show "1 / 5" to "4 / 5", and index 4 only notifies the listener.
		/// </summary>
		private void OnSynchProgress(IProgressView progressView, VisibleChangeLogItem changeLogItem, string functionCallReturnValue, int index, int count)
		{
			if (index != count - 1)
			{
				progressView.ProgressMessage = string.Format("{0}\n{1} / {2}", Resources.Strings.Strings.OFFLINE_SYNC_MESSAGE_PROGRESS, index + 1, count);
			}
			_ResultListener.OnSynchProgress(changeLogItem, functionCallReturnValue, index, count);
		}

		/// <summary>
		/// The listener receives the inverse: true means the run synchronized nothing.
		/// </summary>
		private void OnSynchFinished(bool synched)
		{
			_ResultListener.OnSynchFinished(!synched);
		}

		private void OnSynchFailed(VisibleChangeLogItem changeLogItem, Exception ex)
		{
			_ResultListener?.OnSynchFailed(changeLogItem, ex);
		}

		private void OnSynchFailedUnknown(Exception ex)
		{
			_ResultListener?.OnSynchFailedUnknown(ex);
		}

		private void OnChangeLogItemsChanged(bool refresh, bool callRefreshAfterFinished)
		{
			_ResultListener.OnChangeLogItemsChanged(refresh, callRefreshAfterFinished);
		}

		private void OnCancelled()
		{
			_ResultListener.OnSynchCancelled();
		}

		/// <summary>
		/// Changes the key only when no online key was given and the item last failed because
		/// another user modified the card. In that case the key of the already downloaded server
		/// card is used, or the card is downloaded by the client card's key (or the stored
		/// CardKey).
		/// </summary>
		private string DownloadOnlineKeyIfOtherUserHasModified(VisibleChangeLogItem changeLogItem, Page page, Card.Card clientCard, ref Card.Card serverCard, string onlineKey)
		{
			if (!string.IsNullOrEmpty(onlineKey) || changeLogItem.ErrorType != CLErrorType.OtherUserHasModified)
			{
				return onlineKey;
			}
			if (serverCard != null)
			{
				return serverCard.Key;
			}
			serverCard = DownloadCardByKey(page, ((clientCard == null) ? changeLogItem.CardKey : clientCard.Key));
			return serverCard.Key;
		}

		/// <summary>
		/// Clears any error on the item and stores the key the server returned. Uploaded items get
		/// the server-side synchronized status.
		/// </summary>
		private static void ModifyChangeLogStateToSynchronized(VisibleChangeLogItem changeLogItem, string cardKey)
		{
			CLStatus status = (changeLogItem.IsUploaded ? CLStatus.SynchronizedServer : CLStatus.Synchronized);
			OfflineChangeProcessorBase.ModifyChangeLogState(changeLogItem, status, CLErrorType.NoError, string.Empty, cardKey);
		}

		/// <summary>
		/// The status, error type and text come from the exception. Uploaded items have the status
		/// mapped to its server-side form. The item keeps its existing CardKey.
		/// </summary>
		protected static void ModifyChangeLogStateToError(VisibleChangeLogItem changeLogItem, Card.Card card, Exception ex)
		{
			CLStatus status;
			CLErrorType errorType;
			string errorText;
			HandleErrorStatus(ex, card, changeLogItem.Type, changeLogItem.IsUploaded, out status, out errorType, out errorText);
			if (changeLogItem.IsUploaded)
			{
				status = GetUploadedStatus(status);
			}
			OfflineChangeProcessorBase.ModifyChangeLogState(changeLogItem, status, errorType, errorText, changeLogItem.CardKey);
		}

		/// <summary>
		/// The server card is preferred over the client card, and the result is null only when both
		/// are null.
		/// </summary>
		private static void SetResultCard(Card.Card clientCard, Card.Card serverCard, out Card.Card resCard)
		{
			if (serverCard != null)
			{
				resCard = serverCard;
				return;
			}
			if (clientCard != null)
			{
				resCard = clientCard;
				return;
			}
			resCard = null;
		}

		/// <summary>
		/// Callbacks already queued with BeginInvoke still run after this. The failure callbacks
		/// check for a null listener.
		/// </summary>
		public void UnregisterListener()
		{
			_ResultListener = null;
		}
	}
}
