using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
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
    }
}
