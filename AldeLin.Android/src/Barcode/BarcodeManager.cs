/*
 * Keeps at most one main barcode reader (device, keyboard, camera, serial and others) and one NFC
 * reader. Both come from a cached list of handlers that the platform reports as available.
 * Initialize and InitializeNfc create and enable a reader and subscribe to its scans. Each scan is
 * logged and then marshalled through `MNPlatform.Inst.BeginInvoke` to the single
 * `BarcodeListener`, which must be set separately. The listener is told whether the scan came from
 * the camera or from a device. Deinitialize releases the readers. Destroy also clears the
 * discovery cache and resets availability, so the next lookup queries the platform again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AldeLin.Barcode.Exceptions;
using AldeLin.Resources.Strings;
using AldeLin.Settings;
using AldeLin.Utils;

namespace AldeLin.Barcode
{
	
	public static class BarcodeManager
	{
		#region Initialization
		/// <summary>
		/// The active non-NFC handler. It is null until InitializeReader succeeds in assigning it,
		/// and it is null again after DestroyReader.
		/// </summary>
		static BarcodeReaderHandlerBase _ReaderHandler;
		/// <summary>
		/// The NFC handler. It is managed apart from the main reader, so NFC and one other reader
		/// can be active at the same time.
		/// </summary>
		static BarcodeReaderHandlerBase _NfcReaderHandler;

		/// <summary>
		/// A lazily built cache of the handlers whose availability is not `Not`. It stays null
		/// until the first GetAvailableBarcodeHandlers call and again after Destroy.
		/// </summary>
		static List<BarcodeReaderHandlerBase> _AvailableBarcodeReaders;
		/// <summary>
		/// Every handler the platform returned, including unavailable ones. GetInitFailedMessage
		/// uses it to name a reader that exists but cannot be used.
		/// </summary>
		static IList<BarcodeReaderHandlerBase> _AllBarcodeReaders;

		public static IBarcodeListener BarcodeListener { get; private set; }

		public static void SetBarcodeListener(IBarcodeListener listener)
		{
			BarcodeListener = listener;
		}

		#region Reding Properties

		/// <summary>
		/// These accessors dereference `_ReaderHandler` without a check, so they need a main reader
		/// to have been initialized.
		/// </summary>
		public static BarcodeReaderBase Reader { get { return _ReaderHandler.Reader; } }
		public static BarcodeReaderHandlerBase ReaderHandler { get { return _ReaderHandler; } }

		/// <summary>
		/// The typed variants cast the active reader and throw InvalidCastException when it is of
		/// another type. Check IsCameraMode or a similar property first.
		/// </summary>
		public static BarcodeReaderCameraBase CameraReaderInstance { get { return (BarcodeReaderCameraBase)_ReaderHandler.Reader; } }
		public static BarcodeReaderKeyboardBase KeyboardReaderInstance { get { return (BarcodeReaderKeyboardBase)_ReaderHandler.Reader; } }
		public static BarcodeReaderDeviceBase DeviceReaderInstance { get { return (BarcodeReaderDeviceBase)_ReaderHandler.Reader; } }
		public static BarcodeReaderBase NFCReaderInstance { get { return _NfcReaderHandler.Reader; } }

		/// <summary>
		/// Derived from which readers are enabled and from the `FocusBehavior` setting. For
		/// example, an enabled camera reader with NFC enabled and `SmartScanning` gives
		/// `PageFocusWithCamera`. The same setup with any other behaviour gives
		/// `SingleFocusWithCamera`.
		/// </summary>
		public static BarcodeFocusMode FocusMode
		{
			get
			{
				if(!IsInitialized && !IsEnabled)
				{
					return BarcodeFocusMode.NoFocus;
				}

				// An enabled device reader decides the mode on its own: `SmartScanning` gives page
				// focus, and anything else gives single focus.
				if (IsReaderEnabled && _ReaderHandler.Reader is BarcodeReaderDeviceBase)
				{
					if (BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning)
						return BarcodeFocusMode.PageFocus;
					return BarcodeFocusMode.SingleFocus;
				}

				// A camera reader needs no input focus by itself. Focus is shown only when NFC is
				// also enabled, and then in the "with camera" variants.
				if (IsReaderEnabled && _ReaderHandler.Reader is BarcodeReaderCameraBase)
				{
					if (IsNFCEnabled)
					{
						if (BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning)
							return BarcodeFocusMode.PageFocusWithCamera;
						return BarcodeFocusMode.SingleFocusWithCamera;
					}
					return BarcodeFocusMode.NoFocus;
				}

				// Reached when no main reader is enabled or it is neither a device nor a camera
				// reader. In that case NFC alone decides the mode.
				if (IsNFCEnabled)
				{
					if (BarcodeSettingsManager.Instance.Settings.FocusBehavior == BarcodeFocusBehavior.SmartScanning)
						return BarcodeFocusMode.PageFocus;
					return BarcodeFocusMode.SingleFocus;
				}

				return BarcodeFocusMode.NoFocus;
			}
		}
		public static bool IsCharacterMode { get { return IsReaderEnabled && (_ReaderHandler.Type == BarcodeReaderType.CharacterMode); } }
		public static bool IsCameraMode { get { return IsReaderEnabled && (_ReaderHandler.Reader is BarcodeReaderCameraBase); } }
		public static bool IsDeviceSpecificMode { get { return IsReaderEnabled && (_ReaderHandler.Type == BarcodeReaderType.DeviceSpecific); } }
		public static bool IsSocketMobileMode { get { return IsReaderEnabled && (_ReaderHandler.Type == BarcodeReaderType.SocketMobile); } }
        /// <summary>
        /// Calling this triggers handler discovery if it has not run yet. It is true only when an
        /// NFC handler is in the available list with availability other than `Not`.
        /// </summary>
        public static bool IsNFCAvailable { get 
            { 
                return GetAvailableBarcodeHandlers()
                                .Any(r => r.Type == BarcodeReaderType.Nfc && r.IsAvailable != BarcodeReaderAvailability.Not);
            } 
        }

		public static bool IsFocusVisible { get { return FocusMode != BarcodeFocusMode.NoFocus; } }
		/// <summary>
		/// These helpers fold the two single-focus variants and the two page-focus variants
		/// together, so callers need not check camera mode.
		/// </summary>
		public static bool IsSingleFocusVisible
		{
			get
			{
				var mode = FocusMode;
				return (mode == BarcodeFocusMode.SingleFocus) || (mode == BarcodeFocusMode.SingleFocusWithCamera);
			}
		}
		public static bool IsPageFocusVisible
		{
			get
			{
				var mode = FocusMode;
				return (mode == BarcodeFocusMode.PageFocus) || (mode == BarcodeFocusMode.PageFocusWithCamera);
			}
		}

		/// <summary>
		/// True when either handler has a created reader, even if that reader is disabled.
		/// IsEnabled also requires the reader's `IsEnabled` flag.
		/// </summary>
		public static bool IsInitialized { get { return (_ReaderHandler != null && _ReaderHandler.Reader != null) || (_NfcReaderHandler != null && _NfcReaderHandler.Reader != null); } }
		public static bool IsEnabled { get { return IsReaderEnabled || IsNFCEnabled; } }
		public static bool IsNFCEnabled { get { return _NfcReaderHandler != null && _NfcReaderHandler.Reader != null && _NfcReaderHandler.Reader.IsEnabled; } }
		public static bool IsReaderEnabled { get { return _ReaderHandler != null && _ReaderHandler.Reader != null && _ReaderHandler.Reader.IsEnabled; } }

		public static bool IsCameraBarcodingInProgress
		{
			get
			{
				 // Only a camera reader can be in progress. Every other case returns false instead
				 // of casting.
				 if (!IsInitialized || !IsReaderEnabled || !(_ReaderHandler.Reader is BarcodeReaderCameraBase))
				 	return false;
				return (((BarcodeReaderCameraBase)_ReaderHandler.Reader).InProgress);
			}
		}

		#endregion Reding

		/// <summary>
		/// The first call asks the platform for its readers and stores the result for every later
		/// call. Each handler whose availability is still `NotSet` runs CheckAvailability. Each
		/// handler not marked `Not` loads its settings from `AppSettings` and is kept. If the
		/// platform returns null, the cached list stays empty until Destroy clears it.
		/// </summary>
		public static IList<BarcodeReaderHandlerBase> GetAvailableBarcodeHandlers()
		{
			if (_AvailableBarcodeReaders == null)
			{
				_AvailableBarcodeReaders = new List<BarcodeReaderHandlerBase>();

				_AllBarcodeReaders = MNPlatform.Inst.GetAvailableBarcodeReaders();
				if (_AllBarcodeReaders != null)
				{
					foreach (var helper in _AllBarcodeReaders)
					{
						// Availability is checked only once per handler. Destroy calls
						// ResetAvailability so the check runs again after a rebuild.
						if (helper.IsAvailable == BarcodeReaderAvailability.NotSet)
							helper.CheckAvailability();

						if (helper.IsAvailable != BarcodeReaderAvailability.Not)
						{
							helper.LoadSettings(SessionManager.Instance.AppSettings);
							_AvailableBarcodeReaders.Add(helper);
						}
					}
				}
			}

			// Returns the cached list itself, not a copy, so every caller shares the same
			// instance.
			return _AvailableBarcodeReaders;
		}

		/// <summary>
		/// Disables the reader and unsubscribes from it before destroying it, so no further scans
		/// reach OnBarcodeScanned. It leaves the NFC handler untouched.
		/// </summary>
		private static void DestroyReader()
		{
			if (_ReaderHandler != null)
			{
				if (_ReaderHandler.Reader != null)
				{
					_ReaderHandler.Reader.IsEnabled = false;
					_ReaderHandler.Reader.BarcodeScanned -= OnBarcodeScanned;
					_ReaderHandler.DestroyReader();
				}
				// Cleared even when no reader was created, so a half-initialized handler does not
				// block the next Initialize.
				_ReaderHandler = null;
			}
		}

		/// <summary>
		/// Releases the main reader and then the NFC reader. The discovery cache is kept, so a
		/// later Initialize reuses the same handlers.
		/// </summary>
		public static void Deinitialize()
		{
			DestroyReader();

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
		/// Recorded only for ModeDescription. No reader is created when the mode is `Off`.
		/// </summary>
		static bool _IsOff;

		/// <summary>
		/// Returns at once when a main reader already exists, so switching to another mode first
		/// needs Deinitialize. Throws ArgumentException for `NotSet` or an unknown mode.
		/// </summary>
		public static void Initialize(BarcodeScannerMode barcodeScannerMode)
		{
			if (_ReaderHandler != null && _ReaderHandler.Reader != null)
			{
				return;
			}

			_IsOff = false;

			switch (barcodeScannerMode)
			{
				case BarcodeScannerMode.DeviceSpecific:
					InitializeReader(BarcodeReaderType.DeviceSpecific);
					break;
				case BarcodeScannerMode.CharacterMode:
					InitializeReader(BarcodeReaderType.CharacterMode);
					break;
				case BarcodeScannerMode.Camera:
					InitializeReader(BarcodeReaderType.Camera);
					break;
				case BarcodeScannerMode.Serial:
					InitializeReader(BarcodeReaderType.Serial);
					break;
				case BarcodeScannerMode.SocketMobile:
					InitializeReader(BarcodeReaderType.SocketMobile);
					break;
				case BarcodeScannerMode.LineaPro:
					InitializeReader(BarcodeReaderType.LineaPro);
					break;
                // `Off` leaves any existing state untouched and creates no reader, so
                // IsReaderEnabled stays false.
                case BarcodeScannerMode.Off:
					_IsOff = true;
					break;
				case BarcodeScannerMode.NotSet:
					throw new ArgumentException("Cannot initialize barcode scanner when barcode mode is not set!");
				default:
					throw new ArgumentException("Invalid BarcodeScannerMode enum value!");
			}
		}

		/// <summary>
		/// Picks the first available handler of the requested type. If none exists, it throws
		/// BarcodeScannerNotSupportedException. Any failure while creating the reader is logged and
		/// rethrown as BarcodeScannerInitializationException.
		/// </summary>
		private static void InitializeReader(BarcodeReaderType type)
		{
			BarcodeReaderHandlerBase readerHandler = GetAvailableBarcodeHandlers().FirstOrDefault(r => r.Type == type);
			if (readerHandler == null)
			{
				string message = null;
				// The message stays null for `NotSet` and whenever GetInitFailedMessage finds no
				// matching handler.
				if (type != BarcodeReaderType.NotSet)
					message = GetInitFailedMessage(type);
				throw new BarcodeScannerNotSupportedException(message);
			}

			try
			{
				// Releases any previous main reader so only one is ever subscribed.
				DestroyReader();

				// The handler is assigned before CreateReader. If creation throws,
				// `_ReaderHandler` refers to the new handler while its Reader may be null, and
				// Initialize's early-return check then lets a later call retry.
				_ReaderHandler = readerHandler;
				_ReaderHandler.CreateReader();

				// The reader is subscribed before it is enabled, so the first scan after enabling
				// is delivered.
				_ReaderHandler.Reader.BarcodeScanned += OnBarcodeScanned;
				_ReaderHandler.Reader.IsEnabled = true;
			}
			catch (Exception ex)
			{
				Trace.LogError(ex);
				throw new BarcodeScannerInitializationException(ex);
			}
		}

		/// <summary>
		/// Works like InitializeReader but for the NFC handler. It returns early if an NFC reader
		/// exists and does not destroy a previous one.
		/// </summary>
		public static void InitializeNfc()
		{
			if (_NfcReaderHandler != null && _NfcReaderHandler.Reader != null)
			{
				return;
			}

			BarcodeReaderHandlerBase readerHandler = GetAvailableBarcodeHandlers().FirstOrDefault(r => r.Type == BarcodeReaderType.Nfc);
			if (readerHandler == null)
			{
				throw new BarcodeScannerNotSupportedException(GetInitFailedMessage(BarcodeReaderType.Nfc));
			}

			try
			{
				_NfcReaderHandler = readerHandler;
				_NfcReaderHandler.CreateReader();

				_NfcReaderHandler.Reader.BarcodeScanned += OnBarcodeScannedByNfc;
				_NfcReaderHandler.Reader.IsEnabled = true;
			}
			catch (Exception ex)
			{
				Trace.LogError(ex);
				throw new BarcodeScannerInitializationException(ex);
			}
		}

		/// <summary>
		/// Builds "&lt;localized failure text&gt; (&lt;SettingsTitle&gt;)" from the full handler
		/// list. It returns null when discovery has not produced a list or the platform knows no
		/// handler of that type.
		/// </summary>
		private static string GetInitFailedMessage(BarcodeReaderType type)
		{
			if (_AllBarcodeReaders == null)
				return null;

			BarcodeReaderHandlerBase readerHandler = _AllBarcodeReaders.FirstOrDefault(r => r.Type == type);
			if (readerHandler == null)
				return null;

			return string.Format("{0} ({1})", Strings.ERROR_BARCODE_INITIALIZATION_FAILED, readerHandler.SettingsTitle);
		}

		/// <summary>
		/// The two single-argument handlers let the main and NFC readers use different
		/// subscriptions while sharing one dispatch path.
		/// </summary>
		static void OnBarcodeScannedByNfc(string barcode, string originalCharacters)
		{
			OnBarcodeScanned(barcode, true, originalCharacters);
		}

		static void OnBarcodeScanned(string barcode, string originalCharacters)
		{
			OnBarcodeScanned(barcode, false, originalCharacters);
		}

		/// <summary>
		/// Logs on the calling thread, replacing null strings with "" for the log only. The
		/// delivery itself is queued with BeginInvoke.
		/// </summary>
		static void OnBarcodeScanned(string barcode, bool byNfc, string originalCharacters)
		{
			Trace.LogInfo("[::] BarcodeManager::OnBarcodeScanned: \"{0}\", {1}, \"{2}\"", barcode ?? "", byNfc.ToString(), originalCharacters ?? "");

            MNPlatform.Inst.BeginInvoke(() =>
            { 
				// The listener and the message-box state are read when the queued action runs, not
				// when the scan arrives. A scan is dropped if no listener is set at that point or
				// a message box is showing.
				if (BarcodeListener == null)
					return;
				if (MNPlatform.Inst.MessageBoxHelper.IsDisplayed)
					return;
				// NFC scans always go to OnBarcodeScannedByDevice, even while the main reader is a
				// camera.
				if (byNfc)
				{
					BarcodeListener.OnBarcodeScannedByDevice(barcode, originalCharacters);
					return;
				}

				if (IsCameraMode)
					BarcodeListener.OnBarcodeScannedByCamera(barcode);
				else
					BarcodeListener.OnBarcodeScannedByDevice(barcode, originalCharacters);
            });
		}

		#endregion

		#region Debug
		/// <summary>
		/// This is a diagnostic string that combines the stored Off flag with the current mode
		/// checks.
		/// </summary>
		public static string ModeDescription
		{
			get
			{
				return string.Format("Off = {0}, IsCamera = {1}, IsKeyboard {2}, IsDeviceSpecific {3}", _IsOff, IsCameraMode, IsCharacterMode, IsDeviceSpecificMode);
			}
		}
		#endregion

		#region Interfaces for UI

		/// <summary>
		/// Each of these UI lookups returns the first available handler that implements the
		/// requested interface, or null when none does.
		/// </summary>
		public static IBarcodeReaderHandlerWithKeyEventPrefix GetBarcodeReaderHandlerWithKeyEventPrefix()
		{
			return GetAvailableBarcodeHandlers().FirstOrDefault(ri => ri is IBarcodeReaderHandlerWithKeyEventPrefix) as IBarcodeReaderHandlerWithKeyEventPrefix;
		}

		public static IBarcodeReaderHandlerWithPrefixPostfix GetBarcodeReaderHandlerWithPrefix()
		{
			return GetAvailableBarcodeHandlers().FirstOrDefault(ri => ri is IBarcodeReaderHandlerWithPrefixPostfix) as IBarcodeReaderHandlerWithPrefixPostfix;
		}

		/// <summary>
		/// Returns null when no character-mode handler is available. A character-mode handler that
		/// is not a BarcodeReaderHandlerKeyboardBase makes the cast throw.
		/// </summary>
		public static BarcodeReaderHandlerKeyboardBase GetBarcodeReaderHandlerKeyboard()
		{
			return (BarcodeReaderHandlerKeyboardBase)GetBarcodeReaderHandler(BarcodeReaderType.CharacterMode);
		}

		public static BarcodeReaderHandlerBase GetBarcodeReaderHandlerSerial()
		{
			return GetBarcodeReaderHandler(BarcodeReaderType.Serial);
		}

		static BarcodeReaderHandlerBase GetBarcodeReaderHandler(BarcodeReaderType type)
		{
			BarcodeReaderHandlerBase brh = GetAvailableBarcodeHandlers().FirstOrDefault(ri => ri.Type == type);
			if (brh == null)
				return null;
			return brh;
		}

		/// <summary>
		/// Returns a new filtered list, so changing it does not affect the cache.
		/// </summary>
		public static IList<BarcodeReaderHandlerBase> GetAvalailableNotNfcHandlers()
		{
			return GetAvailableBarcodeHandlers().Where(ri => ri.Type != BarcodeReaderType.Nfc).ToList();
		}

		#endregion

		/// <summary>
		/// Deinitialize runs first so the readers are released before their handlers are reset and
		/// forgotten.
		/// </summary>
		public static void Destroy()
		{
			Deinitialize();

			if (_AllBarcodeReaders != null)
			{
				foreach (var h in _AllBarcodeReaders)
				{
					// Resets availability so the next GetAvailableBarcodeHandlers rebuild runs
					// CheckAvailability for this handler again.
					h.ResetAvailability();
				}

				_AllBarcodeReaders = null;
			}

			_AvailableBarcodeReaders = null;
		}
	}
}
