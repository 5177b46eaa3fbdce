/*
 * Opens modal editor dialogs for one card field and reports the result to an
 * ICardItemEditedListener. Modify picks an editor from the field's kind: filter, option, boolean,
 * date/time, or text as the fallback. Lookup lists go through ShowLookupListEditor instead. Each
 * editor gets a view from the platform view factory, wraps it in a controller and shows it through
 * ShowModal. Every entry point overwrites the shared _CardItem, so callbacks that fire later act
 * on whichever item was set last. ShowModal only records which button was touched, and it runs the
 * OK or Reset action from the dialog's close callback.
 */
using System;
using System.Collections.Generic;
using AldeLin.Barcode;
using AldeLin.Card.ModifyControl;
using AldeLin.Cells;
using AldeLin.Controls.CheckList;
using AldeLin.Database;
using AldeLin.Favorite;
using AldeLin.Filter;
using AldeLin.List;
using AldeLin.List.Filter;
using AldeLin.ListAndCard;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.ViewModelController;
using Page = AldeLin.Model.Configuration.Page;
using AldeLin.Card.FieldValues;

namespace AldeLin.Card
{
    public class CardItemModifyHelper
    {
        /// <summary>
        /// Callbacks through which the helper reports each dialog's outcome. OnCardItemEdited gets
        /// valueChanged true when the setter changed the value or the item was already modified.
        /// </summary>
        public interface ICardItemEditedListener
        {
            void OnCardItemEdited(CardItem cardItem, bool valueChanged, ModalDialogButtonType? buttonType);
            void OnCardItemsEdited(IList<CardItem> cardItems);
            void OnCardItemEditedByBarcodeScan(CardItem cardItem);
            void OnCardItemReset(CardItem cardItem);
            void OnCardItemEditingCanceled(CardItem cardItem);
		    void OnCardItemVisibleValueChanged(CardItem cardItem);
        }

        /// <summary>
        /// Item the open or next dialog edits. The item-based constructor sets it, and so do Modify
        /// and ShowLookupListEditor, which replace it on every call.
        /// </summary>
        private CardItem _CardItem;
        private ICardItemEditedListener _EditedListener;
        /// <summary>
        /// Owner passed to the dialog handler and to the list item-count check.
        /// </summary>
        private object _Owner;
        private bool _IsShortcutEnabled;

        public IProgressView ProgressView { get; private set; }
        /// <summary>
        /// Page-based constructor; the edited item is supplied later by Modify or
        /// ShowLookupListEditor.
        /// </summary>
        public CardItemModifyHelper(ICardItemEditedListener editedListener, IProgressView progressView, Page page, object owner, bool isShortcutEnabled)

        {
            _EditedListener = editedListener;
            ProgressView = progressView;

            this._Owner = owner;
            this._IsShortcutEnabled = isShortcutEnabled;
        }
        /// <summary>
        /// Item-based constructor that fixes the initial edited item.
        /// </summary>
        public CardItemModifyHelper(ICardItemEditedListener editedListener, IProgressView progressView, CardItem cardItem, bool isShortcutEnabled)
        {
            _EditedListener = editedListener;
            ProgressView = progressView;

            _CardItem = cardItem;
        }

        /// <summary>
        /// Shows a full-height lookup list over the relation's related page. The current modified
        /// real value is preselected unless setToEmpty is set. Choosing an entry stores both the
        /// entry's real value and its visible value through HandleSelectedLookupValue.
        /// </summary>
        public void ShowLookupListEditor(Page page, CardItem cardItem, IList<ListItem> listItems, ListFilter filter, ChangeLogHierarchyItem filterHierarchyItem, bool onRelatedPage, bool forceDownload, IList<ListFilterCriteria> configuredFilters,
            bool setToEmpty, string itemCaption)
        {
            _CardItem = cardItem;
            var listView = MNPlatform.Inst.ViewFactory.CreateLookupListView();

            listView.Init(new MNThickness(1, 0, 1, 1), 450);

            // Both start as null because the list's selection callback must call okAction and
            // close the dialog, and both are created only after the controller exists.
            ICloseableDialog dialog = null;
            Action okAction = null;
            var listController = new ListController(listView, listView,
                                                    _CardItem.Relation.RelatedPage,
                                                    null, -1,
                                                    listItems,
                                                    filter,
                                                    filterHierarchyItem,
                                                    onRelatedPage,
                                                    new ParentInfo(null, _CardItem.Field.Name, _CardItem.Relation.No),
                                                    setToEmpty ? string.Empty : _CardItem.ValueModified.GetReal(),
                                                    _CardItem.Relation.RelatedPgCodeField.Index,
                                                    _CardItem.Relation.RelatedPgDescField.Index,
                                                    !_CardItem.Relation.RelatedPgCodeField.IsOption && !_CardItem.Relation.RelatedPgCodeField.IsBoolean,
                                                    ListAndCardControllerBase.FavoriteMenu.No,
                                                    null,
                                                    null,
                                                    forceDownload, () =>
            {
                 okAction();
                 dialog.CloseDialog();
            }, itemCaption);

            listView.SetTitle(listController.GetTitle());

            // Assigned after the controller exists because it reads listController. The callbacks
            // captured the variable, so they see this value.
            okAction = () =>
            {
                var selectedItem = listController.GetSelectedItem();
                if (selectedItem != null)
                    HandleSelectedLookupValue(page, selectedItem.Value, selectedItem.VisibleValue);
            };

            // The dialog is opened inside the count-limit check's callback, so dialog stays null
            // until that callback runs.
            listController.CheckListItemCountLimit(_Owner, reached =>
                {
                    // A Reset button is offered only when the item already holds a modified value.
                    Action climitAction = () => _EditedListener.OnCardItemReset(_CardItem);
                    dialog = ShowModal(
                        listController.GetTitle(),
                        okAction,
                        _CardItem.IsModified ? climitAction : null,
                        listController,
                        ModalDialogSize.FullHeight,
                        byButton =>
                            {
                                listController.Destroy();
                                _EditedListener.OnCardItemEditingCanceled(cardItem);
                            }
                        , false);
                });
        }

        /// <summary>
        /// Stores a lookup choice and notifies the listener. An empty real value becomes the field
        /// type's minimum value when the page defines a default for the field, and stays empty
        /// otherwise.
        /// </summary>
        public void HandleSelectedLookupValue(Page page, string realValue, string visibleValue)
        {
            if (realValue.Length == 0)
            {
                realValue = string.Empty;
                if (page.HasDefault(_CardItem.Field))
                {
                    var value = FieldValueFactory.Create(_CardItem.Field);
                    value.SetToMinValue();
                    realValue = value.GetReal();
                }
            }
            // Out flag from SetTextReal, consulted only when nothing changed and the item is not
            // modified; if true, a visible-value notification precedes the unchanged edit
            // notification.
            bool dummy;
            bool changed = _CardItem.SetTextReal(realValue, visibleValue, out dummy);
            if (!changed && !_CardItem.IsModified)
            {
                if (dummy)
                {
                    _EditedListener.OnCardItemVisibleValueChanged(_CardItem);
                }
                _EditedListener.OnCardItemEdited(_CardItem, false, null);
                return;
            }
            // Reported as changed even when this set changed nothing, provided the item was
            // already modified.
            _EditedListener.OnCardItemEdited(_CardItem, true, null);
        }

        /// <summary>
        /// Default path, which checks for filter fields and keeps the current value as the starting
        /// text.
        /// </summary>
        public void Modify(Card card, CardItem cardItem, bool isReadOnly, string caption)

        {
            Modify(card, cardItem, isReadOnly, true, caption, false);
        }

        /// <summary>
        /// Order matters here. The filter check comes first, so a filter field of any type opens
        /// the filter editor. Option comes before boolean, which comes before date/time, and
        /// anything else gets the text editor. setToEmpty only reaches the option and text editors.
        /// </summary>
        public void Modify(Card card, CardItem cardItem, bool isReadOnly, bool checkIsFilter, string caption, bool setToEmpty)
        {
            _CardItem = cardItem;

            if (checkIsFilter && cardItem.Field.IsFilter)
            {
                ModifyFilter(card, caption);
                return;
            }

            if (cardItem.Field.IsOption)
            {
                ModifyOption(cardItem, caption, setToEmpty);
                return;
            }

            if (cardItem.Field.IsBoolean)
            {
                ModifyBoolean(caption);
                return;
            }

            if (cardItem.Field.IsDateTime || cardItem.Field.IsTime || cardItem.Field.IsDate)
            {
                ModifyDateOrTime(caption);
                return;
            }

            ModifyText(card.Page, isReadOnly, caption, setToEmpty);
        }

        /// <summary>
        /// Text editor whose barcode scanning is offered only when the item is barcodeable and the
        /// barcode manager is both initialized and enabled.
        /// </summary>
        private void ModifyText(Page page, bool isReadOnly, string caption, bool setToEmpty)
        {

            var textEditorViewModel = MNPlatform.Inst.ViewFactory.CreateTextEditorView();
            textEditorViewModel.Init(setToEmpty ? string.Empty : _CardItem.GetTextEdit(), _CardItem.IsBarcodeable() && BarcodeManager.IsInitialized && BarcodeManager.IsEnabled,  _CardItem.Field, isReadOnly);
            var controller = new TextEditorController(textEditorViewModel);

            // Validation for the OK button. Returning false keeps the dialog open, and it passes
            // when no item is set.
            Func<MNRect, bool> okAction = rect => _CardItem == null || CheckText(textEditorViewModel.Text, controller);


            // Runs from ShowModal's close callback. In read-only mode the Close button still
            // triggers it, but nothing is stored.
            Action buttonAction = () =>
                                      {
                                          if (!isReadOnly && _CardItem != null)
                                          {
                                              var editValue = textEditorViewModel.Text;
                                              HandleModifiedText(page, editValue, null);
                                          }
                                      };

            Action climitAction = () => _EditedListener.OnCardItemReset(_CardItem);
            // With isReadOnly true, ShowModal shows only a Close button, so neither Reset nor
            // Cancel appears.
            ShowModal(caption, buttonAction, okAction, _CardItem.IsModified ? climitAction : null, controller, ModalDialogSize.FullWidth, null, isReadOnly);
        }

        /// <summary>
        /// Validates by trying to build the field value from the edit text. Only a FormatException
        /// is caught: it shows a format error over owner and returns false. Any other exception
        /// propagates to the caller.
        /// </summary>
        private bool CheckText(string editValue, object owner)
        {
            try
            {
                FieldValueFactory.CreateWithEditableValue(_CardItem.Field, editValue, false);
                return true;
            }
            catch (FormatException)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.FORMAT_ERROR, null, owner);
                return false;
            }
        }

        /// <summary>
        /// Entry for text edits made outside the dialog. The value is validated first, with no
        /// message owner, and the button type is forwarded to the listener.
        /// </summary>
        public void OnTextModified(Page page, string editValue, ModalDialogButtonType? buttonType)
        {
            if (!CheckText(editValue, null)) return;
            HandleModifiedText(page, editValue, buttonType);
        }

        /// <summary>
        /// Applies the text through SetTextEdit with the page's offline flag. It reports changed
        /// when the setter returned true or the item was already modified.
        /// </summary>
        private void HandleModifiedText(Page page, string newValue, ModalDialogButtonType? buttonType)
        {
            if (!_CardItem.SetTextEdit(newValue, false, page.IsOffline) && !_CardItem.IsModified)
            {
                _EditedListener.OnCardItemEdited(_CardItem, false, buttonType);
            }
            else
            {
                _EditedListener.OnCardItemEdited(_CardItem, true, buttonType);
            }
        }

        /// <summary>
        /// Date, time or date-time picker. The starting value is now when a date or date-time field
        /// holds the minimum value. Otherwise the type's getter supplies it, falling back to now if
        /// that returns null.
        /// </summary>
        private void ModifyDateOrTime(string caption)
        {
            DateTime? value = null;

            if ((_CardItem.Field.IsDateTime || _CardItem.Field.IsDate) && _CardItem.ValueModified.IsMinValue)
                value = DateTime.Now;
            else if (_CardItem.Field.IsDateTime)
                value = _CardItem.GetDateTime();
            else if (_CardItem.Field.IsTime)
                value = _CardItem.GetTime();
            else
                value = _CardItem.GetDate();

            if (!value.HasValue) value = DateTime.Now;

            // UTC date-times are shown in local time. The OK path converts back to UTC when
            // storing.
            if (_CardItem.Field.IsDateTime && value.Value.Kind == DateTimeKind.Utc)
                value = value.Value.ToLocalTime();

            // Shared between the Today/Clear actions and the close callback. Those actions close
            // the dialog themselves without OK, so okAction never runs, and the close callback
            // reports their result instead.
            var valueChanged = false;
            ICloseableDialog dialog = null;

            var closedByNotModalButton = false;

            Action todayAction = () =>
            {
                bool result;
                if (_CardItem.Field.IsDateTime)
                {
                    // Date-time fields get the current UTC time truncated to the minute, e.g.
                    // 14:37:52.8 becomes 14:37:00 UTC.
                    var now = DateTime.Now.ToUniversalTime();
                    var date = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Utc);
                    result = _CardItem.SetDateTime(date);
                }
                else if (_CardItem.Field.IsTime)
                {
                    // Time fields keep the date part of the starting value and take the current
                    // hour and minute, with seconds zeroed.
                    var now = DateTime.Now;
                    result = _CardItem.SetTime(new DateTime(value.Value.Year, value.Value.Month, value.Value.Day, now.Hour, now.Minute, 0));
                }

                else
                    result = _CardItem.SetDate(DateTime.Now.Date);
                closedByNotModalButton = true;
                // Counts as changed when the setter changed the value or the item was already
                // modified.
                valueChanged = result || _CardItem.IsModified;
                dialog.CloseDialog();
            };

            Action clearAction = () =>
            {
                // Clearing sets the minimum value and is always reported as a change.
                _CardItem.SetToMinValue();
                closedByNotModalButton = true;
                valueChanged = true;
                dialog.CloseDialog();
            };
            // The clear action is handed to the picker only when the original value holds a value.
            var climitAction = _CardItem.HasValue(CardItemValueType.Original) ? (Action)clearAction : null;

            IDateEditorView dateEditorView = null;
            ITimeEditorView timeEditorView = null;
            IDateTimeEditorView dateTimeEditorView = null;
            DateTimePickerController controller = null;

            if (_CardItem.Field.IsDate)
            {
                dateEditorView = MNPlatform.Inst.ViewFactory.CreateDateEditorView();
                controller = new DateTimePickerController(dateEditorView, value, todayAction, climitAction);
            }
            else if (_CardItem.Field.IsTime)
            {
                timeEditorView = MNPlatform.Inst.ViewFactory.CreateTimeEditorView();
                controller = new DateTimePickerController(timeEditorView, value, todayAction, climitAction);
            }
            else
            {
                dateTimeEditorView = MNPlatform.Inst.ViewFactory.CreateDateTimeEditorView();
                // The date-time controller gets the starting value twice, once for its date part
                // and once for its time part.
                controller = new DateTimePickerController(dateTimeEditorView, value, value, todayAction, climitAction);
            }

            // Filled by fetchValues when OK is touched, then read by okAction in the close
            // callback.
            DateTime newDate = DateTime.MinValue;
            DateTime newTime = DateTime.MinValue;
            Action okAction = () =>
            {
                bool result;
				
				if (_CardItem.Field.IsDateTime) {
                    // Strips the time of day from the picked date, then adds the picked hour and
                    // minute. For example, a date at 09:15:30.250 with a time of 17:45 gives that
                    // date at 17:45:00.000. ToUniversalTime then converts the result, treating an
                    // unspecified kind as local.
                    newDate = newDate.AddHours(-newDate.Hour);
                    newDate = newDate.AddMinutes(-newDate.Minute);
                    newDate = newDate.AddSeconds(-newDate.Second);
                    newDate = newDate.AddMilliseconds(-newDate.Millisecond);
                    newDate = newDate.AddHours(newTime.Hour);
                    newDate = newDate.AddMinutes(newTime.Minute);
                    result = _CardItem.SetDateTime(newDate.ToUniversalTime());
                }
                else if (_CardItem.Field.IsTime)
                {
					// Clears seconds and milliseconds, e.g. 08:05:42.120 becomes 08:05:00.000.
					result = _CardItem.SetTime( newTime.AddSeconds( -1 * newTime.Second).AddMilliseconds( -1 * newTime.Millisecond));
                }
                else
                {
                    result = _CardItem.SetDate(newDate);
                }

                if (!result && !_CardItem.IsModified)
                {
                    _EditedListener.OnCardItemEdited(_CardItem, false, null);
                }
                else
                {
                    _EditedListener.OnCardItemEdited(_CardItem, true, null);
                }
            };
            // Validation for the OK button that copies the picker values. Any exception, such as
            // reading a null picker value, is logged and shown, and returning false keeps the
            // dialog open.
            Func<MNRect, bool> fetchValues = rect =>
            {
                try
                {
                    if (_CardItem.Field.IsDateTime)
                    {
                        newDate = dateTimeEditorView.DateValue.Value;
                        newTime = dateTimeEditorView.TimeValue.Value;
                    }
                    else if (_CardItem.Field.IsTime)
                    {
                        newTime = timeEditorView.TimeValue.Value;
                    }
                    else
                    {
                        newDate = dateEditorView.DateValue.Value;
                    }
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                    ErrorHelper.ShowError(ex);
                    return false;
                }
                return true;
            };

            Action resetAction = () => _EditedListener.OnCardItemReset(_CardItem);
            // Full width on MultiMoreVisible paging, small otherwise. The close callback reports
            // only Today/Clear closes, and Cancel raises no canceled event here because
            // closeAction is supplied.
            dialog = ShowModal(caption, okAction, fetchValues, _CardItem.IsModified ? resetAction : null, controller, MNPlatform.Inst.PlatformBehavior.PagingType == PagingType.MultiMoreVisible ? ModalDialogSize.FullWidth : ModalDialogSize.Small,
                      byButton =>
                          {
                              if (closedByNotModalButton)
                                  _EditedListener.OnCardItemEdited(_CardItem, valueChanged, null);
                          }, false);
        }

        /// <summary>
        /// Check editor seeded with the current boolean and the field's localized name. It has no
        /// validation and no close action, so Cancel reports a canceled edit.
        /// </summary>
        private void ModifyBoolean(string caption)
        {
            IBooleanEditorView booleanEditorViewModel = MNPlatform.Inst.ViewFactory.CreateBooleanEditorView();
            var controller = new BooleanEditorController(booleanEditorViewModel, _CardItem.GetBool(), _CardItem.Field.LocalizedName);            
            Action okAction = () =>
            {
                // Guards against the shared item having been cleared before the dialog closes.
                if (_CardItem == null) return;
                if (!_CardItem.SetBool(booleanEditorViewModel.IsChecked) && !_CardItem.IsModified)
                {
                    _EditedListener.OnCardItemEdited(_CardItem, false, null);
                }
                else
                {
                    _EditedListener.OnCardItemEdited(_CardItem, true, null);
                }
            };
            Action climitAction = () => _EditedListener.OnCardItemReset(_CardItem);
            ShowModal(caption, okAction, _CardItem.IsModified ? climitAction : null, controller, ModalDialogSize.Normal);
        }

        /// <summary>
        /// Single-choice list built from the field's options that have a non-empty value. An option
        /// is checked when it equals the current modified real value, unless setToEmpty is set.
        /// </summary>
        private void ModifyOption(CardItem cardItem, string caption, bool setToEmpty)

        {
            IList<ICheckListItem> options = new List<ICheckListItem>();

            bool selected = false;
            foreach (var option in cardItem.Field.Options)
            {
                if (!string.IsNullOrEmpty(option.Value))
                {
                    var checkListItem = new CheckListItem { Index = option.Index, Id = option.Value, Text = option.Caption, Checked = !setToEmpty && cardItem.ValueModified.GetReal() == option.Value };
                    options.Add(checkListItem);
                    if (!selected)
                        selected = checkListItem.Checked;
                }
            }

            // When no option matches, the first listed option is preselected; e.g. a stored value
            // missing from the options shows the first option checked. With setToEmpty, nothing is
            // checked.
            if (!setToEmpty && !selected)
                options[0].Checked = true;

            var checkListView = MNPlatform.Inst.ViewFactory.CreateCheckListView();
            var controller = new CheckListController(checkListView, false, options, true, false);
            Action okAction = () => OnOptionSelected(controller.CheckedItems);
            Action climitAction = () => _EditedListener.OnCardItemReset(_CardItem);
            // Keeps the dialog open with an error while no option is checked, which can happen
            // when it opened empty.
            Func<MNRect, bool> clickOkAction = rect =>
            {

                if (controller.CheckedItems.Count == 0)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.NO_OPTION_SELECTED, null, controller);
                    return false;
                }
                return true;
            };
            ShowModal(caption, okAction, clickOkAction, _CardItem.IsModified ? climitAction : null, controller, ModalDialogSize.Normal, null, false);
        }

        /// <summary>
        /// Stores the option by the first checked item's Index, which is the option's own index,
        /// not its list position. An empty selection returns without notifying.
        /// </summary>
        private void OnOptionSelected(IList<ICheckListItem> selectedOptions)
        {
            if (selectedOptions.Count == 0)
            {
                return;
            }

            bool valueChanged = _CardItem.SetOptionIndex((selectedOptions[0].Index));

            if (!valueChanged && !_CardItem.IsModified)
            {
                _EditedListener.OnCardItemEdited(_CardItem, false, null);
            }
            else
            {
                _EditedListener.OnCardItemEdited(_CardItem, true, null);
            }
        }
        /// <summary>
        /// Single-field filter editor. It works on a clone of the modified value, so the item
        /// changes only when OK is applied.
        /// </summary>
        private void ModifyFilter(Card card, string caption)
        {
            var vm = MNPlatform.Inst.ViewFactory.CreateFilterView();
            var barcodeable = BarcodeManager.IsInitialized && BarcodeManager.IsEnabled;

            var barcodeFieldInfos = RelatedBarcodeHelper.GetBarcodeFieldsForField(_CardItem.Field);
            var controller =
                new FilterController(vm,
                                     new List<FilterItem>
                                         {
                                             new FilterItem(card.Page, _CardItem.Field, new AldeLin.Model.FilterCriteria(_CardItem.Field, _CardItem.ValueModified.Clone(), _CardItem.SearchType), barcodeable, barcodeFieldInfos, FilterHelper.GetCardPredefinedFilters(card, _CardItem.Relation))
                                         }, new List<string> { _CardItem.Field.Name }, true, card.Page);


            // Validation for the OK button that parses the first criteria text for the field and
            // keeps the dialog open with an error on a FormatException.
            Func<MNRect, bool> okAction = rect =>
                                              {
                                                  try
                                                  {
                                                      FieldValueFactory.CreateWithEditableValue(_CardItem.Field, vm.GetFirstCriteria(), true);
                                                      return true;
                                                  }
                                                  catch (FormatException)
                                                  {
                                                      MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.FORMAT_ERROR, null, controller);
                                                      return false;
                                                  }
                                              };

            // Applies the search type and criteria text. Original and modified values are
            // snapshotted first, so any exception restores both values; the search type stays as
            // set, and the error is logged and shown.
            Action<MNRect> okDismissAction = rect =>
            {
                var valueOriginal = _CardItem.ValueOriginal.Clone();
                var valueModified = _CardItem.ValueModified.Clone();

                try
                {
                    _CardItem.SearchType = vm.GetFirstSearchType();
                    if (!_CardItem.SetTextEdit(vm.GetFirstCriteria(), true, card.Page.IsOffline) && !_CardItem.IsModified)
                    {
                        _EditedListener.OnCardItemEdited(_CardItem, false, null);
                    }
                    else
                    {
                        _EditedListener.OnCardItemEdited(_CardItem, true, null);
                    }
                }
                catch (Exception ex)
                {
                    Trace.LogError(ex);
                    _CardItem.SetRestoredValues(valueOriginal, valueModified);
                    ErrorHelper.ShowError(ex);
                }
                return;
            };

            // Shown directly rather than through ShowModal, and without _Owner. It has no Reset
            // button and sends no canceled notification, and closing destroys the controller.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(Strings.LIST_TOOLBAR_TITLE_FILTER, controller, ModalDialogButtonListHelper.GetOKCancelButtons(okDismissAction, okAction), ModalDialogSize.FullHeight,
                                                              ModalDialogStyle.AldeLinBlue, byButton => controller.Destroy(), false);
		}
		
		/// <summary>
		/// Overload with no validation or close action, not read-only, which discards the returned
		/// dialog.
		/// </summary>
		private void ShowModal(string title, Action okAction, Action resetAction, ControllerBase controller, ModalDialogSize modalDialogSize)
		{
			ShowModal(title, okAction, null, resetAction, controller, modalDialogSize, null, false);
		}
		
		/// <summary>
		/// Overload without an OK validation function.
		/// </summary>
		private ICloseableDialog ShowModal(string title, Action okAction, Action resetAction, ControllerBase controller, ModalDialogSize modalDialogSize, Action<bool> closeAction, bool isReadOnly)
		{
			return ShowModal(title, okAction, null, resetAction, controller, modalDialogSize, closeAction, isReadOnly);
		}

        /// <summary>
        /// Builds the buttons and shows the dialog. The touch handlers only set flags, and the real
        /// OK or Reset action runs from the close callback after closeAction. Any noCloseAction is
        /// attached to the OK button.
        /// </summary>
        private ICloseableDialog ShowModal(string title, Action okAction, Func<MNRect, bool> noCloseAction, Action resetAction, ControllerBase controller, ModalDialogSize modalDialogSize, Action<bool> closeAction, bool isReadOnly)
        {
            List<ModalDialogButton> buttons = new List<ModalDialogButton>();
			{
                bool isOkPressed = false;
                bool isResetPressed = false;
				Action<MNRect> okTouchAction = rect => {isOkPressed = true; };
				Action<MNRect> resetTouchAction = rect => {isResetPressed = true; };
            
                if (isReadOnly)
                {
                    // Read-only dialogs get only Close, which still sets the OK flag, so okAction
                    // runs on close.
                    buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Close, okTouchAction));
                }
                else
                {
                    buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.OK, okTouchAction, noCloseAction));
                    if (resetAction != null)
                    {
                        buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Reset, resetTouchAction));
                    }
                    // Cancel reports a canceled edit only when no closeAction is given, since
                    // callers that supply one handle closing themselves.
                    buttons.Add(new ModalDialogButtonText(ModalDialogButtonType.Cancel, rect =>
					{	if (closeAction == null) _EditedListener.OnCardItemEditingCanceled(_CardItem); }));
					
                }
				return MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(_Owner, title, controller, buttons, modalDialogSize, ModalDialogStyle.AldeLinBlue,               
				byButton => {
					// closeAction runs first, then OK takes precedence over Reset; a plain Cancel
					// runs neither.
					if (closeAction != null) closeAction(byButton);
					if (isOkPressed) {
						okAction();
					}
					else if (isResetPressed) {
						resetAction();
					}
				}, false);
            }
        }
	} // CardItemModifyHelper
} // namespace AldeLin.Card
