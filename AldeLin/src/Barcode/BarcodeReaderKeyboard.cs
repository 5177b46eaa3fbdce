/*
 * Rebuilds a barcode from a stream of key events. Each event first passes a timing check that
 * clears the buffers when events arrive too far apart, and a KeyDown or KeyUp equal to the
 * previous event is dropped. In WaitingForPrefix, a sliding window of recent events is compared
 * with the configured prefix. Once it matches, Scanning collects events until their tail equals
 * the configured postfix. The KeyPress codes are then translated, the postfix is cut off,
 * OnTagRead is raised and Reset runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AldeLin.Utils;
using System.Linq;
using AldeLin.Common.ViewModelController;
using AldeLin.Settings;

namespace AldeLin.Barcode
{
    public class BarcodeReaderKeyboard : BarcodeReaderKeyboardBase
    {
        #region prefix/postfix

        /// <summary>
        /// Largest allowed gap, in milliseconds, between events of one scan; this matches the units
        /// of GetkeyEventDataMSec.
        /// </summary>
        protected virtual long BarcodeMaxTimeDelta => _Settings.BarcodeMaxTimeDelta;

        protected long _LastTime;

        protected List<MNKeyEventData> _CollectedPrefix = new List<MNKeyEventData>();
        protected List<MNKeyEventData> _ScannedBarcode = new List<MNKeyEventData>();

        protected MNKeyEventData _PreviousKeyboardEvent;

        public enum BarcodeReadState
        {
            WaitingForPrefix,
            Scanning
        }

        /// <summary>
        /// Starts in WaitingForPrefix whatever the settings. Because _LastTime starts at 0, the
        /// first event other than KeyUp fails the timing check, and Reset then picks Scanning when
        /// no prefix is configured.
        /// </summary>
        protected BarcodeReadState _BarcodeReadState = BarcodeReadState.WaitingForPrefix;
        private BarcodeReaderSettingsKeyboard _Settings;

        public BarcodeReaderKeyboard(BarcodeReaderSettingsKeyboard settings)
        {
            _LastTime = 0;
            _Settings = settings;
        }

        public override bool HandleKeyEvent(MNKeyEventData keyEventData)
        {
            if (!CheckTimingSimple(keyEventData))
            {
                Trace.LogDebug("BarcodeReaderKeyboard::HandleKeyEvent: Timing problem -> clear barcode buffer");
                Reset();
            }

            if (keyEventData.EventType == MNKeyEventType.KeyDown || keyEventData.EventType == MNKeyEventType.KeyUp)
            {
                 // Equality is by MNKeyEventData.Equals; KeyPress events are never dropped here.
                 if (_PreviousKeyboardEvent != null && keyEventData.Equals(_PreviousKeyboardEvent))
                 {
                     Trace.LogDebug("BarcodeReaderKeyboard::HandleKeyEvent: repeating key event found -> IGNORED");
                     return false; // ignore repeating events
                 }
            }

            _PreviousKeyboardEvent = keyEventData;

            // Normal processing...

            if (_BarcodeReadState == BarcodeReadState.WaitingForPrefix)
            {
                this.AddToPrefix(keyEventData);

                // Returns true on the event that completes the prefix and false while still
                // waiting.
                if (PrefixFound())
                {
                    this._BarcodeReadState = BarcodeReadState.Scanning;
                    Trace.LogDebug("BarcodeReaderKeyboard::HandleKeyEvent: prefix found");
                    return true;
                }
                Trace.LogDebug("BarcodeReaderKeyboard::HandleKeyEvent: waiting for prefix");
                return false;
            }

            // we're in scanning mode
            this._ScannedBarcode.Add(keyEventData);
            if (PostfixFound())
            {
                // we're done
                StringBuilder barcode = new StringBuilder();
                StringBuilder foundOriginalCharacters = new StringBuilder();
                // Prefix KeyPress characters count only as original characters, never as barcode
                // text.
                for (int i = 0; i < _CollectedPrefix.Count; i++)
                {
                    // prefix is collected to include in the original characters...
                    if (_CollectedPrefix[i].EventType == MNKeyEventType.KeyPress)
                    {
                        char c = (char)_CollectedPrefix[i].KeyCode;
                        foundOriginalCharacters.Append(c);
                    }
                }

                for (int i = 0; i < _ScannedBarcode.Count; i++)
                {
                    if (_ScannedBarcode[i].EventType == MNKeyEventType.KeyPress)
                    {
                        char c = (char)_ScannedBarcode[i].KeyCode;
                        if (!Char.IsControl(c)) // control characters are not written in the Original Characters (CharOrgString)
                            foundOriginalCharacters.Append(c);
                        char toAdd = c;
                        // A translation maps one key code to another; mapping to 0 drops the
                        // character from the barcode.
                        if (_Settings.BarcodeTranslations.ContainsKey(_ScannedBarcode[i].KeyCode))
                            toAdd = (char)_Settings.BarcodeTranslations[_ScannedBarcode[i].KeyCode];
                        // Indices count all scanned events, so the last BarcodePostfix.Count
                        // events are left out. Example: with a one-event postfix and the events
                        // '1', '2' and the postfix, only indices 0 and 1 qualify, giving "12".
                        if (toAdd != '\0' && i < (_ScannedBarcode.Count - _Settings.BarcodePostfix.Count))
                            barcode.Append(toAdd);
                    }
                }

                // When nothing is left after translation, no read is raised and the buffers are
                // kept.
                if (barcode.Length > 0)
                {
                    Trace.LogDebug("BarcodeReaderKeyboard::SendBarcode: barcode: " + barcode + " - original: " + foundOriginalCharacters.ToString());
                    OnTagRead(barcode.ToString(), null, foundOriginalCharacters.ToString());
                    Reset();
                    return true; // this is status
                }
            }

            return false;
        }

        protected void AddToPrefix(MNKeyEventData keyEventData)
        {
            if ( _Settings.BarcodePrefix.Count == 0)
                return;

            // Keeps only as many of the latest events as the prefix has: with a two-event prefix,
            // [a, b] plus c becomes [b, c].
            if (_CollectedPrefix.Count == _Settings.BarcodePrefix.Count)
                _CollectedPrefix.RemoveAt(0);

            _CollectedPrefix.Add(keyEventData);
        }

        public override void Reset()
        {
            if (_Settings.BarcodePrefix.Count > 0)
                _BarcodeReadState = BarcodeReadState.WaitingForPrefix;
            else
                _BarcodeReadState = BarcodeReadState.Scanning;

            _CollectedPrefix.Clear();
            _ScannedBarcode.Clear();
            
            _PreviousKeyboardEvent = null;
        }
        protected bool PrefixFound()
        {
            // if no prefix or no postfix sequence is defined, nothing suggests any special sequence start...
            if (_Settings.BarcodePrefix.Count == 0 || _Settings.BarcodePostfix.Count == 0)
                return false;

            // A prefix configured without a postfix therefore never starts a scan.
            return KeyEventListsAreEqual(_Settings.BarcodePrefix, _CollectedPrefix);
        }

        protected bool PostfixFound()
        {
            var barcodePostfix = _Settings.BarcodePostfix;

            // not enought
            if (_ScannedBarcode.Count < barcodePostfix.Count)
                return false;

            // Compares only the newest events, as many as the postfix has.
            var cpy = _ScannedBarcode.GetRange(_ScannedBarcode.Count - barcodePostfix.Count, barcodePostfix.Count);
            return KeyEventListsAreEqual(barcodePostfix, cpy);
        }

        protected bool CheckTimingSimple(MNKeyEventData keyEventData)
        {
            long time = GetkeyEventDataMSec(keyEventData);
            long timeDelta = time - this._LastTime;
            // _LastTime moves on every event, KeyUp included, so the next gap is measured from it;
            // a gap equal to the limit fails.
            this._LastTime = time;
            if (keyEventData.EventType == MNKeyEventType.KeyUp)
                return true; // key up is always timing safe!

            return timeDelta < this.BarcodeMaxTimeDelta;
        }

        protected static long GetkeyEventDataMSec(MNKeyEventData keyEventData)
        {
            // Ticks are 100 ns units, so dividing by 10,000 gives milliseconds, e.g. 25,000,000
            // ticks is 2,500 ms.
            return keyEventData.Time.Ticks /*n100 ns*/ / 1000 /*100 ns -> 1 ms*/ / 10;
        }

        #endregion
    }
}
