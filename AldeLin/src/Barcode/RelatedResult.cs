using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Represents a result which is gotten from a related list
    /// </summary>
    public class RelatedResult
    {
        /// <summary>
        /// The original relation of the result.
        /// </summary>
        public Relation Relation { get; set; }
        /// <summary>
        /// The result values.
        /// </summary>
        public IList<FieldAndValue> Values { get; set; }
        /// <summary>
        /// The external description of the values.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Gets the number of list items in the result.
        /// </summary>
        public int Count => ListItems.Count;

        /// <summary>
        /// Count reads ListItems directly, so ListItems must be set before Count is read or it
        /// throws.
        /// </summary>
        public BarcodeFieldInfo FieldInfo { get; set; }

        public List<ListItem> ListItems { get; set; }
    }
}
