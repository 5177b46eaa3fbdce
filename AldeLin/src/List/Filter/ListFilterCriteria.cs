/*
 * Extends a filter criterion with a list filter type, an "own" flag and a page-predefined flag,
 * kept alongside the base field, value and search settings. Some constructors take the base
 * members from an existing FilterCriteria and others take them directly. Copy clones the field
 * value, so the copy can be edited without changing the original. Compare adds the three extra
 * properties to the base comparison.
 */
using System;
using AldeLin.Card.FieldValues;
using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.List.Filter
{
    /// <summary>
    /// Filter criteria extended by isOwn
    /// </summary>
    public class ListFilterCriteria : FilterCriteria
    {
        public bool IsGrouped
        {
            // True only for ConfiguredGrouped, which SavedFilter assigns to configured criteria
            // stored without an explicit type.
            get { return Type == ListFilterType.ConfiguredGrouped; }            
        }

        public ListFilterType Type { get; private set; }

        public bool IsOwn { get; set; }

        public bool IsPagePredefined { get; private set; }

        /// <summary>
        /// Takes field, value, search type, last-modified flag and filter type from filter;
        /// IsPagePredefined keeps its default false.
        /// </summary>
        public ListFilterCriteria(FilterCriteria filter, ListFilterType type, bool isOwn)
            : base(filter.Field, filter.FieldValue, filter.SearchType, filter.IsLastModifiedDate, filter.FilterType)
        {
            Type = type;
            IsOwn = isOwn;
        }

        public ListFilterCriteria(FilterCriteria filter, ListFilterType type, bool isOwn, bool isPagePredefined)
            : this(filter, type, isOwn)
        {
            IsPagePredefined = isPagePredefined;
        }

        /// <summary>
        /// Same as the next constructor with isPagePredefined set to false.
        /// </summary>
        public ListFilterCriteria(Field field, IFieldValue value, FilterSearchType searchType, ListFilterType type, bool isOwn)
            : this(field, value, searchType, type, isOwn, false)
        {
        }

        /// <summary>
        /// Uses the three-argument base constructor, so the last-modified flag and filter type are
        /// left to that constructor.
        /// </summary>
        public ListFilterCriteria(Field field, IFieldValue value, FilterSearchType searchType, ListFilterType type, 
            bool isOwn, bool isPagePredefined)
            : base(field, value, searchType)
        {
            Type = type;
            IsOwn = isOwn;
            IsPagePredefined = isPagePredefined;
        }

        public ListFilterCriteria(Field field, IFieldValue value, FilterSearchType searchType, ListFilterType type, bool isOwn, bool isLastModifiedDate, CriteriaFilterType filterType,
            bool isPagePredefined)
            : base(field, value, searchType, isLastModifiedDate, filterType)
        {
            Type = type;
            IsOwn = isOwn;
            IsPagePredefined = isPagePredefined;
        }

        /// <summary>
        /// Search type is left to the two-argument base constructor; IsPagePredefined stays false.
        /// </summary>
        public ListFilterCriteria(Field field, IFieldValue value, ListFilterType type, bool isOwn)
            : base(field, value)
        {
            Type = type;
            IsOwn = isOwn;
        }

        public ListFilterCriteria Copy()
        {
            // Field is passed on as the same reference while FieldValue is cloned, so FieldValue
            // must not be null here.
            return new ListFilterCriteria(Field, FieldValue.Clone(), SearchType, Type, IsOwn, IsLastModifiedDate, FilterType, IsPagePredefined);
        }

        public bool Compare(ListFilterCriteria other)
        {
            if (other == null)
            {
                return false;
            }

            // Reached only for a non-null other; the same instance is equal without comparing
            // members.
            if (ReferenceEquals(other, this))
            {
                return true;
            }

            return base.Compare(other) && other.Type == Type && other.IsOwn == IsOwn && other.IsPagePredefined == IsPagePredefined;
        }
    }
}
