using System.Collections.Generic;
using System.Linq;

namespace AldeLin.Card
{
    public abstract class CardItemRowCollectionPropertyItem
    {
        /// <summary>
        /// @see CardItemRow._Changes
        /// </summary>
        private Dictionary<int, List<CardItemRowPropertyChangeInfo>> _Changes;

        /// <summary>
        /// The row it is a part of
        /// </summary>
        public int RowIndex { get; private set; }

        /// <summary>
        /// This item index
        /// </summary>
        public int ItemIndex { get; private set; }

        public CardItemRowCollectionPropertyItem(int rowIndex, int itemIndex, Dictionary<int, List<CardItemRowPropertyChangeInfo>> changes)
        {
            this.RowIndex = rowIndex;
            this.ItemIndex = itemIndex;
            this._Changes = changes;
        }

        /// <summary>
        /// Records a change for item ItemIndex of the collection property; repeated calls for one
        /// collection and row share one entry.
        /// </summary>
        protected void StorePropertyChange(CardItemRowProperty changedCollectionProperty, CardItemRowCollectionItemProperty changedProperty)
        {
            List<CardItemRowPropertyChangeInfo> itemPropertyChanges;
            // Finds or creates the row's change list, keyed by RowIndex.
            if (!_Changes.TryGetValue(this.RowIndex, out itemPropertyChanges))
            {
                itemPropertyChanges = new List<CardItemRowPropertyChangeInfo>();
                _Changes[this.RowIndex] = itemPropertyChanges;
            }
            // An existing entry is reused rather than skipped, because the per-item map must still
            // be updated.
            var currentItemPropertyChange = itemPropertyChanges.FirstOrDefault(cp => cp.Property == changedCollectionProperty);
            if (currentItemPropertyChange == null)
            {
               currentItemPropertyChange = new CardItemRowCollectionPropertyChangeInfo(changedCollectionProperty);
               itemPropertyChanges.Add(currentItemPropertyChange);
            }
            // The cast needs any entry stored under a collection property to be a
            // CardItemRowCollectionPropertyChangeInfo; a plain CardItemRowPropertyChangeInfo there
            // throws InvalidCastException.
            CardItemRowCollectionPropertyChangeInfo itemPropertyChange = (CardItemRowCollectionPropertyChangeInfo)currentItemPropertyChange;
            if (itemPropertyChange.PropertiesByItemIndex == null)
            {
                itemPropertyChange.PropertiesByItemIndex = new Dictionary<int, CardItemRowCollectionItemProperty>();
            }
            // The indexer overwrites, so each item keeps its latest change only: changing Title
            // and then ImagePath on item 2 leaves {2: CacheableImagePath}.
            itemPropertyChange.PropertiesByItemIndex[ItemIndex] = changedProperty;
        }
    }
}
