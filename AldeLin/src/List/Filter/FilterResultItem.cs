/*
 * Immutable record of one field's filter outcome: its value, its search type, whether it is
 * enabled and whether it failed validation, all fixed at construction.
 */
using AldeLin.Model.Configuration;
using AldeLin.Model;

namespace AldeLin.List.Filter
{
    public class FilterResultItem
    {
        public Field Field { get; private set; }
        public string Value { get; private set; }
        public bool Enabled { get; private set; }
        public FilterSearchType SearchType { get; private set; }
        public bool IsError { get; private set; }

        public FilterResultItem(Field field, string value, FilterSearchType searchType, bool enabled, bool isError)
        {
            Field = field;
            Value = value;
            SearchType = searchType;
            Enabled = enabled;
            IsError = isError;
        }
    }
}
