/*
 * Turns scanned barcode text into field values and starts the scanner hardware. Split matches the
 * barcode against the scanned field's regular expression and hands the matched groups to the page
 * fields that share that field's regex category. GetRealValue then turns a group into a decimal or
 * date string using per-field patterns. The Initialize methods start readers one after another
 * through callbacks, and each showError receives a continuation that must be invoked for the chain
 * to reach finished. The add-on version flags decide which list separator, category name and regex
 * marker count.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using AldeLin.Barcode.Exceptions;
using AldeLin.Card;
using AldeLin.Card.FieldValues;
using AldeLin.Model.Configuration;
using AldeLin.Resources.Strings;
using AldeLin.RFID;
using AldeLin.Settings;
using AldeLin.Utils;

namespace AldeLin.Barcode
{
    public static class BarcodeHelper
    {
        /// <summary>
        /// Parse value using given regEx for field.
        /// </summary>
        /// <param name="page">page which the field belongs to</param>
        /// <param name="field">a field associated with the regEx expression</param>
        /// <param name="barcode">sting to parse</param>
        /// <returns>map of value parts to fields, which can be set by parsed values</returns>
        public static IDictionary<Field, string> Split(Page page, Field field, string barcode)
        {
            return Split(page, field, barcode, null);
        }

        /// <summary>
        /// Each candidate field takes the first of its listed group indexes whose group is
        /// non-empty. An index that fails to parse is logged and the next one is tried, but a
        /// failure while applying a pattern leaves Split with that pattern's own exception.
        /// Example: RegEx (\d+)-(\d+), barcode 12-345 and a field listing index 2 yields 345. When
        /// no field gets a value, RegExBarcodeException is thrown.
        /// </summary>
        public static IDictionary<Field, string> Split(Page page, Field field, string barcode, string value)
        {
            var dictionary = new Dictionary<Field, string>();
            var regEx = new Regex(field.RegEx);
            var regExMatch = regEx.Match(barcode);

            // The scanned field is itself a candidate whenever it passes the same test, so it can
            // receive a value too.
            var fields = page.Fields.Where(f => IsFieldBelongToRegexCategory(field, f)).ToList();
            foreach (var fieldToCheck in fields)
            {
                // Both RegExResultIndexes and RegExResultPatterns are split on a pipe or a comma,
                // depending on the add-on version.
                var splitter = SessionManager.Instance.AddonVersionHelper.IsPipeSeparatorInRegexResult ? "|" : ",";
                var regExResultIndexes = StringHelper.Split(fieldToCheck.RegExResultIndexes, splitter, false);
                if (regExResultIndexes.Length == 0)
                {
                    continue;
                }
                string[] regExResultPatterns = null;
                if (!string.IsNullOrEmpty(fieldToCheck.RegExResultPatterns))
                {
                    regExResultPatterns = StringHelper.Split(fieldToCheck.RegExResultPatterns, splitter, false);
                }
                // Patterns pair with indexes by position, so the i-th pattern reshapes the group
                // named by the i-th index.
                for (int i = 0; i < regExResultIndexes.Length; i++)
                {
                    string regExResultIndex = regExResultIndexes[i];
                    if (!string.IsNullOrEmpty(regExResultIndex))
                    {
                        try
                        {
                            var index = int.Parse(regExResultIndex);
                            var part = regExMatch.Groups[index].Value;
                            // An empty group moves on to the field's next index. A failed match or
                            // an index beyond the expression's groups also gives an empty group.
                            if (string.IsNullOrEmpty(part))
                                continue;

                            // A caller-supplied value replaces the parsed group for the scanned
                            // field only, and only after one of its groups matched; other fields
                            // keep their groups.
                            if (fieldToCheck == field && !string.IsNullOrEmpty(value))
                            {
                                dictionary[fieldToCheck] = value;
                                break;
                            }

                            string realValue;
                            if (regExResultPatterns == null)
                            {
                                realValue = part;
                            }
                            else
                            {
                                // Wrapping pattern errors lets the outer catch tell them apart
                                // from index parse errors, which are only logged.
                                try
                                {
                                    realValue = GetRealValue(part, fieldToCheck, regExResultPatterns[i]);
                                }
                                catch (Exception ex)
                                {
                                    throw new PatternApplyException(ex);
                                }
                            }

                            dictionary[fieldToCheck] = realValue;
                            break;
                        }
                        catch (PatternApplyException e)
                        {
                            // Unwrapping rethrows the pattern's own exception out of Split instead
                            // of logging it and trying the next index.
                            throw e.InnerException; //Pass on exception
                        }
                        catch (Exception e)
                        {
                            Trace.LogError(regExResultIndex + " " + e.Message);
                        }
                    }
                }
            }

            if (dictionary.Count == 0)
            {
                throw new RegExBarcodeException();
            }
            return dictionary;
        }

        /// <summary>
        /// Categories compare by the raw Category value when the add-on version supports regex
        /// categories, and otherwise by the localized name.
        /// </summary>
        private static string GetCategory(Field field)
        {
            if (!SessionManager.Instance.AddonVersionHelper.HasRegexCategory)
            {
                return field.CategoryLocalizedName;
            }

            return field.Category;
        }

        /// <summary>
        /// A field counts as regex-driven either by having result indexes or by its HasRegex flag,
        /// depending on the add-on version, and it must also share fieldCategory's category.
        /// fieldCategory itself passes when it meets the same test.
        /// </summary>
        public static bool IsFieldBelongToRegexCategory(Field fieldCategory, Field field)
        {
            bool hasRegex = SessionManager.Instance.AddonVersionHelper.HasRegexResultIndexNODefaultValue ? !string.IsNullOrEmpty(field.RegExResultIndexes) : field.HasRegex;
            return hasRegex && GetCategory(field) == GetCategory(fieldCategory);
        }

        /// <summary>
        /// Returns false with a null list when field has no regex. Otherwise it returns true with
        /// the page fields of its regex category, and that list may be empty.
        /// </summary>
        private static bool GetRegexResultFields(Field field, Page page, out List<Field> regexFields)
        {
            regexFields = null;
            if (field.HasRegex)
            {
                regexFields = page.Fields.Where(f => IsFieldBelongToRegexCategory(field, f)).ToList();
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the item's field has a regex and at least one field of its regex category is
        /// editable according to cardItemVisibility, checked with true as the second argument.
        /// </summary>
        public static bool ItHasEditableRegexField(CardItem item, Card.Card card, ICardItemVisibility cardItemVisibility)
        {
            List<Field> relatedRegexFields;
            if (GetRegexResultFields(item.Field, card.Page, out relatedRegexFields))
            {
                foreach (var regexField in relatedRegexFields)
                {
                    if (cardItemVisibility.IsCardItemEditable(regexField, true))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Camera mode is started with false for the setting-validity flag, and errors go to
        /// showError with no continuation.
        /// </summary>
        public static void InitializeCameraScanner(Action<Exception> showError)
        {
            BarcodeManager.Initialize(BarcodeScannerMode.Camera, showError, false);
        }

        /// <summary>
        /// Tears down any current reader and reloads settings before choosing a path. No saved mode
        /// leads to platform default detection. Character mode with invalid keyboard settings shows
        /// a warning and then starts only NFC and RFID. Any other mode goes through
        /// InitializeReaders. A synchronous exception is handed to showError with finished as its
        /// continuation, so showError decides when finished runs.
        /// </summary>
        public static void InitializeScanner(Action<string, Action> showWarning, Action<Exception, Action> showError, Action finished)
        {
            try
            {
                BarcodeManager.Destroy();
                BarcodeSettingsManager.Instance.LoadSettings();
                if (BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.NotSet)
                {
                    InitializeDefaultBarcodeScanner(showError, finished);
                    return;
                }

                //If failed, inform the user
                if (BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode == BarcodeScannerMode.CharacterMode && !BarcodeManager.GetBarcodeReaderHandlerKeyboard().IsSettingsValid)
                {
                    // NFC and RFID start only from the warning's continuation, nested so that RFID
                    // starts after NFC finishes. The barcode reader itself stays uninitialized on
                    // this path.
                    showWarning(Strings.BARCODE_CHARACTER_MODE_NOT_CONFIGURED, () =>
                    {
                        InitializeNFCScanner(BarcodeSettingsManager.Instance.Settings.IsNfcEnabled, showError, () =>
                        {
                            InitializeRFIDScanner(BarcodeSettingsManager.Instance.Settings.IsRFIDEnabled, BarcodeSettingsManager.Instance.Settings.RFIDSettings.Mode, showError, finished);
                        });
                    });
                }
                else
                {
                    InitializeReaders(BarcodeSettingsManager.Instance.Settings, showError, finished);
                }
            }
            catch (Exception ex)
            {
                showError(ex, finished);
            }
        }

        public static void InitializeReaders(MNBarcodeSettings settings, Action<Exception, Action> showError, Action finished)
        {
            InitializeReaders(settings, showError, finished, false);
        }

        /// <summary>
        /// Queues the barcode reader, which is always attempted, then NFC and RFID when they are
        /// enabled in settings, in that order. ifSettingValid is passed through to each
        /// initializer.
        /// </summary>
        public static void InitializeReaders(MNBarcodeSettings settings, Action<Exception, Action> showError, Action finished, bool ifSettingValid)
        {
            var actions = new List<KeyValuePair<bool, Action<Action<Exception>>>>
            {
                new KeyValuePair<bool, Action<Action<Exception>>>(true, fa => BarcodeManager.Initialize(settings.BarcodeScannerMode, fa, ifSettingValid)),
                new KeyValuePair<bool, Action<Action<Exception>>>(settings.IsNfcEnabled, fa => BarcodeManager.InitializeNfc(fa, ifSettingValid)),
                new KeyValuePair<bool, Action<Action<Exception>>>(settings.IsRFIDEnabled, fa => BarcodeManager.InitalizeRFIDReader(settings.RFIDSettings.Mode, fa, ifSettingValid))
            };
            InitializeReader(actions, showError, finished);
        }

        /// <summary>
        /// Runs the same chain as InitializeReaders with only the barcode reader, passing false for
        /// the setting-validity flag.
        /// </summary>
        public static void InitializeBarcodeReader(MNBarcodeSettings settings, Action<Exception, Action> showError, Action finished)
        {
            var actions = new List<KeyValuePair<bool, Action<Action<Exception>>>>
            {
                new KeyValuePair<bool, Action<Action<Exception>>>(true, fa => BarcodeManager.Initialize(settings.BarcodeScannerMode, fa, false)),
            };
            InitializeReader(actions, showError, finished);
        }

        /// <summary>
        /// Each call takes one entry from the front of initActions and recurses from that entry's
        /// callback, so readers start strictly one after another. An exhausted list yields a
        /// default pair whose action is null, which ends the chain with finished. A failing step,
        /// whether reported through the callback or thrown, is shown, and the chain resumes only
        /// when showError invokes its continuation.
        /// </summary>
        private static void InitializeReader(List<KeyValuePair<bool, Action<Action<Exception>>>> initActions, Action<Exception, Action> showError, Action finished)
        {
            var kvp = initActions.FirstOrDefault();
            if (kvp.Value == null)
            {
                finished();
                return;
            }

            // Removing the head before running it means the continuation sees only the remaining
            // entries.
            initActions.RemoveAt(0);

            // A false key marks a reader disabled in settings, and its action is skipped.
            if (kvp.Key)
            {
                try
                {
                    kvp.Value(ex =>
                    {
                        if (ex == null)
                        {
                            InitializeReader(initActions, showError, finished);
                        }
                        else
                        {
                            showError.Invoke(ex, () =>
                            {
                                InitializeReader(initActions, showError, finished);
                            });
                        }
                    });
                }
                catch (Exception ex)
                {
                    showError.Invoke(ex, () =>
                    {
                        InitializeReader(initActions, showError, finished);
                    });
                }
            }
            else
            {
                InitializeReader(initActions, showError, finished);
            }
        }

        /// <summary>
        /// Calls finished directly when NFC is disabled or starts without error. On an error,
        /// thrown or reported, finished becomes showError's continuation.
        /// </summary>
        public static void InitializeNFCScanner(bool enabled, Action<Exception, Action> showError, Action finished)
        {
            if (!enabled)
            {
                finished();
                return;
            }

            try
            {
                BarcodeManager.InitializeNfc(ex =>
                {
                    if (ex == null)
                    {
                        finished();
                    }
                    else
                    {
                        showError.Invoke(ex, finished);
                    }
                }, false);
            }
            catch (Exception ex)
            {
                showError.Invoke(ex, finished);
            }
        }

        /// <summary>
        /// Follows the same pattern as InitializeNFCScanner for the RFID reader in the given mode.
        /// </summary>
        public static void InitializeRFIDScanner(bool enabled, RFIDScannerMode mode, Action<Exception, Action> showError, Action finished)
        {
            if (!enabled)
            {
                finished();
                return;
            }

            try
            {
                BarcodeManager.InitalizeRFIDReader(mode, ex =>
                {
                    if (ex == null)
                    {
                        finished();
                    }
                    else
                    {
                        showError.Invoke(ex, finished);
                    }
                }, false);
            }
            catch (Exception ex)
            {
                showError.Invoke(ex, finished);
            }
        }

        /// <summary>
        /// Tries the platform's default mode and saves a mode into settings, so later startups no
        /// longer take the NotSet path. For DeviceSpecific, success or any error other than
        /// BarcodeScannerNotSupportedException saves DeviceSpecific.
        /// BarcodeScannerNotSupportedException saves Off and finishes without showing an error. Any
        /// other default mode is saved whatever the outcome. NFC and RFID are not started on this
        /// path.
        /// </summary>
        private static void InitializeDefaultBarcodeScanner(Action<Exception, Action> showError, Action finished)
        {
            try
            {
                if (MNPlatform.Inst.PlatformBehavior.DefaultBarcodeScannerMode == BarcodeScannerMode.DeviceSpecific)
                {
                    BarcodeManager.Initialize(BarcodeScannerMode.DeviceSpecific, ex =>
                    {
                        if (ex == null)
                        {
                            BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode = BarcodeScannerMode.DeviceSpecific;
                            BarcodeSettingsManager.Instance.SaveSettings();
                            finished();
                        }
                        else if (ex is BarcodeScannerNotSupportedException)
                        {
                            BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode = BarcodeScannerMode.Off;
                            BarcodeSettingsManager.Instance.SaveSettings();
                            finished();
                        }
                        else
                        {
                            BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode = BarcodeScannerMode.DeviceSpecific;
                            BarcodeSettingsManager.Instance.SaveSettings();

                            showError.Invoke(ex, finished);
                        }
                    }, false);
                    return;
                }

                BarcodeManager.Initialize(MNPlatform.Inst.PlatformBehavior.DefaultBarcodeScannerMode, ex =>
                {
                    BarcodeSettingsManager.Instance.Settings.BarcodeScannerMode = MNPlatform.Inst.PlatformBehavior.DefaultBarcodeScannerMode;
                    BarcodeSettingsManager.Instance.SaveSettings();

                    if (ex == null)
                    {
                        finished();
                    }
                    else
                    {
                        showError.Invoke(ex, finished);
                    }
                }, false);
            }
            catch (Exception ex)
            {
                showError.Invoke(ex, finished);
            }
        }

        /// <summary>
        /// Deinitializes only when the manager reports itself initialized, so this can be called
        /// before any setup.
        /// </summary>
        public static void DeinitializeBarcodeManager()
        {
            if (BarcodeManager.IsInitialized)
            {
                BarcodeManager.Deinitialize();
            }
        }

        /// <summary>
        /// The handler must implement IBarcodeReaderHandlerRFID, or the cast throws. Reader types
        /// and scanner modes sit one apart: reader type value 0 maps to scanner mode value 1.
        /// </summary>
        public static RFIDScannerMode GetRFIDScannerModeByReaderHandler(IBarcodeReaderHandler readerHandler)
        {
            return (RFIDScannerMode)((int)((IBarcodeReaderHandlerRFID)readerHandler).RFIDType + 1);
        }

        /// <summary>
        /// Inverse of GetRFIDScannerModeByReaderHandler, e.g. scanner mode value 2 gives reader
        /// type value 1.
        /// </summary>
        public static RFIDReaderType GetRFIDReaderTypeByScannerMode(RFIDScannerMode scannerMode)
        {
            return (RFIDReaderType)((int)scannerMode - 1);
        }

        /// <summary>
        /// Maps each listed reader handler type to the scanner mode of the same name, and any other
        /// type yields NotSet.
        /// </summary>
        public static BarcodeScannerMode GetScannerModeByReaderHandler(IBarcodeReaderHandler readerHandler)
        {
            if (readerHandler.Type == BarcodeReaderType.Camera)
            {
                return BarcodeScannerMode.Camera;
            }
            if (readerHandler.Type == BarcodeReaderType.DeviceSpecific)
            {
                return BarcodeScannerMode.DeviceSpecific;
            }
            if (readerHandler.Type == BarcodeReaderType.CharacterMode)
            {
                return BarcodeScannerMode.CharacterMode;
            }
            if (readerHandler.Type == BarcodeReaderType.Serial)
            {
                return BarcodeScannerMode.Serial;
            }
            if (readerHandler.Type == BarcodeReaderType.SocketMobile)
            {
                return BarcodeScannerMode.SocketMobile;
            }
            if (readerHandler.Type == BarcodeReaderType.LineaPro)
            {
                return BarcodeScannerMode.LineaPro;
            }
            if (readerHandler.Type == BarcodeReaderType.File)
            {
                return BarcodeScannerMode.File;
            }
            if (readerHandler.Type == BarcodeReaderType.Emulation)
            {
                return BarcodeScannerMode.Emulation;
            }
            return BarcodeScannerMode.NotSet;
        }

        /// <summary>
        /// A DataLength of zero or less means no limit. Otherwise the value is cut to its first
        /// DataLength characters, e.g. DataLength 5 turns ABCDEFG into ABCDE.
        /// </summary>
        public static string ApplyDataLengthOnBarcodedValue(string barcodedValue, Field field)
        {
            if (field.DataLength > 0 && barcodedValue.Length > field.DataLength)
            {
                return barcodedValue.Substring(0, field.DataLength);
            }
            return barcodedValue;
        }

        /// <summary>
        /// Only decimal and date fields are reshaped, and an empty value or format returns the
        /// value unchanged. For decimals, the format is either a count of digits after the decimal
        /// point or a literal separator to replace. For dates, the format is a date pattern, with a
        /// fallback for zero or day-of-year parts. Decimals come back with the English culture's
        /// separator, dates in the form DateFieldValue.GetReal produces.
        /// </summary>
        public static string GetRealValue(string barcodedValue, Field field, string format)
        {
            if (field.Type != FieldType.Decimal && field.Type != FieldType.Date)
                return barcodedValue;

            if (string.IsNullOrEmpty(barcodedValue) || string.IsNullOrEmpty(format))
                return barcodedValue;

            //If decimal normalize
            if (field.Type == FieldType.Decimal)
            {
                try
                {
                    // A numeric format is the number of trailing digits that belong after the
                    // decimal point. A non-numeric format throws FormatException here and is then
                    // handled as a separator below.
                    var index = int.Parse(format);

                    // With a digit count the value must be all digits. Anything else, a minus sign
                    // included, throws a plain Exception that the FormatException catch does not
                    // take.
                    var wrongChars = GetNotNumberCharacters(barcodedValue);
                    if (wrongChars.Count > 0)
                    {
                        throw new Exception(Strings.FORMAT_ERROR);
                    }

                    if (index == 0)
                    {
                        return barcodedValue;
                    }

                    // Example, if that separator is '.': value 12345 with format 2 gives insert
                    // position 3 and 123.45. Format 5 gives position 0, then .12345, then 0.12345
                    // below. A count above the value's length makes Insert throw.
                    var barcodedValueDecimalPointIndex = barcodedValue.Length - index;
                    var insertedDecmialPointBarcodedValue = barcodedValue.Insert(barcodedValueDecimalPointIndex,
                        DecimalFieldValue.EnglishCulture.NumberFormat.NumberDecimalSeparator);

                    if (barcodedValueDecimalPointIndex == 0)
                        insertedDecmialPointBarcodedValue =
                            insertedDecmialPointBarcodedValue.Insert(0, "0");

                    return insertedDecmialPointBarcodedValue;
                }
                catch (FormatException)
                {
                    // The format is taken as the barcode's own decimal separator and replaced by
                    // the English one, e.g. format , turns 123,45 into 123.45 if that separator is
                    // '.'.
                    var replacedString =
                        barcodedValue.Replace(format,
                            DecimalFieldValue.EnglishCulture.NumberFormat.NumberDecimalSeparator);

                    // After replacement only digits and at most one English separator may remain;
                    // otherwise the original FormatException is rethrown.
                    var numberWrongCharacter = GetNotNumberCharacters(replacedString);
                    if (numberWrongCharacter.Count > 1 || (numberWrongCharacter.Count == 1 && numberWrongCharacter.First() != DecimalFieldValue.EnglishCulture.NumberFormat.NumberDecimalSeparator))
                        throw;

                    // A leading separator gets a 0 in front (.5 becomes 0.5), and a trailing one
                    // is dropped (12. becomes 12).
                    if (replacedString.StartsWith(DecimalFieldValue.EnglishCulture.NumberFormat.NumberDecimalSeparator))
                        return "0" + replacedString;
                    else if (replacedString.EndsWith(DecimalFieldValue.EnglishCulture.NumberFormat.NumberDecimalSeparator))
                        return replacedString.Substring(0, replacedString.Length - 1);
                    else
                        return replacedString;
                }
            }

            DateTime bakResultDate;
            try
            {
                // A parsed date on the 1st at midnight is moved to the end of whatever period its
                // format covers, when that format has no day letters.
                bakResultDate = DateTime.ParseExact(barcodedValue, format, CultureInfo.CurrentCulture);
                if (bakResultDate.Day == 1 && bakResultDate.Hour == 0)
                {
                    // In January, a format with no month, day or time letters goes to 31 December
                    // by adding 11 months and 30 days, e.g. yyyy with 2024 gives 31 December 2024.
                    // A format with a month but no day or time letters adds 30 days and gives 31
                    // January.
                    if (bakResultDate.Month == 1)
                    {
                        if (CheckDateFormat(format, true))
                        {
                            bakResultDate = bakResultDate.AddMonths(11);
                            bakResultDate = bakResultDate.AddDays(30);
                        }
                        else if (CheckDateFormat(format, false))
                            bakResultDate = bakResultDate.AddDays(30);
                    }
                    else
                    {
                        // In other months, a format without day or time letters moves to the
                        // month's last day, e.g. MM.yyyy with 02.2024 gives 1 February plus 28
                        // days, which is 29 February 2024.
                        if (CheckDateFormat(format, false))
                            bakResultDate = bakResultDate.AddDays(DateTime.DaysInMonth(bakResultDate.Year, bakResultDate.Month) - 1);
                    }
                }
            }
            catch (Exception)
            {
                // The fallback handles values ParseExact rejects, such as zero day, month or year
                // parts or a DDD day of year. It rebuilds the value and format without those parts
                // and applies them afterwards.
                var formatParts = new List<DateValueAndFormatPart>();

                // Divide date format string by separator and identify its type
                foreach (var dateFormatPart in format)
                {
                    if (formatParts.Count == 0 || formatParts.Last().FormatString[formatParts.Last().FormatString.Length - 1] != dateFormatPart)
                    {
                        var newPart = new DateValueAndFormatPart { FormatString = dateFormatPart.ToString() };
                        if (dateFormatPart == 'y' || dateFormatPart == 'Y')
                        {
                            newPart.Type = FormatPartType.Year;
                        }
                        else if (dateFormatPart == 'm' || dateFormatPart == 'M')
                        {
                            newPart.Type = FormatPartType.Month;
                        }
                        else if (dateFormatPart == 'd' || dateFormatPart == 'D')
                        {
                            newPart.Type = FormatPartType.Day;
                        }
                        else
                        {
                            newPart.Type = FormatPartType.Separator;
                        }
                        formatParts.Add(newPart);
                    }
                    else
                    {
                        formatParts.Last().FormatString += dateFormatPart;
                    }
                }


                int dateValueCharIndex = 0;
                bool isYearZero = false, isMonthZero = false, isDayZero = false;
                int? dayOfYear = null;
                var newDateFormatStr = "";
                var newDateValueStr = "";
                // Walks the runs against the value with one cursor. A separator copies as many
                // value characters as it has. A date run takes the value up to the next separator
                // run's text if one follows, and otherwise its own run length.
                for (int i = 0; i < formatParts.Count; i++)
                {
                    DateValueAndFormatPart formatPart = formatParts[i];
                    if (formatPart.Type == FormatPartType.Separator)
                    {
                        newDateFormatStr += formatPart.FormatString;
                        newDateValueStr += barcodedValue.Substring(dateValueCharIndex, formatPart.FormatString.Length);
                        dateValueCharIndex += formatPart.FormatString.Length;
                    }
                    else
                    {
                        string datePartValueStr;
                        DateValueAndFormatPart nextPart = i + 1 < formatParts.Count ? formatParts[i + 1] : null;
                        if (nextPart != null && nextPart.Type == FormatPartType.Separator)
                        {
                            // If that separator text is absent, IndexOf gives -1, Substring
                            // throws, and the exception leaves the method.
                            var index = barcodedValue.IndexOf(nextPart.FormatString, dateValueCharIndex);
                            datePartValueStr = barcodedValue.Substring(dateValueCharIndex, index - dateValueCharIndex);
                        }
                        else
                        {
                            datePartValueStr = barcodedValue.Substring(dateValueCharIndex, formatPart.FormatString.Length);
                        }
                        dateValueCharIndex += datePartValueStr.Length;
                        try
                        {
                            // A DDD run is kept aside as a day of year, and a zero year, month or
                            // day is flagged. Both are left out of the rebuilt value and format,
                            // so ParseExact never sees them.
                            formatPart.Value = int.Parse(datePartValueStr);
                            if (formatPart.FormatString == "DDD")
                            {
                                dayOfYear = formatPart.Value;
                                continue;
                            }

                            if (formatPart.Value == 0)
                            {
                                formatPart.IsZero = true;

                                if (formatPart.Type == FormatPartType.Year)
                                {
                                    isYearZero = true;
                                }
                                else if (formatPart.Type == FormatPartType.Month)
                                {
                                    isMonthZero = true;
                                }
                                else if (formatPart.Type == FormatPartType.Day)
                                {
                                    isDayZero = true;
                                }
                                continue;
                            }

                            newDateValueStr += datePartValueStr;
                            newDateFormatStr += formatPart.FormatString;
                        }
                        catch (FormatException)
                        {
                            newDateFormatStr += formatPart.FormatString;
                            newDateValueStr += datePartValueStr;
                        }
                    }
                }

                // A zero year is replaced by 2000, appended together with a yyyy run at the end of
                // the rebuilt strings.
                if (isYearZero)
                {
                    newDateValueStr += 2000;
                    newDateFormatStr += "yyyy";
                }

                // Example: format dd.MM.yyyy with value 00.02.2024 drops the day run and parses
                // .02.2024 as .MM.yyyy to 1 February 2024. The zero-day rule below then turns it
                // into 29 February 2024.
                bakResultDate = DateTime.ParseExact(newDateValueStr, newDateFormatStr, CultureInfo.CurrentCulture);

                // A day of year is added to the parsed date, e.g. yyDDD with 24032 parses 24 with
                // yy to 1 January of that year and adds 31 days to reach 1 February. The zero
                // flags are ignored in that case.
                if (dayOfYear.HasValue)
                {
                    bakResultDate = bakResultDate.AddDays(dayOfYear.Value - 1);
                }
                else
                {
                    var year = bakResultDate.Year;
                    int month;
                    int day;

                    // A zero month means 31 December of the year, whatever the day. A zero day
                    // means the last day of the parsed month. Building a new DateTime also drops
                    // any time of day.
                    if (isMonthZero)
                    {
                        month = 12;
                        day = 31;
                    }
                    else
                    {
                        month = bakResultDate.Month;
                        day = isDayZero ? DateTime.DaysInMonth(year, month) : bakResultDate.Day;
                    }

                    bakResultDate = new DateTime(year, month, day);
                }
            }

            return new DateFieldValue(bakResultDate).GetReal();
        }

        /// <summary>
        /// True only when the lowercased format has none of the letters d, h, s, f, t, g, k or z,
        /// and, when containsMonth is set, no m either.
        /// </summary>
        private static bool CheckDateFormat(string format, bool containsMonth)
        {
            string formatLower = format.ToLower();
            for (int innerCounter = 0; innerCounter < formatLower.Length; innerCounter++)
            {
                char datePart = formatLower[innerCounter];
                if ((containsMonth && datePart == 'm') || datePart == 'd' || datePart == 'h' || datePart == 's'
                    || datePart == 'f' || datePart == 't' || datePart == 'g' || datePart == 'k' || datePart == 'z')
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Lists every character outside 0 to 9 as its own string, keeping duplicates, e.g. 1.2.3
        /// gives two dots. Callers use the count and the first entry.
        /// </summary>
        private static IList<string> GetNotNumberCharacters(string numText)
        {
            List<string> list = new List<string>();
            foreach (var c in numText)
            {
                if (c < '0' || c > '9')
                {
                    list.Add(c.ToString());
                }
            }
            return list;
        }

        /// <summary>
        /// Marks failures from GetRealValue inside Split, so Split's catch-all, which only logs,
        /// does not swallow them; Split unwraps it again.
        /// </summary>
        private class PatternApplyException : Exception
        {
            public PatternApplyException(Exception innerEx)
                : base(Strings.FORMAT_ERROR, innerEx)
            {
            }
        }

        /// <summary>
        /// One run of the date format; Value and IsZero are filled in while the runs are walked.
        /// </summary>
        private class DateValueAndFormatPart
        {
            public string FormatString { get; set; }
            public int Value { get; set; }
            public FormatPartType Type { get; set; }
            public bool IsZero { get; set; }
        }

        public enum FormatPartType
        {
            Separator,
            Year,
            Month,
            Day
        }
    }
}
