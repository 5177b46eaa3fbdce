/*
 * Keeps one static, process-wide set of up to three reader handlers, a main barcode reader, an NFC
 * reader and an RFID reader, and routes their scan events to a single registered listener.
 * Handlers are discovered once through MNPlatform.Inst, availability-checked and cached in
 * GetAvailableBarcodeHandlers. The Initialize methods pick a cached handler by type, create its
 * reader, subscribe to its events and enable it, and report the outcome through a callback. Scan
 * events are posted with MNPlatform.Inst.BeginInvoke and dropped when no listener is set or a
 * message box or modal menu is displayed. The Destroy methods unsubscribe and release readers, and
 * Destroy also clears the cache so the next session rediscovers handlers.
 */
using AldeLin.Barcode.Exceptions;
using AldeLin.RFID;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace AldeLin.Barcode
{
    /// <summary>
    /// Immutable pair of an RFID reading mode and a tag id for locating. InitalizeRFIDReader builds
    /// an Inventory config with a null tag id when no listener is set, and SetBarcodeListener
    /// switches the reader only when the listener's mode differs from the current one.
    /// </summary>
    public class RFIDReaderConfig
    {
        public RFIDReadingMode Mode { get; private set; }
        public string LocateTagId { get; private set; }

        /// <summary>
        /// The tag id may be null, as in the default Inventory config built by InitalizeRFIDReader.
        /// </summary>
        public RFIDReaderConfig(RFIDReadingMode mode, string tagId)
        {
            Mode = mode;
            LocateTagId = tagId;
        }
    }

    public static class BarcodeManager
    {
        #region private fields

        /// <summary>
        /// Handler for the main reader chosen by InitializeReader; null before that and after
        /// DestroyReader. Its Reader can still be null when creation was skipped for invalid
        /// settings, so the state checks test both the handler and the reader.
        /// </summary>
        private static IBarcodeReaderHandler _ReaderHandler;
        /// <summary>
        /// Handler set by InitializeNfc; its scans arrive through OnBarcodeScannedByNfc.
        /// </summary>
        private static IBarcodeReaderHandler _NfcReaderHandler;
        /// <summary>
        /// Handler set by InitalizeRFIDReader; the locate and emulation checks cast it to
        /// IBarcodeReaderHandlerRFID.
        /// </summary>
        private static IBarcodeReaderHandler _RFIDReaderHandler;

        /// <summary>
        /// All supported and available barcode readers
        /// </summary>
        private static List<IBarcodeReaderHandler> _AvailableBarcodeReaders;
        /// <summary>
        /// Collection of all supported barcode readers, all these readers are tested for availability.
        /// </summary>
        private static IList<IBarcodeReaderHandler> _AllBarcodeReaders;

        /// <summary>
        /// Set to true by Initialize only for BarcodeScannerMode.Off and reset to false for any
        /// other mode; only ModeDescription reads it.
        /// </summary>
        private static bool _IsOff;

        #endregion

        /// <summary>
        /// Target of every scan notification; when null, the event callbacks log the scan and drop
        /// it.
        /// </summary>
        public static IBarcodeListener BarcodeListener { get; private set; }

        static BarcodeManager()
        {

        }

        #region public methods

        /// <summary>
        /// Replaces the listener and, when the RFID reader is enabled, asks the new listener for
        /// its RFID config. The reader is switched only when that config is non-null and its Mode
        /// differs from the current one, so a config with the same mode but a different LocateTagId
        /// leaves the reader as it is. A null listener changes nothing on the reader.
        /// </summary>
        public static void SetBarcodeListener(IBarcodeListener listener)
        {
            BarcodeListener = listener;

            if (BarcodeListener != null)
            {
                if (IsRFIDReaderEnabled)
                {
                    RFIDReaderConfig config = BarcodeListener.GetRFIDReaderConfig();
                    if (config != null && RFIDReaderInstance.ReaderConfig.Mode != config.Mode)
                    {
                        RFIDReaderInstance.SwitchScanningMode(config);
                    }
                }
            }
        }


        #region reader instance

        /// <summary>
        /// Currently active Barcode Reader object, including device specific readers
        /// </summary>
        public static BarcodeReaderBase Reader => _ReaderHandler.Reader;

        /// <summary>
        /// Currently active Barcode Reader handler object, including device specific readers
        /// </summary>
        public static IBarcodeReaderHandler ReaderHandler => _ReaderHandler;

        /// <summary>
        /// Currently active Camera Barcode Reader object
        /// </summary>
        public static BarcodeReaderCameraBase CameraReaderInstance => (BarcodeReaderCameraBase)_ReaderHandler.Reader;

        /// <summary>
        /// Currently active Character mode/Keyboard Barcode Reader object
        /// </summary>
        public static BarcodeReaderKeyboardBase KeyboardReaderInstance => (BarcodeReaderKeyboardBase)_ReaderHandler.Reader;

        /// <summary>
        /// Currently active Device Specific Barcode Reader object
        /// </summary>
        public static BarcodeReaderDeviceBase DeviceReaderInstance => (BarcodeReaderDeviceBase)_ReaderHandler.Reader;

        /// <summary>
        /// Currently active RFID Reader
        /// </summary>
        public static BarcodeReaderRFIDBase RFIDReaderInstance => (BarcodeReaderRFIDBase)_RFIDReaderHandler.Reader;

        /// <summary>
        /// Currently active RFID Reader handler object
        /// </summary>
        public static IBarcodeReaderHandler RFIDReaderHandler => _RFIDReaderHandler;

        /// <summary>
        /// Currently active NFC Barcode Reader object
        /// </summary>
        public static BarcodeReaderBase NFCReaderInstance => _NfcReaderHandler.Reader;

        #endregion

        #region focus mode

        /// <summary>
        /// Current Focus Mode
        /// </summary>
        public static BarcodeFocusMode FocusMode
        {
            // Derives which focus indicator to show from the enabled readers and the FocusBehavior
            // setting. A device-specific reader decides on its own: PageFocus for SmartScanning,
            // SingleFocus otherwise. A camera reader gives the WithCamera variants only when NFC
            // or RFID is also enabled. Example: camera and RFID enabled with SmartScanning gives
            // PageFocusWithCamera; camera alone gives NoFocus.
            get
            {
                // The early NoFocus applies only when no reader is initialized and none is
                // enabled; every other case goes through the checks below.
                if (!IsInitialized && !IsEnabled)
                {
                    return BarcodeFocusMode.NoFocus;
                }
                // A device-specific main reader takes precedence, so the NFC and RFID state is not
                // consulted in this branch.
                if (IsReaderEnabled && _ReaderHandler.Reader is BarcodeReaderDeviceBase)
                {
                    if (BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning)
                    {
                        return BarcodeFocusMode.PageFocus;
                    }
                    else
                    {
                        return BarcodeFocusMode.SingleFocus;
                    }
                }
                // A camera reader alone yields NoFocus; it gets a focus mode only when an NFC or
                // RFID reader is enabled alongside it.
                if (IsReaderEnabled && _ReaderHandler.Reader is BarcodeReaderCameraBase)
                {
                    if (IsNFCEnabled || IsRFIDReaderEnabled)
                    {
                        if (BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning)
                        {
                            return BarcodeFocusMode.PageFocusWithCamera;
                        }
                        else
                        {
                            return BarcodeFocusMode.SingleFocusWithCamera;
                        }
                    }

                    return BarcodeFocusMode.NoFocus;
                }

                // Reached when the main reader is disabled or is neither device-specific nor
                // camera, for example a character-mode reader. Focus then depends only on the NFC
                // and RFID readers.
                if (IsNFCEnabled || IsRFIDReaderEnabled)
                {
                    if (BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning)
                    {
                        return BarcodeFocusMode.PageFocus;
                    }
                    else
                    {
                        return BarcodeFocusMode.SingleFocus;
                    }
                }

                return BarcodeFocusMode.NoFocus;
            }
        }

        /// <summary>
        /// true if active Reader is Character Mode/Keyboard Reader
        /// </summary>
        public static bool IsCharacterMode
        {
            get
            {
                return IsReaderEnabled && _ReaderHandler.Type == BarcodeReaderType.CharacterMode;
            }
        }

        /// <summary>
        /// true if active Reader is Camera Reader
        /// </summary>
        public static bool IsCameraMode
        {
            get
            {
                // Tests the reader object's class, not the handler's Type as the neighbouring
                // properties do, so any handler whose reader derives from BarcodeReaderCameraBase
                // counts as camera mode.
                return IsReaderEnabled && _ReaderHandler.Reader is BarcodeReaderCameraBase;
            }
        }

        /// <summary>
        /// true if active Reader is Device Specific Reader
        /// </summary>
        public static bool IsDeviceSpecificMode
        {
            get
            {
                return IsReaderEnabled && _ReaderHandler.Type == BarcodeReaderType.DeviceSpecific;
            }
        }

        public static bool IsSocketMobileMode
        {
            get
            {
                return IsReaderEnabled && _ReaderHandler.Type == BarcodeReaderType.SocketMobile;
            }
        }

        public static bool IsEmulationMode
        {
            get
            {
                return IsReaderEnabled && _ReaderHandler.Type == BarcodeReaderType.Emulation;
            }
        }

        /// <summary>
        /// true if NFC reader is available
        /// </summary>
        public static bool IsNFCAvailable
        {
            get
            {
                // Runs handler discovery on first use. The handler's current availability is
                // tested again here, apart from the filter applied when the cache was built.
                return GetAvailableBarcodeHandlers().Any(r => r.Type == BarcodeReaderType.Nfc && r.IsAvailable != BarcodeReaderAvailability.Not);
            }
        }

        /// <summary>
        /// true if any focus mode is active
        /// </summary>
        public static bool IsFocusVisible
        {
            get
            {
                // Compares the enum name of the current mode with the name of NoFocus, so the
                // result is true whenever a focus indicator is shown. Each FocusMode read re-runs
                // the whole derivation.
                return Enum.GetName(FocusMode.GetType(), FocusMode) != Enum.GetName(FocusMode.GetType(), BarcodeFocusMode.NoFocus);
            }
        }

        public static bool IsSingleFocusVisible
        {
            get
            {
                // Either the plain or the camera variant of single focus counts.
                return FocusMode == BarcodeFocusMode.SingleFocus || FocusMode == BarcodeFocusMode.SingleFocusWithCamera;
            }
        }

        public static bool IsPageFocusVisible
        {
            get
            {
                return FocusMode == BarcodeFocusMode.PageFocus || FocusMode == BarcodeFocusMode.PageFocusWithCamera;
            }
        }

        public static RFIDScannerMode GetRFIDScannerMode()
        {
            if (_RFIDReaderHandler != null)
            {
                // Maps the chosen RFID handler back to its scanner mode; the result is NotSet
                // while no RFID handler has been chosen.
                return BarcodeHelper.GetRFIDScannerModeByReaderHandler(_RFIDReaderHandler);
            }

            return RFIDScannerMode.NotSet;
        }

        #endregion

        #region states

        /// <summary>
        /// true if any reader is initialized
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                // A reader counts as initialized once a handler holds a created reader, whether or
                // not that reader is enabled.
                return IsReaderInitialized || IsNfcInitialized || IsRFIDReaderInitialized;
            }
        }

        /// <summary>
        /// true if main barcode reader is initialized
        /// </summary>
        public static bool IsReaderInitialized
        {
            get
            {
                return _ReaderHandler != null && _ReaderHandler.Reader != null;
            }
        }

        /// <summary>
        /// true if RFID reader is initialized
        /// </summary>
        public static bool IsRFIDReaderInitialized
        {
            get
            {
                return _RFIDReaderHandler != null && _RFIDReaderHandler.Reader != null;
            }
        }

        /// <summary>
        /// true if NFC reader is initialized
        /// </summary>
        public static bool IsNfcInitialized
        {
            get
            {
                return _NfcReaderHandler != null && _NfcReaderHandler.Reader != null;
            }
        }

        /// <summary>
        /// true if any active reader is enabled
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                return IsReaderEnabled || IsNFCEnabled || IsRFIDReaderEnabled;
            }
        }

        /// <summary>
        /// true if Nfc Reader instance is enabled
        /// </summary>
        public static bool IsNFCEnabled
        {
            get
            {
                // All three checks are needed. A handler can be stored without a reader when
                // creation was skipped for invalid settings, and a created reader can be disabled.
                return _NfcReaderHandler != null && _NfcReaderHandler.Reader != null && _NfcReaderHandler.Reader.IsEnabled;
            }
        }

        /// <summary>
        /// true if main barcode Reader instance is enabled
        /// </summary>
        public static bool IsReaderEnabled
        {
            get
            {
                return _ReaderHandler != null && _ReaderHandler.Reader != null && _ReaderHandler.Reader.IsEnabled;
            }
        }

        /// <summary>
        /// true if RFID reader instance is enabled
        /// </summary>
        public static bool IsRFIDReaderEnabled
        {
            get
            {
                return _RFIDReaderHandler != null && _RFIDReaderHandler.Reader != null && _RFIDReaderHandler.Reader.IsEnabled;
            }
        }

        public static bool IsRFIDLocateModeAvailable
        {
            get
            {
                // The cast relies on the stored RFID handler implementing
                // IBarcodeReaderHandlerRFID, which the lookup in InitalizeRFIDReader already
                // requires.
                return IsRFIDReaderEnabled && ((IBarcodeReaderHandlerRFID)_RFIDReaderHandler).IsRFIDLocateModeAvailable;
            }
        }

        public static bool IsRFIDEmulationMode
        {
            get
            {
                return IsRFIDReaderEnabled && ((IBarcodeReaderHandlerRFID)_RFIDReaderHandler).RFIDType == RFIDReaderType.Emulation;
            }
        }

        /// <summary>
        /// true if barcode Reader camera barcoding is in progress
        /// </summary>
        public static bool IsCameraBarcodingInProgress
        {
            get
            {
                // The type test comes before the cast, so InProgress is only read from camera
                // readers.
                return IsInitialized && IsReaderEnabled && _ReaderHandler.Reader is BarcodeReaderCameraBase && ((BarcodeReaderCameraBase)_ReaderHandler.Reader).InProgress;
            }
        }

        #endregion

        /// <summary>
        /// Get the list of all available barcode readers.
        /// </summary>
        public static IList<IBarcodeReaderHandler> GetAvailableBarcodeHandlers()
        {
            // Builds the cache lazily, once. The handler list is fetched from the platform, and
            // every handler not marked Not is kept. Later calls return the same list until Destroy
            // clears it. Example: the platform returns three handlers and one tests as Not, so the
            // cache holds two.
            if (_AvailableBarcodeReaders == null)
            {
                _AvailableBarcodeReaders = new List<IBarcodeReaderHandler>();
                // The full list is kept as well. GetInitFailedMessage uses it to name readers that
                // were filtered out, and Destroy uses it to reset their availability.
                _AllBarcodeReaders = MNPlatform.Inst.GetAvailableBarcodeReaders();

                if (_AllBarcodeReaders != null)
                {
                    foreach (IBarcodeReaderHandler reader in _AllBarcodeReaders)
                    {
                        // Handlers that were already tested keep their earlier result; only
                        // NotTested ones are probed.
                        if (reader.IsAvailable == BarcodeReaderAvailability.NotTested)
                        {
                            reader.CheckAvailability();
                        }

                        if (reader.IsAvailable != BarcodeReaderAvailability.Not)
                        {
                            // Without a session the handler is still cached, just with no settings
                            // loaded from the app database.
                            if (SessionManager.Instance != null)
                            {
                                reader.LoadSettings(SessionManager.Instance.AppDataBaseManager);
                            }
                            _AvailableBarcodeReaders.Add(reader);
                        }
                    }
                }
            }

            // A null platform list leaves an empty, non-null cache, which is not rebuilt until
            // Destroy clears it.
            return _AvailableBarcodeReaders;
        }

        /// <summary>
        /// Destroy the main barcode reader object
        /// </summary>
        public static void DestroyReader()
        {
            // note: update this method with any new barcode readers
            if (_ReaderHandler != null)
            {
                if (_ReaderHandler.Reader != null)
                {
                    // unregister event to reader, but camera can still use events to phone keyboard or other so do not remove events
                    _ReaderHandler.Reader.IsEnabled = false;
                    _ReaderHandler.Reader.BarcodeScanned -= OnBarcodeScanned;

                    _ReaderHandler.DestroyReader();
                }

                // The handler is cleared even when it had no reader. IsReaderInitialized then
                // becomes false, and Initialize can select a handler again.
                _ReaderHandler = null;
            }
        }

        public static void DestroyRFIDReader()
        {
            if (_RFIDReaderHandler != null)
            {
                if (_RFIDReaderHandler.Reader != null)
                {
                    _RFIDReaderHandler.Reader.IsEnabled = false;
                    // RFIDReaderInstance reads _RFIDReaderHandler.Reader, so these unsubscribes
                    // have to run before DestroyReader and before the field is cleared.
                    RFIDReaderInstance.OnRFIDScanned -= OnRFIDScanned;
                    RFIDReaderInstance.OnRFIDScanStarted -= OnRFIDScanningStarted;
                    RFIDReaderInstance.OnRFIDScanFinished -= OnRFIDScanningFinished;

                    _RFIDReaderHandler.DestroyReader();
                }

                _RFIDReaderHandler = null;
            }
        }

        /// <summary>
        /// Destroy NFC reader object
        /// </summary>
        public static void DestroyNfcReader()
        {
            // note: update this method with any new barcode readers
            if (_NfcReaderHandler != null)
            {
                if (_NfcReaderHandler.Reader != null)
                {
                    _NfcReaderHandler.Reader.BarcodeScanned -= OnBarcodeScannedByNfc;

                    _NfcReaderHandler.DestroyReader();
                }

                _NfcReaderHandler = null;
            }
        }

        /// <summary>
        /// Destroy reader objects
        /// </summary>
        public static void Deinitialize()
        {
            // Each destroy method does nothing when its handler is null, so Deinitialize can be
            // called repeatedly.
            DestroyReader();
            DestroyRFIDReader();
            DestroyNfcReader();
        }


        #region Initialization

        /// <summary>
        /// Maps the scanner mode to a reader type and delegates to InitializeReader. The caller
        /// learns the outcome only through finished: null for success, for Off and for skipped
        /// creation, otherwise an exception.
        /// </summary>
        public static void Initialize(BarcodeScannerMode barcodeScannerMode, Action<Exception> finished, bool ifSettingValid)
        {
            // An already-created main reader short-circuits with success even if a different mode
            // is requested. Switching modes requires DestroyReader first.
            if (_ReaderHandler != null && _ReaderHandler.Reader != null)
            {
                finished(null);
                return;
            }

            // Reset before the switch so that only an explicit Off leaves the flag set. The early
            // return above leaves it unchanged.
            _IsOff = false;

            switch (barcodeScannerMode)
            {
                case BarcodeScannerMode.DeviceSpecific:
                    InitializeReader(BarcodeReaderType.DeviceSpecific, finished, ifSettingValid);
                    break;
                case BarcodeScannerMode.CharacterMode:
                    InitializeReader(BarcodeReaderType.CharacterMode, finished, ifSettingValid);
                    break;
                case BarcodeScannerMode.Camera:
                    InitializeReader(BarcodeReaderType.Camera, finished, ifSettingValid);
                    break;
                case BarcodeScannerMode.Serial:
                    InitializeReader(BarcodeReaderType.Serial, finished, ifSettingValid);
                    break;
                case BarcodeScannerMode.SocketMobile:
                    InitializeReader(BarcodeReaderType.SocketMobile, finished, ifSettingValid);
                    break;
                case BarcodeScannerMode.LineaPro:
                    InitializeReader(BarcodeReaderType.LineaPro, finished, ifSettingValid);
                    break;
                case BarcodeScannerMode.File:
                    InitializeReader(BarcodeReaderType.File, finished, ifSettingValid);
                    break;
                case BarcodeScannerMode.Emulation:
                    InitializeReader(BarcodeReaderType.Emulation, finished, ifSettingValid);
                    break;
                case BarcodeScannerMode.Off:
                    _IsOff = true;
                    finished(null);
                    break;
                // NotSet and unknown values are reported through finished as an ArgumentException
                // instead of being thrown.
                case BarcodeScannerMode.NotSet:
                    finished(new ArgumentException("Cannot initialize barcode scanner when barcode mode is not set!"));
                    break;
                default:
                    finished(new ArgumentException("Invalid BarcodeScannerMode enum value!"));
                    break;
            }
        }

        /// <summary>
        /// Takes the first cached handler of the requested type and replaces any current main
        /// reader with it. Unless settings must be valid and are not, it creates the reader,
        /// subscribes OnBarcodeScanned and enables it. An error from enabling is wrapped in
        /// BarcodeScannerInitializationException, and for asynchronously enabling readers that
        /// completion may come later.
        /// </summary>
        private static void InitializeReader(BarcodeReaderType type, Action<Exception> finished, bool ifSettingValid)
        {
            IBarcodeReaderHandler readerHandler = GetAvailableBarcodeHandlers().FirstOrDefault(r => r.Type == type);

            if (readerHandler == null)
            {
                string message = null;
                // For Camera the exception carries a null message. Other types get a message
                // naming the reader when discovery found a handler of that type.
                if (type != BarcodeReaderType.Camera)
                {
                    message = GetInitFailedMessage(type);
                }

                finished(new BarcodeScannerNotSupportedException(message));
                return;
            }
            try
            {
                // The previous reader is disabled, unsubscribed and released before the new
                // handler takes the field.
                DestroyReader();

                _ReaderHandler = readerHandler;

                // The condition reduces to !ifSettingValid || IsSettingsValid. When it fails, the
                // handler is still stored but no reader is created and finished gets null, so the
                // caller sees success while IsReaderInitialized stays false.
                if (ifSettingValid == false || ifSettingValid == true && _ReaderHandler.IsSettingsValid == true)
                {
                    _ReaderHandler.CreateReader();
                    _ReaderHandler.Reader.BarcodeScanned += OnBarcodeScanned;

                    _ReaderHandler.Reader.SetEnabledToTrueAsync(ex =>
                    {
                        finished(ex != null ? new BarcodeScannerInitializationException(ex) : null);
                    });
                }
                else
                {
                    finished(null);
                }
            }
            catch (Exception e)
            {
                // Any exception from creating, subscribing or starting to enable is logged and
                // reported. _ReaderHandler stays set to the new handler.
                Trace.LogError(e);
                finished(new BarcodeScannerInitializationException(e));
            }
        }

        /// <summary>
        /// Follows the same flow as InitializeReader for the first Nfc-typed handler. Its scans are
        /// routed through OnBarcodeScannedByNfc, so the listener always receives them as device
        /// scans.
        /// </summary>
        public static void InitializeNfc(Action<Exception> finished, bool ifSettingValid)
        {
            // An existing NFC reader short-circuits with success.
            if (_NfcReaderHandler != null && _NfcReaderHandler.Reader != null)
            {
                finished(null);
                return;
            }

            IBarcodeReaderHandler nfcReaderHandler = GetAvailableBarcodeHandlers().FirstOrDefault(r => r.Type == BarcodeReaderType.Nfc);
            if (nfcReaderHandler == null)
            {
                finished(new BarcodeScannerNotSupportedException(GetInitFailedMessage(BarcodeReaderType.Nfc)));
                return;
            }
            try
            {
                _NfcReaderHandler = nfcReaderHandler;

                if (ifSettingValid == false || ifSettingValid == true && _NfcReaderHandler.IsSettingsValid == true)
                {
                    _NfcReaderHandler.CreateReader();
                    _NfcReaderHandler.Reader.BarcodeScanned += OnBarcodeScannedByNfc;

                    _NfcReaderHandler.Reader.SetEnabledToTrueAsync(ex =>
                    {
                        finished(ex != null ? new BarcodeScannerInitializationException(ex) : null);
                    });
                }
                else
                {
                    finished(null);
                }
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                finished(new BarcodeScannerInitializationException(e));
            }
        }

        /// <summary>
        /// Chooses the RFID handler whose RFIDType matches the scanner mode, then creates and
        /// initializes its reader. It applies the listener's RFID config, or Inventory with no tag
        /// when there is no listener, before subscribing the three RFID events and enabling the
        /// reader.
        /// </summary>
        public static void InitalizeRFIDReader(RFIDScannerMode mode, Action<Exception> finished, bool ifSettingValid)
        {
            // NotSet counts as success without touching the RFID handler.
            if (mode == RFIDScannerMode.NotSet)
            {
                finished(null);
                return;
            }
            if (_RFIDReaderHandler != null && _RFIDReaderHandler.Reader != null)
            {
                finished(null);
                return;
            }

            // Copies the RFID-typed handlers from the cache; an empty result means discovery found
            // no available RFID handler.
            List<IBarcodeReaderHandler> rfidHandlers = new List<IBarcodeReaderHandler>(GetAvailableRFIDHandlers());
            if (rfidHandlers == null || rfidHandlers.Count == 0)
            {
                finished(new BarcodeScannerNotSupportedException(GetInitFailedMessage(BarcodeReaderType.RFID)));
                return;
            }

            RFIDReaderType readerType = BarcodeHelper.GetRFIDReaderTypeByScannerMode(mode);
            // Every handler here has Type RFID and is cast to the RFID interface so its RFIDType
            // can be compared.
            IBarcodeReaderHandler rfidReaderHandler = rfidHandlers.FirstOrDefault(rh => ((IBarcodeReaderHandlerRFID)rh).RFIDType == readerType);
            if (rfidReaderHandler == null)
            {
                finished(new BarcodeScannerNotSupportedException(GetInitFailedMessage(BarcodeReaderType.RFID)));
                return;
            }
            try
            {
                _RFIDReaderHandler = rfidReaderHandler;

                if (ifSettingValid == false || ifSettingValid == true && _RFIDReaderHandler.IsSettingsValid == true)
                {
                    _RFIDReaderHandler.CreateReader();

                    // RFIDReaderInstance casts the reader just created, so Initialize and
                    // SwitchScanningMode run on it before events are attached and the reader is
                    // enabled.
                    RFIDReaderInstance.Initialize();

                    RFIDReaderConfig rfidReaderConfig = new RFIDReaderConfig(RFIDReadingMode.Inventory, null);
                    if (BarcodeListener != null)
                    {
                        // The listener's config is applied here without the null check and mode
                        // comparison used by SetBarcodeListener.
                        rfidReaderConfig = BarcodeListener.GetRFIDReaderConfig();
                    }
                    RFIDReaderInstance.SwitchScanningMode(rfidReaderConfig);

                    RFIDReaderInstance.OnRFIDScanned += OnRFIDScanned;
                    RFIDReaderInstance.OnRFIDScanStarted += OnRFIDScanningStarted;
                    RFIDReaderInstance.OnRFIDScanFinished += OnRFIDScanningFinished;

                    RFIDReaderInstance.SetEnabledToTrueAsync(ex =>
                    {
                        // RFID errors are wrapped in RFIDScannerInitializationException, not in
                        // the barcode exception.
                        finished(ex != null ? new RFIDScannerInitializationException(ex) : null);
                    });
                }
                else
                {
                    finished(null);
                }
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                finished(new RFIDScannerInitializationException(e));
            }
        }

        /// <summary>
        /// Searches the full discovered list, including handlers filtered out as unavailable, and
        /// formats the localized failure text with the handler's SettingsTitle as "text (title)".
        /// Returns null when discovery has not run or no handler has that type.
        /// </summary>
        private static string GetInitFailedMessage(BarcodeReaderType type)
        {
            if (_AllBarcodeReaders == null)
            {
                return null;
            }

            // only currently tested
            IBarcodeReaderHandler reader = _AllBarcodeReaders.FirstOrDefault(r => r.Type == type);
            if (reader == null)
            {
                return null;
            }

            // RFID gets its own error string; every other type shares the barcode one.
            if (type == BarcodeReaderType.RFID)
            {
                return String.Format("{0} ({1})", Strings.ERROR_RFID_INITIALIZATION_FAILED, reader.SettingsTitle);
            }

            return String.Format("{0} ({1})", Strings.ERROR_BARCODE_INITIALIZATION_FAILED, reader.SettingsTitle);
        }

        #endregion

        #region reading

        /// <summary>
        /// Adapts the NFC reader's two-argument event to the shared handler with the NFC flag set.
        /// </summary>
        private static void OnBarcodeScannedByNfc(string barcode, string originalCharacters)
        {
            OnBarcodeScanned(barcode, true, originalCharacters);
        }

        /// <summary>
        /// Same adaptation for the main reader, with the NFC flag cleared.
        /// </summary>
        private static void OnBarcodeScanned(string barcode, string originalCharacters)
        {
            OnBarcodeScanned(barcode, false, originalCharacters);
        }

        private static void OnRFIDScanningStarted()
        {
            // The listener, message box and modal menu checks run when the posted action executes,
            // not when the event fires. A notification arriving while a message box or menu is
            // shown is dropped, not queued.
            MNPlatform.Inst.BeginInvoke(new Action(() =>
            {
                if (BarcodeListener == null)
                {
                    Trace.LogInfo("BarcodeManager::OnRFIDScanningStarted: no listener");
                    return;
                }
                if (MNPlatform.Inst.MessageBoxHelper.IsDisplayed)
                {
                    Trace.LogInfo("BarcodeManager::OnRFIDScanningStarted: message box is displayed");
                    return;
                }
                if (MNPlatform.Inst.ModalMenuHandler.IsDisplayed)
                {
                    Trace.LogInfo("BarcodeManager::OnRFIDScanningStarted: modal menu is displayed");
                    return;
                }

                // The started notification always passes null to the listener.
                BarcodeListener.OnRFIDScanningStarted(null);
            }));
        }

        private static void OnRFIDScanningFinished(RFIDReadItem item)
        {
            MNPlatform.Inst.BeginInvoke(new Action(() =>
            {
                if (BarcodeListener == null)
                {
                    Trace.LogInfo("BarcodeManager::OnRFIDScanningFinished: no listener");
                    return;
                }
                if (MNPlatform.Inst.MessageBoxHelper.IsDisplayed)
                {
                    Trace.LogInfo("BarcodeManager::OnRFIDScanningFinished: message box is displayed");
                    return;
                }
                if (MNPlatform.Inst.ModalMenuHandler.IsDisplayed)
                {
                    Trace.LogInfo("BarcodeManager::OnRFIDScanningFinished: modal menu is displayed");
                    return;
                }

                BarcodeListener.OnRFIDScanningFinished(item);
            }));
        }

        private static void OnRFIDScanned(IList<RFIDReadItem> items)
        {
            MNPlatform.Inst.BeginInvoke(new Action(() =>
            {
                if (BarcodeListener == null)
                {
                    Trace.LogInfo("BarcodeManager::OnRFIDScanned: no listener");
                    return;
                }
                if (MNPlatform.Inst.MessageBoxHelper.IsDisplayed)
                {
                    Trace.LogInfo("BarcodeManager::OnRFIDScanned: message box is displayed");
                    return;
                }
                if (MNPlatform.Inst.ModalMenuHandler.IsDisplayed)
                {
                    Trace.LogInfo("BarcodeManager::OnRFIDScanned: modal menu is displayed");
                    return;
                }

                // The item list goes to the listener as received.
                BarcodeListener.OnRFIDScanned(items);
            }));
        }

        private static void OnBarcodeScanned(string barcode, bool byNfc, string originalCharacters)
        {
            // Logs the barcode, then for non-empty barcodes its UTF-8 bytes in hex; for example
            // "A1" logs 41-31. The original characters are logged in hex only when non-empty and
            // different from the barcode.
            Trace.LogInfo("[::] BarcodeManager::OnBarcodeScanned: \"{0}\", {1}, \"{2}\"",
                barcode ?? "", byNfc.ToString(), originalCharacters ?? "");

            if (!string.IsNullOrEmpty(barcode))
            {
                byte[] barcodeBytes = Encoding.UTF8.GetBytes(barcode);
                Trace.LogInfo("[::] BarcodeManager::OnBarcodeScanned: barcode hexa = {0}",
                    BitConverter.ToString(barcodeBytes));

                if (!string.IsNullOrEmpty(originalCharacters) && barcode != originalCharacters)
                {
                    byte[] originalCharacterBytes = Encoding.UTF8.GetBytes(originalCharacters);
                    Trace.LogInfo("[::] BarcodeManager::OnBarcodeScanned: original characters hexa = {0}",
                        BitConverter.ToString(originalCharacterBytes));
                }
            }

            MNPlatform.Inst.BeginInvoke(new Action(() =>
            {
                if (BarcodeListener == null)
                {
                    Trace.LogInfo("BarcodeManager::OnBarcodeScanned: no listener");
                    return;
                }
                if (MNPlatform.Inst.MessageBoxHelper.IsDisplayed)
                {
                    Trace.LogInfo("BarcodeManager::OnBarcodeScanned: message box is displayed");
                    return;
                }
                if (MNPlatform.Inst.ModalMenuHandler.IsDisplayed)
                {
                    Trace.LogInfo("BarcodeManager::OnBarcodeScanned: modal menu is displayed");
                    return;
                }
                // NFC scans always go to OnBarcodeScannedByDevice. Main-reader scans go to the
                // camera callback only if IsCameraMode holds when the posted action runs.
                if (byNfc)
                {
                    BarcodeListener.OnBarcodeScannedByDevice(barcode, originalCharacters);
                }
                else
                {
                    if (IsCameraMode)
                    {
                        BarcodeListener.OnBarcodeScannedByCamera(barcode);
                    }
                    else
                    {
                        BarcodeListener.OnBarcodeScannedByDevice(barcode, originalCharacters);
                    }
                }
            }));
        }

        #endregion

        public static string ModeDescription
        {
            get
            {
                // Diagnostic text combining the Off flag set by Initialize with the current mode
                // checks.
                return String.Format("Off = {0}, IsCamera = {1}, IsKeyboard {2}, IsDeviceSpecific {3}",
                    _IsOff, IsCameraMode, IsCharacterMode, IsDeviceSpecificMode);
            }
        }

        #endregion public methods

        #region available readers access

        public static IBarcodeReaderHandlerWithKeyEventPrefix GetBarcodeReaderHandlerWithKeyEventPrefix()
        {
            // Returns the first cached handler implementing the interface, or null; the as-cast
            // cannot fail after the is test.
            return GetAvailableBarcodeHandlers().FirstOrDefault(ri => ri is IBarcodeReaderHandlerWithKeyEventPrefix) as IBarcodeReaderHandlerWithKeyEventPrefix;
        }

        public static IBarcodeReaderHandlerWithPrefixPostfix GetBarcodeReaderHandlerWithPrefix()
        {
            return GetAvailableBarcodeHandlers().FirstOrDefault(ri => ri is IBarcodeReaderHandlerWithPrefixPostfix) as IBarcodeReaderHandlerWithPrefixPostfix;
        }

        public static IBarcodeReaderHandlerKeyboard GetBarcodeReaderHandlerKeyboard()
        {
            // A direct cast: null when no CharacterMode handler is cached, and an
            // InvalidCastException if the found handler does not implement
            // IBarcodeReaderHandlerKeyboard.
            return (IBarcodeReaderHandlerKeyboard)GetBarcodeReaderHandler(BarcodeReaderType.CharacterMode);
        }

        public static IBarcodeReaderHandler GetBarcodeReaderHandlerSerial()
        {
            return GetBarcodeReaderHandler(BarcodeReaderType.Serial);
        }

        private static IBarcodeReaderHandler GetBarcodeReaderHandler(BarcodeReaderType type)
        {
            // Returns the first cached handler of the given type, or null.
            IBarcodeReaderHandler barcodeReaderHandler = GetAvailableBarcodeHandlers().
                FirstOrDefault(ri => ri.Type == type);

            if (barcodeReaderHandler == null)
            {
                return null;
            }

            return barcodeReaderHandler;
        }

        public static IList<IBarcodeReaderHandler> GetAvalailableNotNfcNotRFIDHandlers()
        {
            // A new list is built on each call, so callers can modify it without affecting the
            // cache.
            return GetAvailableBarcodeHandlers().
                Where(ri => ri.Type != BarcodeReaderType.Nfc && ri.Type != BarcodeReaderType.RFID).ToList();
        }

        public static IList<IBarcodeReaderHandler> GetAvailableRFIDHandlers()
        {
            return GetAvailableBarcodeHandlers().
                Where(ri => ri.Type == BarcodeReaderType.RFID).ToList();
        }

        #endregion // available readers access

        /// <summary>
        /// clear all available reader handlers - so it's not used in next Session
        /// </summary>
        public static void Destroy()
        {
            // Releases the readers first, then resets every discovered handler's availability and
            // clears both caches. The next GetAvailableBarcodeHandlers call rediscovers and
            // re-tests all handlers.
            Deinitialize();

            if (_AllBarcodeReaders != null)
            {
                foreach (IBarcodeReaderHandler readerInfo in _AllBarcodeReaders)
                {
                    readerInfo.ResetAvailability();
                }

                _AllBarcodeReaders = null;
            }
            // Cleared outside the null check, so an empty cache built from a null platform list is
            // dropped too.
            _AvailableBarcodeReaders = null;
        }
    }
}
