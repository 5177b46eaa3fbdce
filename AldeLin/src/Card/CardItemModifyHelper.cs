/*
 * Opens modal editors that change one card item and reports each outcome to an
 * ICardItemEditedListener. Modify picks the editor by field kind: filter, option, boolean,
 * date/time or text. ShowLookupListEditor and HandleSelectedLookupValue handle picking a value
 * from a lookup list. Each entry point sets _CardItem and _Param, and the dialog callbacks read
 * them only when the user acts, so a new call before a dialog closes changes what those callbacks
 * see. Most editors go through ShowModal, which records the pressed button and runs the OK or
 * Reset action once the dialog closes. Text entry is checked by ValidateText, which takes numeric
 * limits from the field itself or from other items on the card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Card.FieldValues;
using AldeLin.Card.ModifyControl;
using AldeLin.Controls.CheckList;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Pages;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.Database;

namespace AldeLin.Card
{
	using Field = AldeLin.Model.Configuration.Field;
	using Option = AldeLin.Model.Configuration.Option;
	using Page = AldeLin.Model.Configuration.Page;

	/// <summary>
	/// Holds no dialog of its own between calls; each Modify or ShowLookupListEditor call builds a
	/// fresh controller and dialog around the current _CardItem.
	/// </summary>
	public class CardItemModifyHelper
	{
		/// <summary>
		/// OnCardItemEdited receives parallel lists, where valueChangeds[i] tells whether
		/// cardItems[i] is to be treated as changed.
		/// </summary>
		public interface ICardItemEditedListener
		{
			void OnCardItemEdited(IList<CardItem> cardItems, IList<bool> valueChangeds,
				ModalDialogButtonType? buttonType, bool isLookup, object param);
			void OnCardItemsEdited(IList<CardItem> cardItems);
			void OnCardItemEditedByBarcodeScan(CardItem cardItem);
			void OnCardItemReset(CardItem cardItem, object param);
			void OnCardItemEditingCanceled(CardItem cardItem);
			void OnCardItemVisibleValueChanged(IList<CardItem> cardItems);
		}
		
		/// <summary>
		/// Set by the lookup constructor, by Modify and by ShowLookupListEditor, and read later by
		/// the OK, Reset and Cancel callbacks.
		/// </summary>
		private CardItem _CardItem;
		/// <summary>
		/// Passed back to the listener unchanged; for lookups it is the owning list items of the
		/// lookup result.
		/// </summary>
		private object _Param;
		private ICardItemEditedListener _EditedListener;
		public IProgressView ProgressView { get; private set; }
		/// <summary>
		/// Given to ShowModalDialog as the dialog owner and to the list item count check; the
		/// lookup constructor leaves it null.
		/// </summary>
		private object _Owner;
		private bool _IsShortcutEnabled;

		//general modify
		public CardItemModifyHelper(ICardItemEditedListener editedListener, IProgressView progressView, Page page, 
			object owner, bool isShortcutEnabled)
		{
			_EditedListener = editedListener;
			ProgressView = progressView;
			_Owner = owner;
			_IsShortcutEnabled = isShortcutEnabled;
		}

		//lookup modify
		public CardItemModifyHelper(ICardItemEditedListener editedListener, IProgressView progressView, CardItem cardItem,
			bool isShortcutEnabled)
		{
			_EditedListener = editedListener;
			ProgressView = progressView;
			_CardItem = cardItem;
		}
	
		/// <summary>
		/// The dialog is built in steps because the lambdas below capture dialog, okAction and
		/// listController before those are assigned.
		/// </summary>
		public void ShowLookupListEditor(Page parentPage, LookupListResultItem lookupListResultItem)
		{
			_CardItem = lookupListResultItem.LookupListResult.CardItem;
			_Param = lookupListResultItem.OwnerListItems;

			IListView vm = MNPlatform.Inst.ViewFactory.CreateLookupListView();
			vm.Init(new MNThickness(1, 0 ,1 ,1), 450);

			ICloseableDialog dialog = null;
			Action okAction = null;
			ListController listController = null;
			// Focus changes can be reported while the ListController is still being built, so they
			// are forwarded only after it exists.
			bool callHandleFocusChange = false;
			// Until the list controller exists, the focus manager gets its page info from the
			// lookup result.
			FocusManager focusManager = new FocusManager(() => new[] { listController == null
						? lookupListResultItem.LookupListResult.ListPageInfo
						: listController.GetPageInfo(0) },
						(infos) =>
						{
							if (callHandleFocusChange)
								listController.HandleFocusChange(infos.Values.First());
						}, true);
			// Seeds the focus state with the lookup page and selection, so GetListFocusInfoA(0)
			// below returns the focus info the new controller starts with.
			focusManager.HandleListLookupOpen(
				lookupListResultItem.LookupListResult.ListPageInfo, 
				lookupListResultItem.LookupListResult.SelectionInfo);

			// The selection callback runs okAction and closes the dialog itself, so picking a row
			// acts like pressing OK.
			listController = new ListController(vm, vm, lookupListResultItem,
				new ParentInfo(parentPage.Name, (UnifiedCardId)null, _CardItem.Field.Name, _CardItem.Relation.No), () =>
				{
					okAction();
					dialog.CloseDialog();
				}, 
					focusManager.GetListFocusInfoA(0),
				focusManager);
			// From here on, focus changes go to the controller.
			callHandleFocusChange = true;

			vm.SetTitlebarDescriptor(listController.GetTitle());

			// Destroys the controller before reporting, and a null selection reports nothing at
			// all.
			okAction = () =>
			{
				var selection = listController.GetSelectedItem(_CardItem.Field);
				listController.Destroy();
				if (selection == null)
					return;

				HandleSelectedLookupValue(lookupListResultItem.LookupListResult.ListPageInfo.Page,
											lookupListResultItem.LookupListResult.Card,
											selection.Values.Select(x => x.Value).ToList(), 
											selection.VisibleValue);
			};

			// The dialog opens only inside this callback, after the list item limit has been
			// checked.
			listController.CheckListItemCountLimit(_Owner, reached =>
			{
				Action resetAction = () =>
				{
					_EditedListener.OnCardItemReset(_CardItem, _Param);
				};

				// A Reset button is offered only when the caller forces it or the item already
				// holds a modified value.
				dialog = ShowModal(listController.GetSingleLineTitle(true), okAction,
					lookupListResultItem.ForceShowReset || _CardItem.IsModified ? resetAction : (Action)null,
					listController, ModalDialogSize.FullHeight,
					(byButton, isCanceled) =>
					{
						// The OK path destroys the controller inside okAction, so it is destroyed
						// here only on cancel or on a close that was not made by a button.
						if (!byButton || isCanceled)
							listController.Destroy();

						if (isCanceled)
							_EditedListener.OnCardItemEditingCanceled(lookupListResultItem.LookupListResult.CardItem);
					}, false);
			});
		}

		/// <summary>
		/// Expands the raw selected values into field/value pairs using the current item's field
		/// and relation, so one selection can fill several related fields.
		/// </summary>
		public void HandleSelectedLookupValue(Page page, Card card, IList<string> realValues, string visibleValue)
		{
			var valuesWithField = RelatedBarcodeHelper.CollectCodeValuesWithSourceFields(_CardItem.Field, _CardItem.Relation, realValues);
			HandleSelectedLookupValue(page, card, valuesWithField, visibleValue);
		}

		public void HandleSelectedLookupValue(Page page, Card card, IList<FieldAndValue> valuesWithField, string visibleValue)
		{
			IList<CardItem> cardItems = new List<CardItem>();
			var valueChangeds = new List<bool>();
			var cardItemValueChangeds = new List<bool>();
			var visibleValueChangeds = new List<CardItem>();

			// Entries with a null value are skipped and never appear in the lists passed to the
			// listener.
			for (int i = 0; i < valuesWithField.Count; i++)
			{
				var fieldAndValue = valuesWithField[i];
				var cardItem = card.GetCardItemByField(fieldAndValue.Field);
				if (fieldAndValue.Value == null)
					continue;

				String newValue;
				// An empty value becomes "" unless the page has a default for the field; then the
				// field's minimum value, as a real string, is stored instead.
				if (fieldAndValue.Value.Length == 0)
				{
					newValue = "";
					if (page.HasDefault(cardItem.Field))
					{
						var fieldValue = FieldValueFactory.Create(cardItem.Field);
						fieldValue.SetToMinValue();
						newValue = fieldValue.GetReal();
					}
				}
				else
					newValue = fieldAndValue.Value;

				bool visibleValueChanged;
				// The same visible text is applied to every item in the loop.
				var valueChanged = cardItem.SetTextReal(newValue, visibleValue, out visibleValueChanged);
				// When neither the value changed nor the item was modified, it is reported as
				// unchanged, and it is queued for a visible-value notice only if its display text
				// changed.
				if (!valueChanged && !cardItem.IsModified)
				{
					cardItemValueChangeds.Add(visibleValueChanged);
					valueChangeds.Add(false);
					if (visibleValueChanged)
						visibleValueChangeds.Add(cardItem);
				}
				else
				{
					cardItemValueChangeds.Add(true);
					valueChangeds.Add(true);
				}
				cardItems.Add(cardItem);
			}

			// The visible-value notice goes out before OnCardItemEdited, which is sent with
			// isLookup true and no button type.
			if (visibleValueChangeds.Count > 0)
				_EditedListener.OnCardItemVisibleValueChanged(visibleValueChangeds);

			_EditedListener.OnCardItemEdited(cardItems, valueChangeds, null, true, _Param);
		}

		public void Modify(Card card, CardItem cardItem, bool isReadOnly, string caption)
		{
			Modify(card, cardItem, isReadOnly, caption, false, null);
		}
		//Action nav item value set calls this method
		public void Modify(Card card, CardItem cardItem, bool isReadOnly, string caption, bool forceShowReset, object param)
		{
			// Filter fields are checked, setToEmpty is off.
			Modify(card, cardItem, isReadOnly, true, caption, false, forceShowReset, param);
		}

		public void Modify(Card card, CardItem cardItem, bool isReadOnly, bool checkIsFilter, string caption, bool setToEmpty)
		{
			Modify(card, cardItem, isReadOnly, checkIsFilter, caption, setToEmpty, false, null);
		}

		/// <summary>
		/// Dispatch order matters: a filter field uses the filter editor even if it is also an
		/// option, but only when checkIsFilter is true. Any field that is not option, boolean or
		/// date/time falls through to the text editor.
		/// </summary>
		public void Modify(Card card, CardItem cardItem, bool isReadOnly, bool checkIsFilter, string caption, bool setToEmpty, bool forceShowReset, object param)
		{
			_CardItem = cardItem;
			_Param = param;

			if (checkIsFilter && cardItem.Field.IsFilter)
				ModifyFilter(card, caption);
			else if (cardItem.Field.IsOption)
				ModifyOption(cardItem, caption, setToEmpty, forceShowReset);
			else if (cardItem.Field.IsBoolean)
				ModifyBoolean(caption, forceShowReset);
			else if (cardItem.Field.IsDateTime || cardItem.Field.IsTime || cardItem.Field.IsDate)
				ModifyDateOrTime(caption, forceShowReset);
			else
				ModifyText(card, isReadOnly, caption, setToEmpty, forceShowReset);
		}

		/// <summary>
		/// The editor controller gets a validator that checks each value against the field and the
		/// card's numeric limits.
		/// </summary>
		void ModifyText(Card card, bool isReadOnly, string caption, bool setToEmpty, bool forceShowReset)
		{
			var textEditorController = new TextEditorController(_CardItem, isReadOnly, setToEmpty,
				(editValue, field) => ValidateText(editValue, card, field));

			// Runs when OK is pressed. A null _CardItem passes the check; otherwise invalid text
			// shows an error and returns false.
			var checkAction = new Func<MNRect, bool>(
				(rect) => _CardItem == null ? true : CheckText(textEditorController.TextEditorView.Text, card, textEditorController));

			// Does nothing in read-only mode, where the only button is Close and it still reaches
			// this action.
			Action okAction = () =>
			{
				if (!isReadOnly)
				{
					//happens because of handling DrillDown on the same time with OK
					if (_CardItem == null)
						return;

					String editValue = textEditorController.TextEditorView.Text;

					HandleModifiedText(card.Page, editValue, null);
				}
			};

			Action resetAction = () =>
			{
				_EditedListener.OnCardItemReset(_CardItem, _Param);
			};

			ShowModal(caption, okAction, checkAction,
				forceShowReset || _CardItem.IsModified ? resetAction : (Action)null,
				textEditorController, ModalDialogSize.FullWidth, null, isReadOnly);
		}

		/// <summary>
		/// The owner positions the error box; OnTextModified passes null.
		/// </summary>
		private bool CheckText(string editValue, Card card, object owner)
		{
			string errorMessage;
			if (ValidateText(editValue, card, _CardItem.Field, out errorMessage))
				return true;

			MNPlatform.Inst.MessageBoxHelper.ShowError(errorMessage, null, owner);
			return false;
		}

		/// <summary>
		/// Applies text without a dialog and reports the given button type, using the _CardItem set
		/// by an earlier Modify or by the lookup constructor.
		/// </summary>
		public void OnTextModified(Card card, string editValue, ModalDialogButtonType? buttonType)
		{
			if (!CheckText(editValue, card, null))
				return;

			HandleModifiedText(card.Page, editValue, buttonType);
		}

		/// <summary>
		/// Reported as changed when SetTextEdit says the value changed or the item was already
		/// modified; e.g. retyping the stored text on an untouched item reports false.
		/// </summary>
		private void HandleModifiedText(Page page, string newValue, ModalDialogButtonType? buttonType)
		{
			if (!_CardItem.SetTextEdit(newValue, false, page.IsOffline) && !_CardItem.IsModified)
			{
				_EditedListener.OnCardItemEdited(new[] {_CardItem}, new[] {false}, buttonType, false, _Param);
			}
			else
			{
				_EditedListener.OnCardItemEdited(new[] {_CardItem}, new[] {true}, buttonType, false, _Param);
			}
		}

		private void ModifyDateOrTime(string caption, bool forceShowReset)
		{
			DateTime? valueAsDate;

			DateTimePickerController dateTimePickerController = null;

			// Empty date and date-time fields, which hold the minimum value, open the picker at
			// the current time; a missing parsed value falls back to now as well.
			if ((_CardItem.Field.IsDateTime || _CardItem.Field.IsDate) && _CardItem.ValueModified.IsMinValue)
				valueAsDate = DateTime.Now;
			else
			{
				if (_CardItem.Field.IsDateTime)
					valueAsDate = _CardItem.GetDateTime();
				else if (_CardItem.Field.IsTime)
					valueAsDate = _CardItem.GetTime();
				else
					valueAsDate = _CardItem.GetDate();

				if (valueAsDate == null)
					valueAsDate = DateTime.Now;
			}

			// Date-time values in UTC are shown in local time; okAction converts them back with
			// ToUniversalTime.
			if (_CardItem.Field.IsDateTime)
				if (valueAsDate.Value.Kind == DateTimeKind.Utc)
					valueAsDate = valueAsDate.Value.ToLocalTime();

			bool valueChanged = false;

			ICloseableDialog dialog = null;
			bool closedByNotModalButton = false;

			// Today closes the dialog directly, without OK, so the result is reported by the close
			// callback through closedByNotModalButton and valueChanged.
			Action todayAction = () =>
			{
				bool valueRealChanged;
				if (_CardItem.Field.IsDateTime)
				{
					DateTime now = DateTime.Now.ToUniversalTime();
					// Seconds are dropped: a current UTC time of 14:37:52 is stored as 14:37:00.
					DateTime now2 = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
					valueRealChanged = _CardItem.SetDateTime(now2);
				}
				else if (_CardItem.Field.IsTime)
				{
					DateTime now = DateTime.Now;
					// For time fields the picker's starting date is kept and only the hour and
					// minute come from the clock.
					DateTime now2 = new DateTime(valueAsDate.Value.Year, valueAsDate.Value.Month, valueAsDate.Value.Day,
												 now.Hour, now.Minute, 0);
					valueRealChanged = _CardItem.SetTime(now2);
				}
				else
					valueRealChanged = _CardItem.SetDate(DateTime.Now.Date);

				closedByNotModalButton = true;

				valueChanged = valueRealChanged || _CardItem.IsModified;
				dialog.CloseDialog();
			};

			// Clear always counts as a change, even if the item was already at its minimum value.
			Action clearAction = () =>
			{
				_CardItem.SetToMinValue();

				closedByNotModalButton = true;

				valueChanged = true;
				dialog.CloseDialog();
			};

			// Clear is offered only when the item has an original value.
			var clearAllowed = _CardItem.HasValue(CardItemValueType.Original);

			IDateEditorView dateEditorView = null;
			ITimeEditorView timeEditorView = null;
			IDateTimeEditorView dateTimeEditorView = null;
			var clearActionParam = clearAllowed ? clearAction : (Action)null;

			if (_CardItem.Field.IsDate)
			{
				dateEditorView = MNPlatform.Inst.ViewFactory.CreateDateEditorView();
				dateTimePickerController = new DateTimePickerController(dateEditorView, valueAsDate,
					todayAction, clearActionParam);
			}
			else if (_CardItem.Field.IsTime)
			{
				timeEditorView = MNPlatform.Inst.ViewFactory.CreateTimeEditorView();
				dateTimePickerController = new DateTimePickerController(timeEditorView, valueAsDate,
					todayAction, clearActionParam);
			}
			else
			{
				dateTimeEditorView = MNPlatform.Inst.ViewFactory.CreateDateTimeEditorView();
				// The date-time editor gets the starting value twice, once for its date part and
				// once for its time part.
				dateTimePickerController = new DateTimePickerController(dateTimeEditorView, valueAsDate, valueAsDate,
					todayAction, clearActionParam);
			}

			// Filled by checkAction when OK is pressed and read by okAction when the dialog
			// closes.
			DateTime newDate = DateTime.MinValue;
			DateTime newTime = DateTime.MinValue;

			Action okAction = () =>
			{
				bool valueRealChanged;
				if (_CardItem.Field.IsDateTime)
				{
					// Strips the time of day from the picked date, then adds the picked hour and
					// minute: a date at 09:15:30 with time 18:05:44 becomes that date at 18:05:00,
					// then UTC.
					newDate = newDate.AddHours(-newDate.Hour);
					newDate = newDate.AddMinutes(-newDate.Minute);
					newDate = newDate.AddSeconds(-newDate.Second);
					newDate = newDate.AddMilliseconds(-newDate.Millisecond);

					newDate = newDate.AddHours(newTime.Hour);
					newDate = newDate.AddMinutes(newTime.Minute);

					valueRealChanged = _CardItem.SetDateTime(newDate.ToUniversalTime());
				}
				else if (_CardItem.Field.IsTime)
				{
					// Only seconds and milliseconds are removed; the date part of newTime is
					// passed as it is.
					valueRealChanged = _CardItem.SetTime(newTime.AddSeconds(-1 * newTime.Second).AddMilliseconds(-1 * newTime.Millisecond));
				}
				else
				{
					valueRealChanged = _CardItem.SetDate(newDate);
				}

				if (!valueRealChanged && !_CardItem.IsModified)
					_EditedListener.OnCardItemEdited(new[] { _CardItem }, new[] { false }, null, false, _Param);
				else
					_EditedListener.OnCardItemEdited(new[] { _CardItem }, new[] { true }, null, false, _Param);
			};

			Action resetAction = () =>
			{
				_EditedListener.OnCardItemReset(_CardItem, _Param);
			};

			// Reading .Value on an empty picker value throws; the error is logged and shown, and
			// returning false rejects the OK press.
			Func<MNRect, bool> checkAction = (rect) =>
			{
				try
				{
					if (_CardItem.Field.IsDateTime)
					{
						newDate = dateTimeEditorView.DateValue.Value;
						newTime = dateTimeEditorView.TimeValue.Value;
					}
					else if (_CardItem.Field.IsTime)
						newTime = timeEditorView.TimeValue.Value;
					else
						newDate = dateEditorView.DateValue.Value;
				}
				catch (Exception ex)
				{
					Trace.LogError(ex);
					ErrorHelper.ShowError(ex, null);
					return false;
				}

				return true;
			};

			// The dialog size depends on the platform's paging type.
			dialog = ShowModal(caption, okAction, checkAction,
				forceShowReset || _CardItem.IsModified ? resetAction : (Action)null,
				dateTimePickerController,
				MNPlatform.Inst.PlatformBehavior.PagingType == PagingType.MultiMoreVisible
					? ModalDialogSize.Normal : ModalDialogSize.NormalHighForward,
					(byButton, isCanceled) =>
					{
						// Cancel reports cancellation only. Today and Clear report here, and OK
						// reports from okAction.
						if (isCanceled)
						{
							_EditedListener.OnCardItemEditingCanceled(_CardItem);
							return;
						}

						if (closedByNotModalButton)
							(_EditedListener).OnCardItemEdited(new[] { _CardItem }, new[] { valueChanged }, null, false, _Param);
					},
				false);
		}

		private void ModifyBoolean(string caption, bool forceShowReset)
		{
			// The editor starts from the item's current boolean value.
			var booleanEditorViewModel = MNPlatform.Inst.ViewFactory.CreateBooleanEditorView();
			var booleanEditorController =
				new BooleanEditorController(booleanEditorViewModel, _CardItem.GetBool(), _CardItem.Field.LocalizedName);

			Action okAction = () =>
			{
				//happens because of handling DrillDown on the same time with OK
				if (_CardItem == null)
					return;

				var valueChanged = _CardItem.SetBool(booleanEditorViewModel.IsChecked);

				if (!valueChanged && !_CardItem.IsModified)
					_EditedListener.OnCardItemEdited(new[] { _CardItem }, new[] { false }, null, false, _Param);
				else
					_EditedListener.OnCardItemEdited(new[] { _CardItem }, new[] { true }, null, false, _Param);
			};

			Action resetAction = () =>
			{
				_EditedListener.OnCardItemReset(_CardItem, _Param);
			};

			// This overload passes no close callback, so Cancel notifies the listener directly
			// from the button.
			ShowModal(caption, okAction, forceShowReset || _CardItem.IsModified ? resetAction : (Action)null, booleanEditorController, ModalDialogSize.Normal);
		}

		private void ModifyOption(CardItem cardItem, string caption, bool setToEmpty, bool forceShowReset)
		{
			IList<ICheckListItem> checklistItems = new List<ICheckListItem>();
			bool checkedFound = false;

			// Options with an empty or null value are left out; an option starts checked when it
			// equals the item's modified real value, unless setToEmpty is set.
			foreach (Option option in cardItem.Field.Options)
			{
				if (string.IsNullOrEmpty(option.Value))
					continue;

				var checkListItem = new CheckListItem
				{
					Index = option.Index,
					Id = option.Value,
					Text = option.Caption,
					Checked = !setToEmpty && cardItem.ValueModified.GetReal() == option.Value
				};

				checklistItems.Add(checkListItem);
				if (!checkedFound)
					checkedFound = checkListItem.Checked;
			}

			//select at least one option if not setToEmpty
			if (!setToEmpty && !checkedFound && checklistItems.Count > 0)
				checklistItems[0].Checked = true;

			var vm = MNPlatform.Inst.ViewFactory.CreateCheckListView();
			var optionController = new CheckListController(vm, false, checklistItems, true, false);

			Action okAction = () =>
			{
				OnOptionSelected(optionController.CheckedItems);
			};

			Action resetAction = () =>
			{
				_EditedListener.OnCardItemReset(_CardItem, _Param);
			};

			// OK is rejected with an error while no option is checked.
			Func<MNRect, bool> checkAction = (rect) =>
			{
				if (optionController.CheckedItems.Count == 0)
				{
					MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.NO_OPTION_SELECTED, null, optionController);
					return false;
				}

				return true;
			};

			ShowModal(caption, okAction, checkAction, forceShowReset || _CardItem.IsModified ? resetAction : (Action)null, optionController, ModalDialogSize.Normal, null, false);
		}


		/// <summary>
		/// Only the first checked item counts, and its Index is stored; an empty selection reports
		/// nothing.
		/// </summary>
		private void OnOptionSelected(IList<ICheckListItem> selectedOptions)
		{
			if (selectedOptions.Count == 0)
				return;

			var valueChanged = _CardItem.SetOptionIndex(selectedOptions[0].Index);

			if (!valueChanged && !_CardItem.IsModified)
				_EditedListener.OnCardItemEdited(new[] { _CardItem }, new[] { false }, null, false, _Param);
			else
				_EditedListener.OnCardItemEdited(new[] { _CardItem }, new[] { true }, null, false, _Param);
		}
		/// <summary>
		/// Shows a filter editor for the item's field, with barcode scanning offered when the
		/// barcode manager is initialized and enabled.
		/// </summary>
		private void ModifyFilter(Card card, string caption)
		{
			IFilterView vm = MNPlatform.Inst.ViewFactory.CreateFilterView();

			bool isBarcodeScanEnabled = BarcodeManager.IsInitialized && BarcodeManager.IsEnabled;
			IList<BarcodeFieldInfo> barcodeFields = RelatedBarcodeHelper.GetBarcodeFieldsForField(_CardItem.Field);

			// The criteria holds a clone of the modified value, so editing in the filter view
			// leaves the item untouched until OK.
			FilterController filterController = new FilterController(
				vm,
				new List<FilterItem>
				{
					new FilterItem(card.Page, _CardItem.Field, new FilterCriteria(_CardItem.Field, _CardItem.ValueModified.Clone(), _CardItem.SearchType), isBarcodeScanEnabled, barcodeFields, FilterHelper.GetCardPredefinedFilters(card, _CardItem.Relation))
				},
				new List<string> { _CardItem.Field.Name }, true, card.Page, false);

			// Parses the first criteria with the field's value rules; a FormatException shows a
			// message and keeps the dialog open.
			Func<MNRect, bool> checkAction = (rect) =>
				{
					try
					{
						FieldValueFactory.CreateWithEditableValue(_CardItem.Field, vm.GetFirstCriteria(), true);
					}
					catch (FormatException ex)
					{
						MNPlatform.Inst.MessageBoxHelper.ShowError(GetErrorMessage(ex), null, filterController);
						return false;
					}
					return true;
				};

			Action<MNRect> okAction = rect =>
				{
					// Snapshots both values so that any failure while applying the criteria
					// restores the item before the error is shown.
					IFieldValue oldValueOriginal = _CardItem.ValueOriginal.Clone();
					IFieldValue oldValueModified = _CardItem.ValueModified.Clone();
					try
					{
						_CardItem.SearchType = vm.GetFirstSearchType();

						if (!_CardItem.SetTextEdit(vm.GetFirstCriteria(), true, card.Page.IsOffline) 
							&& !_CardItem.IsModified)
							_EditedListener.OnCardItemEdited(new[] { _CardItem }, new[] { false }, null, false, _Param);
						else
							_EditedListener.OnCardItemEdited(new[] { _CardItem }, new[] { true }, null, false, _Param);
					}
					catch (Exception ex)
					{
						Trace.LogError(ex);
						_CardItem.SetRestoredValues(oldValueOriginal, oldValueModified);
						ErrorHelper.ShowError(ex, null);
					}
				};

			// Uses its own OK/Cancel buttons, so OK runs directly from the button rather than on
			// close, and closing always destroys the filter controller.
			MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(
				Strings.LIST_TOOLBAR_TITLE_FILTER,
				filterController,
				ModalDialogButtonListHelper.GetOKCancelButtons(okAction, checkAction),
				ModalDialogSize.FullHeight,
				ModalDialogStyle.AldeLinBlue,
				byButton => filterController.Destroy(), false);
		}

		/// <summary>
		/// No check and no close callback, so Cancel notifies the listener from the button itself.
		/// </summary>
		private void ShowModal(string title, Action okAction, Action resetAction, ControllerBase controller, ModalDialogSize modalDialogSize)
		{
			ShowModal(title, okAction, null, resetAction, controller, modalDialogSize, null, false);
		}

		private ICloseableDialog ShowModal(string title, Action okAction, Action resetAction, ControllerBase controller, ModalDialogSize modalDialogSize, Action<bool, bool> closeAction, bool isReadOnly)
		{
			return ShowModal(title, okAction, null, resetAction, controller, modalDialogSize, closeAction, isReadOnly);
		}

		/// <summary>
		/// The buttons only record which one was pressed. The OK or Reset action runs in the close
		/// callback, after closeAction, and OK wins if both flags are set.
		/// </summary>
		private ICloseableDialog ShowModal(string title, Action okAction, Func<MNRect, bool> noCloseAction, Action resetAction, ControllerBase controller, ModalDialogSize modalDialogSize, Action<bool, bool> closeAction, bool isReadOnly)
		{
			List<ModalDialogButton> modalDialogButtonList = new List<ModalDialogButton>();
			bool isOkPressed = false;
			bool isResetPressed = false;
			bool isCancelPressed = false;

			Action<MNRect> okClick = rect => { isOkPressed = true; };
			Action<MNRect> resetClick = rect => { isResetPressed = true; };

			// Read-only dialogs get a single Close button that sets the OK flag, so okAction still
			// runs on close.
			if (isReadOnly)
				modalDialogButtonList.Add(new ModalDialogButtonText(ModalDialogButtonType.Close, okClick));
			else
			{
				// noCloseAction is the OK button's check; it is called with the button's
				// rectangle.
				modalDialogButtonList.Add(new ModalDialogButtonText(ModalDialogButtonType.OK, okClick, noCloseAction));
				// No Reset button is added without a reset action, so resetAction can never be
				// null when its flag is set.
				if (resetAction != null)
					modalDialogButtonList.Add(new ModalDialogButtonText(ModalDialogButtonType.Reset, resetClick));
				modalDialogButtonList.Add(new ModalDialogButtonText(ModalDialogButtonType.Cancel, rect =>
				{
					isCancelPressed = true;

					//when closeAction is null -> group editing
					if (closeAction == null)
						_EditedListener.OnCardItemEditingCanceled(_CardItem);
				}));

			}

			return MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(_Owner,
				title,
				controller,
				modalDialogButtonList,
				modalDialogSize,
				ModalDialogStyle.AldeLinBlue,
				byButton =>
				{
					if (closeAction != null)
						closeAction(byButton, isCancelPressed);

					if (isOkPressed)
						okAction();
					else if (isResetPressed)
						resetAction();
				}, 
				false);
		}

		/// <summary>
		/// Same check with the error message dropped; used as the text editor's live validator.
		/// </summary>
		private static bool ValidateText(string editValue, Card card, Field field)
		{
			string errorMessage;
			return ValidateText(editValue, card, field, out errorMessage);
		}

		/// <summary>
		/// Only a FormatException marks the text invalid; other exceptions reach the caller.
		/// </summary>
		private static bool ValidateText(string editValue, Card card, Field field, out string errorMessage)
		{
			try
			{
				var valParam = CreateIntAndDecimalValidationParameter(card, field);
				FieldValueFactory.CreateWithEditableValue(field, editValue, valParam);
				errorMessage = null;
				return true;
			}
			catch (FormatException ex)
			{
				errorMessage = GetErrorMessage(ex);
				return false;
			}
		}

		/// <summary>
		/// Returns null for fields that are not integer or decimal, or when neither limit is found;
		/// e.g. QuantityMin 0 with no max gives MinValue 0 and MaxValue null.
		/// </summary>
		public static DecimalValidationParameter CreateIntAndDecimalValidationParameter(Card card, Field field)
		{
			if (field.Type != FieldType.Integer && field.Type != FieldType.Decimal)
				return null;

			var min = GetLimit(card, field, true);
			var max = GetLimit(card, field, false);
			if (!min.HasValue && !max.HasValue)
				return null;

			return new DecimalValidationParameter
			{
				MinValue = min,
				MaxValue = max,
			};
		}

		/// <summary>
		/// A fixed limit on the field wins. Otherwise the named card item's modified value is used,
		/// but only if that item is integer or decimal; e.g. an integer item holding 12 gives a
		/// limit of 12.
		/// </summary>
		private static double? GetLimit(Card card, Field field, bool isMin)
		{
			var value = isMin ? field.QuantityMin : field.QuantityMax;
			var fieldName = isMin ? field.QuantityMinFieldName : field.QuantityMaxFieldName;

			if (value.HasValue)
				return value;

			if (string.IsNullOrEmpty(fieldName))
				return null;

			var cardItem = card.GetCardItemByField(fieldName);

			if (cardItem.Field.Type == FieldType.Integer
				|| cardItem.Field.Type == FieldType.Decimal)
			{
				var fieldValue = cardItem.GetValue(CardItemValueType.Modified);

				if (cardItem.Field.Type == FieldType.Integer)
				{
					return ((IntegerFieldValue)fieldValue).RealObject.Value;
				}

				return ((DecimalFieldValue)fieldValue).RealObject.Value;
			}
			
			return null;
		}

		/// <summary>
		/// Limit errors carry their own message; every other format error gets the generic text.
		/// </summary>
		private static string GetErrorMessage(FormatException ex)
		{
			if (ex is NumberLimitReachedException)
				return ex.Message;

			return Strings.FORMAT_ERROR;
		}
	}
}
