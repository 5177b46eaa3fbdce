/*
 * Keeps cards loaded during offline processing in memory, indexed two ways: by card identity, and
 * per page name by the filter sets under which a card was found. Add creates or updates an entry
 * and registers its filters in both places. Get(page, filters) answers filter lookups from the
 * page index. Remove and Clear keep the two indexes in step. Each filter set stored on an entry is
 * also a key in the page index, so the two structures must be changed together.
 */
using AldeLin.Card;
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Database;
using AldeLin.Model;

namespace AldeLin.Offline
{
	/// <summary>
	/// One cached card, with the modifications recorded against it, the filter sets that located
	/// it, and its position in the change-log hierarchy.
	/// </summary>
	public class CardCacheEntry
	{
		public List<CardModificationType> ModificationTypes { get; set; }
		/// <summary>
		/// Each element is the same filter-set object that is used as a key in the page index, so
		/// removing it there works by reference.
		/// </summary>
		public List<IEnumerable<FilterCriteria>> Filters { get; private set; }
		public Card.Card Card { get; set; }
		public ChangeLogHierarchyItem HierarchyItem { get; set; }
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
        /// Maps a page name to its filter sets and each set to its entry. The inner dictionary
        /// compares filter-set keys by the enumerable's own equality, so lookups by content go
        /// through CompareFilters.
        /// </summary>
        private Dictionary<String, Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry>> _CacheByFilters = 
            new Dictionary<string, Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry>>();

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
			return Add(card, hierarchyItem, new CardModificationType[] { modificationType }, new FilterCriteria[0], false);
		}

		/// <summary>
		/// Merges into an existing entry or creates a new one. Filter sets whose field values
		/// changed in the incoming card are dropped first. The new card replaces the cached one
		/// only when modification types are supplied, and the hierarchy item is set only if it is
		/// still missing. isRoot counts only when the entry is created.
		/// </summary>
		public CardCacheEntry Add(Card.Card card, ChangeLogHierarchyItem hierarchyItem, IList<CardModificationType> modificationTypes, IEnumerable<FilterCriteria> filters, bool isRoot)
		{
			UnifiedCardId id = new UnifiedCardId(card);
            bool isFilterExists = filters != null && filters.Count() > 0;

            CardCacheEntry cachedEntry = Get(id);
			if (cachedEntry != null)
			{
                // Walks backwards so that RemoveAt does not shift sets not yet visited. The break
                // leaves the inner loop after a removal, and the outer loop continues with the
                // next set.
                for (int i = cachedEntry.Filters.Count - 1; i >= 0; --i)
                {
                    IEnumerable<FilterCriteria> cachedFilters = cachedEntry.Filters[i];
                    foreach (FilterCriteria cachedFilter in cachedFilters)
                    {
                        CardItem cachedCardItem = cachedEntry.Card.GetCardItemByField(cachedFilter.Field);
                        CardItem currentCardItem = card.GetCardItemByField(cachedFilter.Field);
                        // Example: a set filters on field No, the cached card has No = A and the
                        // incoming card has No = B. The set no longer describes this card, so it
                        // is removed from both indexes.
                        if (!cachedCardItem.ValueModified.Equals(currentCardItem.ValueModified))
                        {
                            cachedEntry.Filters.RemoveAt(i);
                            _CacheByFilters[card.Page.Name].Remove(cachedFilters);

                            break;
                        }
                    }
                }
                
                // With no modification types the incoming card is not stored, so the cached card
                // and its recorded changes stay as they are.
                if (modificationTypes.Count > 0)
                {
                    cachedEntry.Card = card;
                    cachedEntry.ModificationTypes.AddRange(modificationTypes);
                }
				
                if (cachedEntry.HierarchyItem == null)
                {
                    cachedEntry.HierarchyItem = hierarchyItem;
                }
			}
			else
			{
                cachedEntry = new CardCacheEntry(isRoot);
                cachedEntry.Card = card;
                cachedEntry.ModificationTypes.AddRange(modificationTypes);
				cachedEntry.HierarchyItem = hierarchyItem;
				_Cache[id] = cachedEntry;
			}

            if (isFilterExists)
            {
                cachedEntry.Filters.Add(filters);
                Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry> filterCache;
                _CacheByFilters.TryGetValue(card.Page.Name, out filterCache);
                if (filterCache == null)
                {
                    filterCache = new Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry>();
                    _CacheByFilters[card.Page.Name] = filterCache;
                }
                // Keyed by the filters object passed in, which is the same object that Filters
                // holds.
                filterCache[filters] = cachedEntry;
            }

			return cachedEntry;
		}

		public CardCacheEntry Get(UnifiedCardId id)
		{
			CardCacheEntry cacheEntry;
			_Cache.TryGetValue(id, out cacheEntry);
			return cacheEntry;
		}

        /// <summary>
        /// Returns the first entry flagged as root, or null. If more than one entry is flagged,
        /// which one comes back depends on dictionary enumeration.
        /// </summary>
        public CardCacheEntry GetRoot()
        {
            return _Cache.Values.FirstOrDefault(entry => entry.IsRoot);
        }

        /// <summary>
        /// Returns the card of the first cached set for the page that matches by content, or null
        /// when the page has no sets or none match.
        /// </summary>
        public Card.Card Get(Page page, IEnumerable<FilterCriteria> filters)
        {
            Dictionary<IEnumerable<FilterCriteria>, CardCacheEntry> cachedItems;
            _CacheByFilters.TryGetValue(page.Name, out cachedItems);
            if (cachedItems == null)
            {
                return null;
            }

            foreach (KeyValuePair<IEnumerable<FilterCriteria>, CardCacheEntry> cachedItem in cachedItems)
            {
                if (CompareFilters(filters, cachedItem.Key))
                {
                    return cachedItem.Value.Card;
                }
            }

            return null;
        }

        /// <summary>
        /// Two sets match when their counts are equal and every criterion of the first set has a
        /// criterion in the second with the same field name and real value. Order is ignored.
        /// </summary>
        private static bool CompareFilters(IEnumerable<FilterCriteria> filters1, IEnumerable<FilterCriteria> filters2)
        {
            if (filters1.Count() != filters2.Count())
            {
                return false;
            }

            foreach (FilterCriteria filter in filters1)
            {
                if (filters2.FirstOrDefault(f => f.Field.Name == filter.Field.Name && f.FieldValue.GetReal() == filter.FieldValue.GetReal()) == null)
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
		/// Drops each of the entry's filter sets from that page's index before removing the entry.
		/// Returns null when the id is absent.
		/// </summary>
		public CardCacheEntry Remove(UnifiedCardId id)
		{
			CardCacheEntry cachedEntry = Get(id);
			
            if (cachedEntry == null)
			{
				return null;
			}

            foreach (IEnumerable<FilterCriteria> filters in cachedEntry.Filters)
            {
                var cacheFilter = _CacheByFilters[id.PageName];
                cacheFilter.Remove(filters);
            }

			_Cache.Remove(id);
			return cachedEntry;
		}

		/// <summary>
		/// Returns a copy of the current entries, so changing the cache afterwards does not alter
		/// the returned list.
		/// </summary>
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
