/*
 * Pairs predefined and configured criteria lists; the parameterless constructor starts both empty,
 * while the other stores the given lists as passed, nulls included.
 */
using System.Collections.Generic;
using AldeLin.Model;

namespace AldeLin.List.Filter
{
    public class Filters
    {
        public IList<FilterCriteria> Predefined { get; private set; }
        public IList<FilterCriteria> Configured { get; private set; }

        public Filters()
        {
            Predefined = new List<FilterCriteria>();
            Configured = new List<FilterCriteria>();
        }

        public Filters(IList<FilterCriteria> predefined, IList<FilterCriteria> configured)
        {
            Predefined = predefined;
            Configured = configured;
        }
    }
}
