/*
 * Describes one filter on a field: the field, its typed value, a search type held by the base
 * class, a last-modified flag and a criteria filter type. The constructors chain down to the
 * three-argument one, which sets FilterType to Field, so overloads that pass a type overwrite it
 * afterwards. ToCommon and ToFieldNameAndValue flatten the criterion into name and real-value
 * string forms. Copy duplicates it through the value's Clone, and Compare checks every part for
 * equality.
 */
using System;
using System.Text;
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLinFilterType = AldeLin.Model.Configuration.FilterType;

namespace AldeLin.Model {

    public class FilterCriteria : FilterCriteriaBase {
        public Field Field { get; private set; }

        public IFieldValue FieldValue { get; set; }

        public bool IsLastModifiedDate { get; set; }

        public CriteriaFilterType FilterType { get; protected set; }

        public bool IsFieldFilter {
            get { return FilterType == CriteriaFilterType.Field; }
        }

        #region Constructors
        public FilterCriteria(Field field, IFieldValue value, FilterSearchType searchType, bool isLastModifiedDate, CriteriaFilterType filterType)
            : this(field, value, searchType, isLastModifiedDate) {
                FilterType = filterType;
        }

        public FilterCriteria(Field field, IFieldValue value, FilterSearchType searchType, bool isLastModifiedDate, AldeLinFilterType filterType)
            : this(field, value, searchType, isLastModifiedDate) {
            // Maps each configuration filter type to the same-named criteria type; any other value
            // keeps the Field default set by the chained constructor.
            switch (filterType) {
            case AldeLinFilterType.Field:
                FilterType = CriteriaFilterType.Field;
                break;
            case AldeLinFilterType.Filter:
                FilterType = CriteriaFilterType.Filter;
                break;
            case AldeLinFilterType.Const:
                FilterType = CriteriaFilterType.Const;
                break;
            }
        }

        public FilterCriteria(Field field, IFieldValue value, FilterSearchType searchType, bool isLastModifiedDate)
            : this(field, value, searchType) {
            IsLastModifiedDate = isLastModifiedDate;
        }

        public FilterCriteria(Field field, IFieldValue value, FilterSearchType searchType)
            : base(searchType) {
            Field = field;
            FieldValue = value;

            FilterType = CriteriaFilterType.Field;
        }

        /// <summary>
        /// The search type defaults to Equal.
        /// </summary>
        public FilterCriteria(Field field, IFieldValue value)
            : this(field, value, FilterSearchType.Equal){
        }
        #endregion Constructors

        public FilterCriteriaCommon ToCommon() {
            // Only the field name and real value carry over; the result always gets search type
            // Equal, whatever this criterion's SearchType is.
            return new FilterCriteriaCommon(Field.Name, FieldValue.GetReal());
        }

        public FieldAndValue ToFieldNameAndValue() {
            return new FieldAndValue(Field, FieldValue.GetReal());
        }

        /// <summary>
        /// Passes the same Field and a FieldValue obtained through Clone(), with every other
        /// setting unchanged.
        /// </summary>
        public virtual FilterCriteria Copy() {
            return new FilterCriteria(Field, FieldValue.Clone(), SearchType, IsLastModifiedDate, FilterType);
        }

        /// <summary>
        /// Equal only when search type, field name, last-modified flag, filter type and value all
        /// match; fields are compared by name rather than by reference, and values by their own
        /// Equals.
        /// </summary>
        public bool Compare(FilterCriteria other) {
            if (other == null) {
                return false;
            }

            if (other == this) {
                return true;
            }

            return base.Compare(other)
                   && other.Field.Name == Field.Name
                   && other.IsLastModifiedDate == IsLastModifiedDate
                   && other.FilterType == FilterType
                   && other.FieldValue.Equals(FieldValue);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public string ToString(bool full) {
            // Writes the field name, then the quoted real value, each on its own line; full adds
            // type and search type lines, for example "Qty:", " Value="5"", " type=Field", "
            // searchType=Equal".
            var sb = new StringBuilder();
            sb.AppendFormat("{0}:", Field.Name);
            sb.AppendLine();
            sb.AppendFormat(" Value=\"{0}\"", FieldValue.GetReal());
            sb.AppendLine();
            if (full) {
                sb.AppendFormat(" type={0}", FilterType);
                sb.AppendLine();
                sb.AppendFormat(" searchType={0}", SearchType);
                sb.AppendLine();
            }

            return sb.ToString();
        }

        public override string ToString() {
            return ToString(true);
        }
    }

}
