/*
 * Feeds three script change-log entries into ChangeLogItems and checks the flat list
 * GetJSChangeLogItems returns. The entries are a creation of card 7 with two values, a deletion of
 * card 3, and a creation with no card id and no values.
 */
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Offline;
using Xunit;

namespace AldeLin.Tests.Core
{
    /// <summary>
    /// The order in which offline change-log entries are handed to the offline script (and back):
    /// a creation's field values come before its insert, so that reading the script's items back
    /// folds them into the creation again.
    /// </summary>
    public class ChangeLogRuleTests
    {
        [Fact]
        public void ACreationIsHandedOnAsItsFieldUpdatesThenItsInsert_InTheLogsOrder()
        {
            var items = new ChangeLogItems();
            items.Add(new[]
            {
                new ChangeLogItemScript
                {
                    Type = CLType.Creation, PageName = "ItemList", CardId = new OfflineCardId(7),
                    ModifiedValues = new List<ChangeLogModifiedValueScript>
                    {
                        new ChangeLogModifiedValueScript { FieldName = "No", NewValue = "1910-S" },
                        new ChangeLogModifiedValueScript { FieldName = "Description", NewValue = "Rome Side Table" }
                    }
                },
                new ChangeLogItemScript
                {
                    Type = CLType.Deletion, PageName = "ItemList", CardId = new OfflineCardId(3),
                    ModifiedValues = new List<ChangeLogModifiedValueScript>()
                },
                new ChangeLogItemScript
                {
                    Type = CLType.Creation, PageName = "ItemList", CardId = null,
                    ModifiedValues = new List<ChangeLogModifiedValueScript>()
                }
            });

            var handedOn = items.GetJSChangeLogItems();

            // The creation of card 7 becomes one Update per modified value, then an Insert. The
            // deletion becomes one Delete, and the empty creation only an Insert.
            Assert.Equal(new[] { JSChangeLogItemTypeEnum.Update, JSChangeLogItemTypeEnum.Update, JSChangeLogItemTypeEnum.Insert,
                JSChangeLogItemTypeEnum.Delete, JSChangeLogItemTypeEnum.Insert }, handedOn.Select(i => i.Type));
            // The two updates keep the creation's value order: No first, then Description.
            Assert.Equal(new[] { "No", "Description" }, handedOn.Take(2).Select(i => i.FieldName));
            Assert.Equal(new[] { "1910-S", "Rome Side Table" }, handedOn.Take(2).Select(i => i.NewValue));
            // Every item of card 7 carries 7, and the creation with a null CardId comes out as 0.
            Assert.Equal(new[] { 7, 7, 7, 3, 0 }, handedOn.Select(i => i.OfflineCardId));
        }
    }
}
