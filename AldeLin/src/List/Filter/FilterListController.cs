/*
 * Lists the saved filters for one page and context, and acts on the user's choice to apply, edit,
 * delete or mark one as default. The constructor wires the view callbacks and loads filters from
 * the session's saved-filter store into _Filters and into a parallel _FilterListItems list that
 * the view renders. Every handler looks filters up by name in _Filters and pushes _FilterListItems
 * back to the view after changing it. Server filters are applied directly through the apply
 * action. Local ones open a FilterController in a modal dialog whose callbacks apply the result,
 * reload the list or close this list.
 */
using System.Linq;
using System.Collections.Generic;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;
using AldeLin.Card;

namespace AldeLin.List.Filter
{
    public class FilterListController : ControllerBase
    {
        private readonly IFilterListView _View;

        private List<SavedFilter> _Filters;
        private Page _Page;
        private ChangeLogHierarchyItem _FilterHierarchyItem;
        private bool _OnRelatedPage;
        private string _FavoriteName;
        /// <summary>
        /// Receives the criteria to apply to the list; it is called for server filters and for
        /// filters applied from the edit dialog.
        /// </summary>
        private readonly System.Action<IList<ListFilterCriteria>> _ApplyAction;
        /// <summary>
        /// Asks the owner to close this filter list; Destroy sets it to null.
        /// </summary>
        private System.Action _CloseNeededAction;
        private SavedFilter _SavedFilter;
        private List<FilterCriteria> _ListPredefinedFilters;
        private List<FilterListItem> _FilterListItems;

        public FilterListController(IFilterListView view, Page page, ChangeLogHierarchyItem filterHierarchyItem, bool onRelatedPage, string favoriteName,
            System.Action<IList<ListFilterCriteria>> applyAction,
            System.Action closeNeededAction,
            SavedFilter savedFilter,
            List<FilterCriteria> listPredefinedFilters) : base(view)
        {
            _View = view;
            
            _Page = page;
            _FilterHierarchyItem = filterHierarchyItem;
            _OnRelatedPage = onRelatedPage;
            _FavoriteName = favoriteName;
            _ApplyAction = applyAction;
            _CloseNeededAction = closeNeededAction;
            _SavedFilter = savedFilter;
            _ListPredefinedFilters = listPredefinedFilters;
            
            view.Init(OnFilterSelected, OnFilterDeleted, OnDefaultFilterSelected,
                IconFactory.Instance.GetAppImagePath(AppImageType.selected, IconViewType.DialogContent),
                IconFactory.Instance.GetAppImagePath(AppImageType.delete, IconViewType.DialogContent),
                ThemeManager.Instance.GetExtraActionColor());

            LoadFilters();
        }

        /// <summary>
        /// Toggles the default flag of the chosen saved filter and persists it. Marking one as
        /// default clears the flag on every other list item, and unmarking leaves all items
        /// non-default.
        /// </summary>
        private void OnDefaultFilterSelected(FilterListItem filterListItem)
        {
            var filter = _Filters.First(f => f.Name == filterListItem.Name);
            var save = false;
            if (!filter.IsDefault)
            {
                save = true;
                filter.IsDefault = true;
            }
            else
            {
                filter.IsDefault = false;
            }

            // The store receives the filter's full saved settings with the new flag, together with
            // this controller's hierarchy item, related-page flag and favorite name.
            SessionManager.Instance.SavedFiltersManager.Update(filter.Name, filter.IsDefault, filter.PageName, _FilterHierarchyItem,
                                              filter.ConfiguredFilters, _OnRelatedPage, _FavoriteName, filter.ViewType, filter.IsUnreadFilterOn);

            foreach (var listItem in _FilterListItems)
            {
                if (listItem == filterListItem && save)
                {
                    listItem.IsDefault = true;
                    continue;
                }
                listItem.IsDefault = false;
            }

            _View.SetFilters(_FilterListItems);
        }

        private void OnFilterSelected(string name)
        {
            var selected = _Filters.First(f => f.Name == name);
            // Server filters bypass the editor: their criteria are applied at once and the list is
            // closed.
            if (selected.IsServerFilter)
            {
                _ApplyAction.Invoke(selected.ConfiguredFilters);
                _CloseNeededAction.Invoke();
                return;
            }
            var page = SessionManager.Instance.Configuration.GetPageByName(selected.PageName);
            var filterView = MNPlatform.Inst.ViewFactory.CreateFilterView();
            FilterController filterController = null;
            ICloseableDialog filterDialog = null;
            // Only single configured criteria are passed to the editor as its configured set. When
            // the saved filter requires an own filter and none is present, an own criterion is
            // added to that list.
            var configured = selected.ConfiguredFilters.Where(f=>f.Type == ListFilterType.ConfiguredSingle).ToList();
            if (selected.OwnFilterSet.HasValue)
            {
                if (selected.OwnFilterSet.Value)
                {
                    var ownValue = configured.Any(f => f.IsOwn);
                    if (!ownValue)
                        OwnFilterHelper.AddOwnCriteria(configured, page, true, ListFilterType.ConfiguredSingle);
                }
            }
            
            var items = FilterHelper.GetFilterItems(page, selected.PredefinedFilters, selected.ConfiguredFilters, true);
            
            // Field names of all saved configured criteria; they are used to restore last-used
            // search types and are passed to the editor.
            var lastSelectedFilter = selected.ConfiguredFilters.Select(c => c.Field.Name).ToList();

            FilterHelper.ApplyLastUsedSearchType(_SavedFilter, items, lastSelectedFilter);
            var callCloseNeededAction = false;
            
            filterController = new FilterController(filterView,
                items,
                lastSelectedFilter,
                false,
                applied =>
                {
                    // On apply, the editor's result goes to the owner; otherwise the saved filters
                    // are reloaded from the store so that this list matches it.
                    if (applied)
                    {
                        _ApplyAction.Invoke(filterController.GetResult());
                        return;
                    }
                    LoadFilters();
                },
                closeList =>
                {
                    // filterDialog is read when this callback runs, after ShowModalDialog has
                    // assigned it; closeList is stored for the dialog-closed handler below.
                    filterDialog.CloseDialog();
                    callCloseNeededAction = closeList;
                    filterController.Destroy();
                },
                page,
                configured,
                selected.ParentPageName == null ? null : new ChangeLogHierarchyItem() { PageName = selected.ParentPageName, FieldName = selected.ParentFieldName },
                selected.OnRelatedPage,
                selected.FavoriteName,
                selected.Name,
                selected.IsDefault,
                true,
                _ListPredefinedFilters,
                selected.ViewType == ListViewType.Map,
                selected.IsUnreadFilterOn);

            filterDialog = MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this,
                $"{Strings.TITLE_FILTERING}: {selected.Name}",
                filterController,
                filterController.GetButtons(),
                ModalDialogSize.FullHeight,
                ModalDialogStyle.AldeLinBlue,
                (byButton) =>
                {
                    // Closes this list if the editor asked for it, and destroys the editor when
                    // the dialog was dismissed other than by a button.
                    if (callCloseNeededAction)
                    {
                        _CloseNeededAction.Invoke();
                    }
                    if (!byButton)
                    {
                        filterController.Destroy();
                    }
                },
                false);
        }


        /// <summary>
        /// Deletes only after a yes answer. The lookup skips server filters, so a server filter
        /// with the same name stays in both lists, and First throws if no local filter has that
        /// name.
        /// </summary>
        private void OnFilterDeleted(string name, object owner)
        {
            MNPlatform.Inst.MessageBoxHelper.ShowYesNoQuestion(Strings.WARNING_TITLE, Strings.DELETE_QUESTION, yes =>
            {
                if (yes)
                {
                    var filter = _Filters.First(f => f.Name == name && f.IsServerFilter == false);
                    SessionManager.Instance.SavedFiltersManager.Remove(name, filter.PageName, filter.ParentPageName,
                                                                                       filter.ParentFieldName, filter.OnRelatedPage, filter.FavoriteName);
                    _Filters.Remove(filter);
                    _FilterListItems.RemoveAll(x => x.Name == filter.Name && x.IsServerFilter == false);
                    _View.SetFilters(_FilterListItems);
                }
            }, owner);
        }

        /// <summary>
        /// Replaces both _Filters and _FilterListItems with fresh data from the store and hands the
        /// new items to the view.
        /// </summary>
        private void LoadFilters()
        {
            _Filters = SessionManager.Instance.SavedFiltersManager.Get(_Page.Name, _FilterHierarchyItem, _OnRelatedPage, _FavoriteName);
            var items = new List<FilterListItem>();
            foreach (var filter in _Filters)
            {
                items.Add(new FilterListItem()
                {
                    Name = filter.Name,
                    IsDefault = filter.IsDefault,
                    IsServerFilter = filter.IsServerFilter
                });
            }

            _FilterListItems = items;

            _View.SetFilters(_FilterListItems);
        }

        public override void Destroy()
        {
            base.Destroy();
            _CloseNeededAction = null;
        }
    }

    /// <summary>
    /// One row of the saved-filter list; NameColor is the page foreground color for every item.
    /// </summary>
    public class FilterListItem
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public bool IsServerFilter { get; set; }

        public MNColor NameColor
        {
            get
            {
                return new MNColor(MNColorType.PageForeground);
            }
        }
    }
}
