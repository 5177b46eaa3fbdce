using AldeLin.Model;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Represents the result of checking a barcode against the cache.
    /// </summary>
    public class CacheCheckResult
    {
        /// <summary>
        /// The result values.
        /// </summary>
        public IList<FieldAndValue> Values { get; set; }
        /// <summary>
        /// The external description of the values.
        /// </summary>
        public string Description { get; set; }
    }
}
