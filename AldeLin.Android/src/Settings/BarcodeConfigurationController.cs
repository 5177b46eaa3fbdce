/*
 * Runs a step-by-step wizard that learns how a barcode scanner behaves, either as a keyboard or on
 * a serial port. In keyboard mode, OnKeyEventOccured records the raw key events of one scan. Each
 * Continue press, or a scan that ends in the learned postfix, hands those events to FindBestMatch,
 * which aligns the typed text with a reference string and collects character translations. In the
 * numbers step, DetectPrefixPostfix also splits the key sequence into prefix, barcode and postfix.
 * In serial mode the view's text is split around the digit reference instead. The temp fields
 * build up across the steps and are copied to the public properties only in FinishWizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode;
using AldeLin.Common.ViewModelController;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;

namespace AldeLin.Settings
{
    public class BarcodeConfigurationController : ControllerBase
    {
        private IBarcodeConfigurationView _View;
        /// <summary>
        /// Key events of the scan in progress, in arrival order, with KeyDown, KeyPress and KeyUp
        /// mixed; emptied by ClearBarcode and when a gap of more than one second starts a new scan.
        /// </summary>
        private List<MNKeyEventData> _KeyEventDataList = new List<MNKeyEventData>();
        /// <summary>
        /// Printable text of the last evaluated scan, built from KeyPress events only;
        /// DetectPrefixPostfix relies on the value FindBestMatch leaves here.
        /// </summary>
        private string _BarcodeFromKeyPressedEvents;
        /// <summary>
        /// Last event seen in any step, used to drop an immediately repeated identical KeyDown or
        /// KeyUp.
        /// </summary>
        private MNKeyEventData _PreviousKeyboardEvent;
        /// <summary>
        /// Maps a scanned key code to the intended character and is gathered across all steps; a
        /// value of 0 marks key presses found between the barcode and the postfix.
        /// </summary>
        private Dictionary<int, int> _BarcodeTranslationsTemp = new Dictionary<int, int>();
        /// <summary>
        /// Largest gap between key events so far, in milliseconds, starting at 100; it never
        /// decreases, because GoToStep replaces it with at least its own value and
        /// DetectPrefixPostfix doubles it.
        /// </summary>
        private long _BarcodeMaxTimeDeltaTemp = 100;
        private bool _IsSerial;

        /// <summary>
        /// Assigned at the end of GoToStep, so it still holds the old step while the view is being
        /// updated.
        /// </summary>
        public BarcodeConfigStep BarcodeConfigStep { get; private set; }
        /// <summary>
        /// Key events before the barcode, set by DetectPrefixPostfix; empty when no prefix was
        /// found and shortcuts are off.
        /// </summary>
        public List<MNKeyEventData> BarcodePrefix { get; private set; }
        /// <summary>
        /// Key events that close a scan; once this is set, OnKeyEventOccured continues the wizard
        /// automatically when a scan ends with them.
        /// </summary>
        public List<MNKeyEventData> BarcodePostfix { get; private set; }
        public SerialSettings SerialSettings { get; private set; }
        /// <summary>
        /// Set together with BarcodePostfixSerial and SerialSettings, only in the ScanSerial branch
        /// of OnContinueClicked.
        /// </summary>
        public string BarcodePrefixSerial { get; private set; }
        public string BarcodePostfixSerial { get; private set; }
        /// <summary>
        /// Published only by FinishWizard, from _BarcodeMaxTimeDeltaTemp.
        /// </summary>
        public long BarcodeMaxTimeDelta { get; private set; }
        /// <summary>
        /// FinishWizard publishes the same dictionary instance that was built up during the steps,
        /// not a copy.
        /// </summary>
        public Dictionary<int, int> BarcodeTranslations { get; private set; }

        /// <summary>
        /// Gives OnContinueClicked to the view as the Continue handler, then opens the first step
        /// for the chosen mode with an empty event list.
        /// </summary>
        public BarcodeConfigurationController(IBarcodeConfigurationView view, bool isSerial)
            : base(view)
        {
            _View = view;
            _View.Init(isSerial, OnContinueClicked);
            _IsSerial = isSerial;
            GoToStep((isSerial ? BarcodeConfigStep.InitSerial : BarcodeConfigStep.ScanBarcodeNumbers), true);
        }

        /// <summary>
        /// Folds the gaps of the events still recorded into the timing, optionally clears the scan,
        /// shows the step's prompt and button text, and moves focus to the text box.
        /// </summary>
        private void GoToStep(BarcodeConfigStep step, bool clearBarcode)
        {
            // Must run before ClearBarcode, or the timing of the scan just evaluated would be
            // lost.
            _BarcodeMaxTimeDeltaTemp = GetMaxTimeDelta();
            if (clearBarcode)
            {
                ClearBarcode();
            }

            string message = "";
            switch (step)
            {
                case BarcodeConfigStep.ScanSerial:
                    message = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_NUMBERS;
                    break;
                case BarcodeConfigStep.ScanBarcodeNumbers:
                    message = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_NUMBERS;
                    break;
                case BarcodeConfigStep.ScanBarcodeLowerCase:
                    message = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_LOWERCASE;
                    break;
                case BarcodeConfigStep.ScanBarcodeUpperCase:
                    message = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_UPPERCASE;
                    break;
                case BarcodeConfigStep.ScanBarcodeSpecial:
                    message = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_SPECIAL;
                    break;
                case BarcodeConfigStep.ScanBarcodeCustom:
                    message = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_SCAN_CUSTOM;
                    break;
                case BarcodeConfigStep.CorrectBarcodeCustom:
                    message = Strings.SETTINGS_BARCODE_CONFIG_PLEASE_CORRECT_CUSTOM;
                    break;
                case BarcodeConfigStep.Finished:
                    message = Strings.SETTINGS_BARCODE_CONFIG_FINISHED;
                    break;
            }
            // Only the special and custom steps accept an empty scan, so only they offer Skip
            // instead of Continue.
            string buttonText = step == BarcodeConfigStep.ScanBarcodeCustom
                                || step == BarcodeConfigStep.ScanBarcodeSpecial
                                    ? Strings.SETTINGS_BARCODE_CONFIG_SKIP
                                    : Strings.SETTINGS_BARCODE_CONFIG_CONTINUE;
            // The text box is read-only except in the correction step, where key events are
            // ignored, so the user edits only the text already shown.
            bool showTextBox = step != BarcodeConfigStep.CorrectBarcodeCustom;
            _View.SetBarcodeConfigStep(step, message, buttonText, showTextBox);
            SetFocusToTextbox();
            // Assigned last, so an exception from the view leaves the previous step in place.
            BarcodeConfigStep = step;
        }

        /// <summary>
        /// Evaluates the current step's input and then advances, repeats the step after an error
        /// message, or finishes. OnKeyEventOccured also calls it when a scan ends with the learned
        /// postfix.
        /// </summary>
        private void OnContinueClicked()
        {
            switch (BarcodeConfigStep)
            {
                case BarcodeConfigStep.InitSerial:
                    // Any exception while entering ScanSerial is logged and reported, and the
                    // wizard stays at InitSerial because GoToStep assigns the step last.
                    try
                    {
                        GoToStep(BarcodeConfigStep.ScanSerial, true);
                    }
                    catch (Exception e)
                    {
                        Trace.LogError(e);
                        MNPlatform.Inst.MessageBoxHelper.Show(Strings.ERROR_TITLE, "Can not open Serial port!", null);
                    }
                    break;
                case BarcodeConfigStep.ScanSerial:
                    // The reference must appear exactly once: start is -1 when it is missing, and
                    // the first and last index differ when it occurs twice.
                    string defaultChars = " 1234567890 ";
                    int start = _View.BarcodeText.IndexOf(defaultChars);
                    int end = _View.BarcodeText.LastIndexOf(defaultChars);
                    if (start == -1 || start != end)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_DOES_NOT_MATCH, SetFocusToTextbox, this);
                        GoToStep(BarcodeConfigStep.InitSerial, true);
                    }
                    else
                    {
                        // Everything before the reference is the prefix and everything after it is
                        // the postfix; for example "X 1234567890 Y" gives "X" and "Y".
                        BarcodePrefixSerial = _View.BarcodeText.Substring(0, start);
                        BarcodePostfixSerial = _View.BarcodeText.Substring(start + defaultChars.Length);
                        SerialSettings = _View.SerialSettings;
                        FinishWizard();
                    }
                    break;
                case BarcodeConfigStep.ScanBarcodeNumbers:
                    // A ratio of 0.15 over these 12 characters needs 2 matches, and the two spaces
                    // alone supply them, since offsets that miss a space are rejected; so any
                    // digits can be learned as translations.
                    if (FindBestMatch(" 1234567890 ", 0.15, false))
                    {
                        if (DetectPrefixPostfix())
                        {
                            GoToStep(BarcodeConfigStep.ScanBarcodeLowerCase, true);
                        }
                        else
                        {
                            // A failed split repeats the numbers step with a cleared event list.
                            GoToStep(BarcodeConfigStep.ScanBarcodeNumbers, true);
                        }
                    }
                    break;
                case BarcodeConfigStep.ScanBarcodeLowerCase:
                    // A ratio of 0.6 over 26 letters means at least 16 must arrive unchanged
                    // (16/26 is about 0.615, 15/26 about 0.577); the rest become translations.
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
                    // A minimum ratio of 0 accepts any alignment in which the space matches, and
                    // an empty scan skips the step.
                    if (FindBestMatch("#<>&@?='\" +-*/,.%;:{}()", 0, true))
                    {
                        GoToStep(BarcodeConfigStep.ScanBarcodeCustom, true);
                    }
                    break;
                case BarcodeConfigStep.ScanBarcodeCustom:

                    // An empty custom scan ends the wizard; otherwise the events and text are
                    // kept, with no clearing, so the user can edit them in the next step.
                    _BarcodeFromKeyPressedEvents = GetStringFromKeyPressEvents(_KeyEventDataList, true);
                    if (string.IsNullOrEmpty(_BarcodeFromKeyPressedEvents))
                    {
                        FinishWizard();
                    }
                    else
                    {
                        GoToStep(BarcodeConfigStep.CorrectBarcodeCustom, false);
                    }
                    break;
                case BarcodeConfigStep.CorrectBarcodeCustom:
                    // The user's edited text becomes the expected string, so each differing
                    // character is learned as a translation from what was scanned to what was
                    // typed.
                    if (FindBestMatch(_View.BarcodeText, 0, true))
                    {
                        FinishWizard();
                    }
                    break;
            }
            SetFocusToTextbox();
        }

        /// <summary>
        /// GoToStep runs first so the last gaps are folded into the timing before the timing and
        /// translations are published.
        /// </summary>
        private void FinishWizard()
        {
            GoToStep(BarcodeConfigStep.Finished, false);
            BarcodeMaxTimeDelta = _BarcodeMaxTimeDeltaTemp;
            BarcodeTranslations = _BarcodeTranslationsTemp;
        }

        /// <summary>
        /// Uses the matched text that FindBestMatch left in the view to locate the barcode inside
        /// the raw key events and cut them into prefix, barcode and postfix. On any failure it
        /// shows an error, puts the whole scanned text back in the view and returns false.
        /// </summary>
        private bool DetectPrefixPostfix()
        {
            // The text box can be edited, so its text must still be a part of the scanned text.
            if (string.IsNullOrEmpty(_View.BarcodeText) || !_BarcodeFromKeyPressedEvents.Contains(_View.BarcodeText))
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_INVALID_BARCODE_STRING, null, this);
                _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                return false;
            }

            // find start index (where key events values match the _barcodeFromKeyPressedEvents)
            int startIndex = -1;
            // Takes the first KeyPress from which the remaining KeyPress characters, control
            // characters included, begin with the barcode text.
            for (var i = 0; i < _KeyEventDataList.Count; i++)
            {
                if (_KeyEventDataList[i].EventType != MNKeyEventType.KeyPress)
                {
                    continue;
                }
                if (GetStringFromKeyPressEvents(_KeyEventDataList.GetRange(i, _KeyEventDataList.Count - i), false).StartsWith(_View.BarcodeText))
                {
                    startIndex = i;
                    break;
                }
            }
            if (startIndex == -1)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_INVALID_BARCODE_STRING, null, this);
                _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                return false;
            }

            // find end index
            int barcodeLen = 0;
            int endIndex = int.MaxValue;
            // Counts KeyPress events from the start; the one that reaches the text length is the
            // last barcode character, for example the 12th press for the digit reference.
            for (var i = startIndex; i < _KeyEventDataList.Count; i++)
            {
                if (_KeyEventDataList[i].EventType != MNKeyEventType.KeyPress)
                {
                    continue;
                }
                if (++barcodeLen == _View.BarcodeText.Length)
                {
                    endIndex = i;
                    break;
                }
            }

            // find prefix
            int prefixIndex = -1;
            // Walks back over the KeyDown events that lead into the barcode and stops at the
            // nearest KeyUp or KeyPress; everything up to and including it is the prefix.
            for (int i = startIndex - 1; i >= 0; i--)
            {
                if (_KeyEventDataList[i].EventType == MNKeyEventType.KeyDown)
                {
                    continue;
                }
                prefixIndex = i;
                break;
            }
            // A prefix is required only while shortcuts are enabled.
            if (prefixIndex == -1 && IsShortcutEnabled)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NO_PREFIX, null, this);
                _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                return false;
            }
            if (prefixIndex != -1)
            {
                BarcodePrefix = _KeyEventDataList.GetRange(0, prefixIndex + 1);
            }
            else
            {
                BarcodePrefix = new List<MNKeyEventData>();
            }

            // find postfix start
            int postfixOffset = -1;
            // Finds the nearest KeyDown before the last barcode KeyPress; its matching KeyUp after
            // the barcode ends the barcode's own events.
            for (int i = endIndex - 1; i >= prefixIndex + 1; i--)
            {
                if (_KeyEventDataList[i].EventType != MNKeyEventType.KeyDown)
                {
                    continue;
                }
                postfixOffset = i;
                break;
            }
            int postfixStart = -1;
            // found no postfix
            if (postfixOffset == -1)
            {
                // Without such a KeyDown, the postfix starts right after the last barcode
                // KeyPress.
                postfixStart = endIndex + 1;
            }
            // we start looking for postfix sequence at endIndex + 1
            for (int i = endIndex + 1; i < _KeyEventDataList.Count; i++)
            {
                // Stops at the KeyUp of that key; KeyPress events met before it are recorded with
                // translation 0.
                if (postfixOffset != -1 && _KeyEventDataList[i].KeyCode == _KeyEventDataList[postfixOffset].KeyCode && _KeyEventDataList[i].EventType == MNKeyEventType.KeyUp)
                {
                    postfixStart = i + 1;
                    break;
                }
                if (_KeyEventDataList[i].EventType == MNKeyEventType.KeyPress)
                {
                    _BarcodeTranslationsTemp[_KeyEventDataList[i].KeyCode] = 0;
                }
            }
            // Having no events left after the barcode means there is no postfix, and a postfix is
            // required.
            if (postfixStart == -1 || postfixStart >= _KeyEventDataList.Count)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NO_POSTFIX, null, this);
                _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                return false;
            }

            // check shortcut conflicts
            MNKeyEventData keyEventData = BarcodePrefix.FirstOrDefault(k => k.EventType == MNKeyEventType.KeyPress);
            // The first KeyPress of the prefix is checked against the shortcuts by its upper-cased
            // key code.
            if (keyEventData != null)
            {
                int keyCodeUpper = Char.ToUpper((char)keyEventData.KeyCode);
                if (SessionManager.Instance.ShortcutSettingsManager.GetGlobal(keyCodeUpper) != null && IsShortcutEnabled)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_SHORTCUT_GLOBAL_ALREADY_EXISTS, null, this);
                    _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                    return false;
                }
                bool answer = false;
                // answer is read right after the call returns; if the call reports a conflict and
                // has not run the callback by then, the scan is rejected.
                if (IsShortcutEnabled && SessionManager.Instance.ShortcutSettingsManager.CheckAndDeleteLocalShortcutsIfNeeded(keyCodeUpper, () => { answer = true; }))
                {
                    if (!answer)
                    {
                        _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                        return false;
                    }
                }
            }

            // The candidate postfix is every event from postfixStart to the end of the list.
            var tempPostfix = _KeyEventDataList.GetRange(postfixStart, _KeyEventDataList.Count - postfixStart);
            // Slides a window of the postfix's length over the events, ending before the last
            // event; if the same sequence occurs earlier, matching on it would end a scan too
            // soon, so the scan is rejected.
            for (int i = 0; i < _KeyEventDataList.Count - 1; i++)
            {
                if (i < tempPostfix.Count - 1)
                {
                    continue;
                }
                var keys = _KeyEventDataList.GetRange(i - tempPostfix.Count + 1, tempPostfix.Count);
                if (keys.SequenceEqual(tempPostfix))
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NO_POSTFIX, null, this);
                    _View.BarcodeText = _BarcodeFromKeyPressedEvents;
                    return false;
                }
            }
            BarcodePostfix = tempPostfix;
            // Allows twice the largest gap, and at least 100 ms; for example, a largest gap of 130
            // ms gives 260.
            _BarcodeMaxTimeDeltaTemp = Math.Max(GetMaxTimeDelta() * 2, 100);
            return true;
        }

        /// <summary>
        /// Largest gap in milliseconds between neighbouring recorded events, or the stored
        /// _BarcodeMaxTimeDeltaTemp if that is larger; for example, times 0, 20, 50, 60 give gaps
        /// 20 and 30 in the loop, so 30 against a stored 100 returns 100.
        /// </summary>
        private long GetMaxTimeDelta()
        {
            long max = 0;
            for (var i = 1; i < _KeyEventDataList.Count - 1; i++)
            {
                // Abs keeps the gap positive even if the events are not in time order.
                var timeDelta = (long)Math.Abs((_KeyEventDataList[i].Time - _KeyEventDataList[i - 1].Time).TotalMilliseconds);
                if (timeDelta > max)
                {
                    max = timeDelta;
                }
            }

            return Math.Max(max, _BarcodeMaxTimeDeltaTemp);
        }

        /// <summary>
        /// Records raw key events during the keyboard scan steps; it returns false on every path.
        /// </summary>
        protected override bool OnKeyEventOccured(MNKeyEventData keyEventData)
        {
            Trace.LogDebug("BarcodeConfigurationController::HandleKeyEvent: Key = " + (char)keyEventData.KeyCode + ", KeyCode = " + keyEventData.KeyCode + ", type = " + keyEventData.EventType, new string[0]);

            // An identical KeyDown or KeyUp arriving right after itself is dropped, while repeated
            // KeyPress events are kept.
            if ((keyEventData.EventType == MNKeyEventType.KeyDown || keyEventData.EventType == MNKeyEventType.KeyUp) && _PreviousKeyboardEvent != null && keyEventData.Equals(_PreviousKeyboardEvent))
            {
                return false;
            }
            // Updated before the step check, so the duplicate filter also sees events from steps
            // that record nothing.
            _PreviousKeyboardEvent = keyEventData;
            // The serial steps and the finished state record nothing.
            if (BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom
                || BarcodeConfigStep == BarcodeConfigStep.Finished
                || BarcodeConfigStep == BarcodeConfigStep.InitSerial
                || BarcodeConfigStep == BarcodeConfigStep.ScanSerial)
            {
                return false;
            }

            // More than one second after the last recorded event starts a new scan and discards
            // the old events.
            if (_KeyEventDataList.Count > 0 && keyEventData.Time - _KeyEventDataList.Last().Time > new TimeSpan(0, 0, 1))
            {
                ClearBarcode();
            }

            _KeyEventDataList.Add(keyEventData);

            if (keyEventData.EventType == MNKeyEventType.KeyPress)
            {
                // Shows the scan so far as printable text, with control characters left out.
                _View.BarcodeText = GetStringFromKeyPressEvents(_KeyEventDataList, true);
            }
            // skip barcode prefix/postfix detection if only barcode numbers is going to be scanned
            if (BarcodeConfigStep != BarcodeConfigStep.ScanBarcodeNumbers && _KeyEventDataList.Count > BarcodePostfix.Count && BarcodeReaderKeyboardBase.KeyEventListsAreEqual((_KeyEventDataList.GetRange(_KeyEventDataList.Count - BarcodePostfix.Count, BarcodePostfix.Count)), BarcodePostfix))
            {
                OnContinueClicked();
            }

            return false;
        }

        /// <summary>
        /// Joins the characters of KeyPress events only; for example, KeyDown 'a', KeyPress 'a',
        /// KeyPress carriage return gives "a" when control characters are skipped, and "a" followed
        /// by the return otherwise.
        /// </summary>
        private string GetStringFromKeyPressEvents(List<MNKeyEventData> list, bool checkIsControl)
        {
            string s = string.Empty;
            foreach (var l in list)
            {
                if (l.EventType != MNKeyEventType.KeyPress)
                {
                    continue;
                }
                char c = (char)l.KeyCode;
                if (checkIsControl && char.IsControl(c))
                {
                    continue;
                }
                s += c;
            }
            return s;
        }

        /// <summary>
        /// Returns true, reporting that this controller takes text input.
        /// </summary>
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
        /// Aligns the printable scan with expected at every offset, keeps the best-scoring offset,
        /// and records each mismatch as a scanned-to-expected translation. On success the view
        /// shows the matched slice of the scan. On failure it shows an error and restarts the step
        /// with a cleared list; when correcting, it restarts the custom scan step instead.
        /// </summary>
        private bool FindBestMatch(string expected, double minMatchRatio, bool canSkipStep)
        {
            _BarcodeFromKeyPressedEvents = GetStringFromKeyPressEvents(_KeyEventDataList, true);
            // An empty scan passes only in a skippable step, and then no translations are added.
            if (string.IsNullOrEmpty(_BarcodeFromKeyPressedEvents))
            {
                if (canSkipStep)
                {
                    return true;
                }
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NO_BARCODE_SCANNED, SetFocusToTextbox, this);
                GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom
                                    ? BarcodeConfigStep.ScanBarcodeCustom
                                    : BarcodeConfigStep, true);
                return false;
            }
            // This check lets the loop below run, and every offset it tries stays within the scan,
            // since index goes only up to the length difference.
            if (_BarcodeFromKeyPressedEvents.Length < expected.Length)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_TOO_SHORT, SetFocusToTextbox, this);
                GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom
                                    ? BarcodeConfigStep.ScanBarcodeCustom
                                    : BarcodeConfigStep, true);
                return false;
            }
            var tempTranslations = new List<KeyValuePair<int, int>>();
            int bestOffset = 0;
            double maxRatio = -1;
            // For example, 13 scanned characters against 12 expected try offsets 0 and 1; "X
            // 1234567890 " fails at 0 because X sits where a space is expected, and matches fully
            // at 1.
            for (int index = 0; index <= _BarcodeFromKeyPressedEvents.Length - expected.Length; index++)
            {
                double matchRatio;
                bool allSpacesFound;
                List<KeyValuePair<int, int>> currTranslation = CompareStrings(expected, _BarcodeFromKeyPressedEvents, index, out matchRatio, out allSpacesFound);
                if (!allSpacesFound)
                {
                    continue;
                }

                // Ties keep the earlier offset; maxRatio stays -1 if no offset matched every
                // space, which fails any minimum, including 0.
                if (index == 0 || matchRatio > maxRatio)
                {
                    tempTranslations = currTranslation;
                    bestOffset = index;
                    maxRatio = matchRatio;
                }
            }
            if (maxRatio < minMatchRatio)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE_DOES_NOT_MATCH, SetFocusToTextbox, this);
                GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom
                                    ? BarcodeConfigStep.ScanBarcodeCustom
                                    : BarcodeConfigStep, true);
                return false;
            }
            // check for duplicate translations
            foreach (var keyValue in tempTranslations)
            {
                // A key learned in an earlier step must map to the same character again.
                if (_BarcodeTranslationsTemp.ContainsKey(keyValue.Key))
                {
                    if (_BarcodeTranslationsTemp[keyValue.Key] != keyValue.Value)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(string.Format(Strings.SETTINGS_BARCODE_CONFIG_MULTIPLE_TRANSLATIONS_FOUND, (char)keyValue.Key, (char)_BarcodeTranslationsTemp[keyValue.Key], (char)keyValue.Value), SetFocusToTextbox, this);
                        GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom
                                    ? BarcodeConfigStep.ScanBarcodeCustom
                                    : BarcodeConfigStep, true);
                        return false;
                    }
                }
                else
                {
                    // A key not learned before must not map to two different characters within
                    // this scan.
                    var duplicateTranslations = tempTranslations.Where(kv => kv.Key == keyValue.Key && kv.Value != keyValue.Value).ToList();
                    if (duplicateTranslations.Count > 0)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(string.Format(Strings.SETTINGS_BARCODE_CONFIG_MULTIPLE_TRANSLATIONS_FOUND, (char)keyValue.Key, (char)duplicateTranslations[0].Value, (char)keyValue.Value), SetFocusToTextbox, this);
                        GoToStep(BarcodeConfigStep == BarcodeConfigStep.CorrectBarcodeCustom
                                    ? BarcodeConfigStep.ScanBarcodeCustom
                                    : BarcodeConfigStep, true);
                        return false;
                    }
                }
            }
            // Stored only after every check passes, so a rejected scan adds nothing.
            foreach (var keyValue in tempTranslations)
            {
                _BarcodeTranslationsTemp[keyValue.Key] = keyValue.Value;
            }
            // Shows the scan's own characters at the best offset, untranslated, because
            // DetectPrefixPostfix searches the key events for this text.
            _View.BarcodeText = _BarcodeFromKeyPressedEvents.Substring(bestOffset, expected.Length);
            return true;
        }

        /// <summary>
        /// Translations and timing are kept; only the current scan is discarded.
        /// </summary>
        private void ClearBarcode()
        {
            _KeyEventDataList.Clear();
            _View.BarcodeText = "";
        }

        /// <summary>
        /// Compares expected with scanned starting at offset; the caller keeps offset plus the
        /// expected length within scanned. Returns a scanned-to-expected pair for each differing
        /// character, and the share of equal characters as the ratio.
        /// </summary>
        private List<KeyValuePair<int, int>> CompareStrings(string expected, string scanned, int offset, out double matchRatio, out bool allSpacesFound)
        {
            int equalChars = 0;
            allSpacesFound = true;
            var tempTranslations = new List<KeyValuePair<int, int>>();
            for (int i = 0; i < expected.Length; i++)
            {
                if (expected[i] != scanned[i + offset])
                {
                    // A space in expected is an anchor: missing it rejects this offset outright,
                    // with ratio 0.
                    if (expected[i] == ' ')
                    {
                        Trace.LogDebug("BarcodeConfigurationController::CompareStrings -> space expected, but other found: " + scanned[i + offset], new string[0]);
                        allSpacesFound = false;
                        matchRatio = 0;
                        return tempTranslations;
                    }

                    Trace.LogDebug("BarcodeConfigurationController::CompareStrings -> translation found: " + scanned[i + offset] + " -> " + expected[i], new string[0]);
                    tempTranslations.Add(new KeyValuePair<int, int>(scanned[i + offset], expected[i]));
                }
                else
                {
                    equalChars++;
                }
            }
            // For example, 16 equal characters out of 26 give about 0.615.
            matchRatio = (double)equalChars / expected.Length;
            return tempTranslations;
        }
    }
}
