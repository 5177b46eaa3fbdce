using System.Collections.Generic;
using AldeLin.Model;

namespace AldeLin.List.Filter
{
    /// <summary>
    /// Equality for whole filter lists; two null lists are equal, one null list never equals a
    /// non-null one.
    /// </summary>
    public class FilterListComparer : IEqualityComparer<IList<FilterCriteria>>
    {
        public bool Equals(IList<FilterCriteria> filters1, IList<FilterCriteria> filters2)
        {
            if (filters1 == null || filters2 == null)
                return filters1 == null && filters2 == null;

            if (filters1 == filters2)
                return true;

            var criteriaDiffer = filters1 != null && filters2 == null ||
                                 (filters1 == null && filters2 != null) ||
                                 filters1 != null && filters2 != null && !FilterHelper.CompareFilters(filters1, filters2);
            if (criteriaDiffer)
                return false;

            return true;
        }

        /// <summary>
        /// Hashes only the first criterion's field name and real value, so an empty list gets the
        /// seed value and lists differing only later share a hash.
        /// </summary>
        public int GetHashCode(IList<FilterCriteria> filters)
        {
            unchecked
            {
                var hash = 23;
                if (filters.Count == 0)
                    return hash;
                hash = hash * 37 + filters[0].Field.Name.GetHashCode();
                hash = (hash * 37) + filters[0].FieldValue.GetReal().GetHashCode();
                return hash;
            }
        }
    }
}
