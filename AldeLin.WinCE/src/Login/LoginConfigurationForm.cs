/*
 * A Windows CE login-configuration view that shows one LoginConfiguration in text boxes and check
 * boxes and builds a new LoginConfiguration back from them. While the on-screen input panel is
 * shown, the code shrinks the scrolling main panel and lifts the button panel by the input panel's
 * height, then undoes this when the input panel is hidden. The focus handlers share a flag so that
 * moving focus between text boxes keeps the input panel open. Init supplies the button callbacks,
 * and GetConfiguration must come after SetConfiguration.
 */
#region Using Directives

using System;
using System.ComponentModel;
using Microsoft.WindowsCE.Forms;
using Resco.UIElements;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.ViewModelController;
using AldeLin.Utils;

#endregion

namespace AldeLin.Login
{
    using UserControlWithProgressBase = Utils.BackgroundWorkHelper.UserControlWithProgressBase;

    public partial class LoginConfigurationForm : UserControlWithProgressBase, ILoginConfigurationView
    {
        #region Members

        /// <summary>
        /// Set by GettingFocus and cleared by GotFocus or LostFocus. If it is set when a LostFocus
        /// arrives, focus is moving to another text box, so the input panel stays enabled instead
        /// of being hidden.
        /// </summary>
        private bool _IsGettingFocus;

        /// <summary>
        /// Main panel height without the input panel, measured on the first input-panel change
        /// after construction or after a resize. It tells whether the panel is currently shrunk.
        /// </summary>
        private bool _MainPanelHeightStored;
        private int _MainPanelHeight;
        /// <summary>
        /// Kept from SetConfiguration so that GetConfiguration can copy Language, which has no
        /// control on this form.
        /// </summary>
        private LoginConfiguration _LoginConfiguration;

        private Action<MNRect> _OnActionsButtonAction;
        private Action _OnHelpAction;

        #endregion

        #region Constructor

        public LoginConfigurationForm()
        {
            InitializeComponent();
            ApplyResources();
            ApplyColors();
            ApplyScale();
        }

        #endregion

        #region Custom Methods

        /// <summary>
        /// Until this is called, both callbacks stay null and the Actions and Help clicks do
        /// nothing.
        /// </summary>
        public void Init(Action<MNRect> actionClickedDel, Action helpClickedDel)
        {
            _OnActionsButtonAction = actionClickedDel;
            _OnHelpAction = helpClickedDel;
        }

        /// <summary>
        /// Each label, text box, check box and button goes through MNUserControl.ApplyLayout. The
        /// check boxes and buttons also pass true, and the buttons pass Bold to match their
        /// designer font.
        /// </summary>
        private void ApplyScale()
        {
            MNUserControl.ApplyLayout(_NameLabel);
            MNUserControl.ApplyLayout(_UserNameLabel);
            MNUserControl.ApplyLayout(_PasswordLabel);
            MNUserControl.ApplyLayout(_DomainLabel);
            MNUserControl.ApplyLayout(_SSLLabel);
            MNUserControl.ApplyLayout(_ServerLabel);
            MNUserControl.ApplyLayout(_InstanceLabel);
            MNUserControl.ApplyLayout(_TenantLabel);
            MNUserControl.ApplyLayout(_CompanyLabel);

            MNUserControl.ApplyLayout(_LineLabel);

            MNUserControl.ApplyLayout(_txtName);
            MNUserControl.ApplyLayout(_txtUserName);
            MNUserControl.ApplyLayout(_txtPassword);
            MNUserControl.ApplyLayout(_txtDomain);
            MNUserControl.ApplyLayout(_txtServer);
            MNUserControl.ApplyLayout(_txtInstance);
            MNUserControl.ApplyLayout(_txtTenant);
            MNUserControl.ApplyLayout(_txtCompany);

            MNUserControl.ApplyLayout(_chkSSL, true);
            MNUserControl.ApplyLayout(_chkRememberPassword, true);

            MNUserControl.ApplyLayout(_btnCopy, true, FontStyle.Bold);
            MNUserControl.ApplyLayout(_btnHelp, true, FontStyle.Bold);
        }

        #endregion

        #region Event Methods

        private void OnTextBoxGettingFocus(object sender, CancelEventArgs e)
        {
            this._IsGettingFocus = true;
        }

        private void OnTextBoxGotFocus(object sender, EventArgs e)
        {
            this._InputPanel.Enabled = true;
            this._IsGettingFocus = false;
        }

        /// <summary>
        /// A LostFocus that comes while another box is getting focus only clears the flag. Any
        /// other LostFocus hides the input panel.
        /// </summary>
        private void OnTextBoxLostFocus(object sender, EventArgs e)
        {
            if (_IsGettingFocus)
            {
                _IsGettingFocus = false;
            }
            else
            {
                _InputPanel.Enabled = false;
            }
        }

        /// <summary>
        /// The equality checks keep repeated events from shifting twice. With a stored height of
        /// 280 and an input panel 80 high, enabling shrinks the main panel to 200 and moves the
        /// button panel up by 80. Disabling only acts when the height is exactly 200, and then
        /// restores 280.
        /// </summary>
        private void OnInputPanelChanged(object sender, EventArgs e)
        {
            if (!_MainPanelHeightStored)
            {
                _MainPanelHeight = _MainPanel.Height;
                _MainPanelHeightStored = true;
            }

            _MainPanel.SuspendLayout();
            _ButtonPanel.SuspendElementLayout();

            if (_InputPanel.Enabled)
            {
                if (_MainPanel.Height == _MainPanelHeight)
                {
                    _MainPanel.Height -= _InputPanel.Bounds.Height;
                    _ButtonPanel.Location = new Point(_ButtonPanel.Location.X, _ButtonPanel.Location.Y - _InputPanel.Bounds.Height);
                }
            }
            else
            {
                if (_MainPanel.Height == _MainPanelHeight - _InputPanel.Bounds.Height)
                {
                    _MainPanel.Height += _InputPanel.Bounds.Height;
                    _ButtonPanel.Location = new Point(_ButtonPanel.Location.X, _ButtonPanel.Location.Y + _InputPanel.Bounds.Height);
                }
            }

            _MainPanel.ResumeLayout();
            _ButtonPanel.ResumeElementLayout();
        }

        private void _btnAction_Click(object sender, UIMouseEventArgs e)
        {
            if (_OnActionsButtonAction != null)
            {
                // The rectangle uses the button's x, width and height. Its y is the button panel's
                // top minus 20 plus the button's y; for example, a panel at 280 and a button at 10
                // give 270.
                var me = new MNRect(_btnCopy.Location.X, _ButtonPanel.Location.Y - 20 + _btnCopy.Location.Y, _btnCopy.Width, _btnCopy.Height);
                _OnActionsButtonAction(me);
            }
        }

        private void _btnHelp_Click(object sender, UIMouseEventArgs e)
        {
            if (_OnHelpAction != null)
            {
                _OnHelpAction();
            }
        }

        /// <summary>
        /// Hides the input panel and forgets the stored height, so the next input-panel change
        /// measures the main panel again at the new size.
        /// </summary>
        private void OnResized(object sender, EventArgs e)
        {
            _InputPanel.Enabled = false;
            _MainPanelHeightStored = false;
        }

        #endregion

        #region ILoginConfigurationView Implementation

        /// <summary>
        /// The password box is emptied when SavePassword is false, even if the configuration holds
        /// a password. Colors are reapplied after the fields are filled.
        /// </summary>
        public void SetConfiguration(LoginConfiguration loginConfiguration, string actionButtonString)
        {
            _txtName.Text = loginConfiguration.ConfigurationName;
            _txtUserName.Text = loginConfiguration.Username;
            _txtPassword.Text = loginConfiguration.Password;
            _txtDomain.Text = loginConfiguration.Domain;
            _txtServer.Text = loginConfiguration.Server;
            _txtCompany.Text = loginConfiguration.Company;
            _txtTenant.Text = loginConfiguration.Tenant;
            _txtInstance.Text = loginConfiguration.Instance;
            _chkSSL.Checked = loginConfiguration.SSL;
            _chkRememberPassword.Checked = loginConfiguration.SavePassword;
            if (!_chkRememberPassword.Checked)
            {
                _txtPassword.Text = "";
            }
            _btnCopy.Text = actionButtonString;

            ApplyColors();

            _LoginConfiguration = loginConfiguration;
        }

        /// <summary>
        /// Returns a new object rather than changing the stored one. Language comes from the
        /// configuration stored by SetConfiguration, so SetConfiguration must run first.
        /// </summary>
        public LoginConfiguration GetConfiguration()
        {
            LoginConfiguration loginConfiguration = new LoginConfiguration();
            loginConfiguration.ConfigurationName = _txtName.Text;
            loginConfiguration.Username = _txtUserName.Text;
            loginConfiguration.Password = _txtPassword.Text;
            loginConfiguration.Domain = _txtDomain.Text;
            loginConfiguration.Server = _txtServer.Text;
            loginConfiguration.Company = _txtCompany.Text;
            loginConfiguration.Tenant = _txtTenant.Text;
            loginConfiguration.Instance = _txtInstance.Text;
            loginConfiguration.SSL = _chkSSL.Checked;
            loginConfiguration.Language = _LoginConfiguration.Language;
            loginConfiguration.SavePassword = _chkRememberPassword.Checked;

            return loginConfiguration;
        }

        /// <summary>
        /// Runs in the constructor and again on every SetConfiguration. It also passes the
        /// recoloring on to the progress helper of the base class.
        /// </summary>
        public void ApplyColors()
        {
            this.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _btnCopy.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            this._btnHelp.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            _LineLabel.BorderColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);

            _ProgressBaseHelper.ApplyColors();
        }
        #endregion

        #region Destroy
        /// <summary>
        /// Clearing both callbacks makes any later button click a no-op before the base teardown
        /// runs.
        /// </summary>
        public override void Destroy()
        {
            _OnHelpAction = null;
            _OnActionsButtonAction = null;
            base.Destroy();
        }
        #endregion
    }
}
