/*
 * A touch-scrollable panel shows the application version, schema version and device ID, plus a web
 * button and a mail button. The constructor builds the controls and hands the form to
 * ResourceHandler. It then applies theme colours and layout scaling. Init later fills in the
 * values and stores the two click actions, which the button handlers call. Destroy and OnClosed
 * clear those stored actions so the form stops referring to the caller's delegates.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.Utils.BackgroundWorkHelper;

namespace AldeLin.About
{
	public class AboutForm : UserControlWithProgressBase, IAboutView
	{
        /// <summary>
        /// Action which should be invoked when the Url of the author is clicked
        /// </summary>
        Action _UrlClicked;

        /// <summary>
        /// Action which should be invoked when the Email of the author is clicked
        /// </summary>
        Action _MailClicked;

        private IContainer components;
        private Resco.Controls.CommonControls.TouchPanel touchPanel1;
        private Button button2;
        private Button btnWEB;
        private Label _SchemeVersionLabel;
        private Label label7;
        private Label _AppVersionLabel;
        private Label label2;
        private Label label5;
        private Label label4;
        private Label label3;
        private Label _CeatedBy;
        private Label lblCreatedBy;
        /// <summary>
        /// Its design-time text spans three lines, and its 48-pixel height leaves room for a
        /// multi-line device ID written by Init.
        /// </summary>
        private Label _DeviceID;
        private Label label1;
        private Label label6;

        /// <summary>
        /// Dispose method
        /// </summary>
        /// <param name="disposing">true if the all handles should be disposed, false if only managed resources needs to be cleared to afford space</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on an explicit dispose, when disposing is
            // true. base.Dispose runs in both cases, so the inherited clean-up always happens.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.touchPanel1 = new Resco.Controls.CommonControls.TouchPanel();
            this._DeviceID = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.button2 = new System.Windows.Forms.Button();
            this.btnWEB = new System.Windows.Forms.Button();
            this._SchemeVersionLabel = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this._AppVersionLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this._CeatedBy = new System.Windows.Forms.Label();
            this.lblCreatedBy = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.touchPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // touchPanel1
            // 
            this.touchPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this.touchPanel1.Controls.Add(this.label6);
            this.touchPanel1.Controls.Add(this._DeviceID);
            this.touchPanel1.Controls.Add(this.label1);
            this.touchPanel1.Controls.Add(this.button2);
            this.touchPanel1.Controls.Add(this.btnWEB);
            this.touchPanel1.Controls.Add(this._SchemeVersionLabel);
            this.touchPanel1.Controls.Add(this.label7);
            this.touchPanel1.Controls.Add(this._AppVersionLabel);
            this.touchPanel1.Controls.Add(this.label2);
            this.touchPanel1.Controls.Add(this.label5);
            this.touchPanel1.Controls.Add(this.label4);
            this.touchPanel1.Controls.Add(this.label3);
            this.touchPanel1.Controls.Add(this._CeatedBy);
            this.touchPanel1.Controls.Add(this.lblCreatedBy);
            this.touchPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.touchPanel1.Location = new System.Drawing.Point(0, 0);
            this.touchPanel1.Name = "touchPanel1";
            this.touchPanel1.Size = new System.Drawing.Size(239, 295);
            this.touchPanel1.VScrollBarProperties.SmallChange = 0;
            // 
            // _DeviceID
            // 
            this._DeviceID.Location = new System.Drawing.Point(3, 80);
            this._DeviceID.Name = "_DeviceID";
            this._DeviceID.Size = new System.Drawing.Size(216, 48);
            this._DeviceID.Text = "1234567890\r\n1\r\n2";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 60);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(140, 20);
            this.label1.Tag = "DEVICE_ID";
            this.label1.Text = "DeviceID--:";
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(3, 318);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(216, 20);
            this.button2.TabIndex = 32;
            this.button2.Tag = "ATTENTION_EMAIL";
            this.button2.Text = "support@vendor.example";
            this.button2.Click += new System.EventHandler(this.OnMailClicked);
            // 
            // btnWEB
            // 
            this.btnWEB.Location = new System.Drawing.Point(3, 174);
            this.btnWEB.Name = "btnWEB";
            this.btnWEB.Size = new System.Drawing.Size(216, 20);
            this.btnWEB.TabIndex = 31;
            this.btnWEB.Tag = "ATTENTION_WEB";
            this.btnWEB.Text = "www.vendor.example/eng/product";
            this.btnWEB.Click += new System.EventHandler(this.OnUrlClicked);
            // 
            // _SchemeVersionLabel
            // 
            this._SchemeVersionLabel.Location = new System.Drawing.Point(138, 40);
            this._SchemeVersionLabel.Name = "_SchemeVersionLabel";
            this._SchemeVersionLabel.Size = new System.Drawing.Size(80, 20);
            this._SchemeVersionLabel.Text = "4.0";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(3, 40);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(140, 20);
            this.label7.Tag = "ABOUT_SCHEMA_VERSION";
            this.label7.Text = "Schema version:";
            // 
            // _AppVersionLabel
            // 
            this._AppVersionLabel.Location = new System.Drawing.Point(138, 20);
            this._AppVersionLabel.Name = "_AppVersionLabel";
            this._AppVersionLabel.Size = new System.Drawing.Size(80, 20);
            this._AppVersionLabel.Text = "4.0.0.29";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(140, 20);
            this.label2.Tag = "ABOUT_APP_VERSION";
            this.label2.Text = "Application version:";
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(3, 344);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(216, 22);
            this.label5.Tag = "ABOUT_COPYRIGHT";
            this.label5.Text = "© Copyright 2012, Lanvarel Kft.";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(3, 197);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(216, 118);
            this.label4.Tag = "ATTENTION_MEDIUM";
            this.label4.Text = "The application enables you to display some part of the official test database of" +
                " Microsoft Dynamics NAV, so you are allowed to freely test any functions of Mobil" +
                "eNAV.";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(3, 133);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(216, 38);
            this.label3.Tag = "ABOUT_MORE_INFO";
            this.label3.Text = "For more information on the application, visit our website:";
            // 
            // _CeatedBy
            // 
            this._CeatedBy.Location = new System.Drawing.Point(138, 0);
            this._CeatedBy.Name = "_CeatedBy";
            this._CeatedBy.Size = new System.Drawing.Size(80, 20);
            this._CeatedBy.Tag = "ABOUT_LANVAREL";
            this._CeatedBy.Text = "Lanvarel Kft.";
            // 
            // lblCreatedBy
            // 
            this.lblCreatedBy.Location = new System.Drawing.Point(3, 0);
            this.lblCreatedBy.Name = "lblCreatedBy";
            this.lblCreatedBy.Size = new System.Drawing.Size(140, 20);
            this.lblCreatedBy.Tag = "ABOUT_CREATED_BY";
            this.lblCreatedBy.Text = "Created by:";
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(3, 368);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(216, 22);
            this.label6.Tag = "ABOUT_RIGHTS";
            this.label6.Text = "All rights reserved.";
            // 
            // AboutForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this.Controls.Add(this.touchPanel1);
            this.Name = "AboutForm";
            this.Size = new System.Drawing.Size(239, 295);
            this.touchPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

		}
		#endregion

		#region Constructor, Initializing

        /// <summary>
        /// Constructor
        /// </summary>
        public AboutForm()
		{

            // This call must come first, because ApplyColors and ApplyScale read fields such as
            // touchPanel1 and btnWEB, which stay null until InitializeComponent creates them.
            this.InitializeComponent();
            
            // ResourceHandler receives the form only after every control exists, and before
            // colours and scaling are applied.
            ResourceHandler _Resources = new ResourceHandler(this);
            _Resources.ApplyResources();
            
            this.ApplyColors();

            // Scaling runs last, after texts and colours have been set.
            ApplyScale();
		}

        #region Style and layout setting

        private void ApplyScale()
        {
            // The two buttons are the only controls laid out with a bold font; every other control
            // goes through ApplyLayout with its defaults.
            ApplyLayout(this.button2, false, FontStyle.Bold);
            ApplyLayout(this.btnWEB, false, FontStyle.Bold);
            ApplyLayout(this._SchemeVersionLabel);
            ApplyLayout(this.label7);
            ApplyLayout(this._AppVersionLabel);
            ApplyLayout(this.label2);
            ApplyLayout(this.label5);
            ApplyLayout(this.label4);
            ApplyLayout(this.label3);
            ApplyLayout(this._CeatedBy);
            ApplyLayout(this.lblCreatedBy);
            ApplyLayout(this._DeviceID);
            ApplyLayout(this.label1);
            ApplyLayout(this.label6);
        }

        #endregion

        #endregion

        #region Implementation of the IAboutView

        /// <summary>
        /// Method to initialize the controllable elements of the form
        /// </summary>
        /// <param name="appVersion">Application version</param>
        /// <param name="schemaVersion">Schema version</param>
        /// <param name="webClicked">Delegate to invoke when the author's Url is clicked</param>
        /// <param name="emailClicked">Delegate to invoke when the author's Mail Address is clicked</param>
        public void Init(string appVersion, string deviceID, string schemaVersion, Action webClicked, Action emailClicked, Action openSourceLicenceClicked, Action privacyClicked, bool displayWebAndEmail, Action licenseServerCheckAction)
        {
            // These lines replace the design-time placeholder texts, such as the sample version
            // numbers, with the values the caller supplies.
            this._AppVersionLabel.Text = appVersion;
            this._DeviceID.Text = deviceID;
            this._SchemeVersionLabel.Text = schemaVersion;
            // The click handlers call these delegates without a null check, so Init must run
            // before the buttons can be pressed, and the actions passed in must not be null
            // while the buttons are shown.
            this._UrlClicked = webClicked;
            this._MailClicked = emailClicked;
            // One flag shows or hides both link buttons together, so the web and mail buttons can
            // never differ in visibility.
            this.btnWEB.Visible = displayWebAndEmail;
            this.button2.Visible = displayWebAndEmail;
        }
        
        #endregion

        #region Events

        /// <summary>
        /// Event handler for closing event
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            // This drops the stored actions so the form no longer keeps the caller's delegates
            // alive; Destroy repeats the same clearing.
            this._MailClicked = null;
            this._UrlClicked = null;
        }
        
        /// <summary>
        /// Event handler for clicked event on url
        /// </summary>
        private void OnUrlClicked(object sender, EventArgs e)
        {
            this._UrlClicked.Invoke();
        }

        /// <summary>
        /// Event handler for clicked event on mail
        /// </summary>
        private void OnMailClicked(object sender, EventArgs e)
        {
            this._MailClicked.Invoke();
        }

        #endregion

        #region Style methods

        private void ApplyColors()
        {
            // The panel fills the whole control, yet both are given the HighlightBackground colour
            // so they match. This replaces the fixed colour set in InitializeComponent.
            this.touchPanel1.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            this.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            // Both buttons share the same button-title background and foreground pair.
            this.btnWEB.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            this.btnWEB.ForeColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleForeground);
            this.button2.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
            this.button2.ForeColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleForeground);
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Destuctor
        /// </summary>
        public override void Destroy()
        {
            // The base clean-up runs first, and the stored delegates are cleared afterwards.
            base.Destroy();

            this._UrlClicked = null;
            this._MailClicked = null;
        }

        #endregion
    }
}
