/*
 * Runs the RFID reader settings view, with one radio button per available RFID handler, a test
 * button and per-handler configuration. Choosing a button sets the mode on the RFIDDeviceSettings
 * passed in. Testing or configuring destroys the running reader; a test then starts a reader for
 * the tested mode on a background worker and opens a test dialog. The mode found at construction
 * is kept so that the Close button and the configuration callback can start the reader in it
 * again. NeedReinitAtCancel records that the reader was torn down and not yet restored.
 */
using System;
using System.Collections.Generic;
using AldeLin.Barcode;
using AldeLin.RFID;
using AldeLin.ViewModelController;
using AldeLin.Utils.BackgroundWorkHelper;
using System.Threading;
using AldeLin.Utils;
using AldeLin.Utils.Modal;
using AldeLin.Resources.Strings;

namespace AldeLin.Settings
{
    public class RFIDConfigureController : ViewModelController.ControllerBase
    {
        private IRFIDConfigureView _View;
        /// <summary>
        /// The mode when the view opened, restored after tests and configuration.
        /// </summary>
        private RFIDScannerMode _OriginalRFIDMode;
        /// <summary>
        /// Null until a test runs. Null never equals the original mode, so in that case a restore
        /// always restarts the reader.
        /// </summary>
        private RFIDScannerMode? _TestedRFIDMode;

        public BarcodeSettingParam Settings { get; private set; }

        public bool NeedReinitAtCancel { get; private set; }

        public RFIDConfigureController(IRFIDConfigureView view, RFIDDeviceSettings rfidDeviceSettings)
            : base(view)
        {
            _View = view;
            // The passed RFIDDeviceSettings is the same object used here, so mode changes made in
            // this view reach the caller.
            var barcodeSettingParam = new BarcodeSettingParam()
            {
                Settings = new MNBarcodeSettings()
                {
                    RFIDSettings = rfidDeviceSettings
                }
            };

            int? selectedIndex = null;
            // Rows and handlers share indexes, which the index lookups in the callbacks rely on.
            barcodeSettingParam.RadioButtonInfos = CollectRFIDModeRadioButtonInfos(barcodeSettingParam.Settings.RFIDSettings.Mode, out selectedIndex);
            barcodeSettingParam.SelectedRadioButtonIndex = selectedIndex;

            this.Settings = barcodeSettingParam;

            _OriginalRFIDMode = this.Settings.Settings.RFIDSettings.Mode;
            _View.Init(barcodeSettingParam, (index, isChecked) =>
            {
                OnRFIDModeChanged(index);
            }, () =>
            {
                OnRFIDTestClicked(this.Settings.Settings.RFIDSettings.Mode, _View, this);
            }, IsTestingEnabled(barcodeSettingParam.Settings.RFIDSettings.Mode), (index) =>
            {
                OnRFIDConfigureClicked(index);
            });

            // Configuration is enabled on the preselected row; a null index is passed to the view
            // as it is.
            _View.SetBarcodeModeConfigurationEnabled(barcodeSettingParam.SelectedRadioButtonIndex, true);
        }

        private void OnRFIDConfigureClicked(int index)
        {
            // index is a row index and picks the handler at the same position.
            IBarcodeReaderHandler readInfo = BarcodeManager.GetAvailableRFIDHandlers()[index];
            DeinitRFIDReader();
            readInfo.ShowConfigurationDialog(this, (ok) =>
            {
                if (ok)
                {
                    readInfo.SaveConfiguredSettings(SessionManager.Instance.AppDataBaseManager);
                }
                // Passing false skips the tested-mode check, so the original mode is started again
                // after configuration whether or not settings were saved.
                ReinitOriginalRFIDMode(false, null);
            }, null, (mode, progress, owner) =>
            {
                // Tests started from the configuration dialog use the mode, progress view and
                // owner that the dialog passes in.
                OnRFIDTestClicked((RFIDScannerMode)mode.Value, progress, owner);
            });
        }

        private void OnRFIDModeChanged(int? index)
        {
            var handlers = BarcodeManager.GetAvailableRFIDHandlers();
            for (int i = 0; i < handlers.Count; i++)
            {
                // Only the chosen row keeps configuration enabled; a null index disables every row
                // and the test button.
                _View.SetBarcodeModeConfigurationEnabled(i, index.HasValue && i == index.Value);
            }

            if (index.HasValue)
            {
                var readSupport = ((IBarcodeReaderHandlerRFID)handlers[index.Value]);
                // The chosen handler is cast to IBarcodeReaderHandlerRFID before its mode is
                // looked up.
                this.Settings.Settings.RFIDSettings.Mode = BarcodeHelper.GetRFIDScannerModeByReaderHandler(readSupport);
                _View.SetTestingEnabled(IsTestingEnabled(this.Settings.Settings.RFIDSettings.Mode));
            }
            else
            {
                _View.SetTestingEnabled(false);
            }
        }

        private bool IsTestingEnabled(RFIDScannerMode rfidScannerMode)
        {
            // Emulation and Off cannot be tested; every other mode can.
            return rfidScannerMode != RFIDScannerMode.Emulation && rfidScannerMode != RFIDScannerMode.Off;
        }

        public List<ModalDialogButton> GetButtons()
        {
            return new List<ModalDialogButton>() {
                new ModalDialogButtonRound(Utils.Modal.ModalDialogButtonType.Close, (r) =>
                {
                    // Close restores the original mode only when a test or configuration tore the
                    // reader down and no restore has run since.
                    if (NeedReinitAtCancel)
                    {
                        ReinitOriginalRFIDMode(null);
                    }
                })
            };
        }

        public void OnRFIDTestClicked(RFIDScannerMode? mode, IProgressView view, object owner)
        {
            if (mode.HasValue && mode.Value == RFIDScannerMode.Off)
            {
                // Off returns before the reader or the tested mode is touched.
                return; // nothing to do
            }

            _TestedRFIDMode = mode;
            DeinitRFIDReader();
            // The reader starts inside the worker, and the completion callback passes its
            // exception argument on to OnRFIDInitFinished.
            BackgroundWorkStarter.Start(view, (progressView) =>
            {
                InitRFIDReader(mode, progressView);
            }, (ex) =>
            {
                OnRFIDInitFinished(owner, ex);
            });
        }

        private void InitRFIDReader(RFIDScannerMode? mode, IProgressView progressView)
        {
            progressView.ProgressMessage = Strings.PLEASE_WAIT;
            Exception initEx = null;
            ManualResetEvent readyEvent = new ManualResetEvent(false);
            // Initialisation is posted through MNPlatform.Inst.BeginInvoke while this worker
            // thread waits on readyEvent. The error callback stores the exception before calling
            // finished. Once the ready callback sets the event, a stored exception is rethrown so
            // the failure reaches the worker's completion.
            MNPlatform.Inst.BeginInvoke(() =>
            {
                BarcodeHelper.InitializeRFIDScanner(true, mode.Value, (ex, finished) =>
                {
                    initEx = ex;
                    finished();
                }, () =>
                {
                    readyEvent.Set();
                });
            });

            readyEvent.WaitOne();
            if (initEx != null)
            {
                throw initEx;
            }
        }

        private void OnRFIDInitFinished(object owner, Exception ex)
        {
            if (ex != null)
            {
                Utils.Trace.LogError(ex);
                // On failure the original mode is restored first, and the error message is shown
                // when that finishes.
                ReinitOriginalRFIDMode(() =>
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null);
                });
            }
            else
            {
                // needDeinit is false, so closing the test dialog leaves the tested reader
                // running; the Close button restores the mode through NeedReinitAtCancel.
                ShowTestRFIDDialog(false, owner);
            }
        }

        private void ShowTestRFIDDialog(bool needDeinit, object owner)
        {
            IRFIDTestSettingsView view = MNPlatform.Inst.ViewFactory.CreateRFIDTestSettingsView();
            view.DeviceName = BarcodeManager.RFIDReaderInstance.DeviceName;
            var controller = new RFIDTestSettingsController(view);

            MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(owner, Strings.RFID_TEST_TITLE, controller,
                new List<ModalDialogButton>() { new ModalDialogButtonRound(ModalDialogButtonType.Close) }, ModalDialogSize.FullHeight,
                ModalDialogStyle.AldeLinBlue, (yes) =>
                {
                    if (needDeinit)
                    {
                        ReinitOriginalRFIDMode(null);
                    }
                });
        }

        /// <summary>
        /// Builds one visible row per available handler and selects the row whose handler maps to
        /// mode, enabling configuration on it when it is configurable. For example, with handlers
        /// mapping to Off, X and Y and mode X, selectedIndex is 1. When several handlers map to the
        /// same mode, the last one becomes the selection.
        /// </summary>
        private static IList<BarcodeModeRadioButtonInfo> CollectRFIDModeRadioButtonInfos(RFIDScannerMode? mode, out int? selectedIndex)
        {
            selectedIndex = null;

            List<BarcodeModeRadioButtonInfo> radioButtonInfos = new List<BarcodeModeRadioButtonInfo>();
            var readerHandlers = BarcodeManager.GetAvailableRFIDHandlers();
            for (int i = 0; i < readerHandlers.Count; i++)
            {
                var item = readerHandlers[i];
                BarcodeModeRadioButtonInfo radioButtonInfo = new BarcodeModeRadioButtonInfo();
				radioButtonInfo.IsVisible = true;
                radioButtonInfo.IsConfigurable = item.IsConfigurable;
                radioButtonInfo.Title = item.SettingsTitle;
                radioButtonInfos.Add(radioButtonInfo);

                if (mode.HasValue && mode == BarcodeHelper.GetRFIDScannerModeByReaderHandler(item))
                {
                    selectedIndex = i;
                    if (radioButtonInfo.IsConfigurable)
                        radioButtonInfo.IsConfigurationEnabled = true;
                }
            }
            return radioButtonInfos;
        }

        private void DeinitRFIDReader()
        {
            BarcodeManager.DestroyRFIDReader();
            // Marks that Close must restore the original mode.
            NeedReinitAtCancel = true;
        }

        private void ReinitOriginalRFIDMode(Action finishedAction)
        {
            ReinitOriginalRFIDMode(true, finishedAction);
        }

        private void ReinitOriginalRFIDMode(bool checkMode, Action finishedAction)
        {
            // When the last tested mode equals the original, the reader started by the test already
            // runs in that mode, so only finishedAction runs. The configuration path passes false
            // because it destroyed the reader without starting another.
            if (checkMode && _OriginalRFIDMode == _TestedRFIDMode)
            {
                if (finishedAction != null)
                    finishedAction();
                return;
            }

            BarcodeManager.DestroyRFIDReader();
            // Cleared before init starts, so Close does not restart the reader again even if this
            // init fails.
            NeedReinitAtCancel = false;
            BarcodeManager.InitalizeRFIDReader(_OriginalRFIDMode, ex =>
            {
                if (ex != null)
                {
                    // Init errors are shown, and finishedAction goes to the error display along
                    // with the exception.
                    ErrorHelper.ShowError(ex, finishedAction);
                }
                else
                {
                    if (finishedAction != null)
                        finishedAction();
                }
            }, false);
        }
    }
}
