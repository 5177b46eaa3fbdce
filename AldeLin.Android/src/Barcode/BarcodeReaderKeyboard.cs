/*
 * Turns a stream of key events into barcode strings. Each event first passes a timing check that
 * resets all state when the gap since the previous event is too large. An event equal to the
 * previous key-down or key-up is then dropped. While waiting for the prefix, events fill a sliding
 * window that is compared with the configured prefix. Once it matches, events build up until the
 * tail equals the postfix. The key-press events are then translated and joined into the barcode,
 * which is raised through OnTagRead together with a label of the raw characters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;

namespace AldeLin.Barcode
{
	public class BarcodeReaderKeyboard : BarcodeReaderKeyboardBase
	{
		/// <summary>
		/// Milliseconds of the previous event, updated on every call including key-ups. It starts
		/// at 0, so the first event that is not a key-up sees a delta equal to its whole timestamp,
		/// fails the timing check and triggers Reset, which sets the proper starting state.
		/// </summary>
		protected long _LastTime;
		protected MNKeyEventData _PreviousKeyboardEvent;
        protected BarcodeReadState _BarcodeReadState;

        /// <summary>
        /// CheckTimingSimple compares against this property, so a subclass can change the limit by
        /// overriding it.
        /// </summary>
        protected virtual long BarcodeMaxTimeDelta { get { return _Settings.BarcodeMaxTimeDelta; } }

        protected List<MNKeyEventData> _CollectedPrefix = new List<MNKeyEventData>();
        protected List<MNKeyEventData> _ScannedBarcode = new List<MNKeyEventData>();
        public enum BarcodeReadState { WaitingForPrefix, Scanning }

        private BarcodeReaderSettingsKeyboard _Settings;

        public BarcodeReaderKeyboard(BarcodeReaderSettingsKeyboard settings) {
            _Settings = settings;
            _LastTime = 0;
        }

        public override bool HandleKeyEvent(MNKeyEventData keyEventData)
		{
			Trace.LogDebug("BarcodeReaderKeyboard::HandleKeyEvent: Key = " + (char)keyEventData.KeyCode + ", " +
				"KeyCode = " + keyEventData.KeyCode + ", " +
				"EventType = " + keyEventData.EventType + ", " +
				"Time = " + keyEventData.Time.ToString("HH:mm:ss.fff"));

            //Clear buffer if last keypress is too old
            if (!CheckTimingSimple(keyEventData))
            {
                Trace.LogDebug("BarcodeReaderKeyboard::HandleKeyEvent: Timing problem -> clear barcode buffer");
                // After the reset, the current event is still handled as the first event of a new
                // barcode.
                Reset();
            }

			if (keyEventData.EventType == MNKeyEventType.KeyDown || keyEventData.EventType == MNKeyEventType.KeyUp)
			{
                // Only key-down and key-up events are filtered. Repeated key-press events pass,
                // because a scanned code can hold the same character twice.
                if (((_PreviousKeyboardEvent != null) && (keyEventData.Equals(_PreviousKeyboardEvent))))
				{
					Trace.LogDebug("BarcodeReaderKeyboard::HandleKeyEvent: repeating key event found -> IGNORED");
					return false;
				}
            }
            _PreviousKeyboardEvent = keyEventData;
            
            if (_BarcodeReadState == BarcodeReadState.WaitingForPrefix){
                // Prefix events are consumed: this returns true when the prefix completes, and
                // false otherwise.
                AddToPrefix(keyEventData);
                if (PrefixFound())
                {
                    _BarcodeReadState = BarcodeReadState.Scanning;
                    Trace.LogDebug("BarcodeReaderKeyboard::HandleKeyEvent: prefix found");
                    return true;
                }
                Trace.LogDebug("BarcodeReaderKeyboard::HandleKeyEvent: waiting for prefix");
                return false;
            }
            //only other state is scanning
            _ScannedBarcode.Add(keyEventData);
            if (PostfixFound()){
                //found end so process and empty buffer
                StringBuilder barcode = new StringBuilder();
                StringBuilder originalLabel = new StringBuilder();
                //dump prefix (except controls) to original label
                for (int i = 0; i<_CollectedPrefix.Count; i++){
                    // Only key-press events carry the characters, because down and up events would
                    // duplicate them.
                    if (_CollectedPrefix[i].EventType == MNKeyEventType.KeyPress){
                        char c = (char)_CollectedPrefix[i].KeyCode;
                        originalLabel.Append(c);
                    }
                }
                //dump scan text
                for (int i = 0; i< _ScannedBarcode.Count; i++){
                    MNKeyEventData ev = _ScannedBarcode[i];
                    //Only log datastream characters on press not down/up to avoid duplication.
                    if (ev.EventType == MNKeyEventType.KeyPress){
                        char originalChar = (char)ev.KeyCode;
                        if (!char.IsControl(originalChar)){
                            originalLabel.Append((char)originalChar);
                        }
                        //translate original scan value to barcode
                        char barcodeChar = (char)originalChar;
                        // The lookup uses the raw key code. A translation to 0 removes that
                        // character from the barcode but not from the label.
                        if (_Settings.BarcodeTranslations.ContainsKey(_ScannedBarcode[i].KeyCode)) {
                            barcodeChar = (char)_Settings.BarcodeTranslations[(_ScannedBarcode[i].KeyCode)];
                        }
                        //append to barcode
                        if (barcodeChar != 0 && i < (_ScannedBarcode.Count - _Settings.BarcodePostfix.Count)){
                            barcode.Append((char)barcodeChar);
                        }
                    }
                }
                // With no barcode characters, nothing is reset and the state stays Scanning, so
                // later events extend the same buffer.
                if (barcode.Length > 0){
                    Trace.LogDebug("BarcodeReaderKeyboard::SendBarcode: barcode: " + barcode + " - original: " + originalLabel);
                    OnTagRead(barcode.ToString(), null, originalLabel.ToString());
                    Reset();
                    return true;
                } 
            }
            return false;
        }

        protected void AddToPrefix(MNKeyEventData keyEventData){
            if (_Settings.BarcodePrefix.Count == 0){ return; }
            // Keeps only the newest prefix-length events. With a 2-event prefix, the events A, B,
            // C leave the window B, C.
            if (_CollectedPrefix.Count == _Settings.BarcodePrefix.Count){
                _CollectedPrefix.RemoveAt(0);
            }
            _CollectedPrefix.Add(keyEventData);
        }

        public override void Reset(){
            // With no prefix configured, scanning starts at once.
            if (_Settings.BarcodePrefix.Count > 0) {
                _BarcodeReadState = BarcodeReadState.WaitingForPrefix;
            } else {
                _BarcodeReadState = BarcodeReadState.Scanning;
            }
            _CollectedPrefix.Clear();
            _ScannedBarcode.Clear();
            _PreviousKeyboardEvent = null;
        }

        protected bool PrefixFound(){
            // With an empty postfix the prefix never counts as found, so the reader stays in the
            // waiting state.
            if (_Settings.BarcodePrefix.Count == 0 ||  _Settings.BarcodePostfix.Count == 0){ return false; }
            return KeyEventListsAreEqual(_Settings.BarcodePrefix, _CollectedPrefix);
        }

        protected bool PostfixFound(){
            var postfix = _Settings.BarcodePostfix;
            if (_ScannedBarcode.Count < postfix.Count ) { return false; }
            // Takes the newest postfix-length events. With 6 scanned events and a 2-event postfix,
            // this compares indices 4 and 5.
            var ends = _ScannedBarcode.GetRange((_ScannedBarcode.Count - postfix.Count), postfix.Count);
            return KeyEventListsAreEqual(postfix, ends);
        }   

        protected bool CheckTimingSimple(MNKeyEventData keyEventData)
		{
            long time = GetkeyEventDataMSec(keyEventData);
			long timeDelta = time - _LastTime;
			_LastTime = time;
            // Key-ups always pass, yet they still move _LastTime forward, so the next gap is
            // measured from the key-up.
            if (keyEventData.EventType == MNKeyEventType.KeyUp) { return true; }
			Trace.LogDebug("BarcodeReaderHID::checkTimingSimple: timeDelta = " + timeDelta + ", maxTimeDelta = " + _Settings.BarcodeMaxTimeDelta);
			// Strict comparison, so a gap exactly equal to the limit resets the buffer.
			return (timeDelta < BarcodeMaxTimeDelta);
		}

        protected static long GetkeyEventDataMSec(MNKeyEventData keyEventData)
		{
			// One millisecond is 10,000 ticks, so 25,000 ticks give 2 ms after integer division.
			return keyEventData.Time.Ticks/TimeSpan.TicksPerMillisecond;
		}
    }
}
