/*
 * Lets the user set up a barcode scanner, either as keyboard input typed into a text box or
 * through a serial port whose settings are chosen on a separate panel. Init picks the mode and the
 * callback that both buttons invoke. SetBarcodeConfigStep then switches between the settings panel
 * and the scan panel: a scan step opens the port from the current control values, and the settings
 * step closes it. Serial data arrives on the port's event thread, is appended to a string field
 * and is echoed into the text box on the UI thread. BarcodeText reads that field in serial mode,
 * and Destroy drops the callback and closes the port.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Resco.Controls.AdvancedTree;
using Resco.UIElements;
using Resco.UIElements.Controls;
using AldeLin.Utils;
using AldeLin.Barcode;

namespace AldeLin.Settings
{
    public partial class BarcodeConfigurationForm : MNUserControl, IBarcodeConfigurationView
    {
        /// <summary>
        /// Invoked by both the Continue and the Next buttons. Destroy sets it back to null, so
        /// clicks after teardown do nothing.
        /// </summary>
        private Action _BarcodeScannedContinueButtonClicked;
        /// <summary>
        /// Text accumulated from serial reads. In serial mode BarcodeText returns this instead of
        /// the text box, and the BarcodeText setter replaces it.
        /// </summary>
        private String _BarcodedSerialData;
        private bool _IsSerial;
        /// <summary>
        /// Built fresh on each ScanSerial step from the settings controls, and set back to null
        /// once it has been closed.
        /// </summary>
        System.IO.Ports.SerialPort _SerialPort;

        public BarcodeConfigurationForm()
        {
            InitializeComponent();

            ResourceHandler resHandler = new ResourceHandler(this);
            // Runs after InitializeComponent because it works on the controls created there.
            resHandler.ApplyResources();

            ApplyColors();
            ApplyScale();
        }

        /// <summary>
        /// Passes the elements of both panels to ApplyLayout one by one. An element missing from
        /// this list is never passed.
        /// </summary>
        private void ApplyScale()
        {
            ApplyLayout(_PleaseScanBarcodeLabel);
            ApplyLayout(_ContinueButton);
            ApplyLayout(_ScannedBarcodeLabel);
            ApplyLayout(_ScannedBarcodeTextBox);
            ApplyLayout(uiTextBoxButton1);
            ApplyLayout(_PortNameLbl);
            ApplyLayout(_PortNameCombo);
            ApplyLayout(_ParityLbl);
            ApplyLayout(_ParityCombo);
            ApplyLayout(_HandshakeLbl);
            ApplyLayout(_HandshakeCombo);
            ApplyLayout(_BaudRateLbl);
            ApplyLayout(_BaudRateTxt);
            ApplyLayout(_DataBitsLbl);
            ApplyLayout(_DataBitsTxt);
            ApplyLayout(_StopBitsLbl);
            ApplyLayout(_StopBitsCombo);
            ApplyLayout(_StartBtn);
            ApplyLayout(_DtrChk);
            ApplyLayout(_RtsChk);
        }

        /// <summary>
        /// Call this before SetBarcodeConfigStep: it sets the mode and fills the serial controls
        /// that OpenSerialPort and SerialSettings read. In keyboard mode those controls stay empty.
        /// </summary>
        public void Init(bool isSerial, Action barcodeScannedContinueClicked)
        {
            _BarcodeScannedContinueButtonClicked    = barcodeScannedContinueClicked;
            _IsSerial                               = isSerial;

            _SerialPanel.Visible = isSerial;
            _BarcodePanel.Visible = !isSerial;

            InitSerialSettings();
        }

        public void SetBarcodeConfigStep(BarcodeConfigStep          step, 
                                        string                      labelText, 
                                        string                      buttonText,
                                        bool                        IsBarcodeTextboxReadonly)
        {
            // Every step has a continue (or skip) text, including the port settings, which the
            // user confirms with it.
            _ContinueButton.Visible             = true;
            // The scan result controls are hidden only on the InitSerial step.
            _ScannedBarcodeLabel.Visible        = (step != BarcodeConfigStep.InitSerial);
            _ScannedBarcodeTextBox.Visible      = (step != BarcodeConfigStep.InitSerial);
            
            // Returning to the port settings closes the port so settings can be changed and the
            // port reopened with them.
            if (step == BarcodeConfigStep.InitSerial)
            {
                CloseSerialPort();
                ShowSerialPanel();
            }
            else if (step == BarcodeConfigStep.ScanSerial)
            {
                // The port opens with the values currently in the settings panel. A parse or open
                // failure throws out of this method before the panel switch. Any step other than
                // InitSerial and ScanSerial leaves the port and the panels as they are.
                OpenSerialPort();
                ShowBarcodePanel();
            }


            _PleaseScanBarcodeLabel.Text = labelText;
            _ContinueButton.Text = buttonText;

            // ReadOnly and Enabled are set together, so a read-only box is also disabled and
            // cannot take focus.
            _ScannedBarcodeTextBox.ReadOnly =  IsBarcodeTextboxReadonly;
            _ScannedBarcodeTextBox.Enabled = !IsBarcodeTextboxReadonly;
        }

        private void OpenSerialPort()
        {
            // A combo index casts straight to its enum value because the lists in
            // InitSerialSettings follow the enum order. For example, parity index 2 gives
            // Parity.Even and stop bits index 1 gives StopBits.One. Int32.Parse throws
            // FormatException on non-numeric baud or data-bits text, and a port must be selected
            // first.
            _SerialPort                     = new System.IO.Ports.SerialPort(_PortNameCombo.SelectedItem.ToString(),
                                                                            Int32.Parse(_BaudRateTxt.Text),
                                                                            (System.IO.Ports.Parity) _ParityCombo.SelectedIndex,
                                                                            Int32.Parse(_DataBitsTxt.Text),
                                                                            (System.IO.Ports.StopBits) _StopBitsCombo.SelectedIndex);
            _SerialPort.Handshake           = (System.IO.Ports.Handshake) _HandshakeCombo.SelectedIndex;
            _SerialPort.DtrEnable           = _DtrChk.Checked;
            _SerialPort.ReceivedBytesThreshold = 1; // Default char length.
            _SerialPort.RtsEnable           = _RtsChk.Checked;

            _SerialPort.DataReceived        += OnDataReceived;

            // Open throws if the port cannot be opened, and nothing in this method catches that.
            _SerialPort.Open();

        }

        private void CloseSerialPort()
        {
            try
            {
                // Only an open port is closed, unsubscribed and cleared. A null or already closed
                // port leaves the field unchanged.
                if ((_SerialPort != null) && (_SerialPort.IsOpen))
                {
                    _SerialPort.Close();

                    _SerialPort.DataReceived -= OnDataReceived;

                    _SerialPort = null;
                }
            }
            catch (Exception ex)
            {
                // Errors while closing are logged and swallowed, so step changes and Destroy carry
                // on.
                Trace.LogError(ex);
            }
        }

        /// <summary>
        /// If no callback is set, before Init or after Destroy, the click does nothing.
        /// </summary>
        private void OnContinueButtonClicked(object sender, UIMouseEventArgs e)
        {
            if (_BarcodeScannedContinueButtonClicked != null)
            {
                _BarcodeScannedContinueButtonClicked();
            }
        }

        #region Implementation of IBarcodeConfigurationView

        public String BarcodeText
        {
            get { if (_IsSerial) return _BarcodedSerialData;
                else
                    return _ScannedBarcodeTextBox.Text; }
            // Writes both stores so either mode reads the new value. Select(length, 0) puts the
            // caret at the end with nothing selected, so further scanner input lands after the
            // text.
            set {  _BarcodedSerialData = value;
                   _ScannedBarcodeTextBox.Text = value;
                   _ScannedBarcodeTextBox.Select(_ScannedBarcodeTextBox.Text.Length, 0); }
        }

        public SerialSettings SerialSettings
        {
            get
            {
                // Uses the same parsing and index rules as OpenSerialPort, but stores the indices
                // as ints rather than enums.
                SerialSettings serialSettings = new SerialSettings()
                                                    {
                                                        PortName    = _PortNameCombo.SelectedItem.ToString(),
                                                        BaudRate    = Int32.Parse(_BaudRateTxt.Text),
                                                        DataBits    = Int32.Parse(_DataBitsTxt.Text),
                                                        Parity      = _ParityCombo.SelectedIndex,
                                                        StopBits    = _StopBitsCombo.SelectedIndex,
                                                        Handshake   = _HandshakeCombo.SelectedIndex,
                                                        DtrEnable   = _DtrChk.Checked,
                                                        RtsEnable   = _RtsChk.Checked
                                                    };

                return serialSettings;
            }
        }

        public void SetFocusToBarcodeTextBox()
        {
            // The text box is disabled while a scan is awaited and takes no focus then: its panel takes it, so the
            // scanner's keys reach the form again after an error box.
            if (!_ScannedBarcodeTextBox.Focus())
                _BarcodePanel.Focus();
        }
        #endregion

        #region Implementation of IView

        public override void Destroy()
        {
            base.Destroy();
            // Cleared before the port closes, so no button click can reach the callback during
            // teardown.
            _BarcodeScannedContinueButtonClicked = null;
            
            CloseSerialPort();
        }

        #endregion

        /// <summary>
        /// The defaults are 9600 baud, 8 data bits, no parity, one stop bit and no handshake. If
        /// GetPortNames returns no ports, the port combo has nothing to select.
        /// </summary>
        private void InitSerialSettings()
        {
            if (!_IsSerial)
                return;

            _PortNameCombo.StringData = System.IO.Ports.SerialPort.GetPortNames();
            _BaudRateTxt.Text         = "9600";
            // The order matches Parity: None 0, Odd 1, Even 2, Mark 3, Space 4.
            _ParityCombo.StringData   = new [] {"None", "Odd", "Even", "Mark", "Space"};
            _ParityCombo.SelectedIndex = 0;
            _DataBitsTxt.Text         = "8";
            _StopBitsCombo.StringData = new [] {"None", "One", "Two", "OnePointFive"};
            _StopBitsCombo.SelectedIndex = 1;  // one as default
            // Index 0 maps to Handshake.None as the default selection.
            _HandshakeCombo.StringData = new [] {"None", "XOnXOff", "RequestToSend", "RequestToSendXOnXOff"};
            _HandshakeCombo.SelectedIndex = 0;
        }
        
        private void ApplyColors()
        {
            _ContinueButton.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            _StartBtn.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
        }

        private void ShowBarcodePanel()
        {
            _SerialPanel.Visible = false;
            _BarcodePanel.Visible = true;
        }

        private void ShowSerialPanel()
        {
            _SerialPanel.Visible = true;
            _BarcodePanel.Visible = false;
        }

        private void OnDataReceived(Object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // Runs on the port's event thread, not the UI thread, so the text box is only touched
            // through BeginInvoke. ReadExisting returns whatever is buffered, so one scan may
            // arrive over several calls, and each is appended.
            string data = ((System.IO.Ports.SerialPort)sender).ReadExisting();
            _BarcodedSerialData = _BarcodedSerialData + data;
            MNPlatform.Inst.BeginInvoke(() => { _ScannedBarcodeTextBox.Text = _ScannedBarcodeTextBox.Text + data; });
        }

        public void AppendToTextLabel(string text)
        {
           // Appends with no separator. The next SetBarcodeConfigStep replaces the whole label
           // text.
           _PleaseScanBarcodeLabel.Text = _PleaseScanBarcodeLabel.Text + text;
        }
    }
}
