/*
 * Data holder for an update, carrying a key string, a list of key filter criteria and a list of
 * modified values, with no behaviour of its own.
 */
using AldeLin.Model;
using System.Collections.Generic;
namespace AldeLin.WebService.Caller
{
    public class UpdateCardInfo
    {
        public string Key { get; set; }
        public IList<FilterCriteria> KeyFilters { get; set; }
        public IList<FieldAndValueAndOldValue> ModifiedValues { get; set; }
    }
}
