using System.Collections.Generic;
using AldeLin.List;
using AldeLin.RFID;
using AldeLin.ViewModelController;
using Xunit;

namespace AldeLin.Tests.Core
{
    /// <summary>
    /// The rules under the list's quick actions: which icon a row shows for the way the list shows its quick
    /// actions (ListController sets ShowIconOrPlace while the list is the last page, ShowDisabledIconOrPlace under
    /// a later page, Hide in multiple selection and lookups).
    /// </summary>
    public class ListMoreRuleTests
    {
        static ListItemRow Row(ShowIconType show)
        {
            return new ListItemRow(new ListItemIdentifier(null, new List<string> { "C00010" }, 0), new Dictionary<int, List<ListItemRowProperty>>(),
                "C00010", "Atlanta", null, null, null, null, false, false, false, "raise.png", "raise_disabled.png",
                new List<QuickActionMenuItem>(), QuickActionResult.NotExecuted, false, false, show, QuickActionControlType.MoreOrNotBool,
                false, RFIDItemStatus.Expected, 0, null, null, null, null, new MNColor(MNColorType.Black), null);
        }

        [Fact]
        public void ARowShowsItsQuickActionIconWhileTheListIsInFront()
        {
            Assert.Equal("raise.png", Row(ShowIconType.ShowIconOrPlace).QuickActionIcon);
            Assert.True(Row(ShowIconType.ShowIconOrPlace).HasQuickAction);
            Assert.Equal("raise_disabled.png", Row(ShowIconType.ShowDisabledIconOrPlace).QuickActionIcon);
            Assert.Null(Row(ShowIconType.Hide).QuickActionIcon);
            Assert.Null(Row(ShowIconType.ShowPlace).QuickActionIcon);
        }
    }
}
