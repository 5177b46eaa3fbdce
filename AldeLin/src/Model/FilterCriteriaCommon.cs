/*
 * Filter criterion reduced to a field name and a string value; the two-argument constructor sets
 * search type Equal, and the name cannot change after construction.
 */
using AldeLin.Model.Configuration;

namespace AldeLin.Model {
    public class FilterCriteriaCommon : FilterCriteriaBase {
        public string FieldName { get; private set; }

        public string Value { get; set; }

        public FilterCriteriaCommon(string field, string value)
            : this(field, value, FilterSearchType.Equal) {
        }

        public FilterCriteriaCommon(string field, string value, FilterSearchType searchType)
            : base(searchType) {
            FieldName = field;
            Value = value;
        }
    }
}
