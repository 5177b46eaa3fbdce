/*
 * Lets the user configure a TSL RFID reader through a modal device-selection dialog and persists
 * the chosen device name and connection string. ShowConfigurationDialogReal fills a configuration
 * controller with available devices, taken from the live Reader or from a temporary reader built
 * from CurrentSettings. Each selection change writes Settings at once through
 * SelectedDeviceChanged. OK stores the selection in _ConfiguredSettings and Cancel restores the
 * Settings captured when the dialog opened. SetAndSaveConfiguredSettings later applies
 * _ConfiguredSettings and saves it under the same keys LoadSettings reads.
 */
using AldeLin.ViewModelController;
using AldeLin.Settings;
using AldeLin.Database;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Barcode;
using System.Collections.Generic;
using System;
using Trace = AldeLin.Utils.Trace;
using System.Threading.Tasks;

namespace AldeLin.RFID
{
    public abstract class RFIDReaderTSLHandlerBase : BarcodeReaderHandlerRFIDBase<RFIDDeviceSettings>
    {
        /// <summary>
        /// Configuration controllers subscribe while a dialog is open and unsubscribe on OK or
        /// Cancel.
        /// </summary>
        protected EventHandler<List<RFIDDeviceSettings>> _NewDeviceAppeared = null;

        public override string SettingsTitle { get { return "Datalogic"; } }

        public override bool IsRFIDLocateModeAvailable
        {
            get
            {
                return true;
            }
        }

        public override RFIDReaderType RFIDType
        {
            get
            {
                return RFIDReaderType.TSL;
            }
        }

        public override bool IsConfigurable
        {
            get
            {
                return true;
            }
        }
        protected override void ShowConfigurationDialogReal(object owner, Action<bool> onSettingsSet, ActualSettings actualSettings, Action<int?, IProgressView, object> testClickedAction)
        {
            // This snapshot lets Cancel undo the Settings changes that SelectedDeviceChanged makes
            // while the dialog is open.
            var tempSettings = Settings;
            var view = MNPlatform.Inst.ViewFactory.CreateRFIDReaderConfigurationView();

            var configurationController = new RFIDReaderConfigurationController(view, Settings.DeviceName,
                SelectedDeviceChanged, testClickedAction);
            _NewDeviceAppeared += configurationController.SetNewDeviceAppeared;

            RFIDReaderTSLBase configReader = null;
            var rfidDeviceSettings = new List<RFIDDeviceSettings>();

            // With no live Reader, a temporary reader is created only to enumerate devices, and
            // its async enumeration is waited on synchronously.
            if (Reader == null)
            {
                configReader = (RFIDReaderTSLBase)CreateReaderReal(CurrentSettings);
                Task.Run(async () =>
                {
                    rfidDeviceSettings = await configReader.GetAvailableDevicesNow();
                }).Wait();
            }
            else
                rfidDeviceSettings = ((RFIDReaderTSLBase)Reader).GetAvailableDevices();

            // The list is pushed into the controller directly, so it is populated before any event
            // arrives.
            configurationController.SetNewDeviceAppeared(null, rfidDeviceSettings);
            var isOkCliced = false;

            var buttons = new List<ModalDialogButton>() {
                new ModalDialogButtonRound(ModalDialogButtonType.OK, null, rect =>
                {
                    // configReader is null here whenever the devices came from the existing
                    // Reader.
                    DestroyReader(configReader);
                    // The selection is only staged here; SetAndSaveConfiguredSettings applies and
                    // persists it later.
                    _ConfiguredSettings = configurationController.SelectedDevice;
                    isOkCliced = true;
                    _NewDeviceAppeared -= configurationController.SetNewDeviceAppeared;
                    return true;
                }),
                new ModalDialogButtonRound(ModalDialogButtonType.Cancel, rect =>
                {
                    DestroyReader(configReader);
                    // Restoring the snapshot discards selections already written to Settings
                    // during the dialog.
                    Settings = tempSettings;
                    _NewDeviceAppeared -= configurationController.SetNewDeviceAppeared;
                })
            };
            // The close callback reports true only if OK was pressed; Cancel or any other close
            // reports false.
            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, SettingsTitle, configurationController, buttons, ModalDialogSize.FullHeight, ModalDialogStyle.AldeLinBlue, (x) =>
            {
                onSettingsSet?.Invoke(isOkCliced);
            }, false);
        }

        /// <summary>
        /// The controller calls this on every selection, so Settings changes before the user
        /// confirms.
        /// </summary>
        public void SelectedDeviceChanged(RFIDDeviceSettings settings)
        {
            Settings = settings;
        }

        /// <summary>
        /// These keys must match those written in SetAndSaveConfiguredSettings.
        /// </summary>
        public override void LoadSettings(IAppDBManager settingDb)
        {
            Settings = new RFIDDeviceSettings
            {
                DeviceName = settingDb.LoadSetting("SettingDatalogicDeviceName"),
                ConnectionString = settingDb.LoadSetting("SettingDatalogicConnectionString")
            };
        }

        protected override void SetAndSaveConfiguredSettings(IAppDBManager settingDb)
        {
            // _ConfiguredSettings is set by the dialog's OK handler, so this expects that handler
            // to have run first.
            Settings = _ConfiguredSettings;
            settingDb.SaveSetting("SettingDatalogicDeviceName", _ConfiguredSettings.DeviceName);
            settingDb.SaveSetting("SettingDatalogicConnectionString", _ConfiguredSettings.ConnectionString);
        }
    }
}
