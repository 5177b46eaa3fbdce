/*
 * Keeps cards in memory under two indexes: by card identity, and per page name by the filter
 * sequences each card was fetched with. Add builds a UnifiedCardId from the card, merges it into
 * any existing entry, and registers the filter sequence under the card's page name. Get(page,
 * filters) can then find a card by comparing criteria rather than sequence objects. Both maps hold
 * the same CardCacheEntry objects, so Add and Remove keep an entry's Filters list and the per-page
 * map in step.
 */
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.Offline
{	
	/// <summary>
	/// Cached state for one card: the latest card, the modification types gathered across Add
	/// calls, and the filter sequences that still resolve to it.
	/// </summary>
	public class CardCacheEntry
	{
		public List<CardModificationType> ModificationTypes { get; set; }
        /// <summary>
        /// Each element is the sequence object passed to Add, and the per-page map is keyed by that
        /// same object, so removal works by reference.
        /// </summary>
        public List<IEnumerable<FilterCriteria>> Filters { get; private set; } 
		public Card.Card Card { get; set; }
		public ChangeLogHierarchyItem HierarchyItem { get; set; }
		/// <summary>
		/// When set to true, the CardCacheEntry will not be removed by the suggestRemoval, with force paramter set to false.
		/// </summary>
		public bool IsRoot { get; private set; }

        public CardCacheEntry(bool isRoot)
		{
			ModificationTypes = new List<CardModificationType>();
			Filters = new List<IEnumerable<FilterCriteria>>();
			IsRoot = isRoot;
		}
	}

	public class CardCache
	{
        private Dictionary<UnifiedCardId, CardCacheEntry> _Cache = new Dictionary<UnifiedCardId, CardCacheEntry>();
        /// <summary>
        /// Maps a page name to a map from filter sequence to entry. Inner keys use the sequence
        /// type's default equality, which for arrays and lists is reference identity, so lookups by
        /// criteria go through CompareFilters.
        /// </summary>
        private Dictionary<string, Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry>> _CacheByFilters = new Dictionary<string, Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry>>();

        public CardCacheEntry Add(Card.Card card, ChangeLogHierarchyItem hierarchyItem)
		{
		    return Add(card, hierarchyItem, new CardModificationType[0], new FilterCriteria[0], false);
		}

		public CardCacheEntry Add(Card.Card card, ChangeLogHierarchyItem hierarchyItem, bool isRoot)
		{
		    return Add(card, hierarchyItem, new CardModificationType[0], new FilterCriteria[0], isRoot);
		}

		public CardCacheEntry Add(Card.Card card, ChangeLogHierarchyItem hierarchyItem, IEnumerable<FilterCriteria> filters)
		{
		    return Add(card, hierarchyItem, new CardModificationType[0], filters, false);
		}

        public CardCacheEntry Add(Card.Card card, ChangeLogHierarchyItem hierarchyItem, IList<CardModificationType> modificationTypes, bool isRoot)
        {
            return Add(card, hierarchyItem, modificationTypes, new FilterCriteria[0], isRoot);
        }

	    public CardCacheEntry Add(Card.Card card, ChangeLogHierarchyItem hierarchyItem, CardModificationType modificationType)
		{
		    return Add(card, hierarchyItem, new List<CardModificationType> { modificationType }, new FilterCriteria[0], false);
		}

	    /// <summary>
	    /// For an existing entry isRoot is ignored, and the card is replaced only when new
	    /// modification types arrive, so a plain re-add keeps the older card.
	    /// </summary>
	    public CardCacheEntry Add(Card.Card card, ChangeLogHierarchyItem hierarchyItem, IList<CardModificationType> modificationTypes, IEnumerable<FilterCriteria> filters, bool isRoot)
		{
			var id = new UnifiedCardId(card);
            var filtersAvailable = filters != null && filters.Count() > 0;			
			var existingEntry = Get(id);

			if (existingEntry != null)
			{
                // Check if any of the filters have via value a new value. In that case, clean that filter (means that it is a different card)
                for (int cacheFilterCount = existingEntry.Filters.Count - 1; cacheFilterCount >= 0; cacheFilterCount--)
                {
                    var cachefilter = existingEntry.Filters[cacheFilterCount];
                    foreach (var sfilter in cachefilter)
                    {
                        var fieldInCache = existingEntry.Card.GetCardItemByField(sfilter.Field);
                        var field = card.GetCardItemByField(sfilter.Field);

                        if (!fieldInCache.ValueModified.Equals(field.ValueModified))
                        {
                            existingEntry.Filters.RemoveAt(cacheFilterCount);
                            _CacheByFilters[card.Page.Name].Remove(cachefilter);
                            break;
                        }
                    }
                }

			    if (modificationTypes.Count > 0)
			    {
				    existingEntry.Card = card;
                    existingEntry.ModificationTypes.AddRange(modificationTypes);
			    }
				// The first non-null hierarchy item is kept; later ones never overwrite it.
				if (existingEntry.HierarchyItem == null)
				{
					existingEntry.HierarchyItem = hierarchyItem;
				}
			}
			else
			{
                existingEntry = new CardCacheEntry(isRoot);
				existingEntry.Card = card;
				existingEntry.ModificationTypes.AddRange(modificationTypes);
				existingEntry.HierarchyItem = hierarchyItem;
                _Cache[id] = existingEntry;
			}

		    if (!filtersAvailable)
		    {
                return existingEntry;
		    }

			existingEntry.Filters.Add(filters);
			Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry> filterCache;
            _CacheByFilters.TryGetValue(card.Page.Name, out filterCache);

            if (filterCache == null)
            {
                filterCache = new Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry>();
                _CacheByFilters[card.Page.Name] = filterCache;
            }
            filterCache[filters] = existingEntry;

		    return existingEntry;
		}

		public CardCacheEntry Get(UnifiedCardId id)
		{
            CardCacheEntry entry;
		    _Cache.TryGetValue(id, out entry);
		    return entry;
		}

		/// <summary>
		/// With several root entries, which one is returned depends on Dictionary enumeration
		/// order.
		/// </summary>
		public CardCacheEntry GetRoot()
		{
			return _Cache.Values.FirstOrDefault(entry => entry.IsRoot);
		}

        /// <summary>
        /// Linear scan over the page's filter sets, returning the card of the first whose criteria
        /// match, or null.
        /// </summary>
        public Card.Card Get(Page page, IEnumerable<FilterCriteria> filters)
        {
		    Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry> filterCache;
            _CacheByFilters.TryGetValue(page.Name, out filterCache);

            if (filterCache == null) return null;

            foreach (var kv in filterCache)
            {
                if (CompareFilters(filters, kv.Key))
                {
                    return kv.Value.Card;
                }
            }

            return null;
        }

        /// <summary>
        /// Order-insensitive: the counts must be equal, and each criterion in filters1 needs one in
        /// filters2 with the same field name and an equal GetReal() value, so {A=1, B=2} matches
        /// {B=2, A=1}.
        /// </summary>
        private static bool CompareFilters(IEnumerable<FilterCriteria> filters1, IEnumerable<FilterCriteria> filters2)
        {
            if (filters1.Count() != filters2.Count()) return false;

            foreach (var filter in filters1)
            {
                var match = filters2.FirstOrDefault(f => f.Field.Name == filter.Field.Name && f.FieldValue.GetReal() == filter.FieldValue.GetReal());
                if (match == null)
                {
                    return false;
                }
            }

            return true;
        }


		public bool Contains(UnifiedCardId id)
		{
			return _Cache.ContainsKey(id);
		}

        /// <summary>
        /// Unregisters the entry's filter sets under id.PageName before dropping the entry; returns
        /// null for an unknown id.
        /// </summary>
        public CardCacheEntry Remove(UnifiedCardId id)
        {
            var entry = Get(id);

            if (entry == null)
            {
                return null;
            }

            foreach (var filter in entry.Filters)
            {
                _CacheByFilters[id.PageName].Remove(filter);
            }
            _Cache.Remove(id);
            return entry;
        }

    	public IList<CardCacheEntry> GetAll()
    	{
    		return _Cache.Values.ToList();
    	}

    	public void Clear()
		{
			_Cache.Clear();
            _CacheByFilters.Clear();
		}
	}
}
