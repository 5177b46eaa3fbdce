/*
 * Edits one printer's connection settings in a scrolling touch view with one panel per connection
 * type: serial, USB, Bluetooth and network. Init fills the choice lists and keeps the owner's
 * search action. SetConfiguration loads a stored PrinterSetting into the inputs, and
 * GetCurrentSetting builds a fresh PrinterSetting from whichever panel the connection combo
 * selects. That combo's index is the shared key: it picks the visible panel and matches the
 * PrinterType value, and serial options are saved as list positions. Bluetooth search runs outside
 * this control: a click calls the stored action, the owner hands the devices back through
 * SetDiscoveredPrinters, and picking a device copies its address into the text box.
 */
using AldeLin.Printer;
using PrinterSetting = AldeLin.Printer.PrinterSetting;

namespace AldeLin.Settings.PrinterSettings
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO.Ports;
    using Resco.Controls.CommonControls;
    using Resco.UIElements;
    using Resco.UIElements.Controls;
    using Utils;
    using Utils.BackgroundWorkHelper;

    /// <summary>
    /// Settings view for one printer: shows a PrinterSetting, rebuilds one from the inputs, and
    /// forwards Bluetooth search requests to its owner.
    /// </summary>
    public class PrinterSettingForm : UserControlWithProgressBase, IPrinterSettingsView
    {
        /// <summary>
        /// The owner's search action, stored by Init and cleared by Destroy before the base
        /// teardown runs.
        /// </summary>
        private Action _BluetoothDiscover_Clicked;

        private IContainer components;
        /// <summary>
        /// Outer vertically scrolling container that holds all five panels; the four type panels
        /// overlap at the same spot under the connection panel.
        /// </summary>
        private TouchContainer _ZplTouchContainer;
        /// <summary>
        /// Top strip with the connection combo and the printer name; no shown code hides it, so it
        /// stays visible whichever type is chosen.
        /// </summary>
        private UIElementPanelControl _ConnectionPanel;
        private UIElementPanelControl _SerialPortPanel;
        private UIElementPanelControl _UsbPanel;
        private UIElementPanelControl _BluetoothPanel;
        private UIElementPanelControl _TcpPanel;
        private UILabel _LblTcp;
        private UITextBox _TcpTextBox;
        private UILabel _LblPortTcp;
        private UITextBox _TcpPortTextBox;
        private UILabel _LblUsb;
        private UITextBox _UsbTextBox;
        private UILabel _LblBluetooth;
        private UILabel _LblBluetoothSearch;
        private UITextBox _BluetoothTextBox;
        /// <summary>
        /// Bound either to the single placeholder item from Init or to the discovered device list,
        /// and every row is a BluetoothDevice that the selection handler casts to.
        /// </summary>
        private UIListView _ListboxBluetooth;
        /// <summary>
        /// Its index picks the visible panel, mirrors PrinterSetting.PrinterType in
        /// SetConfiguration, and picks the branch GetCurrentSetting takes.
        /// </summary>
        private UIComboBox _ConnectionType;
        private UILabel _LblPrinterName;
        private UITextBox _PrinterNameTextBox;
        private UILabel _LblBaudRate;
        /// <summary>
        /// A plain text box rather than a list, so any integer typed is saved as the baud rate; the
        /// designer default is 9600.
        /// </summary>
        private UITextBox _BaudRateTextbox;
        private UILabel _LblComPort;
        private UIComboBox _ComPortCombobox;
        private UILabel _LblStopBits;
        private UIComboBox _StopBitsCombobox;
        private UILabel _LblParity;
        private UIComboBox _ParityCombobox;
        private UILabel _LblDataBits;
        /// <summary>
        /// Saved through Convert.ToInt16, so values above 32767 cannot be stored; the designer
        /// default is 8.
        /// </summary>
        private UITextBox _DataBitsTextbox;
        private UILabel _LblHandshake;
        private UIComboBox _HandShakeCombobox;
        /// <summary>
        /// Its click handler only forwards to the owner's action and does no search itself.
        /// </summary>
        private UIButton _BluetoothDiscover;
        private UICheckBox _DtrCheckButton;
        private UICheckBox _RtsCheckButton;

        /// <summary>
        /// The last search result handed back by the owner; it stays null until the first search
        /// result arrives.
        /// </summary>
        private List<BluetoothDevice> _DiscoveredPrinters;
        public List<BluetoothDevice> DiscoveredPrinters
        {
            get
            {
                return _DiscoveredPrinters;
            }
            set
            {
                // Assigning null throws here, since the loop reads the list before binding.
                _DiscoveredPrinters = value;
                var printerNames = new List<String>();
                // Each device becomes one row; an empty list is bound as is and replaces the
                // placeholder row.
                foreach (var printer in _DiscoveredPrinters)
                {
                    printerNames.Add(printer.FriendlyName);
                }
                // The list view is bound to the device objects themselves; printerNames is built
                // but not used by the binding.
                _ListboxBluetooth.DataSource = _DiscoveredPrinters;
            }
        }

        public PrinterSettingForm()
        {
            InitializeComponent();
            // Resources and scaling run after InitializeComponent because they rewrite the text
            // and layout the designer code sets.
            ApplyResources();
            ApplyScale();
            // Colors come last so the theme colors replace the fixed ones InitializeComponent
            // sets.
            ApplyColors();
        }

        /// <summary>
        /// Overrides the fixed designer colors with the current theme colors.
        /// </summary>
        private void ApplyColors()
        {
            // The designer's fixed light blue is replaced on the control, the container and all
            // five panels, while the search button alone gets the button title color.
            BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _ZplTouchContainer.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _ConnectionPanel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _SerialPortPanel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _UsbPanel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _BluetoothPanel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _TcpPanel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _BluetoothDiscover.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
        }

        /// <summary>
        /// The connection type is picked in the form's own combo box, so the command that shows a
        /// list of types is not used here.
        /// </summary>
        public void Init(Action bluetoothDiscoverClicked, Action<AldeLin.ViewModelController.MNRect, System.Collections.Generic.IList<string>> showConnectionTypeCommand)
        {
            // Port names are read once here; a port added later is not listed until Init runs
            // again, though the combo text can still be typed.
            this._ComPortCombobox.StringData = SerialPort.GetPortNames();
            // Positions 0 to 3 are serial, USB, Bluetooth and network; the first two labels are
            // fixed English text, and the last two come from the string resources.
            _ConnectionType.StringData =
                new[] { "Serial port", "USB", AldeLin.Resources.Strings.Strings.PRINT_BLUETOOTH, AldeLin.Resources.Strings.Strings.PRINT_NETWORK };
            // Order matters: these positions are what GetCurrentSetting stores and
            // SetConfiguration restores, not the names shown.
            _StopBitsCombobox.StringData = new[] { "One", "Two", "OnePointFive" };
            _HandShakeCombobox.StringData = new[] { "None", "XOnXOff", "RequestToSend", "RequestToSendXOnXOff" };
            // For example, choosing Even saves Parity = 2, and loading that value selects Even
            // again.
            _ParityCombobox.StringData = new[] { "None", "Odd", "Even", "Mark", "Space" };
            // Placeholder entry prompting a search; DiscoveredPrinters stays null until a search
            // result arrives, which is what keeps selecting this entry from filling the address
            // box.
            _ListboxBluetooth.DataSource = new List<BluetoothDevice>() { new BluetoothDevice() { FriendlyName = AldeLin.Resources.Strings.Strings.PRINT_PRESS_SEARCH } };
            // Focus goes to the COM port combo, the first serial input, whatever connection type
            // is later selected.
            _ComPortCombobox.Focus();
            // The search is delegated to the caller; the result comes back through
            // SetDiscoveredPrinters.
            _BluetoothDiscover_Clicked = bluetoothDiscoverClicked;
        }

        /// <summary>
        /// ApplyLayout is called once for each of the 34 controls InitializeComponent creates, so a
        /// control added to the designer code needs its own call here.
        /// </summary>
        private void ApplyScale()
        {
            ApplyLayout(_ZplTouchContainer);
            ApplyLayout(_SerialPortPanel);
            ApplyLayout(_BluetoothPanel);
            ApplyLayout(_ConnectionPanel);
            ApplyLayout(_UsbPanel);
            ApplyLayout(_TcpPanel);
            ApplyLayout(_ConnectionType);
            ApplyLayout(_PrinterNameTextBox);
            ApplyLayout(_LblPrinterName);
            ApplyLayout(_LblComPort);
            ApplyLayout(_ComPortCombobox);
            ApplyLayout(_LblDataBits);
            ApplyLayout(_DataBitsTextbox);
            ApplyLayout(_LblHandshake);
            ApplyLayout(_HandShakeCombobox);
            ApplyLayout(_LblParity);
            ApplyLayout(_ParityCombobox);
            ApplyLayout(_RtsCheckButton);
            ApplyLayout(_DtrCheckButton);
            ApplyLayout(_LblStopBits);
            ApplyLayout(_StopBitsCombobox);
            ApplyLayout(_LblBaudRate);
            ApplyLayout(_BaudRateTextbox);
            ApplyLayout(_LblBluetooth);
            ApplyLayout(_BluetoothDiscover);
            ApplyLayout(_LblBluetoothSearch);
            ApplyLayout(_ListboxBluetooth);
            ApplyLayout(_BluetoothTextBox);
            ApplyLayout(_LblUsb);
            ApplyLayout(_UsbTextBox);
            ApplyLayout(_LblTcp);
            ApplyLayout(_TcpTextBox);
            ApplyLayout(_LblPortTcp);
            ApplyLayout(_TcpPortTextBox);
        }

        /// <summary>
        /// Lets the owner read or set the connection combo's index; a value outside 0 to 3 leaves
        /// no type panel visible and makes GetCurrentSetting return null.
        /// </summary>
        public int ConnectionTypeSelectedIndex
        {
            get { return _ConnectionType.SelectedIndex; }
            set { _ConnectionType.SelectedIndex = value; }
        }

        /// <summary>
        /// Only the inputs of the stored type are written, so the other panels keep their earlier
        /// or designer values, such as 9600 baud, 8 data bits, LPT1: and port 9100.
        /// </summary>
        public void SetConfiguration(AldeLin.Printer.PrinterSetting printerConfig)
        {
            _PrinterNameTextBox.Text = printerConfig.Name;
            // The connection type enum is used directly as the combo index, so PrinterType values
            // must stay 0 to 3 in the same order as the list built in Init.
            _ConnectionType.SelectedIndex = (int)printerConfig.Type;
            // A type outside the four cases sets only the name and the combo index.
            switch (printerConfig.Type)
            {
                case PrinterSetting.PrinterType.Serial:
                    _ComPortCombobox.Text = printerConfig.PortName;
                    // Numbers are shown as text here, and GetCurrentSetting parses them back with
                    // Convert.ToInt16 and Convert.ToInt32.
                    _DataBitsTextbox.Text = Convert.ToString(printerConfig.DataBits);
                    _BaudRateTextbox.Text = Convert.ToString(printerConfig.BaudRate);
                    // Handshake, StopBits and Parity are stored as list positions, so the string
                    // arrays in Init must keep their order for saved values to round-trip through
                    // GetCurrentSetting.
                    _HandShakeCombobox.SelectedIndex = printerConfig.Handshake;
                    _StopBitsCombobox.SelectedIndex = printerConfig.StopBits;
                    _ParityCombobox.SelectedIndex = printerConfig.Parity;
                    _RtsCheckButton.Check = printerConfig.RtsEnable;
                    _DtrCheckButton.Check = printerConfig.DtrEnable;
                    break;
                case PrinterSetting.PrinterType.Usb:
                    _UsbTextBox.Text = printerConfig.PortName;
                    break;
                case PrinterSetting.PrinterType.Bluetooth:
                    // The stored port name is passed through GetFormatedMacAddress for display,
                    // while GetCurrentSetting saves the text box as typed, so what is saved can
                    // differ in form from what was loaded.
                    _BluetoothTextBox.Text = PrinterBase.GetFormatedMacAddress(printerConfig.PortName);
                    break;
                case PrinterSetting.PrinterType.Tcp:
                    _TcpTextBox.Text = printerConfig.IpAddress;
                    // A stored port of 0 shows as "0", which int.Parse reads back as 0; only an
                    // empty box takes the zero shortcut in GetCurrentSetting.
                    _TcpPortTextBox.Text = printerConfig.PortNumber.ToString();
                    break;
            }
        }

        /// <summary>
        /// Builds a new PrinterSetting on each call, so fields of the other types, such as
        /// IpAddress for a serial printer, are not carried over from the setting SetConfiguration
        /// loaded.
        /// </summary>
        public PrinterSetting GetCurrentSetting()
        {
            // The index order here must match the items Init puts in _ConnectionType (0 serial, 1
            // USB, 2 Bluetooth, 3 network) and the numeric values of PrinterSetting.PrinterType
            // that SetConfiguration writes into SelectedIndex. Reordering any one of them silently
            // saves the wrong connection type.
            if (_ConnectionType.SelectedIndex == 0)
            {
                // Parsing can throw here: non-numeric or empty baud rate or data bits text raises
                // FormatException, and data bits above 32767 raise OverflowException.
                return new PrinterSetting()
                {
                    Name = _PrinterNameTextBox.Text,
                    PortName = _ComPortCombobox.Text,
                    Type = PrinterSetting.PrinterType.Serial,
                    BaudRate = Convert.ToInt32(_BaudRateTextbox.Text),
                    Parity = _ParityCombobox.SelectedIndex,
                    DataBits = Convert.ToInt16(_DataBitsTextbox.Text),
                    StopBits = _StopBitsCombobox.SelectedIndex,
                    Handshake = _HandShakeCombobox.SelectedIndex,
                    DtrEnable = _DtrCheckButton.Checked,
                    RtsEnable = _RtsCheckButton.Checked
                };
            }

            if (_ConnectionType.SelectedIndex == 1)
            {
                // USB and Bluetooth both keep their text in PortName, so only Type tells the two
                // apart when the setting is loaded again.
                return new PrinterSetting()
                {
                    Name = _PrinterNameTextBox.Text,
                    PortName = _UsbTextBox.Text,
                    Type = PrinterSetting.PrinterType.Usb
                };
            }

            if (_ConnectionType.SelectedIndex == 2)
            {
                return new PrinterSetting()
                {
                    Name = _PrinterNameTextBox.Text,
                    PortName = _BluetoothTextBox.Text,
                    Type = PrinterSetting.PrinterType.Bluetooth
                };
            }

            if (_ConnectionType.SelectedIndex == 3)
            {
                // An empty port box saves 0, while any other text that is not an integer, such as
                // "abc" or only spaces, makes int.Parse throw FormatException.
                return new PrinterSetting()
                {
                    Name = _PrinterNameTextBox.Text,
                    IpAddress = _TcpTextBox.Text,
                    PortNumber = String.IsNullOrEmpty(_TcpPortTextBox.Text) ? 0: int.Parse(_TcpPortTextBox.Text),
                    Type = PrinterSetting.PrinterType.Tcp
                };
            }
            // Reached when no connection type is selected (index -1), so callers must handle a
            // null setting.
            return null;
        }

        private void _BluetoothDiscover_Click(object sender, UIMouseEventArgs e)
        {
            // Clicks before Init or after Destroy do nothing.
            if (_BluetoothDiscover_Clicked != null)
            {
                _BluetoothDiscover_Clicked();
            }
        }

        private void _ConnectionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            int selectedIndex = _ConnectionType.SelectedIndex;
            // Hide every panel first so exactly one, or none for an unknown index, is visible; all
            // four share the same location below the connection panel.
            _SerialPortPanel.Visible = false;
            _BluetoothPanel.Visible = false;
            _UsbPanel.Visible = false;
            _TcpPanel.Visible = false;
            switch (selectedIndex)
            {
                case 0:
                    _SerialPortPanel.Visible = true;
                    break;
                case 1:
                    _UsbPanel.Visible = true;
                    break;
                case 2:
                    _BluetoothPanel.Visible = true;
                    break;
                case 3:
                    _TcpPanel.Visible = true;
                    break;
            }
        }

        private void _listboxBluetooth_SelectedItemChanged(object sender, EventArgs e)
        {
            // Ignores selections before any discovery, so the placeholder item never overwrites
            // the address.
            if (DiscoveredPrinters == null)
                return;
            // This check keeps the cast below from running when nothing is selected.
            if(_ListboxBluetooth.SelectedItem == null)
                return;
            // Copies the raw device address; the user can still edit it before saving.
            _BluetoothTextBox.Text = ((BluetoothDevice)_ListboxBluetooth.SelectedItem).Address;
        }

        /// <summary>
        /// Goes through the DiscoveredPrinters setter, so the list view is rebound in the same
        /// step.
        /// </summary>
        public void SetDiscoveredPrinters(List<BluetoothDevice> discoveredBluetoothDevices)
        {
            DiscoveredPrinters = discoveredBluetoothDevices;
        }

        public override void Destroy()
        {
            // Dropping the callback keeps this control from calling into its presenter once torn
            // down.
            _BluetoothDiscover_Clicked = null;
            base.Destroy();
        }

        /// <summary>
        /// Disposes the designer container when one exists, then defers to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates every control, places the four type panels at the same point (0, 70) under the
        /// 70-pixel-high connection panel, and wires the three event handlers. Panel visibility is
        /// therefore the only thing that decides which type's inputs appear.
        /// </summary>
        private void InitializeComponent()
        {
            _ZplTouchContainer = new TouchContainer();
            _SerialPortPanel = new UIElementPanelControl();
            _LblBaudRate = new UILabel();
            _BaudRateTextbox = new UITextBox();
            _LblComPort = new UILabel();
            _ComPortCombobox = new UIComboBox();
            _LblStopBits = new UILabel();
            _StopBitsCombobox = new UIComboBox();
            _LblDataBits = new UILabel();
            _DataBitsTextbox = new UITextBox();
            _LblHandshake = new UILabel();
            _HandShakeCombobox = new UIComboBox();
            _ParityCombobox = new UIComboBox();
            _LblParity = new UILabel();
            _ConnectionPanel = new UIElementPanelControl();
            _ConnectionType = new UIComboBox();
            _LblPrinterName = new UILabel();
            _PrinterNameTextBox = new UITextBox();
            _UsbPanel = new UIElementPanelControl();
            _LblUsb = new UILabel();
            _UsbTextBox = new UITextBox();
            _BluetoothPanel = new UIElementPanelControl();
            _BluetoothTextBox = new UITextBox();
            _LblBluetooth = new UILabel();
            _BluetoothDiscover = new UIButton();
            _ListboxBluetooth = new UIListView();
            _LblBluetoothSearch = new UILabel();
            _TcpPanel = new UIElementPanelControl();
            _TcpTextBox = new UITextBox();
            _LblTcp = new UILabel();
            _TcpPortTextBox = new UITextBox();
            _LblPortTcp = new UILabel();
            _DtrCheckButton = new UICheckBox();
            _RtsCheckButton = new UICheckBox();
            _ZplTouchContainer.SuspendLayout();
            _SerialPortPanel.SuspendElementLayout();
            _ConnectionPanel.SuspendElementLayout();
            _UsbPanel.SuspendElementLayout();
            _BluetoothPanel.SuspendElementLayout();
            _TcpPanel.SuspendElementLayout();
            SuspendLayout();

            _ZplTouchContainer.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            _ZplTouchContainer.Controls.Add(_SerialPortPanel);
            _ZplTouchContainer.Controls.Add(_ConnectionPanel);
            _ZplTouchContainer.Controls.Add(_UsbPanel);
            _ZplTouchContainer.Controls.Add(_BluetoothPanel);
            _ZplTouchContainer.Controls.Add(_TcpPanel);
            _ZplTouchContainer.Location = new System.Drawing.Point(0, 0);
            _ZplTouchContainer.Name = "_ZplTouchContainer";
            _ZplTouchContainer.Size = new System.Drawing.Size(220, 300);
            _ZplTouchContainer.TabIndex = 0;
            _ZplTouchContainer.Text = "_TabControl";
            _ZplTouchContainer.TouchScrollMode = TouchScrollMode.Vertical;

            _SerialPortPanel.AllowedScrollDirection = ScrollDirection.Vertical;
            _SerialPortPanel.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            _SerialPortPanel.Children.Add(_LblBaudRate);
            _SerialPortPanel.Children.Add(_BaudRateTextbox);
            _SerialPortPanel.Children.Add(_LblComPort);
            _SerialPortPanel.Children.Add(_ComPortCombobox);
            _SerialPortPanel.Children.Add(_LblStopBits);
            _SerialPortPanel.Children.Add(_StopBitsCombobox);
            _SerialPortPanel.Children.Add(_LblDataBits);
            _SerialPortPanel.Children.Add(_DataBitsTextbox);
            _SerialPortPanel.Children.Add(_LblHandshake);
            _SerialPortPanel.Children.Add(_HandShakeCombobox);
            _SerialPortPanel.Children.Add(_ParityCombobox);
            _SerialPortPanel.Children.Add(_LblParity);
            _SerialPortPanel.Children.Add(_DtrCheckButton);
            _SerialPortPanel.Children.Add(_RtsCheckButton);
            _SerialPortPanel.Location = new System.Drawing.Point(0, 70);
            _SerialPortPanel.Name = "_SerialPortPanel";
            _SerialPortPanel.ScrollBarsMode = ScrollBarsMode.Auto;
            _SerialPortPanel.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
            _SerialPortPanel.Size = new System.Drawing.Size(220, 290);
            _SerialPortPanel.VerticalScrollBarSize = 3;

            _LblBaudRate.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 32, 0, 0, 56, 15);
            _LblBaudRate.Name = "_LblBaudRate";
            _LblBaudRate.Text = "Baud rate:";

            _BaudRateTextbox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 30, 0, 0, 110, 28);
            _BaudRateTextbox.Name = "_BaudRateTextbox";
            _BaudRateTextbox.TabIndex = 1;
            _BaudRateTextbox.Text = "9600";

            _LblComPort.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 5, 0, 0, 54, 15);
            _LblComPort.Name = "_LblComPort";
            _LblComPort.TabIndex = 2;
            _LblComPort.Text = "Com port:";

            _ComPortCombobox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 0, 0, 0, 110, 28);
            _ComPortCombobox.Name = "_ComPortCombobox";
            _ComPortCombobox.TabIndex = 3;

            _LblStopBits.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 92, 0, 0, 51, 15);
            _LblStopBits.Name = "_LblStopBits";
            _LblStopBits.TabIndex = 4;
            _LblStopBits.Text = "Stop bits:";

            _StopBitsCombobox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 90, 0, 0, 110, 28);
            _StopBitsCombobox.Name = "_StopBitsCombobox";
            _StopBitsCombobox.TabIndex = 5;

            _LblDataBits.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 62, 0, 0, 52, 15);
            _LblDataBits.Name = "_LblDataBits";
            _LblDataBits.TabIndex = 6;
            _LblDataBits.Text = "Data bits:";

            _DataBitsTextbox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 60, 0, 0, 110, 28);
            _DataBitsTextbox.Name = "_DataBitsTextbox";
            _DataBitsTextbox.TabIndex = 7;
            _DataBitsTextbox.Text = "8";

            _LblHandshake.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 122, 0, 0, 63, 15);
            _LblHandshake.Name = "_LblHandshake";
            _LblHandshake.TabIndex = 8;
            _LblHandshake.Text = "Handshake:";

            _HandShakeCombobox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 120, 0, 0, 110, 28);
            _HandShakeCombobox.Name = "_HandShakeCombobox";
            _HandShakeCombobox.TabIndex = 9;

            _ParityCombobox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 150, 0, 0, 110, 28);
            _ParityCombobox.Name = "_ParityCombobox";
            _ParityCombobox.TabIndex = 10;

            _LblParity.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 152, 0, 0, 35, 15);
            _LblParity.Name = "_LblParity";
            _LblParity.TabIndex = 11;
            _LblParity.Text = "Parity:";

            _ConnectionPanel.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            _ConnectionPanel.Children.Add(_ConnectionType);
            _ConnectionPanel.Children.Add(_LblPrinterName);
            _ConnectionPanel.Children.Add(_PrinterNameTextBox);
            _ConnectionPanel.Name = "_ConnectionPanel";
            _ConnectionPanel.Size = new System.Drawing.Size(220, 70);
            _ConnectionPanel.TabIndex = 1;

            _ConnectionType.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 5, 0, 0, 205, 25);
            _ConnectionType.Name = "_ConnectionType";
            _ConnectionType.SelectedIndexChanged += new EventHandler(_ConnectionType_SelectedIndexChanged);

            _LblPrinterName.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 37, 0, 0, 35, 15);
            _LblPrinterName.Name = "_LblPrinterName";
            _LblPrinterName.TabIndex = 2;
            _LblPrinterName.Tag = "PRINT_NAME";
            _LblPrinterName.Text = "Name:";

            _PrinterNameTextBox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 35, 0, 0, 110, 25);
            _PrinterNameTextBox.Name = "_PrinterNameTextBox";
            _PrinterNameTextBox.TabIndex = 3;

            _UsbPanel.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            _UsbPanel.Children.Add(_LblUsb);
            _UsbPanel.Children.Add(_UsbTextBox);
            _UsbPanel.Location = new System.Drawing.Point(0, 70);
            _UsbPanel.Name = "_UsbPanel";
            _UsbPanel.Size = new System.Drawing.Size(220, 280);
            _UsbPanel.TabIndex = 2;

            _LblUsb.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 5, 0, 0, 52, 15);
            _LblUsb.Name = "_LblUsb";
            _LblUsb.Text = "USB port:";

            _UsbTextBox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 2, 0, 0, 110, 28);
            _UsbTextBox.Name = "_UsbTextBox";
            _UsbTextBox.TabIndex = 1;
            _UsbTextBox.Text = "LPT1:";

            _BluetoothPanel.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            _BluetoothPanel.Children.Add(_BluetoothTextBox);
            _BluetoothPanel.Children.Add(_LblBluetooth);
            _BluetoothPanel.Children.Add(_BluetoothDiscover);
            _BluetoothPanel.Children.Add(_ListboxBluetooth);
            _BluetoothPanel.Children.Add(_LblBluetoothSearch);
            _BluetoothPanel.Location = new System.Drawing.Point(0, 70);
            _BluetoothPanel.Name = "_BluetoothPanel";
            _BluetoothPanel.Size = new System.Drawing.Size(228, 294);
            _BluetoothPanel.TabIndex = 3;

            _BluetoothTextBox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 140, 0, 0, 200, 28);
            _BluetoothTextBox.Name = "_BluetoothTextBox";

            _LblBluetooth.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 115, 0, 0, 122, 15);
            _LblBluetooth.Name = "_LblBluetooth";
            _LblBluetooth.TabIndex = 1;
            _LblBluetooth.Text = "Bluetooth MacAddress:";

            _BluetoothDiscover.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 150, 85, 0, 0, 50, 28);
            _BluetoothDiscover.Name = "_BluetoothDiscover";
            _BluetoothDiscover.TabIndex = 2;
            _BluetoothDiscover.Tag = "PRINT_SEARCH";
            _BluetoothDiscover.Text = "Search";
            _BluetoothDiscover.Click += new UIMouseEventHandler(_BluetoothDiscover_Click);

            _ListboxBluetooth.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 30, 0, 0, 200, 50);
            _ListboxBluetooth.Name = "_ListboxBluetooth";
            _ListboxBluetooth.TabIndex = 3;
            _ListboxBluetooth.SelectedItemChanged += new EventHandler(_listboxBluetooth_SelectedItemChanged);

            _LblBluetoothSearch.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 2, 0, 0, 94, 15);
            _LblBluetoothSearch.Name = "_LblBluetoothSearch";
            _LblBluetoothSearch.TabIndex = 4;
            _LblBluetoothSearch.Tag = "PRINT_AVAILABLE_DEVICES";
            _LblBluetoothSearch.Text = "Available devices:";

            _TcpPanel.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            _TcpPanel.Children.Add(_TcpTextBox);
            _TcpPanel.Children.Add(_LblTcp);
            _TcpPanel.Children.Add(_TcpPortTextBox);
            _TcpPanel.Children.Add(_LblPortTcp);
            _TcpPanel.Location = new System.Drawing.Point(0, 70);
            _TcpPanel.Name = "_TcpPanel";
            _TcpPanel.Size = new System.Drawing.Size(220, 290);
            _TcpPanel.TabIndex = 4;

            _TcpTextBox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 0, 0, 0, 110, 28);
            _TcpTextBox.Name = "_TcpTextBox";

            _LblTcp.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 5, 0, 0, 16, 15);
            _LblTcp.Name = "_LblTcp";
            _LblTcp.TabIndex = 1;
            _LblTcp.Tag = "PRINT_IP";
            _LblTcp.Text = "IP:";

            _TcpPortTextBox.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 35, 0, 0, 110, 28);
            _TcpPortTextBox.Name = "_TcpPortTextBox";
            _TcpPortTextBox.TabIndex = 2;
            _TcpPortTextBox.Text = "9100";

            _LblPortTcp.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 40, 0, 0, 26, 15);
            _LblPortTcp.Name = "_LblPortTcp";
            _LblPortTcp.TabIndex = 3;
            _LblPortTcp.Tag = "PRINT_PORT";
            _LblPortTcp.Text = "Port:";

            _DtrCheckButton.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 5, 180, 0, 0, 91, 29);
            _DtrCheckButton.Name = "_DtrCheckButton";
            _DtrCheckButton.TabIndex = 12;
            _DtrCheckButton.Text = "Dtr enabled";

            _RtsCheckButton.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 115, 180, 0, 0, 92, 29);
            _RtsCheckButton.Name = "_RtsCheckButton";
            _RtsCheckButton.TabIndex = 13;
            _RtsCheckButton.Text = "Rts enabled";

            AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            AutoScroll = true;
            BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            Controls.Add(_ZplTouchContainer);
            Name = "PrinterSettingForm";
            Size = new System.Drawing.Size(220, 350);
            _ZplTouchContainer.ResumeLayout(false);
            _SerialPortPanel.ResumeElementLayout(false);
            _ConnectionPanel.ResumeElementLayout(false);
            _UsbPanel.ResumeElementLayout(false);
            _BluetoothPanel.ResumeElementLayout(false);
            _TcpPanel.ResumeElementLayout(false);
            ResumeLayout(false);
        }
    }
}
