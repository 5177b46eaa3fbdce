using AldeLin.Model;
using System.Collections.Generic;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Represents the field selection result
    /// </summary>
    public class FieldSelectionResult
    {
        /// <summary>
        /// The field information.
        /// </summary>
        public BarcodeFieldInfo Info { get; set; }
        /// <summary>
        /// The values.
        /// </summary>
        public IList<FieldAndValue> Values { get; set; }
        /// <summary>
        /// The description of the values.
        /// </summary>
        public string Description { get; set; }
    }
}
