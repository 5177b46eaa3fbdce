/*
 * Tracks which barcode mode is chosen from a radio-button group of five modes plus an "off"
 * choice, all backed by one nullable index. Each IsBarcodeModeNSet setter, and
 * IsBarcodingTurnedOff, stores its choice in that index, reports it through the
 * _BarcodeModeChanged callback, then raises change notifications for every mode property. The five
 * BarcodeModeRadioButtonInfoN getters read from a list that nothing in this class fills.
 */
using System;
using GalaSoft.MvvmLight;
using System.Collections.Generic;
using AldeLin.ViewModelController;
using GalaSoft.MvvmLight.Command;

namespace AldeLin.Settings
{
    public class BarcodeSettingsViewModel : ProgressViewModelBase
    {
        /// <summary>
        /// Only read here, where they are ORed into the callback's second argument; nothing in this
        /// class assigns them.
        /// </summary>
        protected bool _NfcEnabled;
        protected bool _RFIDEnabled;

        /// <summary>
        /// Receives the selected index, or null for off, and whether NFC or RFID is enabled; it is
        /// null-checked, so leaving it unset silently skips reporting.
        /// </summary>
        protected Action<int?, bool> _BarcodeModeChanged;
        /// <summary>
        /// Null means barcoding is off; a value picks which IsBarcodeModeNSet getter returns true,
        /// e.g. 3 makes only IsBarcodeMode3Set true.
        /// </summary>
        protected int? _SelectedBarcodeModeRadioButtonIndex;
        protected List<BarcodeModeRadioButtonInfo> _BarcodeModeRadioButtonInfos;

        #region IsBarcodeModeXSet
        /// <summary>
        /// Each BarcodeModeRadioButtonInfoN getter indexes the list directly, so the list must be
        /// set and hold at least five entries before these are read, or the getter throws.
        /// </summary>
        public BarcodeModeRadioButtonInfo BarcodeModeRadioButtonInfo0
        {
            get
            {
                return _BarcodeModeRadioButtonInfos[0];
            }
        }

        public BarcodeModeRadioButtonInfo BarcodeModeRadioButtonInfo1
        {
            get
            {
                return _BarcodeModeRadioButtonInfos[1];
            }
        }

        public BarcodeModeRadioButtonInfo BarcodeModeRadioButtonInfo2
        {
            get
            {
                return _BarcodeModeRadioButtonInfos[2];
            }
        }

        public BarcodeModeRadioButtonInfo BarcodeModeRadioButtonInfo3
        {
            get
            {
                return _BarcodeModeRadioButtonInfos[3];
            }
        }

        public BarcodeModeRadioButtonInfo BarcodeModeRadioButtonInfo4
        {
            get
            {
                return _BarcodeModeRadioButtonInfos[4];
            }
        }

        public bool IsBarcodingTurnedOff
        {
            get
            {
                return !_SelectedBarcodeModeRadioButtonIndex.HasValue; // not using CallBarcodeModeChanged
            }

            set
            {
                // Only true is acted on; in a radio group the newly checked button's own setter
                // does the work, so the false sent to the unchecked one changes nothing.
                if(value == true)
                {
                    _SelectedBarcodeModeRadioButtonIndex = null;

                    CallBarcodeModeChanged();

                    RaisePropertyChangedForBarcodeModeChange(); // to make sure the belonging Set property will be changed
                }
            }
        }

        public bool IsBarcodeMode0Set
        {
            get
            {
                return _SelectedBarcodeModeRadioButtonIndex.HasValue && _SelectedBarcodeModeRadioButtonIndex.Value == 0;
            }

            set
            {
                // Choosing the mode that is already selected still invokes the callback and raises
                // notifications, since no equality check is made.
                if (value == true)
                {
                    _SelectedBarcodeModeRadioButtonIndex = 0;

                    // The callback runs before the notifications, so its handler sees the new
                    // index while bindings still show the old state.
                    CallBarcodeModeChanged();

                    RaisePropertyChangedForBarcodeModeChange(); // to make sure the belonging Set property will be changed
                }
            }
        }

        public bool IsBarcodeMode1Set
        {
            get
            {
                return _SelectedBarcodeModeRadioButtonIndex.HasValue && _SelectedBarcodeModeRadioButtonIndex.Value == 1;
            }
            set
            {
                if (value == true)
                {
                    _SelectedBarcodeModeRadioButtonIndex = 1;

                    CallBarcodeModeChanged();

                    RaisePropertyChangedForBarcodeModeChange(); // to make sure the belonging Set property will be changed
                }
            }
        }
        public bool IsBarcodeMode2Set
        {
            get
            {
                return _SelectedBarcodeModeRadioButtonIndex.HasValue && _SelectedBarcodeModeRadioButtonIndex.Value == 2;
            }
            set
            {
                if (value == true)
                {
                    _SelectedBarcodeModeRadioButtonIndex = 2;

                    CallBarcodeModeChanged();

                    RaisePropertyChangedForBarcodeModeChange(); // to make sure the belonging Set property will be changed
                }
            }
        }
        public bool IsBarcodeMode3Set
        {
            get
            {
                return _SelectedBarcodeModeRadioButtonIndex.HasValue && _SelectedBarcodeModeRadioButtonIndex.Value == 3;
            }
            set
            {
                if (value == true)
                {
                    _SelectedBarcodeModeRadioButtonIndex = 3;

                    CallBarcodeModeChanged();

                    RaisePropertyChangedForBarcodeModeChange(); // to make sure the belonging Set property will be changed
                }
            }
        }
        public bool IsBarcodeMode4Set
        {
            get
            {
                return _SelectedBarcodeModeRadioButtonIndex.HasValue && _SelectedBarcodeModeRadioButtonIndex.Value == 4;
            }
            set
            {
                if (value == true)
                {
                    _SelectedBarcodeModeRadioButtonIndex = 4;

                    CallBarcodeModeChanged();

                    RaisePropertyChangedForBarcodeModeChange(); // to make sure the belonging Set property will be changed
                }
            }
        }

        /// <summary>
        /// Raises one IsBarcodeMode{i}Set per list entry plus the off property; e.g. with five
        /// entries after choosing mode 2, bindings re-read off as false, Mode2Set as true and the
        /// rest as false, which unchecks the previous button.
        /// </summary>
        protected void RaisePropertyChangedForBarcodeModeChange()
        {
            RaisePropertyChanged("IsBarcodingTurnedOff");

            for (int i = 0; i < _BarcodeModeRadioButtonInfos.Count; i++)
            {
                RaisePropertyChanged("IsBarcodeMode" + i + "Set");
            }
        }

        protected void CallBarcodeModeChanged()
        {
            // The second argument is true when either NFC or RFID is enabled.
            _BarcodeModeChanged?.Invoke(_SelectedBarcodeModeRadioButtonIndex, _NfcEnabled || _RFIDEnabled);
        }
        #endregion IsBarcodeModeXSet
    }
}
