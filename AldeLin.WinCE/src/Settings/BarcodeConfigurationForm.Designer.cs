namespace AldeLin.Settings
{
    partial class BarcodeConfigurationForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.MainMenu mainMenu1;
        private Resco.UIElements.UILabel _PleaseScanBarcodeLabel;
        private Resco.UIElements.Controls.UIElementPanelControl _BarcodePanel;
        private Resco.UIElements.UIButton _ContinueButton;
        private Resco.UIElements.UILabel _ScannedBarcodeLabel;
        private Resco.UIElements.UITextBox _ScannedBarcodeTextBox;
        private Resco.UIElements.UITextBoxButton uiTextBoxButton1;
        private System.Windows.Forms.MenuItem _CancelMenuItem;
        private Resco.UIElements.Controls.UIElementPanelControl _SerialPanel;
        private Resco.UIElements.UICheckBox _RtsChk;
        private Resco.UIElements.UILabel _HandshakeLbl;
        private Resco.UIElements.UILabel _StopBitsLbl;
        private Resco.UIElements.UILabel _DataBitsLbl;
        private Resco.UIElements.UILabel _ParityLbl;
        private Resco.UIElements.UILabel _BaudRateLbl;
        private Resco.UIElements.UILabel _PortNameLbl;
        private Resco.UIElements.UICheckBox _DtrChk;
        private Resco.UIElements.UIComboBox _HandshakeCombo;
        private Resco.UIElements.UIComboBox _StopBitsCombo;
        private Resco.UIElements.UITextBox _DataBitsTxt;
        private Resco.UIElements.UITextBoxButton uiTextBoxButton3;
        private Resco.UIElements.UIComboBox _ParityCombo;
        private Resco.UIElements.UITextBox _BaudRateTxt;
        private Resco.UIElements.UITextBoxButton uiTextBoxButton2;
        private Resco.UIElements.UIComboBox _PortNameCombo;
        private Resco.UIElements.UIButton _StartBtn;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this._CancelMenuItem = new System.Windows.Forms.MenuItem();
            this._PleaseScanBarcodeLabel = new Resco.UIElements.UILabel();
            this._BarcodePanel = new Resco.UIElements.Controls.UIElementPanelControl();
            this._ContinueButton = new Resco.UIElements.UIButton();
            this._ScannedBarcodeLabel = new Resco.UIElements.UILabel();
            this._ScannedBarcodeTextBox = new Resco.UIElements.UITextBox();
            this.uiTextBoxButton1 = new Resco.UIElements.UITextBoxButton();
            this._SerialPanel = new Resco.UIElements.Controls.UIElementPanelControl();
            this._HandshakeLbl = new Resco.UIElements.UILabel();
            this._StopBitsLbl = new Resco.UIElements.UILabel();
            this._DataBitsLbl = new Resco.UIElements.UILabel();
            this._ParityLbl = new Resco.UIElements.UILabel();
            this._BaudRateLbl = new Resco.UIElements.UILabel();
            this._PortNameLbl = new Resco.UIElements.UILabel();
            this._HandshakeCombo = new Resco.UIElements.UIComboBox();
            this._StopBitsCombo = new Resco.UIElements.UIComboBox();
            this._DataBitsTxt = new Resco.UIElements.UITextBox();
            this.uiTextBoxButton3 = new Resco.UIElements.UITextBoxButton();
            this._ParityCombo = new Resco.UIElements.UIComboBox();
            this._BaudRateTxt = new Resco.UIElements.UITextBox();
            this.uiTextBoxButton2 = new Resco.UIElements.UITextBoxButton();
            this._PortNameCombo = new Resco.UIElements.UIComboBox();
            this._StartBtn = new Resco.UIElements.UIButton();
            this._RtsChk = new Resco.UIElements.UICheckBox();
            this._DtrChk = new Resco.UIElements.UICheckBox();
            this._BarcodePanel.SuspendElementLayout();
            this._SerialPanel.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this._CancelMenuItem);
            // 
            // _CancelMenuItem
            // 
            this._CancelMenuItem.Text = "CANCEL_BUTTON_TEXT";
            // 
            // _PleaseScanBarcodeLabel
            // 
            this._PleaseScanBarcodeLabel.AutoSize = false;
            this._PleaseScanBarcodeLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Center, Resco.UIElements.VAlignment.Top, 9, 13, 9, 0, 220, 265);
            this._PleaseScanBarcodeLabel.Name = "_PleaseScanBarcodeLabel";
            this._PleaseScanBarcodeLabel.Tag = "SETTINGS_BARCODE_CONFIG_PLEASE_SCAN";
            this._PleaseScanBarcodeLabel.Text = "Please scan a barcode and press OK.";
            // 
            // _BarcodePanel
            // 
            this._BarcodePanel.Children.Add(this._PleaseScanBarcodeLabel);
            this._BarcodePanel.Children.Add(this._ContinueButton);
            this._BarcodePanel.Children.Add(this._ScannedBarcodeLabel);
            this._BarcodePanel.Children.Add(this._ScannedBarcodeTextBox);
            this._BarcodePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._BarcodePanel.Name = "_BarcodePanel";
            this._BarcodePanel.Size = new System.Drawing.Size(238, 295);
            this._BarcodePanel.TabIndex = 3;
            // 
            // _ContinueButton
            // 
            this._ContinueButton.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Center, Resco.UIElements.VAlignment.Top, 81, 185, 0, 0, 120, 20);
            this._ContinueButton.Name = "_ContinueButton";
            this._ContinueButton.TabIndex = 1;
            this._ContinueButton.TabStop = false;
            this._ContinueButton.Tag = "SETTINGS_BARCODE_CONFIG_CONTINUE";
            this._ContinueButton.Text = "Continue...";
            this._ContinueButton.Click += new Resco.UIElements.UIMouseEventHandler(this.OnContinueButtonClicked);
            // 
            // _ScannedBarcodeLabel
            // 
            this._ScannedBarcodeLabel.AutoSize = false;
            this._ScannedBarcodeLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 9, 131, 0, 0, 214, 20);
            this._ScannedBarcodeLabel.Name = "_ScannedBarcodeLabel";
            this._ScannedBarcodeLabel.TabIndex = 2;
            this._ScannedBarcodeLabel.Tag = "SETTINGS_BARCODE_CONFIG_SCANNED_BARCODE";
            this._ScannedBarcodeLabel.Text = "Scanned barcode:";
            // 
            // _ScannedBarcodeTextBox
            // 
            this._ScannedBarcodeTextBox.Buttons.Add(this.uiTextBoxButton1);
            this._ScannedBarcodeTextBox.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 9, 151, 9, 0, 220, 26);
            this._ScannedBarcodeTextBox.Name = "_ScannedBarcodeTextBox";
            this._ScannedBarcodeTextBox.TabIndex = 3;
            // 
            // uiTextBoxButton1
            // 
            this.uiTextBoxButton1.Action = Resco.UIElements.TextBoxAction.Clear;
            this.uiTextBoxButton1.BackColor = System.Drawing.Color.Transparent;
            this.uiTextBoxButton1.BorderThickness = 0;
            this.uiTextBoxButton1.HorizontalAlignment = Resco.UIElements.HAlignment.Right;
            this.uiTextBoxButton1.Name = "uiTextBoxButton1";
            this.uiTextBoxButton1.PressedBackground.BackColor = System.Drawing.Color.Transparent;
            this.uiTextBoxButton1.Size = new System.Drawing.Size(18, 18);
            this.uiTextBoxButton1.StateIcon = Resco.UIElements.StateIcon.Clear;
            this.uiTextBoxButton1.VisibleMode = Resco.UIElements.UITextBoxButtonVisibleMode.WhenNotEmpty;
            // 
            // _SerialPanel
            // 
            this._SerialPanel.Children.Add(this._RtsChk);
            this._SerialPanel.Children.Add(this._HandshakeLbl);
            this._SerialPanel.Children.Add(this._StopBitsLbl);
            this._SerialPanel.Children.Add(this._DataBitsLbl);
            this._SerialPanel.Children.Add(this._ParityLbl);
            this._SerialPanel.Children.Add(this._BaudRateLbl);
            this._SerialPanel.Children.Add(this._PortNameLbl);
            this._SerialPanel.Children.Add(this._DtrChk);
            this._SerialPanel.Children.Add(this._HandshakeCombo);
            this._SerialPanel.Children.Add(this._StopBitsCombo);
            this._SerialPanel.Children.Add(this._DataBitsTxt);
            this._SerialPanel.Children.Add(this._ParityCombo);
            this._SerialPanel.Children.Add(this._BaudRateTxt);
            this._SerialPanel.Children.Add(this._PortNameCombo);
            this._SerialPanel.Children.Add(this._StartBtn);
            this._SerialPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._SerialPanel.Name = "_SerialPanel";
            this._SerialPanel.Size = new System.Drawing.Size(238, 295);
            this._SerialPanel.TabIndex = 2;
            // 
            // _HandshakeLbl
            // 
            this._HandshakeLbl.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 16, 169, 0, 0, 59, 15);
            this._HandshakeLbl.Name = "_HandshakeLbl";
            this._HandshakeLbl.TabIndex = 12;
            this._HandshakeLbl.Text = "Handshake";
            // 
            // _StopBitsLbl
            // 
            this._StopBitsLbl.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 16, 134, 0, 0, 44, 15);
            this._StopBitsLbl.Name = "_StopBitsLbl";
            this._StopBitsLbl.TabIndex = 11;
            this._StopBitsLbl.Text = "StopBits";
            // 
            // _DataBitsLbl
            // 
            this._DataBitsLbl.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 16, 102, 0, 0, 44, 15);
            this._DataBitsLbl.Name = "_DataBitsLbl";
            this._DataBitsLbl.TabIndex = 10;
            this._DataBitsLbl.Text = "DataBits";
            // 
            // _ParityLbl
            // 
            this._ParityLbl.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 16, 73, 0, 0, 30, 15);
            this._ParityLbl.Name = "_ParityLbl";
            this._ParityLbl.TabIndex = 9;
            this._ParityLbl.Text = "Parity";
            // 
            // _BaudRateLbl
            // 
            this._BaudRateLbl.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 16, 37, 0, 0, 51, 15);
            this._BaudRateLbl.Name = "_BaudRateLbl";
            this._BaudRateLbl.TabIndex = 8;
            this._BaudRateLbl.Text = "BaudRate";
            // 
            // _PortNameLbl
            // 
            this._PortNameLbl.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 16, 7, 0, 0, 55, 15);
            this._PortNameLbl.Name = "_PortNameLbl";
            this._PortNameLbl.TabIndex = 7;
            this._PortNameLbl.Text = "Port name";
            // 
            // _HandshakeCombo
            // 
            this._HandshakeCombo.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 109, 169, 0, 0, 120, 23);
            this._HandshakeCombo.Name = "_HandshakeCombo";
            this._HandshakeCombo.TabIndex = 5;
            // 
            // _StopBitsCombo
            // 
            this._StopBitsCombo.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 109, 134, 0, 0, 120, 23);
            this._StopBitsCombo.Name = "_StopBitsCombo";
            this._StopBitsCombo.TabIndex = 4;
            // 
            // _DataBitsTxt
            // 
            this._DataBitsTxt.Buttons.Add(this.uiTextBoxButton3);
            this._DataBitsTxt.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 109, 102, 0, 0, 120, 26);
            this._DataBitsTxt.Name = "_DataBitsTxt";
            this._DataBitsTxt.TabIndex = 3;
            // 
            // uiTextBoxButton3
            // 
            this.uiTextBoxButton3.Action = Resco.UIElements.TextBoxAction.Clear;
            this.uiTextBoxButton3.BackColor = System.Drawing.Color.Transparent;
            this.uiTextBoxButton3.BorderThickness = 0;
            this.uiTextBoxButton3.HorizontalAlignment = Resco.UIElements.HAlignment.Right;
            this.uiTextBoxButton3.Name = "uiTextBoxButton3";
            this.uiTextBoxButton3.PressedBackground.BackColor = System.Drawing.Color.Transparent;
            this.uiTextBoxButton3.Size = new System.Drawing.Size(18, 18);
            this.uiTextBoxButton3.StateIcon = Resco.UIElements.StateIcon.Clear;
            this.uiTextBoxButton3.VisibleMode = Resco.UIElements.UITextBoxButtonVisibleMode.WhenNotEmpty;
            // 
            // _ParityCombo
            // 
            this._ParityCombo.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 109, 73, 0, 0, 120, 23);
            this._ParityCombo.Name = "_ParityCombo";
            this._ParityCombo.TabIndex = 2;
            // 
            // _BaudRateTxt
            // 
            this._BaudRateTxt.Buttons.Add(this.uiTextBoxButton2);
            this._BaudRateTxt.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 109, 37, 0, 0, 120, 26);
            this._BaudRateTxt.Name = "_BaudRateTxt";
            this._BaudRateTxt.TabIndex = 1;
            // 
            // uiTextBoxButton2
            // 
            this.uiTextBoxButton2.Action = Resco.UIElements.TextBoxAction.Clear;
            this.uiTextBoxButton2.BackColor = System.Drawing.Color.Transparent;
            this.uiTextBoxButton2.BorderThickness = 0;
            this.uiTextBoxButton2.HorizontalAlignment = Resco.UIElements.HAlignment.Right;
            this.uiTextBoxButton2.Name = "uiTextBoxButton2";
            this.uiTextBoxButton2.PressedBackground.BackColor = System.Drawing.Color.Transparent;
            this.uiTextBoxButton2.Size = new System.Drawing.Size(18, 18);
            this.uiTextBoxButton2.StateIcon = Resco.UIElements.StateIcon.Clear;
            this.uiTextBoxButton2.VisibleMode = Resco.UIElements.UITextBoxButtonVisibleMode.WhenNotEmpty;
            // 
            // _PortNameCombo
            // 
            this._PortNameCombo.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 109, 7, 0, 0, 120, 23);
            this._PortNameCombo.Name = "_PortNameCombo";
            this._PortNameCombo.TabIndex = 16;
            // 
            // _StartBtn
            // 
            this._StartBtn.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Center, Resco.UIElements.VAlignment.Top, 67, 237, 0, 0, 80, 20);
            this._StartBtn.Name = "_StartBtn";
            this._StartBtn.TabIndex = 17;
            this._StartBtn.Text = "Next";
            this._StartBtn.Click += new Resco.UIElements.UIMouseEventHandler(this.OnContinueButtonClicked);
            // 
            // _RtsChk
            // 
            this._RtsChk.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 109, 202, 0, 0, 82, 29);
            this._RtsChk.Name = "_RtsChk";
            this._RtsChk.TabIndex = 14;
            this._RtsChk.Text = "RtsEnable";
            // 
            // _DtrChk
            // 
            this._DtrChk.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 16, 202, 0, 0, 81, 29);
            this._DtrChk.Name = "_DtrChk";
            this._DtrChk.TabIndex = 6;
            this._DtrChk.Text = "DtrEnable";
            // 
            // BarcodeConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Controls.Add(this._SerialPanel);
            this.Controls.Add(this._BarcodePanel);
            this.Name = "BarcodeConfigurationForm";
            this.Size = new System.Drawing.Size(238, 295);
            this._BarcodePanel.ResumeElementLayout(false);
            this._SerialPanel.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }
    }
}
