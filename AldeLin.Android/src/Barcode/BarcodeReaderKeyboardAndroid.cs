/*
 * Adapts the shared keyboard-wedge barcode reader to Android. Key events are rebuilt from their
 * type, UniKeyCode value and time, and the maximum time allowed between keystrokes of one barcode
 * is doubled.
 */
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;

namespace AldeLin.Barcode
{
    public class BarcodeReaderKeyboardAndroid : BarcodeReaderKeyboard
    {
        public BarcodeReaderKeyboardAndroid(BarcodeReaderSettingsKeyboard settings)
            : base(settings)
        {
        }

        public override bool HandleKeyEvent(MNKeyEventData keyEventData)
        {
            // Passes a new event to the base reader, built from UniKeyCode.Value rather than the
            // original event object.
            return base.HandleKeyEvent(new MNKeyEventData(keyEventData.EventType, keyEventData.UniKeyCode.Value, keyEventData.Time));
        }

        /// <summary>
        /// Twice the base limit, for example a base value of 50 becomes 100.
        /// </summary>
        protected override long BarcodeMaxTimeDelta
        {
            // a mazile és a c42   idejét meg kell duplázni
            get { return (base.BarcodeMaxTimeDelta) * 2; }
        }
    }
}
