/*
 * Reads barcodes from a serial port and manages how that port is configured and stored.
 * BarcodeReaderSerial opens the port when IsEnabled is set to true and buffers the incoming text.
 * It raises OnTagRead once the buffer starts with the prefix and ends with the postfix.
 * BarcodeReaderHandlerSerial loads and saves the prefix, postfix and port settings in the settings
 * database and shows the configuration dialog. It keeps dialog results as pending settings until
 * SaveConfiguredSettings. The reader is given the handler's Settings object itself, so saved
 * changes are seen the next time the port opens.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using AldeLin.Card;
using AldeLin.Database;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Settings;
using AldeLin.ViewModelController;

namespace AldeLin.Barcode
{
    public class BarcodeReaderSerial : BarcodeReaderDeviceBase
    {
        /// <summary>
        /// With a threshold of one byte, DataReceived fires as soon as any byte is waiting, so one
        /// barcode can arrive split over several events.
        /// </summary>
        private const int TRESHOLD = 1;
        private string _BarcodedSerialData;
        private SerialPort _SerialPort;
        /// <summary>
        /// Holds the time the current buffer was started, not the time of the latest event; it
        /// changes only when the buffer is reset.
        /// </summary>
        private DateTime _LastEventArrived;
        private string _Prefix;
        private string _Postix;
        private bool _IsEnabled;
        private BarcodeReaderSettingsSerial _Settings;

        public BarcodeReaderSerial(BarcodeReaderSettingsSerial settings)
        {
            _Settings = settings;
        }

        /// <summary>
        /// Runs on each DataReceived event, appends the new text to the buffer, and emits a value
        /// only once the whole framed barcode has arrived.
        /// </summary>
        private void OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var serialport = (SerialPort)sender;
            string data = serialport.ReadExisting();
            DateTime now = DateTime.Now; 
			// A buffer older than one second is dropped before new data is added. Example: a reset
			// at 0.0 s, then a chunk at 0.6 s is appended, and a chunk at 1.2 s starts a new
			// buffer because 1.2 - 1 > 0.0.
			if (now.AddSeconds(-1)> _LastEventArrived)
            {
                _BarcodedSerialData = "";
                _LastEventArrived = now;
            }
            _BarcodedSerialData += data;

            int prefixPos = 0;
            // With no prefix, prefixPos stays 0 and any buffer qualifies. With a prefix, IndexOf
            // gives 0 only when the buffer starts with it, and -1 or a later position keeps
            // waiting.
            if (!String.IsNullOrEmpty(_Prefix))
            {
                prefixPos = _BarcodedSerialData.IndexOf(_Prefix);
            }
            if ((prefixPos == 0) && _BarcodedSerialData.EndsWith(_Postix))
            {
                int postixPos = _BarcodedSerialData.LastIndexOf(_Postix);
                // The slice starts after the prefix and stops before the last postfix, so neither
                // stays in the value. Example: prefix "A", postfix "#", buffer "A123#" gives "123".
                int valueStart = prefixPos + (String.IsNullOrEmpty(_Prefix) ? 0 : _Prefix.Length);
                string tagValue = _BarcodedSerialData.Substring(valueStart, postixPos - valueStart);
                OnTagRead(tagValue, null, tagValue);
                // Clearing after a match lets the next value start fresh even inside the
                // one-second window.
                _BarcodedSerialData = "";
            }
        }

        public override bool IsEnabled
        {
            get { return _IsEnabled; }
            // True opens the port and false closes it. _IsEnabled changes only inside those
            // methods, so it stays false if opening fails.
            set
            {
                if (value)
                {
                    OpenSerialPort();
                }
                else
                {
                    CloseSerialPort();
                }
            }
        }
        /// <summary>
        /// Also undoes a failed open: it detaches the handler and drops the port, so a later open
        /// builds a new one.
        /// </summary>
        private void CloseSerialPort()
        {
            _IsEnabled = false;
            if (_SerialPort != null)
            {
                if (_SerialPort.IsOpen)
                {
                    _SerialPort.Close();
                }
                _SerialPort.DataReceived -= OnDataReceived;
                _SerialPort = null;
            }
        }

        private void OpenSerialPort()
        {
            // Without a port name nothing is opened, and IsEnabled stays false without any
            // message.
            if (_Settings.SerialSettings == null || string.IsNullOrEmpty(_Settings.SerialSettings.PortName))
            {
                return;
            }
            // A second enable while the port is open is ignored, so the port is not opened twice.
            if (_IsEnabled)
            {
                return;
            }

            try
            {
                _SerialPort = new SerialPort(_Settings.SerialSettings.PortName,
                                            _Settings.SerialSettings.BaudRate,
                                            (Parity)_Settings.SerialSettings.Parity,
                                            _Settings.SerialSettings.DataBits,
                                            (StopBits)_Settings.SerialSettings.StopBits);
                _SerialPort.Handshake = (Handshake)_Settings.SerialSettings.Handshake;
                _SerialPort.DtrEnable = _Settings.SerialSettings.DtrEnable;
                _SerialPort.ReceivedBytesThreshold = TRESHOLD;
                _SerialPort.RtsEnable = _Settings.SerialSettings.RtsEnable;
                _SerialPort.DataReceived += OnDataReceived;
                _SerialPort.Open();
                // Prefix and postfix are copied only here, after Open succeeds, so changed
                // settings take effect from the next open.
                _Prefix = _Settings.BarcodePrefixSerial;
                _Postix = _Settings.BarcodePostfixSerial;
                _IsEnabled = true;
            }
            catch (Exception e)
            {
                Trace.LogError(e);
                // Any failure while building or opening the port leaves the reader closed, logs
                // the error and tells the user.
                CloseSerialPort();

                MNPlatform.Inst.MessageBoxHelper.Show(Strings.ERROR_TITLE, "Can not open Serial port!");
            }
        }
    }

    public class BarcodeReaderHandlerSerial : BarcodeReaderHandlerDeviceBase, IBarcodeReaderHandler, IBarcodeReaderHandlerWithPrefixPostfix
    {
        public bool IsTestable
        {
            get { return true; }
        }

        /// <summary>
        /// True while a confirmed configuration dialog has values not saved yet.
        /// </summary>
        public bool IsConfigurationChanged
        {
            get { return _ConfiguredSettings != null; }
        }

        public override BarcodeReaderType Type
        {
            get { return BarcodeReaderType.Serial; }
        }

        public override string SettingsTitle
        {
            get
            {
                return "Serial mode";
            }
        }

        public BarcodeReaderHandlerSerial()
        {
            // Settings is created once and never replaced; loads and saves change its properties,
            // so readers sharing it see them.
            Settings = new BarcodeReaderSettingsSerial();
        }

        protected override BarcodeReaderBase CreateReaderReal()
        {
            return new BarcodeReaderSerial(Settings);
        }

        protected override BarcodeReaderAvailability CheckAvailabilityReal()
        {
            return BarcodeReaderAvailability.Yes;
        }

        public BarcodeReaderSettingsSerial Settings { get; private set; }

        /// <summary>
        /// Pending dialog values win over saved ones, so validity checks reflect what the user just
        /// confirmed.
        /// </summary>
        protected BarcodeReaderSettingsSerial CurrentSetting
        {
            get { return _ConfiguredSettings ?? Settings; }
        }

        public override bool IsConfigurable
        {
            get { return true; }
        }

        public override BarcodeReaderDeinitializationBeforeConfig BarcodeReaderDeinitializationBeforeConfig
        {
            get { return BarcodeReaderDeinitializationBeforeConfig.Deinit; }
        }

        /// <summary>
        /// Null when nothing is pending; the dialog's OK action sets it and SaveConfiguredSettings
        /// clears it.
        /// </summary>
        private BarcodeReaderSettingsSerial _ConfiguredSettings;

        public override void LoadSettings(IAppDBManager settingDb)
        {
            Settings.BarcodePrefixSerial = settingDb.LoadSetting("SettingBarcodePrefix");
            Settings.BarcodePostfixSerial = settingDb.LoadSetting("SettingBarcodePostfix");
            // The port settings are kept as one XML string under their own key.
            Settings.SerialSettings = SerialSettings.LoadFromXMLString(settingDb.LoadSetting("SettingBarcodeSerial"));
        }

        public override void SaveConfiguredSettings(IAppDBManager settingDb)
        {
            // Nothing pending means nothing to save, so the database is left untouched.
            if (_ConfiguredSettings == null)
                return;

            Settings.BarcodePrefixSerial = _ConfiguredSettings.BarcodePrefixSerial;
            Settings.BarcodePostfixSerial = _ConfiguredSettings.BarcodePostfixSerial;
            Settings.SerialSettings = _ConfiguredSettings.SerialSettings;

            SaveSettings(settingDb, _ConfiguredSettings);

            // Clearing last makes IsConfigurationChanged false and sends CurrentSetting back to
            // the saved values.
            _ConfiguredSettings = null;
        }

        private static void SaveSettings(IAppDBManager settingDb, BarcodeReaderSettingsSerial settings)
        {
            settingDb.SaveSetting("SettingBarcodePrefix", settings.BarcodePrefixSerial);
            settingDb.SaveSetting("SettingBarcodePostfix", settings.BarcodePostfixSerial);
            settingDb.SaveSetting("SettingBarcodeSerial", SerialSettings.ToXML(settings.SerialSettings));
        }


        protected override void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            BarcodeConfigurationController barcodeConfigurationController;
            var barcodeConfigurationView = MNPlatform.Inst.ViewFactory.CreateBarcodeConfigurationView();
            barcodeConfigurationController = new BarcodeConfigurationController(barcodeConfigurationView, true, SessionManager.Instance != null && SessionManager.Instance.ShortcutSettingsManager.ShortcutEnabled);

            // Returning false keeps the dialog open while the configuration steps are not
            // finished. On success, the controller's values become pending settings rather than
            // saved ones, and the caller is told with true.
            Func<MNRect, bool> okAction = delegate(MNRect rect)
            {
                if (barcodeConfigurationController.BarcodeConfigStep != BarcodeConfigStep.Finished)
                {
                    
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.SETTINGS_BARCODE_CONFIG_NOT_FINISHED, null, barcodeConfigurationController);
                    return false;
                }
                if (_ConfiguredSettings == null)
                    _ConfiguredSettings = new BarcodeReaderSettingsSerial();
                _ConfiguredSettings.SerialSettings = barcodeConfigurationController.SerialSettings;
                _ConfiguredSettings.BarcodePrefixSerial = barcodeConfigurationController.BarcodePrefixSerial;
                _ConfiguredSettings.BarcodePostfixSerial = barcodeConfigurationController.BarcodePostfixSerial;

                onSettingsSet(true);

                return true;
            };

            var buttons = new List<Utils.Modal.ModalDialogButton>();

            buttons.Add(new Utils.Modal.ModalDialogButtonRound(Utils.Modal.ModalDialogButtonType.OK, null, okAction));
            // Cancel reports false and leaves any earlier pending settings as they are.
            buttons.Add(new Utils.Modal.ModalDialogButtonRound(Utils.Modal.ModalDialogButtonType.Cancel, delegate (MNRect rect) { onSettingsSet(false); }));

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(this, null, barcodeConfigurationController, buttons,
                Utils.Modal.ModalDialogSize.Normal,
                Utils.Modal.ModalDialogStyle.Basic);
        }


        public override bool IsSettingsValid
        {
            get
            {
                if (!base.IsSettingsValid)
                    return false;

                var s = CurrentSetting;
                // Null fails but an empty string passes, so an empty prefix or postfix counts as
                // valid.
                return (s.BarcodePrefixSerial != null) && (s.BarcodePostfixSerial != null);
            }
        }


        public void ClearPrefixPostFix(IAppDBManager settingDb)
        {
            // After this, IsSettingsValid is false unless a dialog result is pending, since both
            // values are now null.
            Settings.BarcodePrefixSerial = null;
            Settings.BarcodePostfixSerial = null;
            SaveSettings(settingDb, Settings);
        }
    }

    public class BarcodeReaderSettingsSerial
    {
        public string BarcodePrefixSerial { get; set; }
        public string BarcodePostfixSerial { get; set; }

        public SerialSettings SerialSettings { get; set; }
    }
}
