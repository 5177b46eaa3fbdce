/*
 * A scrollable, read-only page lists the user name, domain, object ID, service name and web
 * service URL. The constructor creates the controls, hands the page to ResourceHandler, then sets
 * colours and scaling. Init copies the values into borderless, read-only, multiline text boxes and
 * can hide the domain row. Captions are Labels with a bold font, while values are TextBoxes tinted
 * to the page background so they read as plain text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AldeLin.About
{
	/// <summary>
	/// This dialog informs the user about the meta data of the running app. (user name, domain, ... etc.)
	/// </summary>
	public class AboutThisPageForm : MNUserControl, IAboutThisPageView
	{
        private IContainer components;
        private Resco.Controls.CommonControls.TouchPanel touchPanel1;
        private TextBox _WebServiceURLLabel;
        private Label label7;
        private TextBox _ServiceName;
        private Label label2;
        private TextBox _ObjectID;
        private Label lblObjectId;
        private TextBox _UserName;
        private Label label1;
        private Label lblDomain;
        private TextBox _Domain;

        /// <summary>
        /// Releases the resources
        /// </summary>
        /// <param name="disposing">True if all handles have to be released, False if only the managed heap is needed</param>
        protected override void Dispose(bool disposing)
        {
            // The designer container is released only when disposing is true; base.Dispose runs in
            // every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// The controls are built as caption/value pairs stacked from top to bottom: user name at y
        /// 0, domain at 45, object ID at 90, service name at 135 and web service URL at 190. Each
        /// value box sits 20 pixels below its caption and is indented to x 20, under captions at x
        /// 3.
        /// </summary>
        private void InitializeComponent()
        {
            this.touchPanel1 = new Resco.Controls.CommonControls.TouchPanel();
            this._UserName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this._WebServiceURLLabel = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this._ServiceName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this._ObjectID = new System.Windows.Forms.TextBox();
            this.lblObjectId = new System.Windows.Forms.Label();
            this._Domain = new System.Windows.Forms.TextBox();
            this.lblDomain = new System.Windows.Forms.Label();
            this.touchPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // touchPanel1
            // 
            this.touchPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this.touchPanel1.Controls.Add(this._UserName);
            this.touchPanel1.Controls.Add(this.label1);
            this.touchPanel1.Controls.Add(this._WebServiceURLLabel);
            this.touchPanel1.Controls.Add(this.label7);
            this.touchPanel1.Controls.Add(this._ServiceName);
            this.touchPanel1.Controls.Add(this.label2);
            this.touchPanel1.Controls.Add(this._ObjectID);
            this.touchPanel1.Controls.Add(this.lblObjectId);
            this.touchPanel1.Controls.Add(this.lblDomain);
            this.touchPanel1.Controls.Add(this._Domain);
            this.touchPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.touchPanel1.Location = new System.Drawing.Point(0, 0);
            this.touchPanel1.Name = "touchPanel1";
            this.touchPanel1.Size = new System.Drawing.Size(239, 295);
            this.touchPanel1.VScrollBarProperties.SmallChange = 0;
            // 
            // _UserName
            // 
            this._UserName.Location = new System.Drawing.Point(20, 20);
            this._UserName.Name = "_UserName";
            this._UserName.Size = new System.Drawing.Size(180, 20);
            this._UserName.TabStop = false;
            this._UserName.Text = "userName";
            this._UserName.Multiline = true;
            this._UserName.BorderStyle = BorderStyle.None;
            this._UserName.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._UserName.ReadOnly = true;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(220, 20);
            this.label1.Tag = "LOGIN_USERNAME";
            this.label1.Text = "User Name:";
            this.label1.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // _WebServiceURLLabel
            // 
            this._WebServiceURLLabel.Location = new System.Drawing.Point(20, 210);
            this._WebServiceURLLabel.Name = "_WebServiceURLLabel";
            this._WebServiceURLLabel.Size = new System.Drawing.Size(180, 90);
            this._WebServiceURLLabel.TabStop = false;
            this._WebServiceURLLabel.Text = "webURL";
            this._WebServiceURLLabel.Multiline = true;
            this._WebServiceURLLabel.BorderStyle = BorderStyle.None;
            this._WebServiceURLLabel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._WebServiceURLLabel.ReadOnly = true;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(3, 190);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(220, 25);
            this.label7.Tag = "ABOUT_WEBSERVICE_URL";
            this.label7.Text = "WebService URL:";
            this.label7.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // _ServiceName
            // 
            this._ServiceName.Location = new System.Drawing.Point(20, 155);
            this._ServiceName.Name = "_ServiceName";
            this._ServiceName.Size = new System.Drawing.Size(180, 35);
            this._ServiceName.TabStop = false;
            this._ServiceName.Text = "serviceName";
            this._ServiceName.Multiline = true;
            this._ServiceName.BorderStyle = BorderStyle.None;
            this._ServiceName.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._ServiceName.ReadOnly = true;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(3, 135);
            this.label2.Name = "lblServiceName";
            this.label2.Size = new System.Drawing.Size(220, 20);
            this.label2.Tag = "ABOUT_SERVICENAME";
            this.label2.Text = "Service Name:";
            this.label2.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // _ObjectID
            // 
            this._ObjectID.Location = new System.Drawing.Point(20, 110);
            this._ObjectID.Name = "_ObjectID";
            this._ObjectID.Size = new System.Drawing.Size(180, 20);
            this._ObjectID.TabStop = false;
            this._ObjectID.Text = "Object--";
            this._ObjectID.Multiline = true;
            this._ObjectID.BorderStyle = BorderStyle.None;
            this._ObjectID.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._ObjectID.ReadOnly = true;
            // 
            // lblObjectId
            // 
            this.lblObjectId.Location = new System.Drawing.Point(3, 90);
            this.lblObjectId.Name = "lblObjectId";
            this.lblObjectId.Size = new System.Drawing.Size(220, 20);
            this.lblObjectId.Tag = "ABOUT_OBJECT_ID";
            this.lblObjectId.Text = "Object ID:";
            this.lblObjectId.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // _Domain
            // 
            this._Domain.Location = new System.Drawing.Point(20, 65);
            this._Domain.Name = "_Domain";
            this._Domain.Size = new System.Drawing.Size(180, 20);
            this._Domain.TabStop = false;
            this._Domain.Text = "Domain--";
            this._Domain.Multiline = true;
            this._Domain.BorderStyle = BorderStyle.None;
            this._Domain.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._Domain.ReadOnly = true;
            // 
            // lblDomain
            // 
            this.lblDomain.Location = new System.Drawing.Point(3, 45);
            this.lblDomain.Name = "lblDomain";
            this.lblDomain.Size = new System.Drawing.Size(220, 20);
            this.lblDomain.Tag = "LOGIN_DOMAIN";
            this.lblDomain.Text = "Domain:";
            this.lblDomain.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // AboutThisPageForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this.Controls.Add(this.touchPanel1);
            this.Name = "AboutThisPageForm";
            this.Size = new System.Drawing.Size(239, 295);
            this.touchPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public AboutThisPageForm()
        {
            // InitializeComponent must run before the following calls, because each of them
            // dereferences fields that it creates.
            this.InitializeComponent();
            ResourceHandler _Resources = new ResourceHandler(this);
            _Resources.ApplyResources();
            this.ApplyColors();
            this.ApplyScale();
        }
        #endregion

        #region Initializing

        private void ApplyScale()
        {
            // Caption labels get a bold font through ApplyLayoutAndFont, matching the bold Tahoma
            // set in InitializeComponent, while value boxes go through ApplyLayout only.
            ApplyLayout(_ServiceName);
            ApplyLayoutAndFont(label7, FontStyle.Bold);
            ApplyLayout(_WebServiceURLLabel);
            ApplyLayoutAndFont(label2, FontStyle.Bold);
            ApplyLayout(_UserName);
            ApplyLayoutAndFont(lblObjectId, FontStyle.Bold);
            ApplyLayout(_ObjectID);
            ApplyLayoutAndFont(label1, FontStyle.Bold);
            ApplyLayout(_Domain);
            ApplyLayoutAndFont(lblDomain, FontStyle.Bold);
        }

        private void ApplyColors()
        {
            this.touchPanel1.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            
             this.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
           
            // The value boxes are recoloured along with the panel; with a different background,
            // these borderless boxes would show up as coloured rectangles.
            _ServiceName.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);

            _WebServiceURLLabel.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);

            _UserName.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);

            _ObjectID.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);

            _Domain.BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
        }

       
        #endregion


        #region Implementation of the IAboutThisPageView

        /// <summary>
        /// Method to initialize the controllable elements of the form
        /// </summary>
        /// <param name="objectId">Id of the object in the connected Microsoft Dynamics NAV</param>
        /// <param name="serviceName">Name of the service in the connected Microsoft Dynamics NAV</param>
        /// <param name="webServiceUrl">Url of the webservice</param>
        /// <param name="userName">Connected user name</param>
        /// <param name="domain">Connected Domain name</param>
        /// <param name="onWebServiceURLClicked">Delegate for the web service url click (not used by this view)</param>
        public void Init(int objectId, string serviceName, string webServiceUrl, string userName, string domain, Action onWebServiceURLClicked, bool isDomainVisible)
        {
            // Convert.ToString turns the integer into plain digits, for example 50001 becomes
            // "50001".
            this._ObjectID.Text = Convert.ToString(objectId);
            this._WebServiceURLLabel.Text = webServiceUrl;
            this._UserName.Text = userName;
            
            this._ServiceName.Text = serviceName;
            this._Domain.Text = domain;
            // The caption and the value share one flag, so the domain row is hidden or shown as a
            // whole. The rows below keep their fixed positions, so hiding the row leaves an empty
            // gap.
            this.lblDomain.Visible = isDomainVisible;
            this._Domain.Visible = isDomainVisible;
        }

        /// <summary>
        /// Desctructor
        /// </summary>
        public override void Destroy()
        {
            // This adds nothing to the base clean-up, since this view stores no delegates.
            base.Destroy();
        }

        #endregion
    }
}
