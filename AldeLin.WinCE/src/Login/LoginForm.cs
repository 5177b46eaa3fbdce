/*
 * Login screen view for a Windows CE device. It fills its fields from a LoginConfiguration, can
 * fold a details section open and closed, and forwards login and configuration-picker clicks to
 * delegates passed to Init. Assigning LoginConfiguration fills every field and collapses the
 * details section. If the configuration is connected to demo, it also hides the username, password
 * and domain rows and shifts the rows below them by offsets measured in the constructor. Text box
 * focus events turn the soft input panel on and off, and the input panel's EnabledChanged handler
 * shrinks or restores the main panel's height to match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using AldeLin.Controls;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.Utils.BackgroundWorkHelper;
using AldeLin.ViewModelController;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.Login
{
  public class LoginForm : UserControlWithProgressBase, ILoginView
  {
    private LoginConfiguration _LoginConfiguration;
    private Action<string, string, MNRect> _LoginClicked;
    private Action _ShowLoginConfigsClicked;

    /// <summary>
    /// Set by GettingFocus on a text box and cleared by GotFocus. If a LostFocus arrives while it
    /// is set, focus is moving to another text box, so the input panel is left on.
    /// </summary>
    private bool _IsGettingFocus;
    /// <summary>
    /// _MainPanelHeight holds the main panel's full height. It is captured at the first input panel
    /// change after construction or after a resize, when this flag is false.
    /// </summary>
    private bool _MainPanelHeightStored;
    private int _MainPanelHeight;
    private bool _IsDetailsVisible;
    /// <summary>
    /// Vertical steps, in already-scaled pixels, used to shift controls when the
    /// username/password/domain rows are shown or hidden. _DetailsDiff applies to the rows inside
    /// the details panel.
    /// </summary>
    private int _Diff;
    private int _DetailsDiff;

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
    private UIButton _btnLogin;
    private InputPanel _InputPanel;
    private UITextBox _txtTenant;
    private UILabel _TenantLabel;
    private HeaderControl _Header;
    private UIPanel _DetailsPanel;
    private UIButton _DetailsButton;
    private UIButton _btnShowLoginConfigs;

    /// <summary>
    /// ApplyScale runs before the offsets are measured, so _Diff and _DetailsDiff are in scaled
    /// pixels. With the unscaled designer values they would be 80 − 35 = 45 and 22 − 2 = 20.
    /// </summary>
    public LoginForm()
    {
      InitializeComponent();
      ApplyResources();
      SetTitle(Strings.LOGIN_BUTTON);
      ApplyColors();
      ApplyScale();

      _Diff = _DetailsButton.Location.Y - _txtUserName.Location.Y;
      _DetailsDiff = _chkSSL.Location.Y - _txtDomain.Location.Y;
    }

    /// <summary>
    /// Coef is integer division of the screen width by 240, so a 480-pixel screen gives 2: a 37×32
    /// bitmap with a V from (0,4) to (16,28) to (32,4). The fuchsia fill matches the button's
    /// ImageTransparentColor, so only the arrow shows.
    /// </summary>
    private void DrawDownArrow()
    {
      int coef = Screen.PrimaryScreen.Bounds.Width/240;
      int reallWidth = coef;
      Bitmap bmp = new Bitmap(16 * coef + 5, 16 * coef);
      using (Graphics g = Graphics.FromImage(bmp))
      {
        Color color = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleForeground);

        g.FillRectangle(new SolidBrush(Color.Fuchsia), 0, 0, bmp.Width, bmp.Height);
        g.DrawLine(new Pen(color, reallWidth), 0, 2 * coef, 8 * coef, 14 * coef);
        g.DrawLine(new Pen(color, reallWidth), 8 * coef, 14 * coef, 16 * coef, 2 * coef);
      }
      _btnShowLoginConfigs.Image = bmp;
    }

    /// <summary>
    /// Of the parameters, this method keeps only delLogin and delShowLoginConfigs, wires
    /// delShowInfo to the About menu item, and registers onLoaded.
    /// </summary>
    public void Init(Action<string, string, MNRect> delLogin, Action delShowLoginConfigs, Action delShowInfo, Action<System.IO.MemoryStream> fileAction,
      Action<string> handleCalendarDel, Action onLoaded, TitlebarDescriptor titlebar, Action<string, MNRect> onEnterPressed)
    {
      _LoginClicked = delLogin;
      _ShowLoginConfigsClicked = delShowLoginConfigs;
      // The header's menu button lists About, which the controller shows.
      SetMainMenuClicked(() => new System.Collections.Generic.List<MNMenuItem> { new MNMenuItem(Constants.MENU_ABOUT, Strings.MENU_ABOUT) });
      SetMainMenuItemClicked(id => delShowInfo());
      // The controller is told the view is loaded once the window exists.
      SetOnLoadedDelegate(onLoaded);
      // BeginInvoke posts OnLoaded to the UI thread so it runs after the current message finishes.
      // If no window handle exists yet, it waits for HandleCreated, because BeginInvoke needs a
      // handle.
      if (IsHandleCreated)
        BeginInvoke(new Action(OnLoaded));
      else
        HandleCreated += (s, e) => BeginInvoke(new Action(OnLoaded));
    }

    /// <summary>
    /// X is taken straight from the button because the main panel sits at X 0. Y adds the main
    /// panel's top so the rectangle is relative to this control and not the panel.
    /// </summary>
    public MNRect GetLoginButtonRect()
    {
      return new MNRect(_btnLogin.Location.X, _MainPanel.Location.Y + _btnLogin.Location.Y, _btnLogin.Layout.Size.Width, _btnLogin.Layout.Size.Height);
    }

    private void ApplyScale()
    {
      MNUserControl.ApplyLayout(_Header);
      
      // The main panel is moved to its scaled top, and its height shrinks by the same amount so
      // its bottom edge stays put. For example, Y 36 → 72 removes 36 from the height.
      var oldLocation = _MainPanel.Location.Y;
      _MainPanel.Location = MNUserControl.GetScaledLocation(_MainPanel.Location);
      _MainPanel.Height -= _MainPanel.Location.Y - oldLocation;

      MNUserControl.ApplyLayout(_DetailsPanel);
      // Scaling can push the centered details panel to a negative X, so it is clamped to the left
      // edge.
      if (_DetailsPanel.Location.X < 0)
      {
        _DetailsPanel.Location = new Point(0, _DetailsPanel.Location.Y);
      }
      MNUserControl.ApplyLayout(_UserNameLabel);
      MNUserControl.ApplyLayout(_PasswordLabel);
      MNUserControl.ApplyLayout(_DomainLabel);
      MNUserControl.ApplyLayout(_SSLLabel);

      MNUserControl.ApplyLayout(_ServerLabel);
      MNUserControl.ApplyLayout(_InstanceLabel);
      MNUserControl.ApplyLayout(_TenantLabel);
      MNUserControl.ApplyLayout(_CompanyLabel);

      MNUserControl.ApplyLayout(_txtUserName);
      MNUserControl.ApplyLayout(_txtPassword);
      MNUserControl.ApplyLayout(_txtDomain);
      MNUserControl.ApplyLayout(_txtServer);
      MNUserControl.ApplyLayout(_txtInstance);
      MNUserControl.ApplyLayout(_txtTenant);
      MNUserControl.ApplyLayout(_txtCompany);
      MNUserControl.ApplyLayout(_btnLogin, true, FontStyle.Bold);
      MNUserControl.ApplyLayout(_chkSSL, true);
      MNUserControl.ApplyLayout(_btnShowLoginConfigs, true, FontStyle.Bold);
      MNUserControl.ApplyLayout(_DetailsButton, true);
    }

    /// <summary>
    /// Walks up the parent chain to the nearest Form and closes it. If no ancestor is a Form,
    /// nothing happens.
    /// </summary>
    protected override void OnCloseClicked()
    {
      System.Windows.Forms.Control f = this;
      while (f != null && !(f is Form))
      {
        f = f.Parent;
      }
      if (f != null && f is Form)
      {
        ((Form) f).Close();
      }
    }

    /// <summary>
    /// The input panel is switched off before the login delegate runs. Only the password text is
    /// passed; the other two arguments are null. The delegate is called without a null check, so
    /// Init must have run and Destroy must not have.
    /// </summary>
    void OnBtnLoginClicked(object sender, UIMouseEventArgs e)
    {
      _InputPanel.Enabled = false;
      _LoginClicked(_txtPassword.Text, null, null);
    }

    /// <summary>
    /// The property setter does nothing for the same instance. Whatever it did, the details flag is
    /// then forced to collapsed and the rule is redrawn with a down chevron.
    /// </summary>
    public void SetLoginConfig(LoginConfiguration loginConfiguration, string userLabelTitle, string userValue)
    {
      LoginConfiguration = loginConfiguration;
      _IsDetailsVisible = false;
      DrawDetailsLine();
    }

    /// <summary>
    /// Draws a horizontal rule across the details button with a chevron at its right end: pointing
    /// down when collapsed, up when expanded. At coef 1 and width 225, right = 225 − 16 − 6 = 203.
    /// The rule runs from x 7 to 196 at y 7, and the chevron spans x 203 to 219.
    /// </summary>
    private void DrawDetailsLine()
    {
      int coef = Screen.PrimaryScreen.Bounds.Width / 240;
      int margin = 16*coef;
      int reallWidth = coef;
      var right = _DetailsButton.Layout.Width - margin - 6 * coef;
      Bitmap bmp = new Bitmap(_DetailsButton.Layout.Width, 16*coef);

      using (Graphics g = Graphics.FromImage(bmp))
      {
        int top = 7*coef;
        Pen myPen = new Pen(GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground), reallWidth);
        g.FillRectangle(new SolidBrush(GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground)), 0, 0, bmp.Width, bmp.Height);
        g.DrawLine(myPen, top, top, right - top, top);
        if (!_IsDetailsVisible)
        {
          g.DrawLine(myPen, right, 2 * coef, right + 8 * coef, 14 * coef);
          g.DrawLine(myPen, right + 8 * coef, 14 * coef, right + 16 * coef, 2 * coef);
        }
        else
        {
          g.DrawLine(myPen, right, 14 * coef, right + 8 * coef, 2 * coef);
          g.DrawLine(myPen, right + 8 * coef, 2 * coef, right + 16 * coef, 14 * coef);
        }
      }
      _DetailsButton.Image = bmp;
    }

    void OnBtnShowLoginCongiguarionsButtonClicked(object sender, UIMouseEventArgs e)
    {
      _ShowLoginConfigsClicked();
    }

    /// <summary>
    /// Forces the sender combo box closed as soon as it drops down.
    /// </summary>
    void OnShowLoginConfiguration_DropDownClicked(object sender, EventArgs e)
    {
      ((UIComboBox)sender).DroppedDown = false;
    }

    /// <summary>
    /// Toggles the details section. When showing, the panel is made visible and the login button
    /// moves down by the panel height (designer values: 102 → 257). When hiding, it moves back up
    /// by the same height. Each show is undone by the next hide, so the button returns to where it
    /// started. Layout is suspended so both changes apply together.
    /// </summary>
    private void OnBtnShowDetails(object sender, UIMouseEventArgs e)
    {
      _MainPanel.SuspendElementLayout();
      _DetailsPanel.SuspendLayout();
      _IsDetailsVisible = !_IsDetailsVisible;

      if (_IsDetailsVisible)
      {
        _DetailsPanel.Visible = true;
        _btnLogin.Layout = new ElementLayout(HAlignment.Center, VAlignment.Top, _btnLogin.Location.X, _btnLogin.Location.Y + _DetailsPanel.Layout.Size.Height, _btnLogin.Layout.RightMargin, _btnLogin.Layout.TopMargin, _btnLogin.Layout.Size.Width, _btnLogin.Layout.Size.Height);
      }
      else
      {
        _btnLogin.Layout = new ElementLayout(HAlignment.Center, VAlignment.Top, _btnLogin.Location.X, _btnLogin.Location.Y - _DetailsPanel.Layout.Size.Height, _btnLogin.Layout.RightMargin, _btnLogin.Layout.TopMargin, _btnLogin.Layout.Size.Width, _btnLogin.Layout.Size.Height);
        _DetailsPanel.Visible = false;
      }

      _DetailsPanel.ResumeLayout();
      _MainPanel.ResumeElementLayout(false);
      DrawDetailsLine();
    }

    public LoginConfiguration LoginConfiguration
    {
      get { return _LoginConfiguration; }
      set
      {
        // Comparing as object checks identity only. The same instance skips the refresh, while a
        // different instance with equal content still refreshes the fields.
        if ((object)_LoginConfiguration == (object)value)
        {
          return;
        }
        // Field visibility under the old configuration is captured before the swap, so
        // ShowHideUsernamePasswordDomain can tell whether controls need shifting. The new value
        // must not be null, because SetUILoginValue reads its members.
        var originalUserPasswordVisible = _LoginConfiguration == null || !_LoginConfiguration.IsConnectedToDemo;

        _LoginConfiguration = value;
        SetUILoginValue(value, originalUserPasswordVisible);
      }
    }

    private void SetUILoginValue(LoginConfiguration loginConfiguration, bool originalUserPasswordVisible)
    {
      _btnShowLoginConfigs.Text = loginConfiguration.ConfigurationName;
      _txtUserName.Text = loginConfiguration.Username;
      _txtPassword.Text = loginConfiguration.Password;
      _txtDomain.Text = loginConfiguration.Domain;
      _txtServer.Text = loginConfiguration.Server;
      _txtCompany.Text = loginConfiguration.Company;
      _txtTenant.Text = loginConfiguration.Tenant;
      _txtInstance.Text = loginConfiguration.Instance;
      _chkSSL.Checked = loginConfiguration.SSL;

      ApplyColors(); // it is calling becouse DrawDetailsLine needs correct colors of controls, it is called in show details
      ShowHideUsernamePasswordDomain(originalUserPasswordVisible);

      // If the details section is open, it is toggled closed through OnBtnShowDetails so the login
      // button moves back up before the panel is hidden.
      if (_IsDetailsVisible)
      {
        OnBtnShowDetails(null, null); // to close _DetailsPanel
      }
      _DetailsPanel.Visible = false;
    }

    /// <summary>
    /// Moves controls only when visibility actually changes. Going from demo to non-demo shifts the
    /// details button, details panel and login button down by _Diff and the rows inside the panel
    /// down by _DetailsDiff. The reverse change shifts them up by the same amounts.
    /// </summary>
    private void ShowHideUsernamePasswordDomain(bool originalUserPasswordVisible)
    {
      bool usernamePasswordVisible = LoginConfiguration == null || !LoginConfiguration.IsConnectedToDemo;

      _txtPassword.Visible = usernamePasswordVisible;
      _PasswordLabel.Visible = usernamePasswordVisible;
      _UserNameLabel.Visible = usernamePasswordVisible;
      _txtUserName.Visible = usernamePasswordVisible;
      _DomainLabel.Visible = usernamePasswordVisible;
      _txtDomain.Visible = usernamePasswordVisible;

      if (originalUserPasswordVisible != usernamePasswordVisible)
      {
        int diffy = usernamePasswordVisible ? _Diff : -_Diff;
        int detailsDiffY = usernamePasswordVisible ? _DetailsDiff : -_DetailsDiff;
        ApplyYLocation(_DetailsPanel, diffy);
        ApplyYLocation(_btnLogin, diffy);
        ApplyYLocation(_DetailsButton, diffy);
        ApplyYLocation(_SSLLabel, detailsDiffY);
        ApplyYLocation(_chkSSL, detailsDiffY);
        ApplyYLocation(_ServerLabel, detailsDiffY);
        ApplyYLocation(_txtServer, detailsDiffY);
        ApplyYLocation(_InstanceLabel, detailsDiffY);
        ApplyYLocation(_txtInstance, detailsDiffY);
        ApplyYLocation(_TenantLabel, detailsDiffY);
        ApplyYLocation(_txtTenant, detailsDiffY);
        ApplyYLocation(_CompanyLabel, detailsDiffY);
        ApplyYLocation(_txtCompany, detailsDiffY);
      }
    }

    /// <summary>
    /// Rebuilds the layout with the current X and Y + diffY. Alignments, margins and size stay
    /// unchanged.
    /// </summary>
    private void ApplyYLocation(UIControl control, int diffY)
    {
      control.Layout = new ElementLayout(control.Layout.HorizontalAlignment, control.Layout.VerticalAlignment, control.Location.X, control.Location.Y + diffY, control.Layout.RightMargin, control.Layout.TopMargin, control.Layout.Size.Width, control.Layout.Size.Height);
    }

    protected override HeaderControl GetHeaderControl()
    {
      return _Header;
    }

    /// <summary>
    /// Maps the current culture's two-letter ISO name to an uppercase code for 16 listed languages.
    /// Any other language returns "EN". The raw name is logged first.
    /// </summary>
    public static string getCurrentLanguage()
    {
      var curLan = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
      Trace.LogInfo(curLan);
      if (curLan.StartsWith("cs"))
      {
        return "CS";
      }
      if (curLan.StartsWith("da"))
      {
        return "DA";
      }
      if (curLan.StartsWith("de"))
      {
        return "DE";
      }
      if (curLan.StartsWith("es"))
      {
        return "ES";
      }
      if (curLan.StartsWith("fr"))
      {
        return "FR";
      }
      if (curLan.StartsWith("hu"))
      {
        return "HU";
      }
      if (curLan.StartsWith("is"))
      {
        return "IS";
      }
      if (curLan.StartsWith("it"))
      {
        return "IT";
      }
      if (curLan.StartsWith("ja"))
      {
        return "JA";
      }
      if (curLan.StartsWith("nb"))
      {
        return "NB";
      }
      if (curLan.StartsWith("nl"))
      {
        return "NL";
      }
      if (curLan.StartsWith("pl"))
      {
        return "PL";
      }
      if (curLan.StartsWith("sk"))
      {
        return "SK";
      }
      if (curLan.StartsWith("sv"))
      {
        return "SV";
      }
      if (curLan.StartsWith("vi"))
      {
        return "VI";
      }
      if (curLan.StartsWith("zh"))
      {
        return "ZH";
      }
      return "EN";
    }

    private void OnTextBoxGettingFocus(object sender, System.ComponentModel.CancelEventArgs e)
    {
      _IsGettingFocus = true;
    }

    /// <summary>
    /// A text box gaining focus turns the input panel on and ends the focus-transfer window opened
    /// by GettingFocus.
    /// </summary>
    private void OnTextBoxGotFocus(object sender, EventArgs e)
    {
      _InputPanel.Enabled = true;
      _IsGettingFocus = false;
    }

    /// <summary>
    /// A LostFocus that is not part of a move to another text box turns the input panel off.
    /// </summary>
    private void OnTextBoxLostFocus(object sender, EventArgs e)
    {
      if (_IsGettingFocus)
      {
        _IsGettingFocus = false;
        return;
      }

      _InputPanel.Enabled = false;
    }

    /// <summary>
    /// Shrinks the main panel by the keyboard height only if it is at full height. It restores the
    /// panel only if it is shrunk by exactly that height, so repeated events cannot shrink it
    /// twice. For example, 259 with an 80-pixel keyboard gives 179, and disabling returns it to
    /// 259.
    /// </summary>
    private void OnInputPanelChanged(object sender, EventArgs e)
    {
      if (!_MainPanelHeightStored)
      {
        _MainPanelHeight = _MainPanel.Height;
        _MainPanelHeightStored = true;
      }

      _MainPanel.SuspendLayout();

      if (_InputPanel.Enabled)
      {
        if (_MainPanel.Height == _MainPanelHeight)
        {
          _MainPanel.Height -= _InputPanel.Bounds.Height;
        }
      }
      else
      {
        if (_MainPanel.Height == _MainPanelHeight - _InputPanel.Bounds.Height)
        {
          _MainPanel.Height += _InputPanel.Bounds.Height;
        }
      }
      _MainPanel.ResumeLayout();
    }

    /// <summary>
    /// Turns the input panel off and discards the stored full height, so the next input panel
    /// change measures the new size.
    /// </summary>
    private void OnResized(object sender, EventArgs e)
    {
      _InputPanel.Enabled = false;
      _MainPanelHeightStored = false;
    }

    /// <summary>
    /// Re-reads the theme colors. It redraws both bitmaps because their colors are fixed when
    /// drawn.
    /// </summary>
    public void ApplyColors()
    {
      _btnLogin.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
      _btnShowLoginConfigs.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
      BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
      _MainPanel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
      _ProgressBaseHelper.ApplyColors();
      _Header.ApplyColors();
      DrawDetailsLine();
      DrawDownArrow();
      _btnShowLoginConfigs.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleForeground);
      _btnLogin.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleForeground);
    }

    public string GetPassword()
    {
      return _txtPassword.Text;
    }

    /// <summary>
    /// Drops the controller delegates so this view no longer references them. A later login or
    /// picker click would then fail.
    /// </summary>
    public override void Destroy()
    {
      base.Destroy();
      _LoginClicked = null;
      _ShowLoginConfigsClicked = null;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the designer layout in 240-pixel-wide units. Only the password box is enabled; the
    /// other fields display the configuration's values and replace the placeholder texts when a
    /// configuration is assigned. The domain, SSL, server, instance, tenant and company rows live
    /// inside _DetailsPanel, which lives inside _MainPanel.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
      _UserNameLabel = new UILabel();
      _txtUserName = new UITextBox();
      _PasswordLabel = new UILabel();
      _txtPassword = new UITextBox();
      _DomainLabel = new UILabel();
      _txtDomain = new UITextBox();
      _SSLLabel = new UILabel();
      _MainPanel = new UIElementPanelControl();
      _DetailsButton = new UIButton();
      _DetailsPanel = new UIPanel();
      _chkSSL = new UICheckBox();
      _ServerLabel = new UILabel();
      _txtServer = new UITextBox();
      _InstanceLabel = new UILabel();
      _txtInstance = new UITextBox();
      _CompanyLabel = new UILabel();
      _txtCompany = new UITextBox();
      _txtTenant = new UITextBox();
      _TenantLabel = new UILabel();
      _btnLogin = new UIButton();
      _btnShowLoginConfigs = new UIButton();
      _InputPanel = new InputPanel(components);
      _Header = new HeaderControl();
      _MainPanel.SuspendElementLayout();
      SuspendLayout();
      // 
      // _UserNameLabel
      // 
      _UserNameLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 37, 0, 0, 0, 0);
      _UserNameLabel.Name = "_UserNameLabel";
      _UserNameLabel.TabIndex = 1;
      _UserNameLabel.Tag = "LOGIN_USERNAME";
      // 
      // _txtUserName
      // 
      _txtUserName.Enabled = false;
      _txtUserName.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, 100, 35, 5, 0, 135, 20);
      _txtUserName.Name = "_txtUserName";
      _txtUserName.TabIndex = 1;
      _txtUserName.Text = "UserName";
      _txtUserName.GotFocus += OnTextBoxGotFocus;
      _txtUserName.GettingFocus += OnTextBoxGettingFocus;
      _txtUserName.LostFocus += OnTextBoxLostFocus;
      // 
      // _PasswordLabel
      // 
      _PasswordLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 62, 0, 0, 0, 0);
      _PasswordLabel.Name = "_PasswordLabel";
      _PasswordLabel.TabIndex = 2;
      _PasswordLabel.Tag = "LOGIN_PASSWORD";
      // 
      // _txtPassword
      // 
      _txtPassword.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, 100, 60, 5, 0, 135, 20);
      _txtPassword.Name = "_txtPassword";
      _txtPassword.PasswordChar = '*';
      _txtPassword.TabIndex = 2;
      _txtPassword.Text = "Password";
      _txtPassword.GotFocus += OnTextBoxGotFocus;
      _txtPassword.GettingFocus += OnTextBoxGettingFocus;
      _txtPassword.LostFocus += OnTextBoxLostFocus;
      // 
      // _DomainLabel
      // 
      _DomainLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 4, 0, 0, 0, 0);
      _DomainLabel.Name = "_DomainLabel";
      _DomainLabel.TabIndex = 4;
      _DomainLabel.Tag = "LOGIN_DOMAIN";
      // 
      // _txtDomain
      // 
      _txtDomain.Enabled = false;
      _txtDomain.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, 100, 2, 5, 0, 135, 20);
      _txtDomain.Name = "_txtDomain";
      _txtDomain.TabIndex = 3;
      _txtDomain.Text = "Domain";
      _txtDomain.GotFocus += OnTextBoxGotFocus;
      _txtDomain.GettingFocus += OnTextBoxGettingFocus;
      _txtDomain.LostFocus += OnTextBoxLostFocus;
      // 
      // _SSLLabel
      // 
      _SSLLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 26, 0, 0, 0, 0);
      _SSLLabel.Name = "_SSLLabel";
      _SSLLabel.TabIndex = 5;
      _SSLLabel.Tag = "LOGIN_SSL";
      // 
      // _MainPanel
      // 
      _MainPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      _MainPanel.Children.Add(_UserNameLabel);
      _MainPanel.Children.Add(_txtUserName);
      _MainPanel.Children.Add(_PasswordLabel);
      _MainPanel.Children.Add(_txtPassword);
      _MainPanel.Children.Add(_DetailsButton);
      _MainPanel.Children.Add(_DetailsPanel);
      _MainPanel.Children.Add(_btnLogin);
      _MainPanel.Children.Add(_btnShowLoginConfigs);
      _MainPanel.Location = new Point(0, 36);
      _MainPanel.Name = "_MainPanel";
      _MainPanel.Size = new Size(238, 259);
      _MainPanel.TabIndex = 1;
      // 
      // _DetailsButton
      // 
      _DetailsButton.BorderColor = Color.Transparent;
      _DetailsButton.BackColor = Color.Transparent;
      _DetailsButton.IsFocusable = false;
      _DetailsButton.Layout = new ElementLayout(HAlignment.Center, VAlignment.Top, 10, 80, 0, 0, 225, 20);
      _DetailsButton.Name = "_DetailsButton";
      _DetailsButton.TabIndex = 3;
      _DetailsButton.Click += OnBtnShowDetails;
      // 
      // _DetailsPanel
      // 
      _DetailsPanel.AllowedScrollDirection = (ScrollDirection)0;
      _DetailsPanel.Children.Add(_DomainLabel);
      _DetailsPanel.Children.Add(_txtDomain);
      _DetailsPanel.Children.Add(_SSLLabel);
      _DetailsPanel.Children.Add(_chkSSL);
      _DetailsPanel.Children.Add(_ServerLabel);
      _DetailsPanel.Children.Add(_txtServer);
      _DetailsPanel.Children.Add(_InstanceLabel);
      _DetailsPanel.Children.Add(_txtInstance);
      _DetailsPanel.Children.Add(_CompanyLabel);
      _DetailsPanel.Children.Add(_txtCompany);
      _DetailsPanel.Children.Add(_txtTenant);
      _DetailsPanel.Children.Add(_TenantLabel);
      _DetailsPanel.Layout = new ElementLayout(HAlignment.Center, VAlignment.Top, 0, 102, 0, 33, 240, 155);
      _DetailsPanel.Name = "_DetailsPanel";
      _DetailsPanel.ScrollBarsVisibility = ScrollBars.None;
      _DetailsPanel.TabIndex = 4;
      // 
      // _chkSSL
      // 
      _chkSSL.Enabled = false;
      _chkSSL.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 100, 22, 0, 0, 29, 29);
      _chkSSL.Name = "_chkSSL";
      _chkSSL.TabIndex = 4;
      // 
      // _ServerLabel
      // 
      _ServerLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 52, 0, 0, 0, 0);
      _ServerLabel.Name = "_ServerLabel";
      _ServerLabel.TabIndex = 7;
      _ServerLabel.Tag = "LOGIN_SERVER";
      // 
      // _txtServer
      // 
      _txtServer.Enabled = false;
      _txtServer.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, 100, 50, 5, 0, 135, 20);
      _txtServer.Name = "_txtServer";
      _txtServer.TabIndex = 5;
      _txtServer.Text = "Server";
      _txtServer.GotFocus += OnTextBoxGotFocus;
      _txtServer.GettingFocus += OnTextBoxGettingFocus;
      _txtServer.LostFocus += OnTextBoxLostFocus;
      // 
      // _InstanceLabel
      // 
      _InstanceLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 76, 0, 0, 0, 0);
      _InstanceLabel.Name = "_InstanceLabel";
      _InstanceLabel.TabIndex = 2;
      _InstanceLabel.Tag = "LOGIN_INSTANCE";
      // 
      // _txtInstance
      // 
      _txtInstance.Enabled = false;
      _txtInstance.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, 100, 78, 5, 0, 135, 20);
      _txtInstance.Name = "_txtInstance";
      _txtInstance.TabIndex = 6;
      _txtInstance.Text = "Instance";
      _txtInstance.GotFocus += OnTextBoxGotFocus;
      _txtInstance.GettingFocus += OnTextBoxGettingFocus;
      _txtInstance.LostFocus += OnTextBoxLostFocus;
      // 
      // _CompanyLabel
      // 
      _CompanyLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 132, 0, 0, 0, 0);
      _CompanyLabel.Name = "_CompanyLabel";
      _CompanyLabel.TabIndex = 4;
      _CompanyLabel.Tag = "LOGIN_COMPANY";
      // 
      // _txtCompany
      // 
      _txtCompany.Enabled = false;
      _txtCompany.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, 100, 130, 5, 0, 135, 20);
      _txtCompany.Name = "_txtCompany";
      _txtCompany.TabIndex = 8;
      _txtCompany.Text = "Company";
      _txtCompany.GotFocus += OnTextBoxGotFocus;
      _txtCompany.GettingFocus += OnTextBoxGettingFocus;
      _txtCompany.LostFocus += OnTextBoxLostFocus;
      // 
      // _txtTenant
      // 
      _txtTenant.Enabled = false;
      _txtTenant.Layout = new ElementLayout(HAlignment.Stretch, VAlignment.Top, 100, 104, 5, 0, 135, 20);
      _txtTenant.Name = "_txtTenant";
      _txtTenant.TabIndex = 7;
      _txtTenant.Text = "Tenant";
      _txtTenant.GotFocus += OnTextBoxGotFocus;
      _txtTenant.GettingFocus += OnTextBoxGettingFocus;
      _txtTenant.LostFocus += OnTextBoxLostFocus;
      // 
      // _TenantLabel
      // 
      _TenantLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 10, 102, 0, 0, 0, 0);
      _TenantLabel.Name = "_TenantLabel";
      _TenantLabel.TabIndex = 4;
      _TenantLabel.Tag = "LOGIN_TENANT";
      // 
      // _btnLogin
      // 
      _btnLogin.Font = new Font("Tahoma", 9f, FontStyle.Bold);
      _btnLogin.ForeColor = Color.White;
      _btnLogin.Layout = new ElementLayout(HAlignment.Center, VAlignment.Top, 0, 102, 48, 20, 140, 20);
      _btnLogin.Name = "_btnLogin";
      _btnLogin.TabIndex = 8;
      _btnLogin.Tag = "LOGIN_BUTTON";
      _btnLogin.Click += OnBtnLoginClicked;
      // 
      // _btnShowLoginConfigs
      // 
      _btnShowLoginConfigs.Font = new Font("Tahoma", 9f, FontStyle.Bold);
      _btnShowLoginConfigs.ForeColor = Color.White;
      _btnShowLoginConfigs.ImageTransparentColor = Color.Fuchsia;
      _btnShowLoginConfigs.ImageAlignment = (Resco.Drawing.Alignment)1;
      _btnShowLoginConfigs.Layout = new ElementLayout(HAlignment.Center, VAlignment.Top, 10, 12, 0, 0, 225, 20);
      _btnShowLoginConfigs.Name = "btnShowLoginConfigs";
      _btnShowLoginConfigs.TabIndex = 9;
      _btnShowLoginConfigs.Text = "ddd";
      _btnShowLoginConfigs.TextImageRelation = (Resco.UIElements.TextImageRelation)0;
      _btnShowLoginConfigs.Click += OnBtnShowLoginCongiguarionsButtonClicked;
      // 
      // _InputPanel
      // 
      _InputPanel.EnabledChanged += OnInputPanelChanged;
      // 
      // _Header
      // 
      _Header.Dock = DockStyle.Top;
      _Header.IsBackgroundSyncError = false;
      _Header.IsBackgroundSyncInProgress = false;
      _Header.IsBackgroundSyncWarning = false;
      _Header.IsOfflineIconVisible = false;
      _Header.Location = new Point(0, 0);
      _Header.Name = "_Header";
      _Header.Size = new Size(240, 36);
      _Header.TabIndex = 0;
      _Header.MainMenuClicked += OnMainMenuClicked;
      _Header.MainMenuItemClicked += OnMainMenuItemClicked;
      _Header.CloseClicked += OnCloseClicked;
      // 
      // LoginForm
      // 
      AutoScaleDimensions = new SizeF(96f, 96f);
      AutoScaleMode = AutoScaleMode.Dpi;
      AutoScroll = true;
      BackColor = Color.FromArgb(225, 242, 251);
      Controls.Add(_MainPanel);
      Controls.Add(_Header);
      Name = "LoginForm";
      Size = new Size(238, 295);
      Resize += OnResized;
      _MainPanel.ResumeElementLayout(false);
      ResumeLayout(false);
    }
  }
}
