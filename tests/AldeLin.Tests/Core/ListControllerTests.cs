/*
 * Checks list logic without a UI: the unread quick filter of a list page, the round trip of a
 * quick-action menu id, and the filter controller's result. The filter view is a NullView whose
 * GetResult answer supplies the rows, so the controller works on fixed input.
 */
using System.Collections.Generic; using System.Linq; using AldeLin.List; using AldeLin.List.Filter;
using AldeLin.ListAndCard.ActionProcessing; using AldeLin.Model; using AldeLin.Model.Configuration; using Xunit;
namespace AldeLin.Tests.Core
{
    public class ListControllerTests
    {
        public ListControllerTests() { TestPlatform.Create(); }
        /// <summary>
        /// Item makes a row with no fields, keyed K plus its index. isRead may be true, false or
        /// null.
        /// </summary>
        static ListItem Item(Page page, int index, bool? isRead)
        { return new ListItem(index, "K" + index, new List<ListItemField>(), page.TextFormats, new List<ListItemFieldVisibility>(), null) { IsRead = isRead }; }
        [Fact]
        public void UnreadQuickFilter_ShowsOnlyTheUnreadRows()
        {
            var page = new Page("Customers") { RelatedPage = new Page("Customer") };
            // The page's default quick-filter settings, with the unread filter switched on.
            var settings = ListController.CreateDefaultQuickFilterSettings(page); settings.IsUnreadFilterOn = true;
            var info = new ListPageInfo(new ListPageInfoConstructorParam(1, page, "LIST",
                new List<ListItem> { Item(page, 0, true), Item(page, 1, false), Item(page, 2, null), Item(page, 3, false) }, new ListFilter(), null, null, settings));
            // Rows 1 and 3, with IsRead false, are shown, and rows with true or null are not.
            Assert.Equal(new[] { "K1", "K3" }, info.VisibleListItems.Select(li => li.Key).ToArray());
            // Shown rows get VisibleIndex 0 and 1 in list order, and hidden rows keep null.
            Assert.Equal(new int?[] { null, 0, null, 1 }, info.ListItems.Select(li => li.Identifier.VisibleIndex).ToArray());
        }
        [Fact]
        public void QuickActionMenuId_GivesBackItsFieldAndKind()
        {
            QuickActionType type;
            // CreateQuickActionId packs the field name and action kind into one id, and
            // ParseQuickActionId gives both back.
            string name = ListToolbarItemCollector.ParseQuickActionId(ListToolbarItemCollector.CreateQuickActionId(new Field { Name = "Ship_to_Code" }, QuickActionType.FlowFieldList), out type);
            Assert.Equal("Ship_to_Code", name); Assert.Equal(QuickActionType.FlowFieldList, type);
            // An id not made by CreateQuickActionId, such as FILTER, parses to null.
            Assert.Null(ListToolbarItemCollector.ParseQuickActionId("FILTER", out type));
        }
        [Fact]
        public void FilterResult_KeepsOnlySwitchedOnRowsWithAValue()
        {
            var page = new Page("Customers");
            var no = new Field { Name = "No", LocalizedName = "No.", Type = FieldType.Code };
            var name = new Field { Name = "Name", LocalizedName = "Name", Type = FieldType.Text };
            var city = new Field { Name = "City", LocalizedName = "City", Type = FieldType.Text };
            // No is switched on with C1*, Name is switched off with Smith, and City is switched on
            // but empty.
            var rows = new List<FilterResultItem> { new FilterResultItem(no, "C1*", FilterSearchType.BeginMatch, true, false),
                new FilterResultItem(name, "Smith", FilterSearchType.AnyMatch, false, false), new FilterResultItem(city, "", FilterSearchType.Equal, true, false) };
            // The proxy answers only GetResult. For a one-argument call it writes true into that
            // out argument, which becomes refreshNeeded, and returns the rows. Every other call
            // gets defaults.
            var view = NullView.Create<IFilterView>(out _, (m, args) => { if (m.Name != "GetResult") return null; if (args.Length == 1) args[0] = true; return rows; });
            var items = new[] { no, name, city }.Select(f => new FilterItem(page, f, new FilterCriteria(f, null), false, new List<AldeLin.Barcode.BarcodeFieldInfo>())).ToList();
            var controller = new FilterController(view, items, new List<string>(), false, null, null, page, new List<ListFilterCriteria>(), null, false, null, null, false, false);
            // GetResult keeps the switched-on rows that have a value, and GetResultAll returns
            // every row.
            bool refreshNeeded; var result = controller.GetResult(out refreshNeeded); var all = controller.GetResultAll();
            Assert.True(refreshNeeded);
            var only = Assert.Single(result);
            // Only No is left, as a ConfiguredGrouped criterion with its BeginMatch search.
            Assert.Equal("No", only.Field.Name); Assert.Equal(FilterSearchType.BeginMatch, only.SearchType); Assert.Equal(ListFilterType.ConfiguredGrouped, only.Type);
            // All three fields come back in order. Name is switched off, so its value is empty
            // even though its row held Smith.
            Assert.Equal(new[] { "No", "Name", "City" }, all.Select(c => c.Field.Name).ToArray()); Assert.Equal("", all[1].FieldValue.GetEditable());
        }
    }
}
