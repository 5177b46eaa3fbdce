/*
 * Walks a user through setting up a barcode reader, either one that types like a keyboard or a
 * serial one, learning from test scans which key events frame a barcode and how scanned characters
 * map to intended ones. Key events arrive through OnKeyEventOccured and are recorded in
 * _KeyEventDataList during the keyboard scan steps. OnContinueClicked runs either from the view's
 * button or when the recorded tail matches the learned postfix; it validates the current step and
 * calls GoToStep to move on or to repeat. FindBestMatch and CompareStrings align each scan against
 * a known test string and build up character translations in _BarcodeTranslationsTemp across
 * steps. DetectPrefixPostfix runs after the digit scan to cut out the prefix and postfix event
 * sequences, and FinishWizard copies the learned values into the public result properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Common.ViewModelController;
using AldeLin.Utils;
using AldeLin.ViewModelController;

using Strings = AldeLin.Resources.Strings.Strings;

namespace AldeLin.Settings
{
    public class BarcodeConfigurationController : ControllerBase
    {
        // Controller properties
        IBarcodeConfigurationView _View;
        /// <summary>
        /// Current wizard step. OnKeyEventOccured reads it to decide whether to record events, and
        /// GoToStep sets it only after the view has been updated.
        /// </summary>
        public BarcodeConfigStep BarcodeConfigStep { get; private set; }

        // Configuration result properties
        public List<MNKeyEventData> BarcodePrefix { get; private set; }
        /// <summary>
        /// Key events recorded after the barcode in the number scan. Once this is set,
        /// OnKeyEventOccured treats a recorded tail equal to it as the end of a scan and continues
        /// automatically.
        /// </summary>
        public List<MNKeyEventData> BarcodePostfix { get; private set; }
        public SerialSettings SerialSettings { get; private set; }
        /// <summary>
        /// Serial mode only: the text before and after the " 1234567890 " test pattern, cut from
        /// the textbox in the ScanSerial step.
        /// </summary>
        public string BarcodePrefixSerial { get; private set; }
        public string BarcodePostfixSerial { get; private set; }
        public long BarcodeMaxTimeDelta { get; private set; }
        /// <summary>
        /// Maps a scanned character code to an intended character code. A value of 0 marks a key
        /// seen after the barcode whose translation is still open.
        /// </summary>
        public Dictionary<int, int> BarcodeTranslations { get; private set; }

        // Local temp variables
        private List<MNKeyEventData> _KeyEventDataList = new List<MNKeyEventData>();
        /// <summary>
        /// Builds up translations over all steps and is not cleared anywhere in this class, so each
        /// later step must agree with every earlier one.
        /// </summary>
        private Dictionary<int, int> _BarcodeTranslationsTemp = new Dictionary<int, int>();
        private string _BarcodeFromKeyPressedEvents;
        /// <summary>
        /// Running maximum of event gaps in milliseconds. It starts at 100, and GetMaxTimeDelta
        /// never returns less than it, so it can only grow.
        /// </summary>
        private long _BarcodeMaxTimeDeltaTemp = 100;
        /// <summary>
        /// Last event seen; used to drop repeated KeyDown or KeyUp events.
        /// </summary>
        private MNKeyEventData _PreviousKeyboardEvent;
        private bool _IsSerial;
        private bool _IsShortcutEnabled;

        /// <summary>
        /// The view gets OnContinueClicked as its continue callback before the first GoToStep,
        /// which already calls into the view. Serial mode starts at InitSerial; keyboard mode
        /// starts directly at the digit scan.
        /// </summary>
        public BarcodeConfigurationController(IBarcodeConfigurationView view, bool isSerial, bool isShortcutEnabled)
            : base(view)
        {
            _View = view;
            _IsShortcutEnabled = isShortcutEnabled;
            _View.Init(isSerial, OnContinueClicked);
            _IsSerial = isSerial;
            GoToStep(_IsSerial ? BarcodeConfigStep.InitSerial : BarcodeConfigStep.ScanBarcodeNumbers, true);
        }

        private void GoToStep(BarcodeConfigStep step, bool clearBarcode)
        {
            // Taken before ClearBarcode so that the gaps of the scan just finished still count;
            // clearing first would lose them.
            _BarcodeMaxTimeDeltaTemp = GetMaxTimeDelta();

            if (clearBarcode)
            {
                ClearBarcode();
            }

            // Steps without a case below, such as InitSerial, show an empty prompt.
            string infoText = "";

            switch (step)
            {
                case BarcodeConfigStep.ScanSerial:
                    infoText = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_NUMBERS;
                    break;
                case BarcodeConfigStep.ScanBarcodeNumbers:
                    infoText = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_NUMBERS;
                    break;
                case BarcodeConfigStep.ScanBarcodeLowerCase:
                    infoText = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_LOWERCASE;
                    break;
                case BarcodeConfigStep.ScanBarcodeUpperCase:
                    infoText = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_UPPERCASE;
                    break;
                case BarcodeConfigStep.ScanBarcodeSpecial:
                    infoText = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_SPECIAL;
                    break;
                case BarcodeConfigStep.ScanBarcodeCustom:
                    infoText = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_CUSTOM;
                    break;
                case BarcodeConfigStep.CorrectBarcodeCustom:
                    infoText = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_CORRECT_CUSTOM;
                    break;
                case BarcodeConfigStep.Finished:
                    infoText = Strings.SETTINGS_BARCODE_CONFIG_FINISHED;
                    break;
            }

            // Skip is offered for the special-character and custom steps because an empty scan is
            // accepted there: FindBestMatch passes with canSkipStep for the special step, and an
            // empty custom scan finishes the wizard.
            string okText = (step == BarcodeConfigStep.ScanBarcodeCustom) || (step == BarcodeConfigStep.ScanBarcodeSpecial) ? Strings.SETTINGS_BARCODE_CONFIG_SKIP : Strings.SETTINGS_BARCODE_CONFIG_CONTINUE;

            _View.SetBarcodeConfigStep(step, infoText, okText, step != BarcodeConfigStep.CorrectBarcodeCustom);

            SetFocusToTextbox();
            // Set last, after the view has switched, because OnKeyEventOccured uses it to decide
            // whether to record.
            BarcodeConfigStep = step;
        }

        /// <summary>
        /// Validates the scan of the current step and moves on when it succeeds. Failures inside
        /// FindBestMatch already restore the step, so most cases need no else branch. Called by the
        /// view's button and by OnKeyEventOccured when a postfix is recognised.
        /// </summary>
        private void OnContinueClicked()
        {
            switch (BarcodeConfigStep)
            {
                case BarcodeConfigStep.InitSerial:
                    // If entering the serial scan step throws, the error is reported as a port
                    // that cannot be opened and the wizard stays at InitSerial.
                    try
                    {
                        GoToStep(BarcodeConfigStep.ScanSerial, true);
                    }
                    catch (Exception e)
                    {
                        Trace.LogError(e);
                        MNPlatform.Inst.MessageBoxHelper.Show(Strings.ERROR_TITLE, "Can not open Serial port!");
                    }
                    break;
                case BarcodeConfigStep.ScanSerial:
                   
                    // Serial mode reads the textbox, because OnKeyEventOccured records nothing in
                    // this step. Example: the text "AB 1234567890 Z" holds the 12-character
                    // pattern once, at index 2, which gives the prefix "AB" and, from index 14,
                    // the postfix "Z".
                    string pattern = " 1234567890 ";
                    int indexOf0123 = _View.BarcodeText.IndexOf(pattern);
                    int lastIndexOf0123 = _View.BarcodeText.LastIndexOf(pattern);

                    if (indexOf0123 == -1 || indexOf0123 != lastIndexOf0123)
                    {
                        // string not found or more than one time found
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_DOES_NOT_MATCH, SetFocusToTextbox, this);
                        GoToStep(BarcodeConfigStep.InitSerial, true);
                    }
                    else
                    {
                        // string found - translations okay
                        BarcodePrefixSerial = _View.BarcodeText.Substring(0, indexOf0123);
                        BarcodePostfixSerial = _View.BarcodeText.Substring(indexOf0123 + pattern.Length);
                        SerialSettings = _View.SerialSettings;

                        FinishWizard();
                    }
                    break;
                case BarcodeConfigStep.ScanBarcodeNumbers:
                    // The spaces must match exactly in CompareStrings, and they alone give 2 of 12
                    // = 0.167, so 0.15 accepts a scan in which every digit is translated.
                    if (FindBestMatch(" 1234567890 ", 0.15, false))
                    {
                        // Barcode detected, try to find prefix and postfix

                        if (DetectPrefixPostfix())
                            GoToStep(BarcodeConfigStep.ScanBarcodeLowerCase, true);
                        else
                            // Failed to find a prefix and postfix which fits the scanned barcode reader event list
                            GoToStep(BarcodeConfigStep.ScanBarcodeNumbers, true);
                    }                  
                    break;
                case BarcodeConfigStep.ScanBarcodeLowerCase:
                    // A ratio of 0.6 over 26 letters needs at least 16 untranslated characters,
                    // since 15/26 is only 0.577.
                    if (FindBestMatch("abcdefghijklmnopqrstuvwxyz", 0.6, false))
                    {
                        GoToStep(BarcodeConfigStep.ScanBarcodeUpperCase, true);
                    }
                    break;
                case BarcodeConfigStep.ScanBarcodeUpperCase:
                    if (FindBestMatch("ABCDEFGHIJKLMNOPQRSTUVWXYZ", 0.6, false))
                    {
                        GoToStep(BarcodeConfigStep.ScanBarcodeSpecial, true);
                    }
                    break;
                case BarcodeConfigStep.ScanBarcodeSpecial:
                    // Threshold 0 and skippable: any alignment without a space mismatch is
                    // accepted, and an empty scan simply leaves the step.
                    if (FindBestMatch("#<>&@?='\" +-*/,.%;:{}()", 0, true))
                    {
                        GoToStep(BarcodeConfigStep.ScanBarcodeCustom, true);
                    }
                    break;
                case BarcodeConfigStep.ScanBarcodeCustom:
                    // The events are kept for the next step, where the user corrects the textbox
                    // to what the barcode should read.
                    _BarcodeFromKeyPressedEvents = GetStringFromKeyPressEvents(_KeyEventDataList, true);

                    if (string.IsNullOrEmpty(_BarcodeFromKeyPressedEvents))
                    {
                        // Scanned barcode is empty
                        FinishWizard();
                    }
                    else
                    {
                        // Passing false for clearBarcode keeps the recorded events, which
                        // FindBestMatch then compares with the corrected text in
                        // CorrectBarcodeCustom.
                        GoToStep(BarcodeConfigStep.CorrectBarcodeCustom, false);
                    }
                    break;
                case BarcodeConfigStep.CorrectBarcodeCustom:
                    // If this fails, FindBestMatch sends the wizard back to ScanBarcodeCustom with
                    // a cleared scan.
                    if (FindBestMatch(_View.BarcodeText, 0, true))
                    {
                        FinishWizard();
                    }
                    break;
            }

            // Refocuses after every outcome so the next scan goes into the textbox.
            SetFocusToTextbox();
        }

        /// <summary>
        /// GoToStep runs first and does not clear, so the gaps of the last scan still enter
        /// _BarcodeMaxTimeDeltaTemp. Keyboard mode then doubles that value (for example, 120 ms
        /// becomes 240 ms), while serial mode keeps it as is. BarcodeTranslations gets the same
        /// dictionary instance as the temp field.
        /// </summary>
        private void FinishWizard()
        {
            GoToStep(BarcodeConfigStep.Finished, false);

            // Finish scanning
            // Write values to the outgoing properties
            BarcodeMaxTimeDelta = _IsSerial ? _BarcodeMaxTimeDeltaTemp : Math.Max(_BarcodeMaxTimeDeltaTemp * 2, 100);
            BarcodeTranslations = _BarcodeTranslationsTemp;
        }

        /// <summary>
        /// if prefix or postfix detection failed, false is returned
        /// </summary>
        private bool DetectPrefixPostfix()
        {
            // Runs after FindBestMatch has accepted the digit scan and set the textbox to the
            // matched raw window, so the text is normally a substring of the filtered scan. Every
            // failure shows an error, puts the full scan text back and returns false.
            if (string.IsNullOrEmpty(_View.BarcodeText) || !_BarcodeFromKeyPressedEvents.Contains(_View.BarcodeText))
            {
                // String is empty or contains special chars not on keyboard
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_INVALID_BARCODE_STRING, null, this);
                _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                return false;
            }

            // Detect prefix
            int indexAfterPrefix = -1;

            // Starts at int.MaxValue and is replaced by the index of the last barcode KeyPress
            // once the count reaches the text length.
            int indexAfterBarcode = int.MaxValue;
            for (int index = 0; index < _KeyEventDataList.Count; index++)
            {
                if (_KeyEventDataList[index].EventType == MNKeyEventType.KeyPress)
                {
                    // Control characters are not filtered here, so the barcode start is the first
                    // KeyPress whose following key presses reproduce the textbox text exactly.
                    if (GetStringFromKeyPressEvents(_KeyEventDataList.GetRange(index, _KeyEventDataList.Count - index), false).StartsWith(_View.BarcodeText))
                    {
                        indexAfterPrefix = index;
                        break;
                    }
                }
            }

            if (indexAfterPrefix == -1)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_INVALID_BARCODE_STRING, null, this);
                _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                return false;
            }
            else
            {
                int barcodeCharCount = 0;

                // Counts key presses from the barcode start; with a 12-character text, the index
                // of the 12th KeyPress is stored.
                for (int index = indexAfterPrefix; index < _KeyEventDataList.Count; index++)
                {
                    if (_KeyEventDataList[index].EventType == MNKeyEventType.KeyPress)
                    {
                        barcodeCharCount += 1;

                        if (barcodeCharCount == _View.BarcodeText.Length)
                        {
                            indexAfterBarcode = index;
                            break;
                        }
                    }
                }
            }

            int indexOfLastPrefixChar = -1;
            // Walks back over the KeyDown events that belong to the first barcode characters, so
            // the prefix ends at the last event before the barcode that is not a KeyDown.
            for (int index = indexAfterPrefix - 1; index >= 0; index--)
            {
                if (_KeyEventDataList[index].EventType != MNKeyEventType.KeyDown)
                {
                    indexOfLastPrefixChar = index;
                    break;
                }
            }

            // A prefix is required only when shortcuts are enabled; otherwise an empty prefix is
            // allowed.
            if (indexOfLastPrefixChar == -1 && _IsShortcutEnabled)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NO_PREFIX, null, this);
                _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                return false;
            }
            else if (indexOfLastPrefixChar != -1)
            {
                // Finished prefix detection
                // Write list of prefix key events before the barcode to the output
                BarcodePrefix = _KeyEventDataList.GetRange(0, indexOfLastPrefixChar + 1);
            }
            else
            {
                BarcodePrefix = new List<MNKeyEventData>();
            }

            // Detect postfix
            int lastOccurenceOfLastBarcodeCharBeforeBarcode = -1;
            // Looks between the prefix and the barcode end for a KeyDown with the same key code as
            // the last barcode KeyPress. If one is found, the postfix starts after the matching
            // KeyUp that follows the barcode, so that release is not counted as part of the
            // postfix.
            for (int index = indexAfterBarcode - 1; index >= indexOfLastPrefixChar + 1; index--)
            {
                if (_KeyEventDataList[index].EventType == MNKeyEventType.KeyDown && _KeyEventDataList[index].KeyCode == _KeyEventDataList[indexAfterBarcode].KeyCode)
                {
                    lastOccurenceOfLastBarcodeCharBeforeBarcode = index;
                    break;
                }
            }

            int indexAfterPostfix = -1;
            // Without such a KeyDown, the postfix starts right after the last barcode KeyPress.
            if (lastOccurenceOfLastBarcodeCharBeforeBarcode == -1)
            {
                indexAfterPostfix = indexAfterBarcode + 1;
            }

            for (int index = indexAfterBarcode + 1; index < _KeyEventDataList.Count; index++)
            {
                if (lastOccurenceOfLastBarcodeCharBeforeBarcode != -1 && _KeyEventDataList[index].KeyCode == _KeyEventDataList[lastOccurenceOfLastBarcodeCharBeforeBarcode].KeyCode && _KeyEventDataList[index].EventType == MNKeyEventType.KeyUp)
                {
                    indexAfterPostfix = index + 1;
                    break;
                }
                // Every KeyPress passed on the way is stored with the value 0. A later step that
                // yields a different translation for that key then fails the consistency check in
                // FindBestMatch.
                switch (_KeyEventDataList[index].EventType)
                {
                    case MNKeyEventType.KeyPress:
                        // translation still needs to be determined
                        _BarcodeTranslationsTemp[_KeyEventDataList[index].KeyCode] = 0;
                        break;
                }
            }

            // A postfix needs at least one event at or after its start index.
            if (indexAfterPostfix == -1 || indexAfterPostfix >= _KeyEventDataList.Count)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NO_POSTFIX, null, this);
                _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                return false;
            }
            else
            {
                var firstPrefixEvent = BarcodePrefix.FirstOrDefault(k => (k.EventType == MNKeyEventType.KeyPress));
                if (firstPrefixEvent != null)
                {
                    // The first character typed by the prefix is upper-cased, so 'a' becomes 65
                    // ('A'), and then checked against global shortcut keys when shortcuts are
                    // enabled.
                    int prefixChar = (char.ToUpper((char)firstPrefixEvent.KeyCode));

                    if (SessionManager.Instance.ShortcutSettingsManager.GetGlobal(prefixChar).HasValue && _IsShortcutEnabled)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_SHORTCUT_GLOBAL_ALREADY_EXISTS, null, this);
                        _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                        return false;
                    }
                    else
                    {
                        bool answer = false;
                        // answer is read right after the call returns, so only a callback invoked
                        // during the call counts. The step fails when the manager returns true
                        // without having called it.
                        if (_IsShortcutEnabled && SessionManager.Instance.ShortcutSettingsManager.CheckAndDeleteLocalShortcutsIfNeeded(prefixChar, () => answer = true) && !answer)
                        {
                            _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                            return false;
                        }
                    }
                }

                // postfix is okay
                List<MNKeyEventData> localPostfix = _KeyEventDataList.GetRange(indexAfterPostfix, _KeyEventDataList.Count - indexAfterPostfix);

                // if postfix is different to prefix
                for (int index = 0; index < _KeyEventDataList.Count - 1; index++)
                {
                    // Slides a window of the postfix's length so that it ends at each index before
                    // the last event. With 10 events and a 2-event postfix, the windows start at 0
                    // to 7. Any earlier copy of the postfix is rejected, because OnKeyEventOccured
                    // would continue as soon as that copy arrived.
                    if ((index >= (localPostfix.Count - 1)) && Enumerable.SequenceEqual(_KeyEventDataList.GetRange(index - localPostfix.Count + 1, localPostfix.Count), localPostfix))
                    {
                        // Prefix and postfix are equal, which is impossible
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NO_POSTFIX, null, this);
                        _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                        return false;
                    }
                }

                // Finished postfix detection
                BarcodePostfix = localPostfix;

                // Set the timeout to be twice the time of the largest gap detected while wizard was running
                BarcodeMaxTimeDelta = Math.Max(GetMaxTimeDelta() * 2, 100);

                return true;
            }
        }

        /// <summary>
        /// Largest gap in milliseconds between neighbouring recorded events, taken over pairs from
        /// the start up to the second-to-last event, and never below _BarcodeMaxTimeDeltaTemp.
        /// Example: events at 0, 30, 250 and 260 ms give gaps of 30 and 220, so the result is
        /// max(220, 100) = 220 with the initial temp value.
        /// </summary>
        private long GetMaxTimeDelta()
        {
            long maxTimeDelta = 0;

            for (int index = 1; index < _KeyEventDataList.Count - 1; index++)
            {
                // Abs makes out-of-order timestamps count as positive gaps.
                long localTimeDelta = (long)Math.Abs((_KeyEventDataList[index].Time - _KeyEventDataList[index - 1].Time).TotalMilliseconds);
                if (localTimeDelta > maxTimeDelta)
                    maxTimeDelta = localTimeDelta;
            }

            return Math.Max(maxTimeDelta, _BarcodeMaxTimeDeltaTemp);
        }

        /// <summary>
        /// Records key events during the keyboard scan steps and continues automatically when the
        /// learned postfix arrives; returns false on every path.
        /// </summary>
        protected override bool OnKeyEventOccured(MNKeyEventData keyEventData)
        {
            Trace.LogDebug("BarcodeConfigurationController::HandleKeyEvent: Key = " + ((char)keyEventData.KeyCode) + ", KeyCode = " + keyEventData.KeyCode.ToString() + ", type = " + keyEventData.EventType);

            // When a Unicode code is present, it overwrites KeyCode on the passed event, so the
            // recorded list and all later comparisons use it.
            if (keyEventData.UniKeyCode != null)
            {
                keyEventData.KeyCode = (int)keyEventData.UniKeyCode;
            }

            // Only a KeyDown or KeyUp equal to the previous event is dropped. KeyPress events
            // always pass, and any event in between resets the comparison.
            if (keyEventData.EventType == MNKeyEventType.KeyDown || keyEventData.EventType == MNKeyEventType.KeyUp)
            {
                if (_PreviousKeyboardEvent != null && keyEventData.Equals(_PreviousKeyboardEvent))
                    return false;
            }
            _PreviousKeyboardEvent = keyEventData;

            // The serial, correction and finished steps record nothing, so the event list stays as
            // it was.
            if (BarcodeConfigStep != BarcodeConfigStep.CorrectBarcodeCustom &&
                BarcodeConfigStep != BarcodeConfigStep.Finished &&
                BarcodeConfigStep != BarcodeConfigStep.InitSerial &&
                BarcodeConfigStep != BarcodeConfigStep.ScanSerial)
            {
                // A pause of more than one second after the last recorded event starts a new scan,
                // so a retried scan replaces the earlier one.
                if (_KeyEventDataList.Count > 0 && (keyEventData.Time - _KeyEventDataList.Last().Time) > new TimeSpan(0, 0, 1))
                    ClearBarcode();

                _KeyEventDataList.Add(keyEventData);

                if (keyEventData.EventType == MNKeyEventType.KeyPress)
                {
                    // The textbox mirrors the scan with control characters stripped.
                    _View.BarcodeText = GetStringFromKeyPressEvents(_KeyEventDataList, true);
                }

                // The digit scan is left out because BarcodePostfix is learned only at its end.
                if (BarcodeConfigStep != BarcodeConfigStep.ScanBarcodeNumbers)
                { 
                    // More events than the postfix has are needed, so a scan made of the postfix
                    // alone does not continue.
                    if (_KeyEventDataList.Count > BarcodePostfix.Count)
                    {
                        if (BarcodeReaderKeyboardBase.KeyEventListsAreEqual(_KeyEventDataList.GetRange(_KeyEventDataList.Count - BarcodePostfix.Count, BarcodePostfix.Count), BarcodePostfix))
                        {
                            // Continues exactly as the button would, with the postfix still in the
                            // recorded list.
                            OnContinueClicked();
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Joins the characters of KeyPress events in order; with checkIsControl set, control
        /// characters are dropped. Example: presses of 'A', 13 and 'B' give "AB" when checking, and
        /// 'A', carriage return, 'B' when not.
        /// </summary>
        private string GetStringFromKeyPressEvents(List<MNKeyEventData> list, bool checkIsControl)
        {
            string result = string.Empty;
            foreach (var keyEvent in list)
            {
                if (keyEvent.EventType == MNKeyEventType.KeyPress)
                {
                    char ch = (char)keyEvent.KeyCode;
                    if (!checkIsControl || !char.IsControl(ch))
                        result += ch;
                }
            }

            return result;
        }

        public override bool HasTextInput
        {
            get
            {
                return true;
            }
        }

        private void SetFocusToTextbox()
        {
            _View.SetFocusToBarcodeTextBox();
        }

        /// <summary>
        /// Aligns the expected test string with the filtered scan at every offset, keeps the best
        /// one and merges its translations into _BarcodeTranslationsTemp. Every failure shows an
        /// error, restarts the step with a cleared scan (CorrectBarcodeCustom restarts
        /// ScanBarcodeCustom) and returns false. On success, the textbox shows the matched raw
        /// window.
        /// </summary>
        private bool FindBestMatch(string expected, double minMatchRatio, bool canSkipStep)
        {
            _BarcodeFromKeyPressedEvents = GetStringFromKeyPressEvents(_KeyEventDataList, true);

            if (string.IsNullOrEmpty(_BarcodeFromKeyPressedEvents))
            {
                // Emtpy barcode -> show error message
                if (canSkipStep)
                {
                    // Leave the step without translation detection
                    return true;
                }
                else
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NO_BARCODE_SCANNED, SetFocusToTextbox, this);
                    GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom ? BarcodeConfigStep.ScanBarcodeCustom : BarcodeConfigStep, true);
                    return false;
                }
            }

            // Compare scanned barcode to expected string
            if (_BarcodeFromKeyPressedEvents.Length < expected.Length)
            {
                // String too short
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_TOO_SHORT, SetFocusToTextbox, this);
                GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom ? BarcodeConfigStep.ScanBarcodeCustom : BarcodeConfigStep, true);
                return false;
            }

            int offset = 0;
            // Starts at -1 so that when every offset fails the space check, even a threshold of 0
            // rejects the scan.
            double bestMatchRatio = -1;
            var foundTranslations = new List<KeyValuePair<int, int>>();

            for (int tempOffset = 0; tempOffset <= (_BarcodeFromKeyPressedEvents.Length - expected.Length); tempOffset++)
            {
                double matchRatio = 0;
                bool allSpacesFound;
                List<KeyValuePair<int, int>> localTranslations = CompareStrings(expected, _BarcodeFromKeyPressedEvents, tempOffset, out matchRatio, out allSpacesFound);

                if (!allSpacesFound)
                    continue;

                // Offset 0 is taken whenever its spaces match. Later offsets replace it only with
                // a strictly higher ratio, so a tie keeps the earliest offset.
                if (tempOffset == 0 || matchRatio > bestMatchRatio)
                {
                    foundTranslations = localTranslations;
                    offset = tempOffset;
                    bestMatchRatio = matchRatio;
                }
            }

            if (bestMatchRatio < minMatchRatio)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_DOES_NOT_MATCH, SetFocusToTextbox, this);
                GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom ? BarcodeConfigStep.ScanBarcodeCustom : BarcodeConfigStep, true);
                return false;
            }
            else
            {
                // Now check found translations for consistency
                foreach (var keyValue in foundTranslations)
                {
                    // check if this key has been translated before - translation has to be the same!
                    if (_BarcodeTranslationsTemp.ContainsKey(keyValue.Key) && _BarcodeTranslationsTemp[keyValue.Key] != keyValue.Value)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(string.Format(Strings.SETTINGS_BARCODE_CONFIG_MULTIPLE_TRANSLATIONS_FOUND, (char)keyValue.Key, (char)_BarcodeTranslationsTemp[keyValue.Key], (char)keyValue.Value), SetFocusToTextbox, this);
                        GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom ? BarcodeConfigStep.ScanBarcodeCustom : BarcodeConfigStep, true);
                        return false;
                    }

                    // check if this key is translated to another key in this step
                    var result = foundTranslations.Where(kv => ((kv.Key == keyValue.Key) && (kv.Value != keyValue.Value))).ToList();
                    // Catches one scanned key mapped to two expected characters within this scan,
                    // for example '!' found where both '1' and '2' were expected.
                    if (result.Count > 0)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(string.Format(Strings.SETTINGS_BARCODE_CONFIG_MULTIPLE_TRANSLATIONS_FOUND, (char)keyValue.Key, (char)result[0].Value, (char)keyValue.Value), SetFocusToTextbox, this);
                        GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom ? BarcodeConfigStep.ScanBarcodeCustom : BarcodeConfigStep, true);
                        return false;
                    }
                }

                // Save change translations
                foreach (var pair in foundTranslations)
                {
                    // Written only after all checks pass, so a rejected scan leaves earlier
                    // translations untouched.
                    _BarcodeTranslationsTemp[pair.Key] = pair.Value;
                }

                // Shows the raw scanned window, not the translated text, so that
                // DetectPrefixPostfix can find it in the key events.
                _View.BarcodeText = _BarcodeFromKeyPressedEvents.Substring(offset, expected.Length);
                return true;
            }
        }

        /// <summary>
        /// Resets the scan only; translations, _PreviousKeyboardEvent and the time delta are kept.
        /// </summary>
        private void ClearBarcode()
        {
            _KeyEventDataList.Clear();
            _View.BarcodeText = "";
        }

        private List<KeyValuePair<int, int>> CompareStrings(string expected, string scanned, int offset, out double matchRatio, out bool allSpacesFound)
        {
            int matchCount = 0;
            allSpacesFound = true;

            // list of characters to be translated (scanned, expected)
            var charsTranslated = new List<KeyValuePair<int, int>>();

            for (int i = 0; i < expected.Length; i++)
            {
                if (expected[i] != scanned[i + offset])
                {
                    // A space in the expected string must match exactly. A mismatch there stops
                    // the comparison with ratio 0 and allSpacesFound set to false, and the caller
                    // skips this offset.
                    if (expected[i] == ' ')
                    {
                        Trace.LogDebug("BarcodeConfigurationController::CompareStrings -> space expected, but other found: " + scanned[i + offset]);
                        allSpacesFound = false;
                        matchRatio = 0;
                        return charsTranslated;
                    }
                    else
                    {
                        Trace.LogDebug("BarcodeConfigurationController::CompareStrings -> translation found: " + scanned[i + offset] + " -> " + expected[i]);
                        charsTranslated.Add(new KeyValuePair<int, int>((int)scanned[i + offset], (int)expected[i]));
                    }
                }
                else
                {
                    matchCount++;
                }
            }

            matchRatio = (double)matchCount / (double)expected.Length;
            return charsTranslated;
        }
    }
}
