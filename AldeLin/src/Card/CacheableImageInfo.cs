/*
 * Holds one browsable image of a card row: its path, its title and the name of the field it comes
 * from. Each real change to the path or the title is recorded in the change dictionary it shares
 * with its owning row. The change is filed under the row's index, the CacheableImages collection
 * property and this item's index.
 */
namespace AldeLin.Card
{

    public class CacheableImageInfo : CardItemRowCollectionPropertyItem
    {
        /// <summary>
        /// @see ImagePath
        /// </summary>
        private string _ImagePath;

        /// <summary>
        /// This cacheable image path
        /// </summary>
        public string ImagePath
        {
            get
            {
                return _ImagePath;
            }
            set
            {
                // Setting the same value again returns early, so a no-op set stores no change.
                if (_ImagePath == value)
                {
                    return;
                }
                _ImagePath = value;
                StorePropertyChange(CardItemRowProperty.CacheableImages, CardItemRowCollectionItemProperty.CacheableImagePath);
            }
        }

        private string _Title;
        /// <summary>
        /// This continatin image title
        /// </summary>
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                if (_Title == value)
                {
                    return;
                }
                _Title = value;
                // The per-item entry holds a single property, so setting Title after ImagePath
                // leaves only Title recorded for this item.
                StorePropertyChange(CardItemRowProperty.CacheableImages, CardItemRowCollectionItemProperty.Title);
            }
        }
        /// <summary>
        /// This containaint field name from the field
        /// </summary>
        public string FieldName { get; private set; }

        /// <summary>
        /// The changes dictionary is the one the owning row writes to, so the row and its images
        /// report into one place.
        /// </summary>
        public CacheableImageInfo(string fieldName, int rowIndex, int itemIndex, System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<CardItemRowPropertyChangeInfo>> changes)
            : base(rowIndex, itemIndex, changes)
        {
            this.FieldName = fieldName;
        }
    }
}
