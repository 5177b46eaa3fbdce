/*
 * Keeps a list's filter as two ordered sets of criteria, predefined and configured, each holding
 * at most one criterion per field name when filled through the Add methods. The constructor and
 * Clone copy every criterion, and the Copies properties return fresh copies. Predefined,
 * Configured and All expose the stored criterion objects, so changing them alters this filter. Add
 * methods find an existing criterion by field name and either update its value and search type or
 * append a new one. Removal and lookup also go by field name, with an own-criterion fallback when
 * removing configured entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;

namespace AldeLin.List.Filter
{
    public class ListFilter
    {
        private List<ListFilterCriteria> _Predefined;
        private List<ListFilterCriteria> _Configured;

        public ListFilter()
        {
            _Predefined = new List<ListFilterCriteria>();
            _Configured = new List<ListFilterCriteria>();
        }

        /// <summary>
        /// A null list leaves the matching set empty; each criterion is copied, so later changes to
        /// the caller's objects do not reach this filter.
        /// </summary>
        public ListFilter(IList<ListFilterCriteria> predefined, IList<ListFilterCriteria> configured)
            : this()
        {
            if (predefined != null)
            {
                foreach (var filter in predefined)
                {
                    _Predefined.Add(filter.Copy());
                }
            }
            
            if (configured != null)
            {
                foreach (var filter in configured)
                {
                    _Configured.Add(filter.Copy());
                }
            }
        }

        public ListFilter Clone()
        {
            return new ListFilter(PredefinedCopies, ConfiguredCopies);
        }

        /// <summary>
        /// Equal only when both sets have the same counts and matching criteria at the same
        /// positions, so the same criteria in another order compare unequal.
        /// </summary>
        public bool Compare(ListFilter other)
        {
            if (_Predefined.Count != other._Predefined.Count ||
                _Configured.Count != other._Configured.Count)
                return false;

            return Compare(_Predefined, other._Predefined) && Compare(_Configured, other._Configured);
        }

        private bool Compare(IList<ListFilterCriteria> filters1, IList<ListFilterCriteria> filters2)
        {
            for (int i = 0; i < filters1.Count; i++)
            {
                if (!filters1[i].Compare(filters2[i]))
                    return false;
            }
            return true;
        }

        public bool IsPredefinedSet
        {
            get { return _Predefined.Count > 0; }
        }

        public bool IsPredefinedAndNotPageFilterSet
        {
            get { return _Predefined.Count(pf => !(pf.IsPagePredefined)) > 0; }
        }

        public bool IsConfiguredSet(bool groupedOnly=false)
        {
            if (groupedOnly)
            {
                return _Configured.Any(filter => filter.IsGrouped);
            }
            return _Configured.Count > 0;
        }

        public bool IsEmptyWithoutOwn
        {
            // True when there is no predefined criterion and every configured one is own; it is
            // also true with no configured criteria at all, since 0 equals 0.
            get { return _Configured.Count(f => f.IsOwn) == _Configured.Count && _Predefined.Count == 0; }
        }

        public List<ListFilterCriteria> All
        {
            get
            {
                // Configured criteria come first, then predefined; the list is new but holds the
                // stored objects.
                List<ListFilterCriteria> all = new List<ListFilterCriteria>(_Configured);
                all.AddRange(_Predefined);
                return all;
            }
        }

        public List<ListFilterCriteria> PredefinedCopies
        {
            get { return GetCopiedFilters(_Predefined); }
        }

        /// <summary>
        /// Returns the live list, so callers adding or removing entries change this filter.
        /// </summary>
        public List<ListFilterCriteria> Predefined
        {
            get { return _Predefined; }
        }

        private IEnumerable<ListFilterCriteria> GetRealPredefined()
        {
            return _Predefined.Where(f => f.Type == ListFilterType.Predefined);
        }

        public List<FilterCriteria> RealPredefined
        {
            get { return GetRealPredefined().Cast<FilterCriteria>().ToList(); }
        }

        public List<FilterCriteria> RealPredefinedCopies
        {
            get { return GetCopiedFilters(GetRealPredefined().ToList()).Cast<FilterCriteria>().ToList(); }
        }

        public List<ListFilterCriteria> ConfiguredCopies
        {
            get { return GetCopiedFilters(_Configured); }
        }

        public List<ListFilterCriteria> Configured
        {
            get { return _Configured; }
        }

        private IEnumerable<ListFilterCriteria> GetRealConfigured()
        {
            // Drawn from All, so it covers every configured criterion plus predefined ones of any
            // type other than Predefined, such as PredefinedFromConfigured. For example, two
            // configured criteria and one PredefinedFromConfigured give three.
            return All.Where(f => f.Type != ListFilterType.Predefined);
        }

        public List<FilterCriteria> RealConfigured
        {
            get { return GetRealConfigured().Cast<FilterCriteria>().ToList(); }
        }

        public List<FilterCriteria> RealConfiguredCopies
        {
            get { return GetCopiedFilters(GetRealConfigured().ToList()).Cast<FilterCriteria>().ToList(); }
        }

        private List<ListFilterCriteria> GetCopiedFilters(IList<ListFilterCriteria> storedFilters)
        {
            var copySet = new List<ListFilterCriteria>();
            if (storedFilters.Count == 0)
                return copySet;

            foreach (ListFilterCriteria filter in storedFilters)
            {
                copySet.Add(filter.Copy());
            }

            return copySet;
        }

        public ListFilterCriteria GetPredefined(string name)
        {
            return _Predefined.Where(f => f.Field.Name == name).FirstOrDefault();
        }

        public ListFilterCriteria GetConfigured(string name)
        {
            return _Configured.Where(f => f.Field.Name == name).FirstOrDefault();
        }

        private ListFilterCriteria GetConfiguredOwn()
        {
            return _Configured.Where(f => f.IsOwn).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first criterion whose field name matches, or null; Add relies on this to
        /// avoid duplicate field names.
        /// </summary>
        public ListFilterCriteria Get(string name, IList<ListFilterCriteria> storedFilters)
        {
            foreach (ListFilterCriteria filter in storedFilters)
            {
                if (name == filter.Field.Name)
                {
                    return filter;
                }
            }
            return null;
        }

        public void AddConfigured(Field field, IFieldValue value, FilterSearchType searchType, bool isGrouped, bool isOwn)
        {
            // Grouped criteria get ConfiguredGrouped and others get ConfiguredSingle; an existing
            // criterion for the field is always updated.
            Add(field, value, searchType, _Configured, true, isGrouped? ListFilterType.ConfiguredGrouped : ListFilterType.ConfiguredSingle, isOwn, false);
        }

        public void AddPredefined(Field field, IFieldValue value, FilterSearchType searchType, bool fromConfigured, bool isOwn)
        {
            AddPredefined(field, value, searchType, fromConfigured, isOwn, false);
        }

        public void AddPredefined(Field field, IFieldValue value, FilterSearchType searchType, bool fromConfigured, bool isOwn, bool isPagePredefined)
        {
            // fromConfigured selects PredefinedFromConfigured over Predefined; an existing
            // criterion for the field is updated.
            Add(field, value, searchType, _Predefined, true, fromConfigured ? ListFilterType.PredefinedFromConfigured : ListFilterType.Predefined, isOwn, isPagePredefined);
        }

        public void AddPredefined(Field field, IFieldValue value, FilterSearchType searchType, bool fromConfigured, bool isOwn, bool isPagePredefined, bool modifyExisting)
        {
            Add(field, value, searchType, _Predefined, modifyExisting, fromConfigured ? ListFilterType.PredefinedFromConfigured : ListFilterType.Predefined, isOwn, isPagePredefined);
        }

        /// <summary>
        /// If a criterion for the field already exists, modifyExisting updates only its value and
        /// search type and keeps its type, own and page-predefined flags. Either way, no second
        /// entry is added.
        /// </summary>
        public void Add(Field field, IFieldValue value, FilterSearchType searchType, List<ListFilterCriteria> storedFilters, bool modifyExisting, ListFilterType type, bool isOwn, bool isPagePredefined)
        {
            var filterCriteria = Get(field.Name, storedFilters);
            if (filterCriteria != null)
            {
                if (modifyExisting)
                {
                    filterCriteria.FieldValue = value;
                    filterCriteria.SearchType = searchType;
                }
                return;
            }
            filterCriteria = new ListFilterCriteria(field, value, searchType, type, isOwn, isPagePredefined);
            storedFilters.Add(filterCriteria);
        }
        
        public void AddPredefined(IList<ListFilterCriteria> filters)
        {
            Add(filters, _Predefined);
        }

        private void Add(IList<ListFilterCriteria> filters, List<ListFilterCriteria> storedFilters)
        {
            // A new source criterion keeps its own type and flags; one whose field is already
            // present overwrites the value and search type.
            foreach (ListFilterCriteria criteria in filters)
            {
                Add(criteria.Field, criteria.FieldValue, criteria.SearchType, storedFilters, true, criteria.Type, criteria.IsOwn, criteria.IsPagePredefined);
            }
        }

        public void RemovePredefined(string filter)
        {
            var toRemove = GetPredefined(filter);
            if (toRemove == null)
                return;

            _Predefined.Remove(toRemove);
        }

        /// <summary>
        /// Removes by field name. If none matches and own is true, the first own criterion is
        /// removed instead, so an own filter stored under another field name can still be cleared.
        /// </summary>
        public void RemoveConfigured(string filter, bool own)
        {
            var toRemove = GetConfigured(filter);
            if (toRemove == null)
            {
                if (own)
                {
                    toRemove = GetConfiguredOwn();
                }
                if (toRemove == null)
                    return;
            }

            _Configured.Remove(toRemove);
        }

        public void SetConfigured(IList<ListFilterCriteria> filters)
        {
            // Replaces the contents in place, keeping the same list instance that Configured
            // returns, and stores the given criteria without copying them.
            _Configured.Clear();
            _Configured.AddRange(filters);
        }

        /// <summary>
        /// Check whether 'current user' filter is set
        /// </summary>
        public bool IsOwnInPredefined(string ownFieldName)
        {
            // Matches on the own flag or on the given field name, so a predefined criterion on
            // that field counts even without the flag.
            return _Predefined.Any(filter => filter.IsOwn || filter.Field.Name == ownFieldName);
        }

        /// <summary>
        /// Check whether 'current user' filter is configured
        /// </summary>
        public bool IsOwnInConfigured
        {
            get { return _Configured.Any(filter => filter.IsOwn); }
        }

        /// <summary>
        /// Gets a copy of the configured 'Own' filter not applied to a group.
        /// </summary>
        public ListFilterCriteria GetOwnInConfiguredNotGrouped(string ownFieldName)
        {
            // Copies all configured criteria before searching, so the returned criterion can be
            // changed without touching this filter; null when none matches.
            return ConfiguredCopies
                .FirstOrDefault(f => f.Field.Name == ownFieldName && !f.IsGrouped);
        }

    }
}
