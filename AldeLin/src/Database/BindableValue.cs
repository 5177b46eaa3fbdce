/*
 * Pairs a page field with a filter value and a search type, as one value to bind into a database
 * statement; the FilterCriteria constructor copies the filter's value and search type, and the
 * two-argument one uses Equal.
 */
using AldeLin.Card.FieldValues;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;

namespace AldeLin.Database
{
    public class BindableValue
    {
        public BindableValue(Field field, FilterCriteria filter)
            : this(field, filter.FieldValue, filter.SearchType)
        { }

        public BindableValue(Field field, IFieldValue fieldValue, FilterSearchType searchType)
        {
            Field = field;
            Value = fieldValue;
            SearchType = searchType;
        }

        public BindableValue(Field field, IFieldValue fieldValue)
            : this(field, fieldValue, FilterSearchType.Equal)
        {
        }

        public Field Field { get; private set; }
        public IFieldValue Value { get; private set; }
        public FilterSearchType SearchType { get; private set; }
    }
}
