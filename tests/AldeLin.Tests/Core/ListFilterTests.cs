using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.List;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Pages;
using AldeLin.State;
using AldeLin.WebService.Caller;
using Xunit;

namespace AldeLin.Tests.Core
{
    /// <summary>
    /// The ReadMultiple filter a list's filter dialog row becomes: the search type's wildcards, '@' for a
    /// case-insensitive text search, and a value the user quoted or typed with operators kept as typed.
    /// </summary>
    public class ListFilterTests
    {
        public ListFilterTests() { TestPlatform.Create(); }

        static string ServerFilter(FieldType type, string value, FilterSearchType searchType)
        {
            var field = new Field { Name = "City", Type = type, DataLength = 30 };
            // a list page's configured filter on a field that is no own-filter field
            return SOAPCaller.GetServerFilter(false, false, false, type, FieldValueFactory.CreateWithEditableValue(field, value, true),
                searchType, false, false, false);
        }

        [Theory]
        [InlineData(FieldType.Text, "chi", FilterSearchType.BeginMatch, "@chi*")]
        [InlineData(FieldType.Text, "chi", FilterSearchType.AnyMatch, "@*chi*")]
        [InlineData(FieldType.Text, "Chicago", FilterSearchType.NotEqual, "<>@Chicago")]
        [InlineData(FieldType.Text, "'Chicago'", FilterSearchType.BeginMatch, "'Chicago'*")]
        [InlineData(FieldType.Text, "Chicago|Miami", FilterSearchType.BeginMatch, "@Chicago*|@Miami*")]
        [InlineData(FieldType.Code, "C00020", FilterSearchType.Equal, "C00020")]
        [InlineData(FieldType.Code, "C00010..C00030", FilterSearchType.Equal, "C00010..C00030")]
        public void ADialogRowBecomesTheFilterTheServerApplies(FieldType type, string value, FilterSearchType searchType, string expected)
        {
            Assert.Equal(expected, ServerFilter(type, value, searchType));
        }

        class Session : SessionManager
        {
            public Session() { typeof(SessionManager).GetProperty("ShortcutSettingsManager").SetValue(this, new Shortcut.ShortcutSettingsManager()); }
        }

        [Fact]
        public void TheOpenRowAFilterHidesLosesItsOpenMark()
        {
            var sessions = (Utils.ISingletonInstance<SessionManager>)typeof(SessionManager).GetField("_InstanceHandler", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            sessions.Instance = new Session();
            // the list at page 0 has customer card 7 open; a filter change leaves that row in the list, hidden
            var row = new ListItem(0, "C00020", new List<ListItemField>(), null, null, new OfflineCardId(7), null, false);
            var list = new ListPageInfo(new ListPageInfoConstructorParam(0, new Page("Customers"), "Customers",
                new List<ListItem> { row }, null, null, null, null) { IsExisting = true });
            var changes = new List<OpenedListItemChangeInfo>();
            var focus = new FocusManager(() => new List<PageInfo> { list }, c => changes.AddRange(c.Values.SelectMany(i => i.OpenedListItemChangeInfos)));
            FocusState state = focus.GetState();
            state.ListItemOpenFocusState.ListPageIndices.Add(0);
            state.ListItemOpenFocusState.Focuses.Add(new OpenedListItemFocusState(row.Identifier.Clone(), true));
            focus.SetState(state);
            row.Identifier.VisibleIndex = null;

            focus.HandleListRowFilterChange(0);

            // the row's open mark is taken off, and none is set while it is hidden
            var removed = Assert.Single(changes);
            Assert.False(removed.Set);
            Assert.Equal(7, removed.ListItemId.OfflineCardId.Value);
        }
    }
}
