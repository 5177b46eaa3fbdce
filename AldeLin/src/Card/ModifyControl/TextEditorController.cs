/*
 * Runs the text editor dialog for a card item's field. The constructor chooses between barcode
 * device and camera mode and sets the icon, then starts the view with either the field's current
 * text or an empty string and a validator bound to that field. Barcode scans and finished RFID
 * reads, unless read-only, replace the view's text with the scanned value trimmed to the field's
 * data length. RFID reads are turned into barcodes first, and individual RFID reads are only
 * logged.
 */
using AldeLin.Barcode;
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLin.RFID;
using AldeLin.Utils;
using AldeLin.Utils.UI;
using AldeLin.ViewModelController;

namespace AldeLin.Card.ModifyControl
{
    public class TextEditorController : EditorControllerBase, IBarcodeListener
    {
        private Field _Field;
        private bool _IsReadOnly;

        public ITextEditorView TextEditorView
        {
            get { return (ITextEditorView)View; }
        }


        public TextEditorController(CardItem cardItem, bool isReadOnly, bool setToEmpty, System.Func<string, Field, bool> validateFunction) : base(MNPlatform.Inst.ViewFactory.CreateTextEditorView())
        {
            this._Field = cardItem.Field;
            this._IsReadOnly = isReadOnly;
            // Barcode input needs all three: the item must accept barcodes, and the manager must
            // be initialized and enabled.
            var isBarcodeEnabled = cardItem.IsBarcodeable() && BarcodeManager.IsInitialized && BarcodeManager.IsEnabled;
            // The device-scan icon is used only when barcodes are enabled and not in camera mode;
            // in every other case the camera icon is shown.
            var scanningMode = isBarcodeEnabled && !BarcodeManager.IsCameraMode
                ? AppImageType.barcode_scan_device
                : AppImageType.barcode_scanning;
            var modeIcon = IconFactory.Instance.GetAppImagePath(scanningMode, IconViewType.DialogContent);
            // setToEmpty starts the editor blank instead of with the item's current text. The
            // validator lambda captures cardItem, so each check is made against that item's field.
            TextEditorView.Init(setToEmpty ? string.Empty : cardItem.GetTextEdit(), isBarcodeEnabled, this._Field, isReadOnly, (text) => { return validateFunction(text, cardItem.Field); }, modeIcon);
        }

        public override bool HasTextInput { get { return true; } }

        #region IBarcodeListener
        /// <summary>
        /// Camera scans, as device scans, leave the text in read-only mode.
        /// </summary>
        void IBarcodeListener.OnBarcodeScannedByCamera(string barcode)
        {
            Trace.LogInfo("TextEditorController::OnBarcodeScannedByCamera: called");
            if (_IsReadOnly) return;
            TextEditorView.Text = BarcodeHelper.ApplyDataLengthOnBarcodedValue(barcode, _Field);
        }

        void IBarcodeListener.OnBarcodeScannedByDevice(string barcode, string originalCharacters)
        {
            Trace.LogInfo("TextEditorController::OnBarcodeScannedByDevice: called");
            if (_IsReadOnly) return;
            // Replaces rather than appends: the whole text becomes the scanned value adjusted by
            // BarcodeHelper to the field's data length.
            TextEditorView.Text = BarcodeHelper.ApplyDataLengthOnBarcodedValue(barcode, _Field);
        }

        void IBarcodeListener.OnRFIDScanned(System.Collections.Generic.IList<RFIDReadItem> items)
        {
            // Individual reads do nothing; only the closest item at the end of scanning is used.
            Trace.LogInfo("TextEditorController::OnRFIDScanned: called");
        }

        void IBarcodeListener.OnRFIDScanningFinished(RFIDReadItem closestItem)
        {
            Trace.LogInfo("TextEditorController::OnRFIDScanningFinished: called");
            string barcode;
            string originalChars;
            // If no barcode can be taken from the closest item, the text stays unchanged;
            // otherwise the result goes down the same path as a device scan, including the
            // read-only check.
            if (!RFIDHelper.GetBarcodeFromRFIDReadItem(closestItem, out barcode, out originalChars)) return;
            ((IBarcodeListener)this).OnBarcodeScannedByDevice(barcode, originalChars);
        }

        void IBarcodeListener.OnRFIDScanningStarted(System.Action proccesingStarted)
        {
            Trace.LogInfo("TextEditorController::OnRFIDScanningStarted: called");
        }

        RFIDReaderConfig IBarcodeListener.GetRFIDReaderConfig()
        {
            // Asks the reader for inventory-mode reading with no further settings.
            return new RFIDReaderConfig(RFIDReadingMode.Inventory, null);
        }
        #endregion IBarcodeListener
    }
}
