using AldeLin.Common;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using AldeLin.State;
using System;

namespace AldeLin.Pages
{
    /// <summary>
    /// The field to set focus to when a barcode is scanned 
    /// </summary>
    public class BarcodeFocusedFieldInfo
    {
        /// <summary>
        /// The name
        /// </summary>
        public string FieldName { get; set; }
        /// <summary>
        /// Single or multi set
        /// </summary>
        public BarcodeFocusSetType SetType { get; set; }
    }
}
