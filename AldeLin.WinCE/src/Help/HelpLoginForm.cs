/*
 * Builds a help page for the login screen as a scrolling column of label pairs: a bold heading
 * followed by a taller, indented description. Each label carries a Tag with a resource key, and
 * only the headings get a fixed Text here. The constructor creates the elements, passes the whole
 * control to ResourceHandler, sets the background colour, and then scales every element's layout.
 */
namespace AldeLin.Help
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using Resco.Controls;
	using Resco.Controls.CommonControls;
	using Resco.Controls.OutlookControls;
	using Resco.Controls.AdvancedList;
	using Resco.Controls.AdvancedTree;

	using AldeLin;
	using Utils;

	using Resco.UIElements;
	using Resco.UIElements.Controls;

	using AldeLin.Resources.Strings;
	using AldeLin.Login;

    /// <summary>
    /// Summary description for HelpLoginForm.
    /// </summary>
    public class HelpLoginForm : MNUserControl, ILoginHelp, IViewBase
    {
        #region GUI

        private System.ComponentModel.IContainer components;

        private UILabel uiLabel1;
        private UILabel uiLabel2;
        private UILabel uiLabel3;
        private UILabel uiLabel4;
        private UILabel uiLabel5;
        private UILabel uiLabel6;
        private UILabel uiLabel7;
        private UILabel uiLabel8;
        private UILabel uiLabel9;
        private UILabel uiLabel10;
        private UILabel uiLabel11;
        private UILabel uiLabel12;
        private UILabel uiLabel13;
        private UILabel uiLabel14;
        private UILabel uiLabel15;
        private UILabel uiLabel16;
        private UILabel uiLabel17;
        private UILabel uiLabel18;
        private UILabel uiLabel19;
        private UILabel uiLabel20;
        /// <summary>
        /// Hosts every label as a child element. It fills the control and scrolls vertically
        /// because the label offsets reach 475 plus a 30 height, well past its 322 height.
        /// </summary>
        private UIElementPanelControl uiElementPanelControl;
        /// <summary>
        /// The components container is created in InitializeComponent. The null check covers
        /// disposal before that has run.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && components != null )
                components.Dispose();

            base.Dispose( disposing );
        }


        /// <summary>
        /// Layout is suspended on both the panel and the control before children are added, and
        /// resumed at the end, so elements are not laid out one by one. Each heading and
        /// description pair advances the vertical offset by 50 (0 and 20, then 50 and 70). The step
        /// is 55 before label11.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.uiElementPanelControl = new UIElementPanelControl();

            uiLabel1 = new Resco.UIElements.UILabel();
            uiLabel2 = new Resco.UIElements.UILabel();
            uiLabel3 = new Resco.UIElements.UILabel();
            uiLabel4 = new Resco.UIElements.UILabel();
            uiLabel5 = new Resco.UIElements.UILabel();
            uiLabel6 = new Resco.UIElements.UILabel();
            uiLabel7 = new Resco.UIElements.UILabel();
            uiLabel8 = new Resco.UIElements.UILabel();
            uiLabel9 = new Resco.UIElements.UILabel();
            uiLabel10 = new Resco.UIElements.UILabel();
            uiLabel11 = new Resco.UIElements.UILabel();
            uiLabel12 = new Resco.UIElements.UILabel();
            uiLabel13 = new Resco.UIElements.UILabel();
            uiLabel14 = new Resco.UIElements.UILabel();
            uiLabel15 = new Resco.UIElements.UILabel();
            uiLabel16 = new Resco.UIElements.UILabel();
            uiLabel17 = new Resco.UIElements.UILabel();
            uiLabel18 = new Resco.UIElements.UILabel();
            uiLabel19 = new Resco.UIElements.UILabel();
            uiLabel20 = new Resco.UIElements.UILabel();

            ((Resco.UIElements.Controls.UIElementControl)(this.uiElementPanelControl)).SuspendElementLayout();
            this.SuspendLayout();

            this.uiElementPanelControl.BackColor = System.Drawing.Color.Transparent;
            this.uiElementPanelControl.Children.Add(this.uiLabel1);
            this.uiElementPanelControl.Children.Add(this.uiLabel2);
            this.uiElementPanelControl.Children.Add(this.uiLabel3);
            this.uiElementPanelControl.Children.Add(this.uiLabel4);
            this.uiElementPanelControl.Children.Add(this.uiLabel5);
            this.uiElementPanelControl.Children.Add(this.uiLabel6);
            this.uiElementPanelControl.Children.Add(this.uiLabel7);
            this.uiElementPanelControl.Children.Add(this.uiLabel8);
            this.uiElementPanelControl.Children.Add(this.uiLabel9);
            this.uiElementPanelControl.Children.Add(this.uiLabel10);
            this.uiElementPanelControl.Children.Add(this.uiLabel11);
            this.uiElementPanelControl.Children.Add(this.uiLabel12);
            this.uiElementPanelControl.Children.Add(this.uiLabel13);
            this.uiElementPanelControl.Children.Add(this.uiLabel14);
            this.uiElementPanelControl.Children.Add(this.uiLabel15);
            this.uiElementPanelControl.Children.Add(this.uiLabel16);
            this.uiElementPanelControl.Children.Add(this.uiLabel17);
            this.uiElementPanelControl.Children.Add(this.uiLabel18);
            this.uiElementPanelControl.Children.Add(this.uiLabel19);
            this.uiElementPanelControl.Children.Add(this.uiLabel20);
            this.uiElementPanelControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiElementPanelControl.Name = "uiElementPanelControl";
            this.uiElementPanelControl.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
            this.uiElementPanelControl.Size = new System.Drawing.Size(233, 322);
            this.uiElementPanelControl.TabIndex = 2;

            // 
            // label1
            // 
            this.uiLabel1.AutoSize = false;
            this.uiLabel1.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 0, 0, 0, 220, 20);
            this.uiLabel1.Name = "label1";
            this.uiLabel1.Text = "NAME:";
            this.uiLabel1.Tag = "PRINT_NAME";
            this.uiLabel1.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label2
            // 
            this.uiLabel2.AutoSize = false;
            this.uiLabel2.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 20, 0, 0, 220, 30);
            this.uiLabel2.Name = "label2";
            this.uiLabel2.Tag = "HELP_LOGIN_CONFIG_NAME";
            this.uiLabel2.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label3
            // 
            this.uiLabel3.AutoSize = false;
            this.uiLabel3.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 50, 0, 0, 220, 20);
            this.uiLabel3.Name = "label3";
            this.uiLabel3.Text = "userName:";
            this.uiLabel3.Tag = "LOGIN_USERNAME";
            this.uiLabel3.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label4
            // 
            this.uiLabel4.AutoSize = false;
            this.uiLabel4.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 70, 0, 0, 220, 30);
            this.uiLabel4.Name = "label4";
            this.uiLabel4.Tag = "HELP_LOGIN_USERNAME";
            this.uiLabel4.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label5
            // 
            this.uiLabel5.AutoSize = false;
            this.uiLabel5.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 100, 0, 0, 220, 20);
            this.uiLabel5.Name = "label5";
            this.uiLabel5.Text = "Password:";
            this.uiLabel5.Tag = "LOGIN_PASSWORD";
            this.uiLabel5.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label6
            // 
            this.uiLabel6.AutoSize = false;
            this.uiLabel6.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 120, 0, 0, 220, 30);
            this.uiLabel6.Name = "label6";
            this.uiLabel6.Tag = "HELP_LOGIN_PASSWORD";
            this.uiLabel6.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label7
            // 
            this.uiLabel7.AutoSize = false;
            this.uiLabel7.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 150, 0, 0, 220, 20);
            this.uiLabel7.Name = "label7";
            this.uiLabel7.Text = "Domain:";
            this.uiLabel7.Tag = "LOGIN_DOMAIN";
            this.uiLabel7.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label8
            // 
            this.uiLabel8.AutoSize = false;
            this.uiLabel8.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 170, 0, 0, 220, 30);
            this.uiLabel8.Name = "label8";
            this.uiLabel8.Tag = "HELP_LOGIN_DOMAIN";
            this.uiLabel8.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label9
            // 
            this.uiLabel9.AutoSize = false;
            this.uiLabel9.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 200, 0, 0, 220, 20);
            this.uiLabel9.Name = "label9";
            this.uiLabel9.Text = "Server:";
            this.uiLabel9.Tag = "LOGIN_SERVER";
            this.uiLabel9.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label10
            // 
            this.uiLabel10.AutoSize = false;
            this.uiLabel10.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 220, 0, 0, 220, 30);
            this.uiLabel10.Name = "label10";
            this.uiLabel10.Tag = "HELP_LOGIN_SERVER";
            this.uiLabel10.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label11
            // 
            this.uiLabel11.AutoSize = false;
            this.uiLabel11.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 255, 0, 0, 220, 20);
            this.uiLabel11.Name = "label11";
            this.uiLabel11.Text = "SSL:";
            this.uiLabel11.Tag = "LOGIN_SSL";
            this.uiLabel11.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label12
            // 
            this.uiLabel12.AutoSize = false;
            this.uiLabel12.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 275, 0, 0, 220, 30);
            this.uiLabel12.Name = "label12";
            this.uiLabel12.Tag = "HELP_LOGIN_SSL";
            this.uiLabel12.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label13
            // 
            this.uiLabel13.AutoSize = false;
            this.uiLabel13.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 305, 0, 0, 220, 20);
            this.uiLabel13.Name = "label13";
            this.uiLabel13.Text = "Instance:";
            this.uiLabel13.Tag = "LOGIN_INSTANCE";
            this.uiLabel13.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label14
            // 
            this.uiLabel14.AutoSize = false;
            this.uiLabel14.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 325, 0, 0, 220, 30);
            this.uiLabel14.Name = "label14";
            this.uiLabel14.Tag = "HELP_LOGIN_INSTANCE";
            this.uiLabel14.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label15
            // 
            this.uiLabel15.AutoSize = false;
            this.uiLabel15.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 355, 0, 0, 220, 20);
            this.uiLabel15.Name = "label15";
            this.uiLabel15.Text = "Tenant:";
            this.uiLabel15.Tag = "LOGIN_TENANT";
            this.uiLabel15.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label16
            // 
            this.uiLabel16.AutoSize = false;
            this.uiLabel16.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 375, 0, 0, 220, 30);
            this.uiLabel16.Name = "label16";
            this.uiLabel16.Tag = "HELP_LOGIN_TENANT";
            this.uiLabel16.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label17
            // 
            this.uiLabel17.AutoSize = false;
            this.uiLabel17.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 405, 0, 0, 220, 20);
            this.uiLabel17.Name = "label17";
            this.uiLabel17.Text = "Company:";
            this.uiLabel17.Tag = "LOGIN_COMPANY";
            this.uiLabel17.Font = new Font("Tahoma", 8, FontStyle.Bold);
            // 
            // label18
            // 
            this.uiLabel18.AutoSize = false;
            this.uiLabel18.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 425, 0, 0, 220, 30);
            this.uiLabel18.Name = "label18";
            this.uiLabel18.Tag = "HELP_LOGIN_COMPANY";
            this.uiLabel18.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label19
            // 
            this.uiLabel19.AutoSize = false;
            this.uiLabel19.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 3, 455, 0, 0, 220, 20);
            this.uiLabel19.Name = "label19";
            this.uiLabel19.Text = "Remember password:";
            this.uiLabel19.Tag = "LOGIN_REMEMBER_PASSWORD";
            this.uiLabel19.Font = new Font("Tahoma", 8, FontStyle.Bold);

            // 
            // label20
            // 
            this.uiLabel20.AutoSize = false;
            this.uiLabel20.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 15, 475, 0, 0, 220, 30);
            this.uiLabel20.Name = "label20";
            this.uiLabel20.Tag = "HELP_LOGIN_SAVE_PASSWORD";
            this.uiLabel20.Font = new Font("Tahoma", 8, FontStyle.Bold);

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(225)), ((System.Byte)(242)), ((System.Byte)(251)));
            this.Controls.Add(this.uiElementPanelControl);
            this.Name = "HelpLoginForm";
            this.Size = new System.Drawing.Size(233, 342);
            ((Resco.UIElements.Controls.UIElementControl)(this.uiElementPanelControl)).ResumeElementLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpLoginForm"/> class.
        /// </summary>
        public HelpLoginForm()
        {
            // Runs after InitializeComponent so every label exists when resources are applied.
            InitializeComponent();

            // Given the whole control rather than single labels. The description labels rely on
            // this step for their text, since none is set in InitializeComponent.
            ResourceHandler rh = new ResourceHandler(this);
            rh.ApplyResources();

            // Replaces the fixed background colour set in InitializeComponent, so it must come
            // after it.
            ApplyColors();
            ApplyScale();
        }

        #endregion

        #region Init

        /// <summary>
        /// Every element needs an ApplyLayout call here. A label added to InitializeComponent but
        /// not listed here keeps its unscaled layout.
        /// </summary>
        private void ApplyScale()
        {
            ApplyLayout(this.uiElementPanelControl);

            ApplyLayout(uiLabel1);
            ApplyLayout(uiLabel2);
            ApplyLayout(uiLabel3);
            ApplyLayout(uiLabel4);
            ApplyLayout(uiLabel5);
            ApplyLayout(uiLabel6);
            ApplyLayout(uiLabel7);
            ApplyLayout(uiLabel8);
            ApplyLayout(uiLabel9);
            ApplyLayout(uiLabel10);
            ApplyLayout(uiLabel11);
            ApplyLayout(uiLabel12);
            ApplyLayout(uiLabel13);
            ApplyLayout(uiLabel14);
            ApplyLayout(uiLabel15);
            ApplyLayout(uiLabel16);
            ApplyLayout(uiLabel17);
            ApplyLayout(uiLabel18);
            ApplyLayout(uiLabel19);
            ApplyLayout(uiLabel20);
        }

        /// <summary>
        /// Only the control's own background is set. The panel is transparent, so this colour shows
        /// behind the labels.
        /// </summary>
        private void ApplyColors()
        {
            this.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
        }

        #endregion
    }
}
