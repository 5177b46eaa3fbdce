/*
 * Flattens a card's groups and their rows into one list of AndroidCardItem entries for a flat list
 * view, with each group entry followed by its rows. SetRows appends entries after base.SetRows
 * without clearing the list. ResetItems clears and rebuilds the same collection, skips the rows of
 * collapsed groups, and numbers every entry.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

using AldeLin.Utils;

namespace AldeLin.Card
{
    public class AndroidCardViewModel : CardViewModel
    {
        /// <summary>
        /// Items of the card: This collection is used to make the card consumable 
        /// by a flat recycler view on Android
        /// </summary>
        public ObservableCollection<AndroidCardItem> AndroidCardItems { get; set; }

        /// <summary>
        /// Existing entries are kept, so a second call adds another entry for every group and row.
        /// </summary>
        public override void SetRows(CardItemGroupRowsContainer groups, bool deleteRows, bool workFlowInProgress)
        {
            base.SetRows(groups, deleteRows, workFlowInProgress);

            if (AndroidCardItems == null)
                AndroidCardItems = new ObservableCollection<AndroidCardItem>();

            foreach (var groupRow in Items)
            {
                AndroidCardItems.Add(new AndroidCardItem { GroupRowViewModel = groupRow, IsVisible = groupRow.IsVisible });
                // Rows of collapsed groups are still added here, hidden through IsVisible =
                // groupRow.IsExpanded.
                foreach (var row in groupRow.Items)
                    AndroidCardItems.Add(new AndroidCardItem { RowViewModel = row, IsVisible = groupRow.IsExpanded });
            }
        }

        public ObservableCollection<AndroidCardItem> ResetItems()
        {
            // Returns the same collection instance, so observers see a Clear followed by the
            // additions.
            if (AndroidCardItems == null)
                AndroidCardItems = new ObservableCollection<AndroidCardItem>();
            else
                AndroidCardItems.Clear();

            // Index counts across all entries, and CardIndex counts within one group. Groups A
            // (expanded, 2 rows) and B (collapsed) give A = 0, rows 1 and 2 with CardIndex 0 and
            // 1, then B = 3.
            int cardIndex = 0;
            foreach (var groupRow in Items)
            {
                AndroidCardItems.Add(new AndroidCardItem { GroupRowViewModel = groupRow, IsVisible = groupRow.IsVisible, Index = cardIndex });
                cardIndex++;

                if (groupRow.IsExpanded)
                {
                    var i = 0;
                    foreach (var row in groupRow.Items)
                    {
                        // IsLast compares each row with groupRow.Items.Last().
                        AndroidCardItems.Add(new AndroidCardItem { RowViewModel = row, IsVisible = groupRow.IsExpanded, Index = cardIndex, CardIndex = i, IsGroupItemVisible = groupRow.IsVisible, IsLast = groupRow.Items.Last() == row });
                        cardIndex++;
                        i++;
                    }
                }
            }

            return AndroidCardItems;
        }
    }

    /// <summary>
    /// As built here, each entry has either a group or a row set, never both.
    /// </summary>
    public class AndroidCardItem
    {
        public CardItemGroupRowViewModel GroupRowViewModel { get; set; }
        public CardItemRowViewModel RowViewModel { get; set; }
        public bool IsVisible { get; set; }

        /// <summary>
        /// Left null for entries built by SetRows; only ResetItems sets it.
        /// </summary>
        public int? Index { get; set; }

        public int? CardIndex { get; set; }

        public bool? IsLast { get; set; }
        public bool IsGroupItemVisible { get; set; }

        public override string ToString()
        {
            return string.Format("CardItemIndex: {0}", Index);
        }
    }
}
