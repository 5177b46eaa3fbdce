/*
 * View model for an RFID configuration screen that builds on the barcode settings view model. The
 * constructor wires a test command and five per-slot configure commands. Init copies the slot
 * infos and stores the caller's callbacks, and each command forwards to those callbacks with its
 * own slot index. Until Init runs, the callbacks are null, so the commands do nothing. The Set
 * methods push state back into bindable properties, and Destroy drops the callbacks and commands.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using AldeLin.Common;
using AldeLin.Common.ViewModelController;

namespace AldeLin.Settings {
    public class RFIDConfigureViewModel : BarcodeSettingsViewModel, IRFIDConfigureView {
        /// <summary>
        /// Backing field for IsTestingEnabled; Init writes it directly, so the initial value raises
        /// no change notification.
        /// </summary>
        private bool _IsTestingEnabled;        public RelayCommand TestCommand {get; private set;}
        public bool IsTestingEnabled {
            get => _IsTestingEnabled;
            set {
                // Notifies only on a real change, so setting the same value twice raises one
                // notification at most.
                if (value != _IsTestingEnabled)
                {
                    _IsTestingEnabled = value;
                    RaisePropertyChanged("IsTestingEnabled");
                }
            }
        }
        private Action _TestClicked;
        public RFIDConfigureViewModel() {
            TestCommand = new RelayCommand(OnTestClickCommand);

            ConfigureBarcodeModeButtonCommand0 = new RelayCommand(OnConfigureBarcodeModeButtonCommand0);
            ConfigureBarcodeModeButtonCommand1 = new RelayCommand(OnConfigureBarcodeModeButtonCommand1);
            ConfigureBarcodeModeButtonCommand2 = new RelayCommand(OnConfigureBarcodeModeButtonCommand2);
            ConfigureBarcodeModeButtonCommand3 = new RelayCommand(OnConfigureBarcodeModeButtonCommand3);
            ConfigureBarcodeModeButtonCommand4 = new RelayCommand(OnConfigureBarcodeModeButtonCommand4);
        }
        public void Init(BarcodeSettingParam barcodingInfo,
            Action<int?, bool> barcodeModeChanged,
            Action testClick, bool isTestingEnabled, Action<int> onConfigureClicked) {
            // Copies the caller's list, so the padding below leaves the original untouched; a list
            // of three gets two empty entries so that slots 0 to 4 always exist, and longer lists
            // are kept whole.
            _BarcodeModeRadioButtonInfos = new List<BarcodeModeRadioButtonInfo>(barcodingInfo.RadioButtonInfos);
            while (_BarcodeModeRadioButtonInfos.Count < 5) {
                _BarcodeModeRadioButtonInfos.Add(new BarcodeModeRadioButtonInfo {});
            }
            _BarcodeModeChanged = barcodeModeChanged;
            _TestClicked = testClick;
            // Assigned to fields rather than through properties, so Init itself raises no
            // property-change notifications.
            _SelectedBarcodeModeRadioButtonIndex = barcodingInfo.SelectedRadioButtonIndex;
            _ConfigureBarcodeModeButtonClicked = onConfigureClicked;
            _IsTestingEnabled = isTestingEnabled;
        }
        private void OnTestClickCommand() {
            _TestClicked?.Invoke();
        }

        /// <summary>
        /// Receives the slot index, from 0 to 4, of whichever configure command fired.
        /// </summary>
        private Action<int> _ConfigureBarcodeModeButtonClicked;

        public RelayCommand ConfigureBarcodeModeButtonCommand0 { get; set; }
        private void OnConfigureBarcodeModeButtonCommand0() {
            _ConfigureBarcodeModeButtonClicked?.Invoke(0);
        }
        public RelayCommand ConfigureBarcodeModeButtonCommand1 { get; set; }
        private void OnConfigureBarcodeModeButtonCommand1() {
            _ConfigureBarcodeModeButtonClicked?.Invoke(1);
        }
        public RelayCommand ConfigureBarcodeModeButtonCommand2 { get; set; }
        private void OnConfigureBarcodeModeButtonCommand2() {
            _ConfigureBarcodeModeButtonClicked?.Invoke(2);
        }
        public RelayCommand ConfigureBarcodeModeButtonCommand3 { get; set; }
        private void OnConfigureBarcodeModeButtonCommand3() {
            _ConfigureBarcodeModeButtonClicked?.Invoke(3);
        }
        public RelayCommand ConfigureBarcodeModeButtonCommand4 { get; set; }
        private void OnConfigureBarcodeModeButtonCommand4() {
            _ConfigureBarcodeModeButtonClicked?.Invoke(4);
        }

        /// <summary>
        /// A null index disables configuration on every slot and ignores isEnabled; otherwise only
        /// that slot takes isEnabled, and the index must fall inside the list. The notified name is
        /// the prefix plus the index, so index 2 gives "BarcodeModeRadioButtonInfo2".
        /// </summary>
        public void SetBarcodeModeConfigurationEnabled(int? index, bool isEnabled) {
            if (index == null) {
                for (var i = 0; i < _BarcodeModeRadioButtonInfos.Count; i++) {
                    _BarcodeModeRadioButtonInfos[i].IsConfigurationEnabled = false;
                    RaisePropertyChanged("BarcodeModeRadioButtonInfo"+i);
                }
            }
            else {
                _BarcodeModeRadioButtonInfos[index.Value].IsConfigurationEnabled = isEnabled;
                RaisePropertyChanged("BarcodeModeRadioButtonInfo"+index);
            }
            // Runs after the per-slot notifications in both branches.
            RaisePropertyChangedForBarcodeModeChange();
        }
        public void SetTestingEnabled(bool isEnabled) {
            // Goes through the property, so an unchanged value raises no notification.
            IsTestingEnabled = isEnabled;
        }
        public override void Destroy() {
            // After base teardown, the callbacks and commands are nulled so the view model stops
            // referencing the caller's delegates.
            base.Destroy();
            _TestClicked = null;
            TestCommand = null;
            _ConfigureBarcodeModeButtonClicked = null;
            ConfigureBarcodeModeButtonCommand0 = null;
            ConfigureBarcodeModeButtonCommand1 = null;
            ConfigureBarcodeModeButtonCommand2 = null;
            ConfigureBarcodeModeButtonCommand3 = null;
            ConfigureBarcodeModeButtonCommand4 = null;
        }
    }
}
