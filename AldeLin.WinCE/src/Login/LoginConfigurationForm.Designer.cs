#region Using Directives

using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using Resco.UIElements;
using Resco.UIElements.Controls;

#endregion

namespace AldeLin.Login
{
    partial class LoginConfigurationForm
    {
        private System.ComponentModel.IContainer components;

        private UILabel _UserNameLabel;
        private UITextBox _txtUserName;
        private UILabel _PasswordLabel;
        private UITextBox _txtPassword;
        private UILabel _DomainLabel;
        private UITextBox _txtDomain;
        private UILabel _SSLLabel;
        private UICheckBox _chkSSL;
        private UIElementPanelControl _MainPanel;
        private UILabel _ServerLabel;
        private UITextBox _txtServer;
        private UILabel _InstanceLabel;
        private UITextBox _txtInstance;
        private UILabel _CompanyLabel;
        private UITextBox _txtCompany;
        private InputPanel _InputPanel;
        private UITextBox _txtTenant;
        private UILabel _TenantLabel;
        private UICheckBox _chkRememberPassword;
        private UITextBox _txtName;
        private UILabel _NameLabel;
        private UITextBox _LineLabel;
        private UIElementPanelControl _ButtonPanel;
        private UIButton _btnCopy;
        private UIButton _btnHelp;

        #region Dispose
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._UserNameLabel = new Resco.UIElements.UILabel();
            this._txtUserName = new Resco.UIElements.UITextBox();
            this._PasswordLabel = new Resco.UIElements.UILabel();
            this._txtPassword = new Resco.UIElements.UITextBox();
            this._DomainLabel = new Resco.UIElements.UILabel();
            this._txtDomain = new Resco.UIElements.UITextBox();
            this._SSLLabel = new Resco.UIElements.UILabel();
            this._MainPanel = new Resco.UIElements.Controls.UIElementPanelControl();
            this._txtName = new Resco.UIElements.UITextBox();
            this._NameLabel = new Resco.UIElements.UILabel();
            this._chkSSL = new Resco.UIElements.UICheckBox();
            this._ServerLabel = new Resco.UIElements.UILabel();
            this._txtServer = new Resco.UIElements.UITextBox();
            this._InstanceLabel = new Resco.UIElements.UILabel();
            this._txtInstance = new Resco.UIElements.UITextBox();
            this._CompanyLabel = new Resco.UIElements.UILabel();
            this._txtCompany = new Resco.UIElements.UITextBox();
            this._txtTenant = new Resco.UIElements.UITextBox();
            this._TenantLabel = new Resco.UIElements.UILabel();
            this._chkRememberPassword = new Resco.UIElements.UICheckBox();
            this._LineLabel = new Resco.UIElements.UITextBox();
            this._InputPanel = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
            this._ButtonPanel = new Resco.UIElements.Controls.UIElementPanelControl();
            this._btnCopy = new Resco.UIElements.UIButton();
            this._btnHelp = new Resco.UIElements.UIButton();
            this._MainPanel.SuspendElementLayout();
            this._ButtonPanel.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _UserNameLabel
            // 
            this._UserNameLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 42, 0, 0, 0, 0);
            this._UserNameLabel.Name = "_UserNameLabel";
            this._UserNameLabel.TabIndex = 4;
            this._UserNameLabel.Tag = "LOGIN_USERNAME";
            // 
            // _txtUserName
            // 
            this._txtUserName.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 100, 40, 5, 0, 135, 20);
            this._txtUserName.Name = "_txtUserName";
            this._txtUserName.TabIndex = 1;
            this._txtUserName.Text = "UserName";
            this._txtUserName.GotFocus += new System.EventHandler(this.OnTextBoxGotFocus);
            this._txtUserName.GettingFocus += new System.ComponentModel.CancelEventHandler(this.OnTextBoxGettingFocus);
            this._txtUserName.LostFocus += new System.EventHandler(this.OnTextBoxLostFocus);
            // 
            // _PasswordLabel
            // 
            this._PasswordLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 67, 0, 0, 0, 0);
            this._PasswordLabel.Name = "_PasswordLabel";
            this._PasswordLabel.TabIndex = 2;
            this._PasswordLabel.Tag = "LOGIN_PASSWORD";
            // 
            // _txtPassword
            // 
            this._txtPassword.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 100, 65, 5, 0, 135, 20);
            this._txtPassword.Name = "_txtPassword";
            this._txtPassword.PasswordChar = '*';
            this._txtPassword.TabIndex = 2;
            this._txtPassword.Text = "Password";
            this._txtPassword.GotFocus += new System.EventHandler(this.OnTextBoxGotFocus);
            this._txtPassword.GettingFocus += new System.ComponentModel.CancelEventHandler(this.OnTextBoxGettingFocus);
            this._txtPassword.LostFocus += new System.EventHandler(this.OnTextBoxLostFocus);
            // 
            // _DomainLabel
            // 
            this._DomainLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 94, 0, 0, 0, 0);
            this._DomainLabel.Name = "_DomainLabel";
            this._DomainLabel.TabIndex = 4;
            this._DomainLabel.Tag = "LOGIN_DOMAIN";
            // 
            // _txtDomain
            // 
            this._txtDomain.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 100, 92, 5, 0, 135, 20);
            this._txtDomain.Name = "_txtDomain";
            this._txtDomain.TabIndex = 3;
            this._txtDomain.Text = "Domain";
            this._txtDomain.GotFocus += new System.EventHandler(this.OnTextBoxGotFocus);
            this._txtDomain.GettingFocus += new System.ComponentModel.CancelEventHandler(this.OnTextBoxGettingFocus);
            this._txtDomain.LostFocus += new System.EventHandler(this.OnTextBoxLostFocus);
            // 
            // _SSLLabel
            // 
            this._SSLLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 116, 0, 0, 0, 0);
            this._SSLLabel.Name = "_SSLLabel";
            this._SSLLabel.TabIndex = 5;
            this._SSLLabel.Tag = "LOGIN_SSL";
            // 
            // _MainPanel
            // 
            this._MainPanel.AllowedScrollDirection = Resco.UIElements.ScrollDirection.Vertical;
            this._MainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right));
            this._MainPanel.Children.Add(this._txtName);
            this._MainPanel.Children.Add(this._NameLabel);
            this._MainPanel.Children.Add(this._UserNameLabel);
            this._MainPanel.Children.Add(this._txtUserName);
            this._MainPanel.Children.Add(this._PasswordLabel);
            this._MainPanel.Children.Add(this._txtPassword);
            this._MainPanel.Children.Add(this._DomainLabel);
            this._MainPanel.Children.Add(this._txtDomain);
            this._MainPanel.Children.Add(this._SSLLabel);
            this._MainPanel.Children.Add(this._chkSSL);
            this._MainPanel.Children.Add(this._ServerLabel);
            this._MainPanel.Children.Add(this._txtServer);
            this._MainPanel.Children.Add(this._InstanceLabel);
            this._MainPanel.Children.Add(this._txtInstance);
            this._MainPanel.Children.Add(this._CompanyLabel);
            this._MainPanel.Children.Add(this._txtCompany);
            this._MainPanel.Children.Add(this._txtTenant);
            this._MainPanel.Children.Add(this._TenantLabel);
            this._MainPanel.Children.Add(this._chkRememberPassword);
            this._MainPanel.Children.Add(this._LineLabel);
            this._MainPanel.Name = "_MainPanel";
            this._MainPanel.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
            this._MainPanel.Size = new System.Drawing.Size(240, 280);
            this._MainPanel.TabIndex = 1;
            // 
            // _txtName
            // 
            this._txtName.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 100, 10, 5, 0, 135, 20);
            this._txtName.Name = "_txtName";
            this._txtName.TabIndex = 1;
            this._txtName.GotFocus += new System.EventHandler(this.OnTextBoxGotFocus);
            this._txtName.GettingFocus += new System.ComponentModel.CancelEventHandler(this.OnTextBoxGettingFocus);
            this._txtName.LostFocus += new System.EventHandler(this.OnTextBoxLostFocus);
            // 
            // _NameLabel
            // 
            this._NameLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 12, 5, 0, 0, 0);
            this._NameLabel.Name = "_NameLabel";
            this._NameLabel.TabIndex = 2;
            this._NameLabel.Tag = "PRINT_NAME";
            // 
            // _chkSSL
            // 
            this._chkSSL.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 100, 112, 0, 0, 29, 29);
            this._chkSSL.Name = "_chkSSL";
            this._chkSSL.TabIndex = 4;
            // 
            // _ServerLabel
            // 
            this._ServerLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 142, 0, 0, 0, 0);
            this._ServerLabel.Name = "_ServerLabel";
            this._ServerLabel.TabIndex = 7;
            this._ServerLabel.Tag = "LOGIN_SERVER";
            // 
            // _txtServer
            // 
            this._txtServer.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 100, 140, 5, 0, 135, 20);
            this._txtServer.Name = "_txtServer";
            this._txtServer.TabIndex = 5;
            this._txtServer.Text = "Server";
            this._txtServer.GotFocus += new System.EventHandler(this.OnTextBoxGotFocus);
            this._txtServer.GettingFocus += new System.ComponentModel.CancelEventHandler(this.OnTextBoxGettingFocus);
            this._txtServer.LostFocus += new System.EventHandler(this.OnTextBoxLostFocus);
            // 
            // _InstanceLabel
            // 
            this._InstanceLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 166, 0, 0, 0, 0);
            this._InstanceLabel.Name = "_InstanceLabel";
            this._InstanceLabel.TabIndex = 2;
            this._InstanceLabel.Tag = "LOGIN_INSTANCE";
            // 
            // _txtInstance
            // 
            this._txtInstance.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 100, 168, 5, 0, 135, 20);
            this._txtInstance.Name = "_txtInstance";
            this._txtInstance.TabIndex = 6;
            this._txtInstance.Text = "Instance";
            this._txtInstance.GotFocus += new System.EventHandler(this.OnTextBoxGotFocus);
            this._txtInstance.GettingFocus += new System.ComponentModel.CancelEventHandler(this.OnTextBoxGettingFocus);
            this._txtInstance.LostFocus += new System.EventHandler(this.OnTextBoxLostFocus);
            // 
            // _CompanyLabel
            // 
            this._CompanyLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 222, 0, 0, 0, 0);
            this._CompanyLabel.Name = "_CompanyLabel";
            this._CompanyLabel.TabIndex = 4;
            this._CompanyLabel.Tag = "LOGIN_COMPANY";
            // 
            // _txtCompany
            // 
            this._txtCompany.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 100, 220, 5, 0, 135, 20);
            this._txtCompany.Name = "_txtCompany";
            this._txtCompany.TabIndex = 8;
            this._txtCompany.Text = "Company";
            this._txtCompany.GotFocus += new System.EventHandler(this.OnTextBoxGotFocus);
            this._txtCompany.GettingFocus += new System.ComponentModel.CancelEventHandler(this.OnTextBoxGettingFocus);
            this._txtCompany.LostFocus += new System.EventHandler(this.OnTextBoxLostFocus);
            // 
            // _txtTenant
            // 
            this._txtTenant.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 100, 194, 5, 0, 135, 20);
            this._txtTenant.Name = "_txtTenant";
            this._txtTenant.TabIndex = 7;
            this._txtTenant.Text = "Tenant";
            this._txtTenant.GotFocus += new System.EventHandler(this.OnTextBoxGotFocus);
            this._txtTenant.GettingFocus += new System.ComponentModel.CancelEventHandler(this.OnTextBoxGettingFocus);
            this._txtTenant.LostFocus += new System.EventHandler(this.OnTextBoxLostFocus);
            // 
            // _TenantLabel
            // 
            this._TenantLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 192, 0, 0, 0, 0);
            this._TenantLabel.Name = "_TenantLabel";
            this._TenantLabel.TabIndex = 4;
            this._TenantLabel.Tag = "LOGIN_TENANT";
            // 
            // _chkRememberPassword
            // 
            this._chkRememberPassword.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 245, 0, 0, 29, 29);
            this._chkRememberPassword.Name = "_chkRememberPassword";
            this._chkRememberPassword.TabIndex = 4;
            this._chkRememberPassword.Tag = "LOGIN_REMEMBER_PASSWORD";
            // 
            // _LineLabel
            // 
            this._LineLabel.BorderColor = System.Drawing.Color.Black;
            this._LineLabel.Enabled = false;
            this._LineLabel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Center, Resco.UIElements.VAlignment.Top, 10, 33, 5, 0, 190, 1);
            this._LineLabel.Name = "_LineLabel";
            this._LineLabel.TabIndex = 9;
            // 
            // _InputPanel
            // 
            this._InputPanel.EnabledChanged += new System.EventHandler(this.OnInputPanelChanged);
            // 
            // _ButtonPanel
            // 
            this._ButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right));
            this._ButtonPanel.BackColor = System.Drawing.Color.Transparent;
            this._ButtonPanel.Children.Add(this._btnCopy);
            this._ButtonPanel.Children.Add(this._btnHelp);
            this._ButtonPanel.Location = new System.Drawing.Point(0, 280);
            this._ButtonPanel.Name = "_ButtonPanel";
            this._ButtonPanel.Size = new System.Drawing.Size(240, 40);
            this._ButtonPanel.TabIndex = 2;
            // 
            // _btnCopy
            // 
            this._btnCopy.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._btnCopy.ForeColor = System.Drawing.Color.White;
            this._btnCopy.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Center, 0, 0, 30, 0, 70, 20);
            this._btnCopy.Name = "_btnAction";
            this._btnCopy.TabIndex = 3;
            this._btnCopy.Text = "Actions";
            this._btnCopy.Click += new Resco.UIElements.UIMouseEventHandler(this._btnAction_Click);
            // 
            // _btnHelp
            // 
            this._btnHelp.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._btnHelp.ForeColor = System.Drawing.Color.White;
            this._btnHelp.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Center, 30, 0, 93, 0, 70, 20);
            this._btnHelp.Name = "_btnHelp";
            this._btnHelp.TabIndex = 3;
            this._btnHelp.Tag = "MENU_HELP";
            this._btnHelp.Text = "Help";
            this._btnHelp.Click += new Resco.UIElements.UIMouseEventHandler(this._btnHelp_Click);
            // 
            // LoginConfigurationForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((System.Int32)(((byte)(225)))), ((System.Int32)(((byte)(242)))), ((System.Int32)(((byte)(251)))));
            this.Controls.Add(this._ButtonPanel);
            this.Controls.Add(this._MainPanel);
            this.Name = "LoginConfigurationForm";
            this.Size = new System.Drawing.Size(240, 320);
            this.Resize += new System.EventHandler(this.OnResized);
            this._MainPanel.ResumeElementLayout(false);
            this._ButtonPanel.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
