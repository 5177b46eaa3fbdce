using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.Resources.Strings;
using AldeLin.State;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;

namespace AldeLin.List.Filter
{
    /// <summary>
    /// The filter editor behind IFilterView: one row per filterable field, each with a value, a
    /// search type and an on/off switch. Used for the filter of a list (applied, cleared or saved
    /// by name), for the flow filters of a page and for one filter field of a report card.
    /// </summary>
    public class FilterController : ControllerBase
    {
        private IFilterView _View;
        private List<FilterItem> _Items;
        private List<string> _SelectedFieldNames;
        private bool _IsReportFilter;
        private Action<bool> _AppliedAction;
        private Page _Page;
        private List<ListFilterCriteria> _ConfiguredFilters;
        private ChangeLogHierarchyItem _HierarchyItem;
        private bool _OnRelatedPage;
        private string _FavoriteName;
        private string _SavedFilterName;
        private bool _IsDefault;
        private bool _IsSavedFilterEdit;
        private List<FilterCriteria> _ListPredefinedFilters;
        private bool _IsMapMode;
        private bool _IsUnreadFilterOn;

        /// <summary>
        /// One filter field of a report card; the caller reads the view and gives the buttons.
        /// </summary>
        public FilterController(IFilterView view, List<FilterItem> items, List<string> selectedFieldNames, bool isReportFilter,
            Page page, bool onRelatedPage)
            : this(view, items, selectedFieldNames, isReportFilter, null, null, page, null, null, onRelatedPage, null, null,
                  false, false, null, false, false)
        {
        }

        /// <summary>
        /// The filter of a list.
        /// </summary>
        public FilterController(IFilterView view, List<FilterItem> items, List<string> selectedFieldNames, bool isReportFilter,
            Action<bool> appliedAction, Action<bool> closeAction, Page page, List<ListFilterCriteria> configuredFilters,
            ChangeLogHierarchyItem hierarchyItem, bool onRelatedPage, string favoriteName, List<FilterCriteria> listPredefinedFilters,
            bool isMapMode, bool isUnreadFilterOn)
            : this(view, items, selectedFieldNames, isReportFilter, appliedAction, closeAction, page, configuredFilters,
                  hierarchyItem, onRelatedPage, favoriteName, null, false, false, listPredefinedFilters, isMapMode, isUnreadFilterOn)
        {
        }

        /// <summary>
        /// A saved filter (savedFilterName) or the flow filters of a page.
        /// </summary>
        public FilterController(IFilterView view, List<FilterItem> items, List<string> selectedFieldNames, bool isReportFilter,
            Action<bool> appliedAction, Action<bool> closeAction, Page page, List<ListFilterCriteria> configuredFilters,
            ChangeLogHierarchyItem hierarchyItem, bool onRelatedPage, string favoriteName, string savedFilterName, bool isDefault,
            bool isSavedFilterEdit, List<FilterCriteria> listPredefinedFilters, bool isMapMode, bool isUnreadFilterOn)
            : base(view)
        {
            _View = view;
            _Items = items;
            _SelectedFieldNames = selectedFieldNames ?? new List<string>();
            _IsReportFilter = isReportFilter;
            _AppliedAction = appliedAction;
            _Page = page;
            _ConfiguredFilters = configuredFilters;
            _HierarchyItem = hierarchyItem;
            _OnRelatedPage = onRelatedPage;
            _FavoriteName = favoriteName;
            _SavedFilterName = savedFilterName;
            _IsDefault = isDefault;
            _IsSavedFilterEdit = isSavedFilterEdit;
            _ListPredefinedFilters = listPredefinedFilters;
            _IsMapMode = isMapMode;
            _IsUnreadFilterOn = isUnreadFilterOn;

            FilterItem focused = _Items.FirstOrDefault(i => _SelectedFieldNames.Contains(i.Field.Name)) ?? _Items.FirstOrDefault();
            _View.Init(_Items, _SelectedFieldNames, _IsReportFilter, _OnRelatedPage, OnPopUpClicked, OnBarcodeClicked,
                OnFilterTypeClicked, OnTextFieldClicked, OnFilterSelected, focused == null ? null : focused.Field,
                IconFactory.Instance.GetAppImagePath(AppImageType.pop_up, IconViewType.PageContent),
                IconFactory.Instance.GetAppImagePath(AppImageType.barcode, IconViewType.PageContent),
                OnValidateFilter, OnLoaded);
        }

        #region Result

        /// <summary>
        /// The switched-on rows with a value, as configured filters of the list.
        /// </summary>
        public List<ListFilterCriteria> GetResult()
        {
            bool isListRefreshNeeded;
            return GetResult(out isListRefreshNeeded);
        }

        public List<ListFilterCriteria> GetResult(out bool isListRefreshNeeded)
        {
            return _View.GetResult(out isListRefreshNeeded)
                .Where(r => r.Enabled && !string.IsNullOrEmpty(r.Value))
                .Select(CreateCriteria).ToList();
        }

        /// <summary>
        /// Every row; a row switched off or left empty has an empty value (for flow filters, that
        /// clears the stored one).
        /// </summary>
        public List<ListFilterCriteria> GetResultAll()
        {
            return _View.GetResult()
                .Select(r => r.Enabled ? r : new FilterResultItem(r.Field, string.Empty, r.SearchType, false, r.IsError))
                .Select(CreateCriteria).ToList();
        }

        /// <summary>
        /// The dialog's rows are the list's grouped filter (as a saved filter's are): the list keeps
        /// its single ones (own, barcode, hidden fields) beside them, and a row switched off drops.
        /// </summary>
        private ListFilterCriteria CreateCriteria(FilterResultItem result)
        {
            IFieldValue value = FieldValueFactory.CreateWithEditableValue(result.Field, result.Value, true);
            bool isOwn = _ConfiguredFilters != null &&
                _ConfiguredFilters.Any(c => c.IsOwn && c.Field.Name == result.Field.Name && c.FieldValue.GetEditable() == result.Value);
            return new ListFilterCriteria(result.Field, value, result.SearchType, ListFilterType.ConfiguredGrouped, isOwn);
        }

        public ModalDialogState GetState()
        {
            return new FilterDialogState
            {
                FilterItems = _Items.Select(i => new FilterItemState
                {
                    FieldName = i.Field.Name,
                    Value = _View.GetCriteria(i.Field),
                    SearchType = i.Filter == null ? null : i.Filter.SearchType.ToString()
                }).ToList()
            };
        }

        #endregion

        #region Buttons

        /// <summary>
        /// Apply (refused while a row is in error), Save by name (list filters) or else Clear, and
        /// Cancel: a dialog's button bar holds three.
        /// </summary>
        public List<ModalDialogButton> GetButtons()
        {
            var buttons = new List<ModalDialogButton>
            {
                new ModalDialogButtonRound(ModalDialogButtonType.Apply, rect => Apply(), rect => CheckBeforeApply())
            };
            if (_Page != null && _AppliedAction != null && _ConfiguredFilters != null)
                buttons.Add(new ModalDialogButtonText(Strings.MENU_SAVE, null, rect => { Save(); return false; }));
            else
                buttons.Add(new ModalDialogButtonText(Strings.MENU_CLEAR, null, rect => { Clear(); return false; }));
            buttons.Add(new ModalDialogButtonRound(ModalDialogButtonType.Cancel));
            return buttons;
        }

        private bool CheckBeforeApply()
        {
            if (_View.IsAnyFilterInErrorState)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowWarning(Strings.FORMAT_ERROR, null, this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// The Apply button closes its dialog as every dialog button does (closing it again here
        /// removed the Android popup twice).
        /// </summary>
        private void Apply()
        {
            ActionHelper.Call(_AppliedAction, true);
        }

        private void Clear()
        {
            foreach (FilterItem item in _Items)
                _View.DisableAndReset(item.Field);
        }

        /// <summary>
        /// Stores the current rows as a saved filter of the list under the name the user gives.
        /// </summary>
        private void Save()
        {
            if (!CheckBeforeApply())
                return;

            IFilterSaveView saveView = MNPlatform.Inst.ViewFactory.CreateFilterSaveView();
            var saveController = new FilterSaveController(saveView, _SavedFilterName, _IsDefault);
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, Strings.MENU_SAVE, saveController,
                ModalDialogButtonListHelper.GetOKCancelButtons(rect => SaveAs(saveView.Name, saveView.IsDefault)),
                ModalDialogSize.Normal);
        }

        private void SaveAs(string name, bool isDefault)
        {
            var filters = GetResult();
            var manager = SessionManager.Instance.SavedFiltersManager;
            var viewType = _IsMapMode ? ListViewType.Map : ListViewType.List;
            if (manager.Get(name, _Page.Name, _HierarchyItem, _OnRelatedPage, _FavoriteName) == null)
                manager.Add(name, isDefault, _Page.Name, _HierarchyItem, filters, _OnRelatedPage, _FavoriteName, viewType, _IsUnreadFilterOn);
            else
                manager.Update(name, isDefault, _Page.Name, _HierarchyItem, filters, _OnRelatedPage, _FavoriteName, viewType, _IsUnreadFilterOn);
            _SavedFilterName = name;
            _IsDefault = isDefault;
        }

        #endregion

        #region View events

        private void OnLoaded()
        {
            _View.LoadDelayedFields();
        }

        private void OnFilterSelected(FilterItem item, bool selected)
        {
            _SelectedFieldNames.Remove(item.Field.Name);
            if (selected)
                _SelectedFieldNames.Add(item.Field.Name);
        }

        private void OnValidateFilter(FilterItem item, string value, bool enabled)
        {
            if (enabled)
                item.Validate(value);
            else
                item.IsError = false;
        }

        private void OnTextFieldClicked(FilterItem item)
        {
            if (item.HasEditor && !item.Field.HasSearchType)
                OnPopUpClicked(item.Field, null, null, null);
        }

        /// <summary>
        /// Barcodes reach a filter through the page's own barcode handling, not through the editor.
        /// </summary>
        private bool OnBarcodeClicked(FilterItem item, MNRect rect)
        {
            return false;
        }

        private void OnFilterTypeClicked(Field field, MNRect rect)
        {
            var types = new[] { FilterSearchType.BeginMatch, FilterSearchType.AnyMatch, FilterSearchType.Equal };
            var menu = types.Select(t => new MNMenuItem(t.ToString(), FilterHelper.GetFilterTypeString(t))).ToList();
            MNPlatform.Inst.ModalMenuHandler.Show(menu, id =>
            {
                FilterSearchType type = (FilterSearchType)Enum.Parse(typeof(FilterSearchType), id);
                FilterItem item = _Items.FirstOrDefault(i => i.Field.Name == field.Name);
                if (item != null && item.Filter != null)
                    item.Filter.SearchType = type;
                _View.SetSearchType(field, type);
            }, this, rect);
        }

        /// <summary>
        /// The value editor of a row: the options of an option field, yes/no of a boolean and the
        /// records of the related page of a field with a relation.
        /// </summary>
        private void OnPopUpClicked(Field field, int? relationNo, MNRect rect, ModalDialogState state)
        {
            if (field.IsOption)
            {
                var menu = field.Options.Select(o => new MNMenuItem(o.Index.ToString(), o.Caption)).ToList();
                MNPlatform.Inst.ModalMenuHandler.Show(menu, id =>
                    _View.SetRelatedValue(field, field.Options.First(o => o.Index.ToString() == id).Caption), this, rect);
                return;
            }

            if (field.IsBoolean)
            {
                string yes = new BooleanFieldValue(true).GetEditable();
                string no = new BooleanFieldValue(false).GetEditable();
                var menu = new List<MNMenuItem> { new MNMenuItem(yes, yes), new MNMenuItem(no, no) };
                MNPlatform.Inst.ModalMenuHandler.Show(menu, id => _View.SetRelatedValue(field, id), this, rect);
                return;
            }

            Relation relation = field.GetValidRelations().FirstOrDefault(r => !relationNo.HasValue || r.No == relationNo.Value);
            if (relation != null)
                ShowLookup(field, relation);
        }

        /// <summary>
        /// Lists the records of the related page (with the row's related-page filters) and puts
        /// the code of the chosen one into the row.
        /// </summary>
        private void ShowLookup(Field field, Relation relation)
        {
            FilterItem filterItem = _Items.First(i => i.Field.Name == field.Name);
            BackgroundWorkHelper.BackgroundWorkStarter.StartWithRet<IList<ListItem>>(_View, p =>
            {
                p.ProgressMessage = Strings.PLEASE_WAIT;
                return new ListDownloader().LoadOrDownload(new ListDownloadParam(relation.RelatedPage)
                {
                    ProgressView = p,
                    PredefinedFilters = filterItem.RelPagePredefinedFilters
                });
            }, (ex, listItems) =>
            {
                if (ex != null)
                {
                    ErrorHelper.ShowError(ex, null, this);
                    return;
                }

                var listPageInfo = new ListPageInfo(new ListPageInfoConstructorParam(0, relation.RelatedPage, string.Empty,
                    listItems, null, null, null, ListController.CreateDefaultQuickFilterSettings(relation.RelatedPage)));
                var selectionInfo = new LookupSelectionInfo { Relation = relation };
                IListView listView = MNPlatform.Inst.ViewFactory.CreateLookupListView();
                listView.Init(new MNThickness(1, 0, 1, 1), 450);

                ListController listController = null;
                ICloseableDialog dialog = null;
                Action choose = () =>
                {
                    ListController.SelectedItem selected = listController.GetSelectedItem(field);
                    if (selected != null && selected.Values.Count > 0)
                        _View.SetRelatedValue(field, selected.Values[0].Value);
                };
                var focusManager = new FocusManager(() => new PageInfo[] { listPageInfo }, infos => { }, true);
                focusManager.HandleListLookupOpen(listPageInfo, selectionInfo);
                listController = new ListController(listView, listPageInfo, relation.RelatedPage, listItems,
                    focusManager.GetListFocusInfoA(0), focusManager, selectionInfo, () =>
                    {
                        choose();
                        dialog.CloseDialog();
                    });
                dialog = MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, filterItem.Caption, listController,
                    ModalDialogButtonListHelper.GetOKCancelButtons(r => choose()), ModalDialogSize.FullHeight,
                    ModalDialogStyle.AldeLinBlue, byButton => listController.Destroy());
            });
        }

        #endregion

        public override void Destroy()
        {
            base.Destroy();
            _AppliedAction = null;
        }
    }
}
