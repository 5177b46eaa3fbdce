/*
 * Expands a text template against a card by copying it character by character into a StringBuilder
 * and replacing placeholders: [path] with a field's localized caption, {path} with a field's
 * value, #REPEAT.path#...#END.path# with its body once per row of a flow-field list, and
 * #TOTAL.path.field# with the sum of a numeric list column. Dotted paths walk from the root card
 * through flow fields, lookups and list rows, and related cards and lists are downloaded on
 * demand. Downloaded cards and lists are cached in two dictionaries for the length of one Prepare
 * call. A shared map of current row indexes, set by Repeat and read by value and nested-repeat
 * lookups, makes those cache keys specific to each row. When a placeholder cannot be resolved, its
 * opening character is kept and scanning resumes just after it.
 */
using AldeLin.Card.FieldValues;
using AldeLin.List;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Text;

namespace AldeLin.Card
{
	public class OfflinePrintingHelper
	{
		/// <summary>
		/// Caches a downloaded flow-field list together with the page its items belong to, so that
		/// row cards can later be loaded with CardDownloader.
		/// </summary>
		private class StoredList
		{
			public Page Page { get; set; }
			public IList<ListItem> ListItems { get; set; }
		}

		/// <summary>
		/// Bundles a prepared document, pending modifications, the callback that applies them, and
		/// any error, for OnDocumentPrepared.
		/// </summary>
		private class PrepareResult
		{
			public string Doc { get; set; }
			public ModificationResult Modifications { get; set; }
			public Action<ModificationResult, Action> HandleModifications { get; set; }
			public Exception Exception { get; set; }
		}

		#region consts
		private const char CAPTION_START = '[';
		private const char CAPTION_END = ']';
		private const char VALUE_START = '{';
		private const char VALUE_END = '}';
		private const char CONTROL_CHAR = '#';
		/// <summary>
		/// Control keywords follow '#': "#REPEAT.a.b#" opens a block, "#END.a.b#" closes it with
		/// the identical path, and "#TOTAL.a.b.c#" sums field c over the list reached through a.b.
		/// </summary>
		private const string REPEAT = "REPEAT";
		private const string END = "END";
		private const string TOTAL = "TOTAL";
		private const string FIELD_DELIMITER = ".";
		#endregion

		#region fields
		private IProgressView _ProgressView;
		/// <summary>
		/// Keyed by path id with row indexes embedded, for example "Orders" for a top-level list or
		/// "Orders1.Lines" for the Lines list of row 1 of Orders.
		/// </summary>
		private Dictionary<string, StoredList> _StoredLists;
		/// <summary>
		/// The root card is stored under the empty key, and cards reached through a path are stored
		/// under the path plus the current row index, for example "Orders1" for the card of row 1
		/// of Orders.
		/// </summary>
		private Dictionary<string, Card> _StoredCards;
		/// <summary>
		/// When false, text values are HTML-encoded before they are appended. Total output is not
		/// encoded in either case.
		/// </summary>
		private bool _IsPrintingTemplate;
		#endregion

		#region construction
		/// <summary>
		/// Constructs printing helper instance
		/// </summary>
		/// <param name="progressView">A instance of IProgressView implementation that is used to show progress of downloading data</param>
		public OfflinePrintingHelper(IProgressView progressView)
		{
			_ProgressView = progressView;
		}
		#endregion

		#region methods - public
		/// <summary>
		/// Prepares the printing template
		/// </summary>
		/// <param name="card">Card which will be printed</param>
		/// <param name="field">Field representing the printing template</param>
		/// <param name="parentHierarchyItem">Parent item of the hierarchy. Used for caching Flow field lists in the hierarchy</param>
		public string Prepare(Card card, Field field, ChangeLogHierarchyItem parentHierarchyItem, bool isPrintingTemplate)
		{
			// Reads the template file for the card's page and field as UTF-8 and delegates to the
			// string overload.
			return Prepare(card, parentHierarchyItem, isPrintingTemplate, MNPlatform.Inst.SystemFileHelper.ReadFileContentInUTF8(SessionManager.Instance.FileHelper.GetPrintingTemplatePath(card.Page, field)));
		}
		public string Prepare(Card card, ChangeLogHierarchyItem parentHierarchyItem, bool isPrintingTemplate, string template)
		{
			// Both caches are recreated here, so no cached card or list outlives one Prepare call.
			// The Parse helpers assume the root card is already present under the empty key.
			_StoredCards = new Dictionary<string, Card>();
			_StoredLists = new Dictionary<string, StoredList>();
            _StoredCards.Add(string.Empty, card);

			_IsPrintingTemplate = isPrintingTemplate;
			
			var result = new StringBuilder();
			var index = 0;
			// Starts at index 0 with no active repeat rows. Repeat later adds row indexes to this
			// same dictionary.
			Parse(result, ref index, new Dictionary<string, int>(), parentHierarchyItem, template);
			return result.ToString();
		}
		/// <summary>
		/// Parses the printing template and prepare it for printing
		/// </summary>
		/// <param name="result">Prepared file</param>
		/// <param name="index">Index of the parse process</param>
		private void Parse(StringBuilder result, ref int index, Dictionary<string, int> repeatIndexes, ChangeLogHierarchyItem parentHierarchyItem, string template)
		{
			// Each handler leaves index on the last character it consumed, so the shared index++
			// at the bottom moves past the whole placeholder. On failure, index is unchanged and
			// only the opening character is emitted.
			while(index < template.Length)
			{
				var ch = template[index];
				if(ch == CAPTION_START)
				{
					if(!AddValueOrCaption(template, result, ref index, CAPTION_END, repeatIndexes, true))
					{
						result.Append(ch);
					}
				}
				else if(ch == VALUE_START)
				{
					if(!AddValueOrCaption(template, result, ref index, VALUE_END, repeatIndexes, false))
					{
						result.Append(ch);
					}
				}
				else if(ch == CONTROL_CHAR)
				{
					// The length check keeps IndexOf's count argument inside the string. For a
					// template ending in "#REP", the check fails and the '#' is copied as plain
					// text.
					if(index + 1 + REPEAT.Length <= template.Length && template.IndexOf(REPEAT, index + 1, REPEAT.Length) == index + 1)
					{
						if(!Repeat(template, result, ref index, repeatIndexes, parentHierarchyItem))
						{
							result.Append(ch);
						}
					}
					else if(index + 1 + TOTAL.Length <= template.Length && template.IndexOf(TOTAL, index + 1, TOTAL.Length) == index + 1)
					{
						if(!Total(template, result, ref index, repeatIndexes, parentHierarchyItem))
						{
							result.Append(ch);
						}
					}
					else
					{
						result.Append(ch);
					}
				}
				else
				{
					result.Append(ch);
				}

				index++;
			}
		}

		private bool AddValueOrCaption(string template, StringBuilder result, ref int index, char endChar, Dictionary<string, int> repeatIndexes, bool isCaption)
		{
			// An opening bracket in the last position cannot have a closing character after it.
			if (index == template.Length - 1)
				return false;

			var captionEndIndex = template.IndexOf(endChar, index + 1);
			if (captionEndIndex == -1)
				return false;

			// The text between the delimiters becomes the field path, for example
			// "{Orders.Amount}" gives ["Orders", "Amount"]. The closing character is the first one
			// found, so paths cannot contain it.
			var parts = StringHelper.Split(template.Substring(index + 1, captionEndIndex - index - 1), FIELD_DELIMITER, false);

			if (isCaption)
			{
				if (!AddCaption(result, parts))
					return false;
			}
			else if (!AddValue(result, ref index, repeatIndexes, parts))
			{
				return false;
			}

			// The index is moved to the closing character only on success. Parse then steps past
			// it.
			index = captionEndIndex;
			return true;
		}

		private bool AddCaption(StringBuilder result, string[] fieldNameParts)
		{
			Page page = null;
			Field field = null;

			for (var i = 0; i < fieldNameParts.Length; i++)
			{
				if (i == 0)
				{
					// With a one-part path, the caption comes straight from the root card's page.
					// With a longer path, this field is still looked up and must exist, although
					// the next step replaces it.
					field = GetFieldFromPage(_StoredCards[string.Empty].Page, fieldNameParts[0]);
				}
				else if (i == 1)
				{
					var repeaterFieldName = fieldNameParts[0];
					var fieldNameInRepeater = fieldNameParts[1];
					var item = _StoredCards[string.Empty].GetCardItemByField(repeaterFieldName);
					if (item == null)
						return false;

					// For a flow-field list the fields are on the related page. For a lookup card
					// they are one relation further, on the related page's own RelatedPage.
					if (item.IsFlowField)
					{
                        page = item.Relation.RelatedPage;
                    }
					else if (item.IsLookupCard)
					{
						page = item.Relation.RelatedPage.RelatedPage;
					}
					else
						return false;
					field = GetFieldFromPage(page, fieldNameInRepeater);
				}
				else
				{
					var needleFieldName = fieldNameParts[i];

					// For a third or later part, the previous field must be a flow field. Its
					// relations are tried in order, and the first related page that has the named
					// field wins.
					if (field.Class != AldeLin.Model.Configuration.FieldClass.FlowField)
						return false;

					foreach (var relation in field.Relations.Values)
					{
						page = relation.RelatedPage;
						field = GetFieldFromPage(page, needleFieldName);
						if (field != null)
							break;
					}
				}

				if (field == null)
					return false;
				// Only the caption of the last field in the path is appended. Intermediate parts
				// only steer the walk.
				if (i == fieldNameParts.Length - 1)
				{
					result.Append(field.LocalizedName);
				}
			}
			return true;
		}

		private bool AddValue(StringBuilder result, ref int index, Dictionary<string, int> repeatIndexes, string[] fieldNameParts)
		{
			// A single name is read directly from the root card. Longer paths are resolved pair by
			// pair, as (parent, child) for i = 1..n-1.
			if (fieldNameParts.Length == 1)
			{
				var card = _StoredCards[string.Empty];
				var item = card.GetCardItemByField(fieldNameParts[0]);
				if (item == null)
					return false;
				AddValue(result, card, item);
				return true;
			}
			else
			{
				var storeKey = string.Empty;
				var parentFieldId = string.Empty;
				var parentFieldName = string.Empty;
				//Getting first parent from stored cards
				for (var i = 1; i < fieldNameParts.Length; i++)
				{
					var lastFieldName = fieldNameParts[i - 1];
					var lastFieldName2 = fieldNameParts[i];
					// Worked example inside row 2 of "#REPEAT.Orders#" for {Orders.Customer.Name}:
					// at i=1, storeKey "", parentFieldId "Orders", parentFieldName "Orders2". At
					// i=2, storeKey "Orders2", parentFieldId "Orders2.Customer", parentFieldName
					// "Orders2.Customer".
					storeKey = parentFieldId + (repeatIndexes.ContainsKey(parentFieldId) ? repeatIndexes[parentFieldId].ToString() : string.Empty);
					parentFieldId = storeKey + (storeKey.Length > 0 ? FIELD_DELIMITER : string.Empty) + lastFieldName;
					parentFieldName = parentFieldId + (repeatIndexes.ContainsKey(parentFieldId) ? repeatIndexes[parentFieldId].ToString() : string.Empty);

					var card = _StoredCards[storeKey];
					var parentCardItem = card.GetCardItemByField(lastFieldName);
					if (parentCardItem == null)
						return false;

					else if (parentCardItem.IsFlowField && !parentCardItem.IsFlowFieldCard)
					{
						// A list field is only readable inside an active repeat over it, because
						// the row index and the cached list both come from Repeat.
						if (!repeatIndexes.ContainsKey(parentFieldId))
							return false;
						if (!_StoredLists.ContainsKey(parentFieldId))
							return false;

						var list = _StoredLists[parentFieldId];
						var listItem = list.ListItems[repeatIndexes[parentFieldId]];
						var listItemField = listItem.GetFieldByName(lastFieldName2);
						if (listItemField == null)
							return false;

						if (i == fieldNameParts.Length - 1)
						{
							AddValue(result, list.Page, listItem, listItemField);
						}
						else if (!_StoredCards.ContainsKey(parentFieldName))
						{
							_StoredCards[parentFieldName] = new CardDownloader().Load(new CardLoadParam(list.Page, listItem.OfflineCardId)).Current.Card;
						}
					}
					else if (parentCardItem.IsFlowFieldCard || parentCardItem.IsLookupCard)
					{
						Card newCard;
						// Single related cards are cached per row-specific key, so repeated
						// placeholders within the same row download a card only once.
						if (_StoredCards.ContainsKey(parentFieldName))
						{
							newCard = _StoredCards[parentFieldName];
						}
						else
						{
							if (parentCardItem.IsFlowFieldCard)
							{
								try
								{
									newCard = AldeLin.Offline.CardHierarchyBuilder.DownloadFlowFieldCard(card, parentCardItem, CardItemValueType.Modified, null, true, false, _ProgressView);
								}
								catch (AldeLin.WebService.Exceptions.CardNotFoundException)
								{
									// A missing related card returns true with nothing appended,
									// so the placeholder disappears from the output instead of
									// being copied as text.
									return true;
								}
							}
							else
							{
								// A lookup with no stored value ends the path. If the value is
								// explicitly null, the item's own visible value is written. In
								// both cases the placeholder is consumed. The card argument is
								// null because it is only read for image fields.
								if (!parentCardItem.ValueModified.HasValue)
								{
									if (parentCardItem.ValueModified.IsNull)
										AddValue(result, null, parentCardItem);
									return true;
								}
								try
								{
									newCard = AldeLin.Offline.CardHierarchyBuilder.DownloadLookupCard(card, parentCardItem, CardItemValueType.Modified, false, _ProgressView);
									if (newCard == null)
									{
										return true;
									}
								}
								catch (AldeLin.WebService.Exceptions.CardNotFoundException)
								{
									return true;
								}
							}
							_StoredCards[parentFieldName] = newCard;
						}
						var currentItem = newCard.GetCardItemByField(lastFieldName2);
						if (currentItem == null)
							return false;
						if (i == fieldNameParts.Length - 1)
						{
							AddValue(result, newCard, currentItem);
						}
					}
					else if (parentCardItem.IsLookup && !parentCardItem.Field.IsFilter)
					{
						if (!parentCardItem.ValueModified.HasValue)
						{
							if (parentCardItem.ValueModified.IsNull)
								AddValue(result, null, parentCardItem);
							return true;
						}

						var listItem = AldeLin.Offline.CardHierarchyBuilder.DownloadLookupListItem(card, parentCardItem, CardItemValueType.Modified, _ProgressView);

						if (listItem == null)
							return false;

						if (i == fieldNameParts.Length - 1)
						{
							var listItemField = listItem.GetFieldByName(lastFieldName2);
							if (listItemField == null)
							{
								return false;
							}
							AddValue(result, parentCardItem.Relation.RelatedPage, listItem, listItemField);
						}
						else
						{
							var newCard = new CardDownloader().Load(new CardLoadParam(parentCardItem.Relation.RelatedPage, listItem.OfflineCardId)).Current.Card;
							_StoredCards[parentFieldName] = newCard;
						}
					}
				}
			}
			return true;
		}

		private void AddValue(StringBuilder result, Card card, CardItem item)
		{
			// Signatures and images are written as the base64 content of the file. The offline
			// copy is tried first, then the online path. If neither exists, nothing is appended.
			if (item.Field.IsSignature || item.Field.IsCacheableImage || item.Field.IsImage)
			{
				var fileName = SessionManager.Instance.CacheableFileDownloader.GetOfflineFilePath(card.Page, item.Field, card.OfflineCardId);
				if (fileName == null)
				{
					fileName = SessionManager.Instance.CacheableFileDownloader.GetOnlineFilePath(card, item.Field);
				}
				if(fileName == null)
				{
					return;
				}
				var fileContentAsBuffer = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(fileName);
				result.Append(fileContentAsBuffer);
			}
			else
			{
				// All other values use the item's visible (display) text rather than its raw
				// value.
				if(_IsPrintingTemplate)
				{
					result.Append(item.GetVisibleValue());
				}
				else
				{
					result.Append(StringHelper.HtmlEncode(item.GetVisibleValue()));
				}
			}
		}
		private void AddValue(StringBuilder result, Page page, ListItem listItem, ListItemField listItemField)
		{
			// Same output rules as the card overload, but for a list row, with file paths resolved
			// through the page and list item.
			if (listItemField.Field.IsSignature || listItemField.Field.IsCacheableImage)
			{
				var fileName = SessionManager.Instance.CacheableFileDownloader.GetOfflineFilePath(page, listItemField.Field, listItem.OfflineCardId);
				if (fileName == null)
				{
					fileName = SessionManager.Instance.CacheableFileDownloader.GetOnlineFilePath(page, listItem, listItemField.Field);
				}
				if (fileName == null)
				{
					return;
				}
				var fileContentAsBuffer = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(fileName);
				result.Append(fileContentAsBuffer);
			}
			else
			{
				if(_IsPrintingTemplate)
				{
					result.Append(listItemField.GetVisibleValue(false));
				}
				else
				{
					result.Append(StringHelper.HtmlEncode(listItemField.GetVisibleValue(false)));
				}
			}
		}

		private bool Repeat(string template, StringBuilder result, ref int index, Dictionary<string, int> repeatIndexes, ChangeLogHierarchyItem parentHierarchyItem)
		{
			// Points at the character right after "REPEAT", which is the separator before the path
			// and is skipped by the +1 in the Substring below. The path ends at the next '#'.
			var indexOfFieldname = index + 1 + REPEAT.Length;//for #
			var indexOfEndControlChar = template.IndexOf(CONTROL_CHAR, indexOfFieldname);
			if (indexOfEndControlChar == -1)
			{
				Trace.LogInfo("Repeat: No end # found");
				return false;
			}

			var repeaterFieldNameString = template.Substring(indexOfFieldname + 1, indexOfEndControlChar - indexOfFieldname - 1);
			var repeaterFieldNameParts = StringHelper.Split(repeaterFieldNameString, FIELD_DELIMITER, false);

			var parentFieldId = string.Empty;
			var parentFieldName = string.Empty;
			var lastParentFieldName = string.Empty;
			for (var i = 0; i < repeaterFieldNameParts.Length; i++)
			{
				var fieldName = repeaterFieldNameParts[i];

				// lastParentFieldName is the previous path id plus its current row, used as a card
				// cache key. parentFieldName is the previous path id without the row, used as a
				// list cache key. Example for "Orders.Lines" in row 1 of Orders: at i=1 they are
				// "Orders1" and "Orders", and parentFieldId becomes "Orders1.Lines".
				lastParentFieldName = parentFieldId + (repeatIndexes.ContainsKey(parentFieldId) ? repeatIndexes[parentFieldId].ToString() : string.Empty);
				parentFieldName = parentFieldId;
				parentFieldId = lastParentFieldName + (lastParentFieldName.Length > 0 ? FIELD_DELIMITER : string.Empty) + fieldName;

				Card card;
				if (_StoredCards.ContainsKey(lastParentFieldName))
				{
					card = _StoredCards[lastParentFieldName];
				}
				else if (repeatIndexes.ContainsKey(parentFieldName))
				{
					var list = _StoredLists[parentFieldName];
					var listItem = list.ListItems[repeatIndexes[parentFieldName]];
					card = new CardDownloader().Load(new CardLoadParam(list.Page, listItem.OfflineCardId)).Current.Card;
					_StoredCards[lastParentFieldName] = card;
				}
				else
				{
					Trace.LogInfo("Repeat: No parent found");
					return false;
				}
					

				var item = card.GetCardItemByField(fieldName);
				if (item == null)
				{
					Trace.LogInfo("Repeat: invalid field");
					return false;
				}
				else if (!item.IsFlowField || item.IsFlowFieldCard)
				{
					Trace.LogInfo("Repeat: no relation");
					return false;
				}

				// The end marker must repeat the opening path exactly, for example
				// "#END.Orders.Lines#". The first occurrence is used, so a nested block over the
				// same path would end at the inner marker.
				var terminator = CONTROL_CHAR + END + FIELD_DELIMITER + repeaterFieldNameString + CONTROL_CHAR;
				var indexOfTerminator = template.IndexOf(terminator, indexOfEndControlChar + 1);
				if (indexOfTerminator == -1)
				{
					Trace.LogInfo("Repeat: No " + terminator + " found");
					return false;
				}

				IList<ListItem> listItems;
				// The list is cached under the row-specific path id. Each parent row therefore
				// downloads and keeps its own sublist.
				if (_StoredLists.ContainsKey(parentFieldId))
				{
					listItems = _StoredLists[parentFieldId].ListItems;
				}
				else
				{
					listItems = AldeLin.Offline.CardHierarchyBuilder.DownloadFlowFieldList(card, item, CardItemValueType.Modified, parentHierarchyItem, _ProgressView);
					_StoredLists[parentFieldId] = new StoredList { ListItems = listItems, Page = item.Relation.RelatedPage };
				}

				if (i == repeaterFieldNameParts.Length - 1)
				{
					// The body is parsed once per row with a fresh index. Because the shared
					// repeatIndexes holds the current row, placeholders in the body resolve
					// against that row. With three items, the body is emitted for rows 0, 1 and 2.
					// An empty list emits nothing.
					var repeatString = template.Substring(indexOfEndControlChar + 1, indexOfTerminator - (indexOfEndControlChar + 1));
					for (var row = 0; row < listItems.Count; row++)
					{
						repeatIndexes[parentFieldId] = row;
						var repeatIndex = 0;
						Parse(result, ref repeatIndex, repeatIndexes, parentHierarchyItem, repeatString);
					}
					// The row entry is removed so that text after the block no longer sees this
					// list as active. Index is set to the terminator's closing '#'.
					repeatIndexes.Remove(parentFieldId);
					index = indexOfTerminator + terminator.Length - 1;
				}
			}
			return true;
		}
		private bool Total(string template, StringBuilder result, ref int index, Dictionary<string, int> repeatIndexes, ChangeLogHierarchyItem parentHierarchyItem)
		{
			var indexOfFieldname = index + 1 + TOTAL.Length;//for #
			var indexOfEndControlChar = template.IndexOf(CONTROL_CHAR, indexOfFieldname);
			if (indexOfEndControlChar == -1)
			{
				Trace.LogInfo("Total: No end # found");
				return false;
			}

			var repeaterFieldNameString = template.Substring(indexOfFieldname + 1, indexOfEndControlChar - indexOfFieldname - 1);
			var repeaterFieldNameParts = StringHelper.Split(repeaterFieldNameString, FIELD_DELIMITER, false);
			// At least one list field and one column name are required. Every part except the last
			// is walked like a repeat path.
			if (repeaterFieldNameParts.Length < 2)
				return false;

			var parentFieldId = string.Empty;
			var parentFieldName = string.Empty;
			var lastParentFieldName = string.Empty;
			CardItem item = null;
			IList<ListItem> listItems = null;
			for (var i = 0; i < repeaterFieldNameParts.Length - 1; i++)
			{
				var fieldName = repeaterFieldNameParts[i];

				lastParentFieldName = parentFieldId + (repeatIndexes.ContainsKey(parentFieldId) ? repeatIndexes[parentFieldId].ToString() : string.Empty);
				parentFieldName = parentFieldId;
				parentFieldId = lastParentFieldName + (lastParentFieldName.Length > 0 ? FIELD_DELIMITER : string.Empty) + fieldName;

				Card card;
				if (_StoredCards.ContainsKey(lastParentFieldName))
				{
					card = _StoredCards[lastParentFieldName];
				}
				else if (repeatIndexes.ContainsKey(parentFieldName))
				{
					var list = _StoredLists[parentFieldName];
					var listItem = list.ListItems[repeatIndexes[parentFieldName]];
					card = new CardDownloader().Load(new CardLoadParam(list.Page, listItem.OfflineCardId)).Current.Card;
					_StoredCards[lastParentFieldName] = card;
				}
				else
				{
					Trace.LogInfo("Total: No parent found");
					return false;
				}

				item = card.GetCardItemByField(fieldName);
				if (item == null)
				{
					Trace.LogInfo("Total: invalid field");
					return false;
				}
				else if (!item.IsFlowField || item.IsFlowFieldCard)
				{
					Trace.LogInfo("Total: no relation");
					return false;
				}

				if (_StoredLists.ContainsKey(parentFieldId))
				{
					listItems = _StoredLists[parentFieldId].ListItems;
				}
				else
				{
					listItems = AldeLin.Offline.CardHierarchyBuilder.DownloadFlowFieldList(card, item, CardItemValueType.Modified, parentHierarchyItem, _ProgressView);
					_StoredLists[parentFieldId] = new StoredList { ListItems = listItems, Page = item.Relation.RelatedPage };
				}
			}

			// The column is looked up on the page the last list belongs to. Each row is then
			// summed by field name.
			var needleFieldName = repeaterFieldNameParts[repeaterFieldNameParts.Length - 1];
			var field = GetFieldFromPage(item.Relation.RelatedPage, needleFieldName);

			if (field == null)
				return false;

			if (field.Type == FieldType.Decimal)
			{
				// Empty or null cells add 0. For example, amounts 1.5, null and 2 give 3.5. The
				// sum is formatted through the field value type's visible form.
				double? sum = 0;
				foreach (var listItem in listItems)
				{
					sum += DecimalFieldValue.RealValueToDouble(listItem.GetFieldByName(needleFieldName).Value) ?? 0;
				}
				
				result.Append(new DecimalFieldValue(sum).GetVisible(false, false));
			}
			else if (field.Type == FieldType.Integer)
			{
				int? sum = 0;
				foreach (var listItem in listItems)
				{
					sum += IntegerFieldValue.RealValueToInteger(listItem.GetFieldByName(needleFieldName).Value) ?? 0;
				}

				result.Append(new IntegerFieldValue(sum).GetVisible(false, false));
			}
			else
				return false;

			// Total has no end marker, so the index stops at the '#' that closes the path.
			index = indexOfEndControlChar;
			return true;
		}

		private void OnDocumentPrepared(Exception ex, PrepareResult res)
		{
			// An error from either source is shown first. Once the error dialog is done, any
			// pending modifications are still applied, with a no-op continuation.
			if (ex != null || (res != null && res.Exception != null))
			{
				ErrorHelper.ShowError(ex ?? res.Exception, () =>
				{
					if (res != null && res.Modifications != null)
					{
						res.HandleModifications(res.Modifications, () => { });
					}
				});
				return;
			}

			// On success, the prepared document is written as UTF-8 to the temporary printing path
			// only after the modifications have been handled. Any existing file is deleted first.
			res.HandleModifications(res.Modifications, () =>
			{
				var tempFile = SessionManager.Instance.FileHelper.GetPrintingTemplateTempPath();
				if (MNPlatform.Inst.SystemFileHelper.IsFileExists(tempFile))
					MNPlatform.Inst.SystemFileHelper.DeleteFile(tempFile);
				MNPlatform.Inst.SystemFileHelper.Write(tempFile, Encoding.UTF8.GetBytes(res.Doc));
			});
		}


		#endregion

		#region methods - private
		/// <summary>
		/// Returns null instead of throwing when the name is unknown or the page is null, because
		/// any exception is caught and logged at debug level. Callers treat null as an unresolved
		/// placeholder.
		/// </summary>
		private Field GetFieldFromPage(Page page, string fieldName)
		{
			Field field = null;
			try
			{
				field = page.GetFieldByName(fieldName);
			}
			catch (Exception ex)
			{
				Trace.LogDebug(ex.Message);
			}
			return field;
		}
		#endregion
	}
}
