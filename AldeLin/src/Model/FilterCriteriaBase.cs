/*
 * Base for filter criteria holding only the search type; Compare treats null as unequal, the same
 * instance as equal, and otherwise compares the search types.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Model {
    public class FilterCriteriaBase {
        public FilterSearchType SearchType { get; set; }

        public FilterCriteriaBase(FilterSearchType searchType) {
            SearchType = searchType;
        }

        public bool Compare(FilterCriteriaBase other) {
            if (other == null) {
                return false;
            }

            if (other == this) {
                return true;
            }

            return other.SearchType == SearchType;
        }
    }
}
