/*
 * Holds the state a barcode configuration screen binds to, and lets the barcode setup flow drive
 * that screen through the IBarcodeConfigurationView methods. The caller first passes a continue
 * callback to Init, and the bound command then forwards each press to it. SetBarcodeConfigStep,
 * AppendToTextLabel and SetFocusToBarcodeTextBox update bound properties, and every property
 * setter raises PropertyChanged even when the value is unchanged. Destroy notifies OnDestroy
 * subscribers once, then drops the callback and the command.
 */
using GalaSoft.MvvmLight.Command;
using AldeLin.Barcode;
using System;

namespace AldeLin.Settings
{
    public class BarcodeConfigurationViewModel : ViewModelController.ProgressViewModelBase, IBarcodeConfigurationView
    {
        
        /// <summary>
        /// Null until Init is called and again after Destroy; while it is null, pressing continue
        /// does nothing.
        /// </summary>
        private Action _BarcodeScannedContinueClicked = null;

        private BarcodeConfigStep _Step;
        private string _BarcodeText;
        private string _ButtonText;
        private bool _IsBarcodeTextboxFocused;
        private bool _IsBarcodeTextboxReadonly;
        private string _LabelText;
        private int _SelectionStart;
        private int _SelectionLength;
        public RelayCommand BarcodeScannedContinueCommand { get; set; }

        public event Action OnDestroy;

        private void OnBarcodeScannedContinueCommand()
        {
            if(_BarcodeScannedContinueClicked != null)
                _BarcodeScannedContinueClicked();
        }

        /// <summary>
        /// The setter is private, so SetBarcodeConfigStep is the way to move the screen to another
        /// step.
        /// </summary>
        public BarcodeConfigStep Step
        {
            get { return _Step; }
            private set
            {
                _Step = value;
                RaisePropertyChanged(nameof(Step));
            }
        }

        public string BarcodeText
        {
            get
            {
                return _BarcodeText;
            }
            set
            {
                _BarcodeText = value;
                RaisePropertyChanged(nameof(BarcodeText));
            }
        }

        public string ButtonText
        {
            get { return _ButtonText; }
            set
            {
                _ButtonText = value;
                RaisePropertyChanged(nameof(ButtonText));
            }
        }

       

        /// <summary>
        /// The setter does not compare old and new values, so setting true again still raises
        /// PropertyChanged and gives the view another chance to focus the box.
        /// </summary>
        public bool IsBarcodeTextboxFocused
        {
            get {return _IsBarcodeTextboxFocused; }
            set
            {
                _IsBarcodeTextboxFocused = value;
                RaisePropertyChanged(nameof(IsBarcodeTextboxFocused));
            }
        }

        public bool IsBarcodeTextboxReadonly
        {
            get { return _IsBarcodeTextboxReadonly; }
            set
            {
                _IsBarcodeTextboxReadonly = value;
                RaisePropertyChanged(nameof(IsBarcodeTextboxReadonly));
            }
        }

        public string LabelText
        {
            get { return _LabelText; }
            set
            {
                _LabelText = value;
                RaisePropertyChanged(nameof(LabelText));
            }
        }

        /// <summary>
        /// Stored as given, with no check against the length of BarcodeText.
        /// </summary>
        public int SelectionStart
        {
            get { return _SelectionStart; }
            set
            {
                _SelectionStart = value;
                RaisePropertyChanged(nameof(SelectionStart));
            }
        }

        public int SelectionLength
        {
            get { return _SelectionLength; }
            set
            {
                _SelectionLength = value;
                RaisePropertyChanged(nameof(SelectionLength));
            }
        }

     

        public BarcodeConfigurationViewModel()
        {
            BarcodeScannedContinueCommand = new RelayCommand(OnBarcodeScannedContinueCommand, false);
        }

        // no serial port settings on Android: the wizard is never started in its serial mode here
        public SerialSettings SerialSettings { get; private set; }

        /// <summary>
        /// isSerial is ignored and only the callback is kept; a later call replaces the earlier
        /// callback.
        /// </summary>
        public void Init(bool isSerial, Action barcodeScannedContinueClicked)
        {
            _BarcodeScannedContinueClicked = barcodeScannedContinueClicked;
        }
      
        /// <summary>
        /// The parameter shares the property's name, hence the this. on the last assignment. Each
        /// of the four assignments raises its own PropertyChanged.
        /// </summary>
        public void SetBarcodeConfigStep(BarcodeConfigStep step, string labelText, string buttonText, bool IsBarcodeTextboxReadonly)
        {
            Step = step;
            LabelText = labelText;
            ButtonText = buttonText;
            this.IsBarcodeTextboxReadonly = IsBarcodeTextboxReadonly; 
        }
        public void AppendToTextLabel(string text)
        {
            // A null label counts as empty in string concatenation, so appending "OK" to null
            // gives "OK", and appending "ed" to "Scann" gives "Scanned".
            LabelText += text; 
        }
        public void SetFocusToBarcodeTextBox()
        {
            IsBarcodeTextboxFocused = true;
        }


        public override void Destroy()
        {
            base.Destroy();

            // Subscribers run after the base teardown. Clearing the event afterwards means a
            // second Destroy raises nothing and no longer references them.
            if(OnDestroy != null)
                OnDestroy();
            OnDestroy = null;
            _BarcodeScannedContinueClicked = null;
            // Dropped together with the callback it would have invoked.
            BarcodeScannedContinueCommand = null;
        }
    }
}
