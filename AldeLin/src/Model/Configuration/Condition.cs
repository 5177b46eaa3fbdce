/*
 * Describes one filter: the source field to test, the value and the filter kind.
 */
namespace AldeLin.Model.Configuration
{
    public class Condition
    {
        public Field SourceField { get; set; }
        public string FilterValue { get; set; }
        public FilterType FilterType { get; set; }
    }
}
