/*
 * Sends a card's edited values either to offline logic, when the page is offline, or to the
 * server, where a card still in delayed creation is created and any other card is updated.
 * Modified values are read from items flagged as modified, each paired with its new and original
 * value. Online updates run through CallServerAndHandleCardModified, which may retry once with a
 * fresher key. In OData mode the result may then be downloaded again so that its key matches the
 * server. SynchOfflineUpdate replays offline change-log values, and CreateUploadInfo packages a
 * change-log item for upload.
 */
using AldeLin.Offline;
using AldeLin.Synchronization;
using AldeLin.Database;
using System;
using System.Collections.Generic;
using System.Linq;

using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;
using AldeLin.WebService.Caller;
using AldeLin.WebService.Exceptions;

namespace AldeLin.Card
{
	public class CardUpdater
	{
		public ModificationResult Update(Card card, IList<Card> parentCards, ChangeLogHierarchyItem hierarchyItem, IProgressView progressView)
		{
			IList<FieldAndValueAndOldValue> modValues = GetModifiedValuesFromCard(card);
			
			// With no modified item, the card comes back unchanged and without a modification
			// type, and neither offline logic nor the server is called.
			if (modValues.Count == 0)
				return new ModificationResult(card, hierarchyItem);

			// Offline pages hand the whole update, including parent cards and hierarchy, to the
			// offline executor, whose result is returned as is.
			if (card.Page.IsOffline)
			{
				var executor = new OfflineLogicExecutor(progressView);
				return executor.Update(card, parentCards, hierarchyItem);
			}
			else
			{
				Data data;
				// A card in delayed creation does not exist on the server yet, so its modified
				// values become the field list of a create call instead of an update.
				bool isCardJustCreated = card.IsInDelayedCreationPhase();
				if (isCardJustCreated)
				{
					data = SessionManager.Instance.ServerCaller.CreateCard(card.Page, modValues.Cast<FieldAndValue>().ToList());
				}
				else
				{
					// The lambda takes the key as a parameter so that a retry can rebuild the
					// update with a refreshed key while keeping the same filters and values.
					data = CallServerAndHandleCardModified(key => 
					{
						var updateCardInfo = new UpdateCardInfo
											 {
		Key = key,
		KeyFilters = card.GetFilters(),
		ModifiedValues = modValues
	};
										return SessionManager.Instance.ServerCaller.UpdateCard(card.Page, updateCardInfo);
									}, card.Page, card.Key);
				}

				Card updatedCard;
				try
				{
					updatedCard = data.CreateCard(card.Page, card.ListPage);
				} 
				catch (CardNotFoundException e)
				{
					Trace.LogError(e);
					// Rethrown with the page name and the attempted values; the inner exception
					// comes from the caught exception's InnerException, not from the caught
					// exception itself.
					throw new CardNotFoundException(card.Page.Name, modValues.Cast<FieldAndValue>().ToList(), e.InnerException);
				}

				if (isCardJustCreated)
				{
					updatedCard = CardCreator.RefreshCardIfOData(updatedCard);
				}
				else
				{
					updatedCard = RefreshCardIfOData(card, updatedCard, null);
				}

				return new ModificationResult(updatedCard, hierarchyItem, CardModificationType.Update);
			}
		}
		/// <summary>
		/// Batch variant with no result; cards[0] decides between offline and online and supplies
		/// the page, so the list must not be empty.
		/// </summary>
		public void Update(IList<Card> cards, IList<Card> parentCards, ChangeLogHierarchyItem hierarchyItem, RFIDGroupInfo rfidGroupInfo, IProgressView progressView)
		{
			if (cards[0].Page.IsOffline)
			{
				var cardsToUpdate = new List<Card>();
				foreach (Card card in cards)
				{
					IList<FieldAndValueAndOldValue> modValues = GetModifiedValuesFromCard(card);
					if (modValues.Count > 0)
						cardsToUpdate.Add(card);
				}

				var executor = new OfflineLogicExecutor(progressView);
				executor.Update(cardsToUpdate, parentCards, hierarchyItem, rfidGroupInfo);
			}
			else
			{
				var cardsToCreate = new List<IList<FieldAndValue>>();
				var cardsToUpdate = new List<UpdateCardInfo>();
				foreach (Card card in cards)
				{
					IList<FieldAndValueAndOldValue> modValues = GetModifiedValuesFromCard(card);

					if (card.IsInDelayedCreationPhase())
						cardsToCreate.Add(modValues.Cast<FieldAndValue>().ToList());
					else
						cardsToUpdate.Add(new UpdateCardInfo {
																		 Key = card.Key,
		KeyFilters = card.GetFilters(),
		ModifiedValues = modValues});
				}

				// Creates are sent before updates, each kind as one batch call, and a kind with no
				// cards is not sent.
				if (cardsToCreate.Count > 0)
				{
					SessionManager.Instance.ServerCaller.CreateCards(cards[0].Page, cardsToCreate);
				}
				
				if (cardsToUpdate.Count > 0)
				{
					SessionManager.Instance.ServerCaller.UpdateCards(cards[0].Page, cardsToUpdate);
				}
			}
		}
		/// <summary>
		/// Each change-log entry's field name is resolved on the page, and the page also serves as
		/// the list page of the resulting card.
		/// </summary>
		public Card SynchOfflineUpdate(Page page, IList<ChangeLogModifiedValue> modifiedValues, String key, IList<FilterCriteria> keyFilters)
		{
			Data data = SessionManager.Instance.ServerCaller.UpdateCard(page, new UpdateCardInfo {
																		 Key = key,
		KeyFilters = keyFilters,
		ModifiedValues = modifiedValues.Select(mv => new FieldAndValueAndOldValue(page.GetFieldByName(mv.FieldName), mv.NewValue, mv.OriginalValue)).ToList()}, false);

			Card card;
			try
			{
				card = data.CreateCard(page, page);
			}
			catch (CardNotFoundException e)
			{
				Trace.LogError(e);
				throw new CardNotFoundException(page.Name, key, e.InnerException);
			}

			// There is no original card here, so the OData refresh decision rests on the
			// change-log values and the page's field controls.
			return RefreshCardIfOData(null, card, modifiedValues);
		}
		public UploadChangeLogInfo CreateUploadInfo(ClientInfo clientInfo, VisibleChangeLogItem changeLogItem, string key, CLStatus uploadedState)
		{
			return new UploadChangeLogInfo { DeviceId = clientInfo.DeviceId,
			QueryId = clientInfo.QueryId,
			ChangeLogId = changeLogItem.Id,
			CreationTime = changeLogItem.CreationTime,
			PageName = changeLogItem.PageName,
			Id = changeLogItem.CardId,
			Key = key,
			Type = CLType.Update,
			Status = uploadedState,
			Parameters = changeLogItem.ModifiedValuesForUpload,
			FirstLine = changeLogItem.FirstLine,
			SecondLine = changeLogItem.SecondLine,
			ErrorType = changeLogItem.ErrorType,
			ErrorMessage = changeLogItem.ErrorText
		};
		}
		/// <summary>
		/// On a CardModifiedException that asks for a key update, the card is read by key; if
		/// exactly one record returns and its key version equals that of the given key,
		/// serverFunction runs once more with the record's key. Any other case, or a failure of
		/// that second call, propagates, and throw; keeps the original stack.
		/// </summary>
		public static T CallServerAndHandleCardModified<T>(Func<string, T> serverFunction, Page page, string key)
		{
			try
			{
				return serverFunction(key);
			}
			catch (CardModifiedException e)
			{
				if (e.IsKeyUpdateNeeded)
				{
					var data = SessionManager.Instance.ServerCaller.ReadByKey(page, key, false);
					if (data.Items.Count == 1)
					{
						var item = data.Items[0];
						if (NAVKeyHelper.GetVersionFromKey(key) == NAVKeyHelper.GetVersionFromKey(item.Key))
						{
							return serverFunction(item.Key);
						}
					}
				}

				throw;
			}
		}
		#region Static functions
		/// <summary>
		/// Pairs each modified item's field with its real modified and original values, in item
		/// order.
		/// </summary>
		static IList<FieldAndValueAndOldValue> GetModifiedValuesFromCard(Card card)
		{
			return (from i in card.Items
				where i.IsModified
					select new FieldAndValueAndOldValue
						(i.Field, i.ValueModified.GetReal(), i.ValueOriginal.GetReal())).ToList();
		}
		
		/// <summary>
		/// In OData mode this method refreshes the cardNew if needed. 
		/// Refresh for OData is needed if a value that has an impact on the VersionNo (key) has been modified. Currently this:
		/// -if any of the fields with FieldControl (Text) control mobiletype has its value modified.
		/// -the key has been modified.
		/// </summary>
		/// <param name="cardOri">card before modification. Is null if card has been just created. In this case values from cardNew – actually they are from modValues – are used to decide if refresh is needed. </param>
		private static Card RefreshCardIfOData(Card cardOri, Card cardNew, IEnumerable<ChangeLogModifiedValue> modifiedValues)
		{
			if (!SessionManager.Instance.LoginConfiguration.IsOData)
				return cardNew;
			
			bool refreshNeeded = IsCardRefreshNeededBecauseOfFieldControl(cardOri, cardNew) || IsCardRefreshNeededBecauseOfKeyChange(cardOri, cardNew, modifiedValues);
			
			if (!refreshNeeded)
				return cardNew;

			try
			{
				var cardDownloader = new CardDownloader();
				var cardRefreshed = cardDownloader.Download(cardNew.Page, cardNew.Key, false);
				
				// Only the key is taken from the downloaded card; cardNew keeps the values from
				// the update response.
				cardNew.ReplaceKey(cardRefreshed.Key);
			}
			catch (Exception e)
			{
				// A failed refresh is logged and swallowed, leaving cardNew with the key from the
				// update response.
				Trace.LogError(e);
			}
			
			return cardNew;
		}
		
		private static bool IsCardRefreshNeededBecauseOfFieldControl(Card cardOri, Card cardNew)
		{
			if (cardOri != null)
			{
				// Items are matched by index, so both cards must list the same fields in the same
				// order. For example, a FieldControl item edited to 5 and returned by the server
				// as 6 at the same index triggers a refresh.
				for (int i = 0; i < cardOri.Items.Count; i++)
				{
					var itemOri = cardOri.Items[i];
					if (itemOri.Field.MobileType == MobileType.FieldControl)
					{
						var itemNew = cardNew.Items[i];
						if (!itemOri.ValueModified.Equals(itemNew.ValueModified))
							return true;
					}
				}

				return false;
			}
			
			// Without an original card, any FieldControl field on the card counts as a change.
			return cardNew.Items.Any(item => item.Field.MobileType == MobileType.FieldControl);
		}
		
		private static bool IsCardRefreshNeededBecauseOfKeyChange(Card cardOri, Card cardNew, IEnumerable<ChangeLogModifiedValue> modifiedValues)
		{
			if (cardOri != null)
			{
				for (int i = 0; i < cardOri.Items.Count; i++)
				{
					var itemOri = cardOri.Items[i];
					if (itemOri.Field.IsKeyField)
					{
						var itemNew = cardNew.Items[i];
						if (!itemOri.ValueModified.Equals(itemNew.ValueModified))
							return true;
					}
				}

				return false;
			}

			// Without an original card, a refresh is needed when any change-log entry names a key
			// field.
			return modifiedValues.Any(mv => cardNew.Page.GetFieldByName(mv.FieldName).IsKeyField);
		}
		#endregion
	}
}
