using AldeLin.Common;
using AldeLin.ListAndCard.ActionProcessing;
using AldeLin.Model.Configuration;
using AldeLin.State;

namespace AldeLin.Pages
{
    /// <summary>
    /// Result of a barcode scan
    /// </summary>
    public class BarcodeScannedByDeviceResultOnCard
    {
        /// <summary>
        /// Set focus to this field and this field only
        /// Field must be input enabled
        /// </summary>
        public bool IsSingleFocus { get; set; }
        /// <summary>
        /// The matched Barcode Field
        /// </summary>
        public AldeLin.Model.Configuration.Field BarcodeField { get; set; }
       
    }
}
