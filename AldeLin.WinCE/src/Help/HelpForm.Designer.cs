using Resco.Controls.CommonControls;
using Resco.UIElements;

namespace AldeLin.Help
{
    public partial class HelpForm
    {
        void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HelpForm));
			this.uiLabel25 = new Resco.UIElements.UILabel();
			this.uiLabel31 = new Resco.UIElements.UILabel();
			this.uiLabel92 = new Resco.UIElements.UILabel();
			this.uiLabel93 = new Resco.UIElements.UILabel();
			this.uiLabel97 = new Resco.UIElements.UILabel();
			this.uiLabel98 = new Resco.UIElements.UILabel();
			this.uiLabel99 = new Resco.UIElements.UILabel();
			this.uiLabel100 = new Resco.UIElements.UILabel();
			this.uiLabel101 = new Resco.UIElements.UILabel();
			this.tabControl1 = new Resco.Controls.CommonControls.TabControl();
			this._ListTab = new Resco.Controls.CommonControls.TabPage();
			this.uiElementPanelControl1 = new Resco.UIElements.Controls.UIElementPanelControl();
			this.uiLabel1 = new Resco.UIElements.UILabel();
			this.uiImage1 = new Resco.UIElements.UIImage();
			this.uiLabel2 = new Resco.UIElements.UILabel();
			this.uiImage3 = new Resco.UIElements.UIImage();
			this.uiLabel4 = new Resco.UIElements.UILabel();
			this.uiImage4 = new Resco.UIElements.UIImage();
			this.uiImage5 = new Resco.UIElements.UIImage();
			this.uiLabel5 = new Resco.UIElements.UILabel();
			this.uiLabel6 = new Resco.UIElements.UILabel();
			this.uiImage6 = new Resco.UIElements.UIImage();
			this.uiImage7 = new Resco.UIElements.UIImage();
			this.uiLabel7 = new Resco.UIElements.UILabel();
			this.uiImage8 = new Resco.UIElements.UIImage();
			this.uiLabel8 = new Resco.UIElements.UILabel();
			this.uiImage9 = new Resco.UIElements.UIImage();
			this.uiLabel3 = new Resco.UIElements.UILabel();
			this.uiImage2 = new Resco.UIElements.UIButton();
			this.uiLabel9 = new Resco.UIElements.UILabel();
			this.uiImage10 = new Resco.UIElements.UIButton();
			this.uiLabel10 = new Resco.UIElements.UILabel();
			this.uiImage11 = new Resco.UIElements.UIButton();
			this.uiLabel11 = new Resco.UIElements.UILabel();
			this.uiLabel12 = new Resco.UIElements.UILabel();
			this.uiImage13 = new Resco.UIElements.UIImage();
			this.uiLabel14 = new Resco.UIElements.UILabel();
			this.uiLabel15 = new Resco.UIElements.UILabel();
			this.uiLabel16 = new Resco.UIElements.UILabel();
			this.uiLabel17 = new Resco.UIElements.UILabel();
			this.uiCheckBox1 = new Resco.UIElements.UICheckBox();
			this.uiCheckBox2 = new Resco.UIElements.UICheckBox();
			this.uiImage70 = new Resco.UIElements.UIImage();
			this.uiLabel111 = new Resco.UIElements.UILabel();
			this._CardTab = new Resco.Controls.CommonControls.TabPage();
			this.uiElementPanelControl3 = new Resco.UIElements.Controls.UIElementPanelControl();
			this.uiImage28 = new Resco.UIElements.UIImage();
			this.uiLabel30 = new Resco.UIElements.UILabel();
			this.uiImage27 = new Resco.UIElements.UIImage();
			this.uiLabel29 = new Resco.UIElements.UILabel();
			this.uiLabel28 = new Resco.UIElements.UILabel();
			this.uiImage26 = new Resco.UIElements.UIImage();
			this.uiLabel26 = new Resco.UIElements.UILabel();
			this.uiImage24 = new Resco.UIElements.UIImage();
			this.uiImage23 = new Resco.UIElements.UIImage();
			this.uiLabel24 = new Resco.UIElements.UILabel();
			this.uiImage22 = new Resco.UIElements.UIImage();
			this.uiLabel23 = new Resco.UIElements.UILabel();
			this.uiLabel20 = new Resco.UIElements.UILabel();
			this.uiImage17 = new Resco.UIElements.UIImage();
			this.uiLabel19 = new Resco.UIElements.UILabel();
			this.uiImage14 = new Resco.UIElements.UIImage();
			this.uiLabel18 = new Resco.UIElements.UILabel();
			this.uiLabel21 = new Resco.UIElements.UILabel();
			this.uiLabel22 = new Resco.UIElements.UILabel();
			this.uiLabel35 = new Resco.UIElements.UILabel();
			this.uiLabel36 = new Resco.UIElements.UILabel();
			this.uiLabel37 = new Resco.UIElements.UILabel();
			this.uiLabel38 = new Resco.UIElements.UILabel();
			this.uiLabel32 = new Resco.UIElements.UILabel();
			this.uiLabel34 = new Resco.UIElements.UILabel();
			this.uiLabel39 = new Resco.UIElements.UILabel();
			this.uiLabel40 = new Resco.UIElements.UILabel();
			this.uiLabel41 = new Resco.UIElements.UILabel();
			this.uiLabel42 = new Resco.UIElements.UILabel();
			this.uiLabel43 = new Resco.UIElements.UILabel();
			this.uiImage18 = new Resco.UIElements.UIImage();
			this.uiImage19 = new Resco.UIElements.UIImage();
			this.uiImage20 = new Resco.UIElements.UIImage();
			this.uiImage21 = new Resco.UIElements.UIImage();
			this.uiImage29 = new Resco.UIElements.UIImage();
			this.uiImage30 = new Resco.UIElements.UIImage();
			this.uiImage31 = new Resco.UIElements.UIImage();
			this.uiLabel33 = new Resco.UIElements.UILabel();
			this.uiLabel44 = new Resco.UIElements.UILabel();
			this.uiImage32 = new Resco.UIElements.UIImage();
			this.uiLabel45 = new Resco.UIElements.UILabel();
			this.uiLabel46 = new Resco.UIElements.UILabel();
			this.uiLabel47 = new Resco.UIElements.UILabel();
			this.uiLabel48 = new Resco.UIElements.UILabel();
			this.uiImage12 = new Resco.UIElements.UIImage();
			this.uiLabel13 = new Resco.UIElements.UILabel();
			this.uiImage15 = new Resco.UIElements.UIImage();
			this.uiImage16 = new Resco.UIElements.UIImage();
			this.uiLabel27 = new Resco.UIElements.UILabel();
			this.uiLabel95 = new Resco.UIElements.UILabel();
			this.uiLabel96 = new Resco.UIElements.UILabel();
			this.uiImage60 = new Resco.UIElements.UIImage();
			this.uiLabel102 = new Resco.UIElements.UILabel();
			this.uiImage61 = new Resco.UIElements.UIImage();
			this.uiImage62 = new Resco.UIElements.UIImage();
			this.uiImage63 = new Resco.UIElements.UIImage();
			this.uiImage64 = new Resco.UIElements.UIImage();
			this.uiLabel103 = new Resco.UIElements.UILabel();
			this.uiLabel104 = new Resco.UIElements.UILabel();
			this.uiLabel105 = new Resco.UIElements.UILabel();
			this.uiLabel106 = new Resco.UIElements.UILabel();
			this.uiImage65 = new Resco.UIElements.UIImage();
			this.uiLabel107 = new Resco.UIElements.UILabel();
			this.uiImage66 = new Resco.UIElements.UIImage();
			this.uiImage67 = new Resco.UIElements.UIImage();
			this.uiImage68 = new Resco.UIElements.UIImage();
			this.uiLabel108 = new Resco.UIElements.UILabel();
			this.uiLabel109 = new Resco.UIElements.UILabel();
			this._ReportTab = new Resco.Controls.CommonControls.TabPage();
			this.uiElementPanelControl4 = new Resco.UIElements.Controls.UIElementPanelControl();
			this.uiLabel65 = new Resco.UIElements.UILabel();
			this.uiLabel64 = new Resco.UIElements.UILabel();
			this.uiImage45 = new Resco.UIElements.UIImage();
			this.uiLabel61 = new Resco.UIElements.UILabel();
			this.uiLabel58 = new Resco.UIElements.UILabel();
			this.uiImage42 = new Resco.UIElements.UIImage();
			this.uiLabel57 = new Resco.UIElements.UILabel();
			this.uiLabel56 = new Resco.UIElements.UILabel();
			this.uiLabel55 = new Resco.UIElements.UILabel();
			this.uiImage39 = new Resco.UIElements.UIImage();
			this.uiLabel54 = new Resco.UIElements.UILabel();
			this.uiImage38 = new Resco.UIElements.UIButton();
			this.uiLabel52 = new Resco.UIElements.UILabel();
			this.uiImage36 = new Resco.UIElements.UIImage();
			this.uiLabel50 = new Resco.UIElements.UILabel();
			this.uiImage33 = new Resco.UIElements.UIButton();
			this.uiLabel49 = new Resco.UIElements.UILabel();
			this.uiImage35 = new Resco.UIElements.UIImage();
			this.uiLabel53 = new Resco.UIElements.UILabel();
			this.uiImage43 = new Resco.UIElements.UIImage();
			this.uiLabel60 = new Resco.UIElements.UILabel();
			this.uiLabel62 = new Resco.UIElements.UILabel();
			this.uiImage41 = new Resco.UIElements.UIButton();
			this.uiLabel59 = new Resco.UIElements.UILabel();
			this.uiImage37 = new Resco.UIElements.UIImage();
			this.uiLabel63 = new Resco.UIElements.UILabel();
			this.uiImage44 = new Resco.UIElements.UIImage();
			this.uiLabel51 = new Resco.UIElements.UILabel();
			this.uiImage69 = new Resco.UIElements.UIImage();
			this.uiLabel110 = new Resco.UIElements.UILabel();
			this._SyncTab = new Resco.Controls.CommonControls.TabPage();
			this.uiElementPanelControl5 = new Resco.UIElements.Controls.UIElementPanelControl();
			this.uiLabel66 = new Resco.UIElements.UILabel();
			this.uiImage46 = new Resco.UIElements.UIImage();
			this.uiImage48 = new Resco.UIElements.UIImage();
			this.uiLabel67 = new Resco.UIElements.UILabel();
			this.uiImage47 = new Resco.UIElements.UIImage();
			this.uiImage49 = new Resco.UIElements.UIImage();
			this.uiLabel68 = new Resco.UIElements.UILabel();
			this.uiLabel69 = new Resco.UIElements.UILabel();
			this.uiLabel70 = new Resco.UIElements.UILabel();
			this.uiLabel71 = new Resco.UIElements.UILabel();
			this.uiImage50 = new Resco.UIElements.UIImage();
			this.uiImage51 = new Resco.UIElements.UIImage();
			this.uiImage53 = new Resco.UIElements.UIImage();
			this.uiImage54 = new Resco.UIElements.UIImage();
			this.uiImage55 = new Resco.UIElements.UIImage();
			this.uiLabel72 = new Resco.UIElements.UILabel();
			this.uiLabel73 = new Resco.UIElements.UILabel();
			this.uiLabel74 = new Resco.UIElements.UILabel();
			this.uiLabel75 = new Resco.UIElements.UILabel();
			this.uiLabel76 = new Resco.UIElements.UILabel();
			this.uiImage52 = new Resco.UIElements.UIImage();
			this.uiLabel112 = new Resco.UIElements.UILabel();
			this.uiImage71 = new Resco.UIElements.UIImage();
			this.uiLabel113 = new Resco.UIElements.UILabel();
			this.uiImage72 = new Resco.UIElements.UIImage();
			this._SettingsTab = new Resco.Controls.CommonControls.TabPage();
			this.uiElementPanelControl6 = new Resco.UIElements.Controls.UIElementPanelControl();
			this.uiLabel77 = new Resco.UIElements.UILabel();
			this.uiLabel78 = new Resco.UIElements.UILabel();
			this.uiLabel79 = new Resco.UIElements.UILabel();
			this.uiLabel80 = new Resco.UIElements.UILabel();
			this.uiLabel81 = new Resco.UIElements.UILabel();
			this.uiLabel82 = new Resco.UIElements.UILabel();
			this.uiLabel83 = new Resco.UIElements.UILabel();
			this.uiLabel84 = new Resco.UIElements.UILabel();
			this.uiLabel85 = new Resco.UIElements.UILabel();
			this.uiLabel86 = new Resco.UIElements.UILabel();
			this.uiLabel87 = new Resco.UIElements.UILabel();
			this.uiLabel88 = new Resco.UIElements.UILabel();
			this.uiLabel89 = new Resco.UIElements.UILabel();
			this.uiLabel90 = new Resco.UIElements.UILabel();
			this.uiLabel91 = new Resco.UIElements.UILabel();
			this.uiLabel94 = new Resco.UIElements.UILabel();
			this.uiImage40 = new Resco.UIElements.UIImage();
			this.uiImage34 = new Resco.UIElements.UIImage();
			this.uiImage25 = new Resco.UIElements.UIImage();
			this.uiImage56 = new Resco.UIElements.UIImage();
			this.uiImage57 = new Resco.UIElements.UIImage();
			this.uiImage58 = new Resco.UIElements.UIImage();
			this.uiImage59 = new Resco.UIElements.UIImage();
			((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
			this.tabControl1.SuspendLayout();
			this._ListTab.SuspendLayout();
			this.uiElementPanelControl1.SuspendElementLayout();
			this._CardTab.SuspendLayout();
			this.uiElementPanelControl3.SuspendElementLayout();
			this._ReportTab.SuspendLayout();
			this.uiElementPanelControl4.SuspendElementLayout();
			this._SyncTab.SuspendLayout();
			this.uiElementPanelControl5.SuspendElementLayout();
			this._SettingsTab.SuspendLayout();
			this.uiElementPanelControl6.SuspendElementLayout();
			this.SuspendLayout();
			// 
			// uiLabel25
			// 
			this.uiLabel25.AutoSize = false;
			this.uiLabel25.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 26, 126, 0, 0, 180, 34);
			this.uiLabel25.Name = "uiLabel25";
			this.uiLabel25.TabIndex = 4;
			this.uiLabel25.Tag = "HELP_DETAILS_EXTRA_ACTION_PDF";
			this.uiLabel25.Text = "open PDF document";
			this.uiLabel25.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel31
			// 
			this.uiLabel31.AutoSize = false;
			this.uiLabel31.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 26, 126, 0, 0, 180, 34);
			this.uiLabel31.Name = "uiLabel31";
			this.uiLabel31.TabIndex = 4;
			this.uiLabel31.Tag = "HELP_DETAILS_EXTRA_ACTION_PDF";
			this.uiLabel31.Text = "open PDF document";
			this.uiLabel31.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel92
			// 
			this.uiLabel92.AutoSize = false;
			this.uiLabel92.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel92.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 9, 20, 0, 0, 218, 38);
			this.uiLabel92.Name = "uiLabel92";
			this.uiLabel92.TabIndex = 11;
			this.uiLabel92.Tag = "HELP_SYNCH_SYNCH_OPTIONS";
			this.uiLabel92.Text = "Configure character mode:";
			// 
			// uiLabel93
			// 
			this.uiLabel93.AutoSize = false;
			this.uiLabel93.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 58, 7, 0, 205, 208);
			this.uiLabel93.Name = "uiLabel93";
			this.uiLabel93.TabIndex = 6;
			this.uiLabel93.Tag = "HELP_DETAILS_EXTRA_ACTION_OTHER";
			this.uiLabel93.Text = resources.GetString("uiLabel93.Text");
			this.uiLabel93.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel97
			// 
			this.uiLabel97.AutoSize = false;
			this.uiLabel97.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 56, 212, 0, 0, 174, 32);
			this.uiLabel97.Name = "uiLabel97";
			this.uiLabel97.TabIndex = 9;
			this.uiLabel97.Tag = "HELP_DETAILS_MENU_IMPORT";
			this.uiLabel97.Text = "import data from contact list";
			this.uiLabel97.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel98
			// 
			this.uiLabel98.AutoSize = false;
			this.uiLabel98.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 56, 180, 0, 0, 174, 32);
			this.uiLabel98.Name = "uiLabel98";
			this.uiLabel98.TabIndex = 6;
			this.uiLabel98.Tag = "HELP_DETAILS_SHOW_HIDE_NAVIGATION_TOOLBAR";
			this.uiLabel98.Text = "show/hide navigation toolbar";
			this.uiLabel98.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel99
			// 
			this.uiLabel99.AutoSize = false;
			this.uiLabel99.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 56, 146, 0, 0, 174, 32);
			this.uiLabel99.Name = "uiLabel99";
			this.uiLabel99.TabIndex = 6;
			this.uiLabel99.Tag = "HELP_DETAILS_MENU_SHOWHIDEFIELDS";
			this.uiLabel99.Text = "show/hide fields";
			this.uiLabel99.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel100
			// 
			this.uiLabel100.AutoSize = false;
			this.uiLabel100.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 56, 112, 0, 0, 174, 34);
			this.uiLabel100.Name = "uiLabel100";
			this.uiLabel100.TabIndex = 4;
			this.uiLabel100.Tag = "HELP_DETAILS_MENU_DELETE";
			this.uiLabel100.Text = "delete the current item";
			this.uiLabel100.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel101
			// 
			this.uiLabel101.AutoSize = false;
			this.uiLabel101.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 78, 3, 0, 174, 34);
			this.uiLabel101.Name = "uiLabel101";
			this.uiLabel101.TabIndex = 4;
			this.uiLabel101.Tag = "HELP_DETAILS_MENU_REFRESH";
			this.uiLabel101.Text = "reload the current item";
			this.uiLabel101.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// tabControl1
			// 
			this.tabControl1.BackColor = System.Drawing.Color.Black;
			this.tabControl1.BmpArrowNext = GetImage("Resources.NextTab");
			this.tabControl1.BmpArrowNextVGA = GetImage("Resources.NextTab");
			this.tabControl1.BmpArrowPrevious = GetImage("Resources.PrevTab");
			this.tabControl1.BmpArrowPreviousVGA = GetImage("Resources.PrevTab");
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl1.EnableArrowsTransparency = false;
			this.tabControl1.Location = new System.Drawing.Point(0, 0);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 1;
			this.tabControl1.Size = new System.Drawing.Size(233, 342);
			this.tabControl1.StretchBackgroundImage = true;
			this.tabControl1.TabIndex = 2;
			this.tabControl1.TabPages.Add(this._ListTab);
			this.tabControl1.TabPages.Add(this._CardTab);
			this.tabControl1.TabPages.Add(this._ReportTab);
			this.tabControl1.TabPages.Add(this._SyncTab);
			this.tabControl1.TabPages.Add(this._SettingsTab);
			this.tabControl1.Text = "tabControl1";
			this.tabControl1.ToolbarSize = new System.Drawing.Size(233, 20);
			this.tabControl1.SelectedIndexChanging += new Resco.Controls.CommonControls.SelectionChangingEventHandler(this.TabControl1_SelectedIndexChanging);
			// 
			// _ListTab
			// 
			this._ListTab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._ListTab.Controls.Add(this.uiElementPanelControl1);
			this._ListTab.Location = new System.Drawing.Point(0, 0);
			this._ListTab.Name = "_ListTab";
			this._ListTab.Size = new System.Drawing.Size(233, 322);
			this._ListTab.TabItem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
			this._ListTab.TabItem.CustomSize = new System.Drawing.Size(80, 20);
			this._ListTab.TabItem.FocusedColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			this._ListTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._ListTab.TabItem.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._ListTab.TabItem.ImageDefault = GetImage("Resources.help_topic_select");
			this._ListTab.TabItem.ImageDefaultVGA = GetImage("Resources.help_topic_select");
			this._ListTab.TabItem.ImagePressed = GetImage("Resources.help_topic");
			this._ListTab.TabItem.ImagePressedVGA = GetImage("Resources.help_topic");
			this._ListTab.TabItem.ItemSizeType = Resco.Controls.CommonControls.ToolbarItemSizeType.CustomFixed;
			this._ListTab.TabItem.Name = "";
			this._ListTab.TabItem.StretchImage = true;
			this._ListTab.TabItem.Text = "List";
			this._ListTab.Tag = "HELP_TITLE_LIST";
			// 
			// uiElementPanelControl1
			// 
			this.uiElementPanelControl1.BackColor = System.Drawing.Color.Transparent;
			this.uiElementPanelControl1.Children.Add(this.uiLabel1);
			this.uiElementPanelControl1.Children.Add(this.uiImage1);
			this.uiElementPanelControl1.Children.Add(this.uiLabel2);
			this.uiElementPanelControl1.Children.Add(this.uiImage3);
			this.uiElementPanelControl1.Children.Add(this.uiLabel4);
			this.uiElementPanelControl1.Children.Add(this.uiImage4);
			this.uiElementPanelControl1.Children.Add(this.uiImage5);
			this.uiElementPanelControl1.Children.Add(this.uiLabel5);
			this.uiElementPanelControl1.Children.Add(this.uiLabel6);
			this.uiElementPanelControl1.Children.Add(this.uiImage6);
			this.uiElementPanelControl1.Children.Add(this.uiImage7);
			this.uiElementPanelControl1.Children.Add(this.uiLabel7);
			this.uiElementPanelControl1.Children.Add(this.uiImage8);
			this.uiElementPanelControl1.Children.Add(this.uiLabel8);
			this.uiElementPanelControl1.Children.Add(this.uiImage9);
			this.uiElementPanelControl1.Children.Add(this.uiLabel3);
			this.uiElementPanelControl1.Children.Add(this.uiImage2);
			this.uiElementPanelControl1.Children.Add(this.uiLabel9);
			this.uiElementPanelControl1.Children.Add(this.uiImage10);
			this.uiElementPanelControl1.Children.Add(this.uiLabel10);
			this.uiElementPanelControl1.Children.Add(this.uiImage11);
			this.uiElementPanelControl1.Children.Add(this.uiLabel11);
			this.uiElementPanelControl1.Children.Add(this.uiLabel12);
			this.uiElementPanelControl1.Children.Add(this.uiImage13);
			this.uiElementPanelControl1.Children.Add(this.uiLabel14);
			this.uiElementPanelControl1.Children.Add(this.uiLabel15);
			this.uiElementPanelControl1.Children.Add(this.uiLabel16);
			this.uiElementPanelControl1.Children.Add(this.uiLabel17);
			this.uiElementPanelControl1.Children.Add(this.uiCheckBox1);
			this.uiElementPanelControl1.Children.Add(this.uiCheckBox2);
			this.uiElementPanelControl1.Children.Add(this.uiImage70);
			this.uiElementPanelControl1.Children.Add(this.uiLabel111);
			this.uiElementPanelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiElementPanelControl1.Name = "uiElementPanelControl1";
			this.uiElementPanelControl1.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
			this.uiElementPanelControl1.Size = new System.Drawing.Size(233, 322);
			this.uiElementPanelControl1.TabIndex = 2;
			// 
			// uiLabel1
			// 
			this.uiLabel1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel1.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 5, 0, 0, 91, 18);
			this.uiLabel1.Name = "uiLabel1";
			this.uiLabel1.TabIndex = 2;
			this.uiLabel1.Tag = "HELP_LIST_SPEC";
			this.uiLabel1.Text = "List options:";
			// 
			// uiImage1
			// 
			this.uiImage1.Image = GetImage("Resources.barcode");
			this.uiImage1.ImageSizeMode = Resco.UIElements.ImageSizeMode.StretchImage;
			this.uiImage1.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 50, 0, 0, 32, 32);
			this.uiImage1.Name = "uiImage1";
			this.uiImage1.TabIndex = 3;
			// 
			// uiLabel2
			// 
			this.uiLabel2.AutoSize = false;
			this.uiLabel2.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 23, 0, 0, 180, 86);
			this.uiLabel2.Name = "uiLabel2";
			this.uiLabel2.TabIndex = 4;
			this.uiLabel2.Tag = "HELP_LIST_ADD_FILTER_BY_BARCODE";
			this.uiLabel2.Text = "add filter by barcode; scanned barcode will be applied to the field in barcode fo" +
    "cus";
			this.uiLabel2.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage3
			// 
			this.uiImage3.Image = GetImage("Resources.add");
			this.uiImage3.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 109, 0, 0, 32, 32);
			this.uiImage3.Name = "uiImage3";
			this.uiImage3.TabIndex = 5;
			// 
			// uiLabel4
			// 
			this.uiLabel4.AutoSize = false;
			this.uiLabel4.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 109, 0, 0, 180, 32);
			this.uiLabel4.Name = "uiLabel4";
			this.uiLabel4.TabIndex = 6;
			this.uiLabel4.Tag = "HELP_LIST_ADD";
			this.uiLabel4.Text = "create new item";
			this.uiLabel4.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage4
			// 
			this.uiImage4.Image = GetImage("Resources.salesperson_on");
			this.uiImage4.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 141, 0, 0, 32, 32);
			this.uiImage4.Name = "uiImage4";
			this.uiImage4.TabIndex = 7;
			// 
			// uiImage5
			// 
			this.uiImage5.Image = GetImage("Resources.salesperson_off");
			this.uiImage5.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 173, 0, 0, 32, 32);
			this.uiImage5.Name = "uiImage5";
			this.uiImage5.TabIndex = 8;
			// 
			// uiLabel5
			// 
			this.uiLabel5.AutoSize = false;
			this.uiLabel5.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 141, 0, 0, 180, 64);
			this.uiLabel5.Name = "uiLabel5";
			this.uiLabel5.TabIndex = 9;
			this.uiLabel5.Tag = "HELP_LIST_SALESPERSON";
			this.uiLabel5.Text = "filtering own items based on sales person code (on/off)";
			this.uiLabel5.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel6
			// 
			this.uiLabel6.AutoSize = false;
			this.uiLabel6.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 205, 0, 0, 180, 64);
			this.uiLabel6.Name = "uiLabel6";
			this.uiLabel6.TabIndex = 10;
			this.uiLabel6.Tag = "HELP_LIST_FILTER";
			this.uiLabel6.Text = "setting up filters";
			this.uiLabel6.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage6
			// 
			this.uiImage6.Image = GetImage("Resources.filter_empty");
			this.uiImage6.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 205, 0, 0, 32, 32);
			this.uiImage6.Name = "uiImage6";
			this.uiImage6.TabIndex = 11;
			// 
			// uiImage7
			// 
			this.uiImage7.Image = GetImage("Resources.filter");
			this.uiImage7.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 237, 0, 0, 32, 32);
			this.uiImage7.Name = "uiImage7";
			this.uiImage7.TabIndex = 12;
			// 
			// uiLabel7
			// 
			this.uiLabel7.AutoSize = false;
			this.uiLabel7.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 269, 0, 0, 180, 34);
			this.uiLabel7.Name = "uiLabel7";
			this.uiLabel7.TabIndex = 4;
			this.uiLabel7.Tag = "HELP_LIST_SORT";
			this.uiLabel7.Text = "set sorting";
			this.uiLabel7.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage8
			// 
			this.uiImage8.Image = GetImage("Resources.sort");
			this.uiImage8.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 269, 0, 0, 32, 32);
			this.uiImage8.Name = "uiImage8";
			this.uiImage8.TabIndex = 3;
			// 
			// uiLabel8
			// 
			this.uiLabel8.AutoSize = false;
			this.uiLabel8.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 301, 0, 0, 180, 34);
			this.uiLabel8.Name = "uiLabel8";
			this.uiLabel8.TabIndex = 4;
			this.uiLabel8.Tag = "HELP_LIST_SEARCH";
			this.uiLabel8.Text = "refresh";
			this.uiLabel8.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage9
			// 
			this.uiImage9.Image = GetImage("Resources.refresh");
			this.uiImage9.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 301, 0, 0, 32, 32);
			this.uiImage9.Name = "uiImage9";
			this.uiImage9.TabIndex = 3;
			// 
			// uiLabel3
			// 
			this.uiLabel3.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel3.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 335, 0, 0, 103, 18);
			this.uiLabel3.Name = "uiLabel3";
			this.uiLabel3.TabIndex = 2;
			this.uiLabel3.Tag = "HELP_FILTER_SPEC";
			this.uiLabel3.Text = "Filter options:";
			// 
			// uiImage2
			// 
			this.uiImage2.Text = "a*";
			this.uiImage2.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 353, 0, 0, 32, 32);
			this.uiImage2.BackColor = System.Drawing.Color.Transparent;
			this.uiImage2.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(86)))), ((int)(((byte)(123)))));
			this.uiImage2.BorderThickness = 0;
			this.uiImage2.DisabledBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage2.DisabledBackground.BorderThickness = -1;
			this.uiImage2.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage2.FocusedBackground.BorderThickness = -1;
			this.uiImage2.PressedBackground.BackColor = System.Drawing.Color.Transparent;
			this.uiImage2.RoundedCornerRadius = 5;
			this.uiImage2.ForeColor = System.Drawing.Color.White;
			this.uiImage2.Name = "uiImage2";
			this.uiImage2.TabIndex = 3;
			// 
			// uiLabel9
			// 
			this.uiLabel9.AutoSize = false;
			this.uiLabel9.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 353, 0, 0, 180, 34);
			this.uiLabel9.Name = "uiLabel9";
			this.uiLabel9.TabIndex = 4;
			this.uiLabel9.Tag = "HELP_FILTER_BEGIN_MATCH";
			this.uiLabel9.Text = "match beginning of field";
			this.uiLabel9.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage10
			// 
			this.uiImage10.Text = "a";
			this.uiImage10.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 387, 0, 0, 32, 32);
			this.uiImage10.BackColor = System.Drawing.Color.Transparent;
			this.uiImage10.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(86)))), ((int)(((byte)(123)))));
			this.uiImage10.BorderThickness = 0;
			this.uiImage10.DisabledBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage10.DisabledBackground.BorderThickness = -1;
			this.uiImage10.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage10.FocusedBackground.BorderThickness = -1;
			this.uiImage10.PressedBackground.BackColor = System.Drawing.Color.Transparent;
			this.uiImage10.RoundedCornerRadius = 5;
			this.uiImage10.Name = "uiImage10";
			this.uiImage10.ForeColor = System.Drawing.Color.White;
			this.uiImage10.TabIndex = 5;
			// 
			// uiLabel10
			// 
			this.uiLabel10.AutoSize = false;
			this.uiLabel10.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 387, 0, 0, 180, 32);
			this.uiLabel10.Name = "uiLabel10";
			this.uiLabel10.TabIndex = 6;
			this.uiLabel10.Tag = "HELP_FILTER_FULL_MATCH";
			this.uiLabel10.Text = "match whole field";
			this.uiLabel10.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage11
			// 
			this.uiImage11.Text = "*a*";
			this.uiImage11.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 421, 0, 0, 32, 32);
			this.uiImage11.BackColor = System.Drawing.Color.Transparent;
			this.uiImage11.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(86)))), ((int)(((byte)(123)))));
			this.uiImage11.BorderThickness = 0;
			this.uiImage11.DisabledBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage11.DisabledBackground.BorderThickness = -1;
			this.uiImage11.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage11.FocusedBackground.BorderThickness = -1;
			this.uiImage11.PressedBackground.BackColor = System.Drawing.Color.Transparent;
			this.uiImage11.RoundedCornerRadius = 5;
			this.uiImage11.ForeColor = System.Drawing.Color.White;
			this.uiImage11.Name = "uiImage11";
			this.uiImage11.TabIndex = 7;
			// 
			// uiLabel11
			// 
			this.uiLabel11.AutoSize = false;
			this.uiLabel11.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 421, 0, 0, 180, 32);
			this.uiLabel11.Name = "uiLabel11";
			this.uiLabel11.TabIndex = 9;
			this.uiLabel11.Tag = "HELP_FILTER_ANY_MATCH";
			this.uiLabel11.Text = "match any part of field";
			this.uiLabel11.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel12
			// 
			this.uiLabel12.AutoSize = false;
			this.uiLabel12.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 453, 0, 0, 180, 32);
			this.uiLabel12.Name = "uiLabel12";
			this.uiLabel12.TabIndex = 10;
			this.uiLabel12.Tag = "HELP_FILTER_POP_UP";
			this.uiLabel12.Text = "select button (to enter date, option, etc.)";
			this.uiLabel12.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage13
			// 
			this.uiImage13.BackgroundImage = GetImage("Resources.pop_up");
			this.uiImage13.BackgroundImageLayout = Resco.UIElements.ImageLayout.Stretch;
			this.uiImage13.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 453, 0, 0, 32, 32);
			this.uiImage13.Name = "uiImage13";
			this.uiImage13.TabIndex = 11;
			// 
			// uiLabel14
			// 
			this.uiLabel14.AutoSize = false;
			this.uiLabel14.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 518, 0, 0, 180, 64);
			this.uiLabel14.Name = "uiLabel14";
			this.uiLabel14.TabIndex = 4;
			this.uiLabel14.Tag = "HELP_FILTER_ENABLE_DISABLE";
			this.uiLabel14.Text = "enable / disable filter";
			this.uiLabel14.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel15
			// 
			this.uiLabel15.AutoSize = false;
			this.uiLabel15.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 587, 0, 0, 222, 71);
			this.uiLabel15.Name = "uiLabel15";
			this.uiLabel15.TabIndex = 13;
			this.uiLabel15.Tag = "HELP_FILTER_TEXT";
			this.uiLabel15.Text = "Special characters used for filtering (eg: ..><=|&*?) work similarly to the Micr" +
    "osoft Dynamics NAV system.";
			// 
			// uiLabel16
			// 
			this.uiLabel16.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel16.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 658, 0, 0, 74, 18);
			this.uiLabel16.Name = "uiLabel16";
			this.uiLabel16.TabIndex = 2;
			this.uiLabel16.Tag = "HELP_DETAILS_FAVORITE_TEXT";
			this.uiLabel16.Text = "Favorites:";
			// 
			// uiLabel17
			// 
			this.uiLabel17.AutoSize = false;
			this.uiLabel17.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 676, 0, 0, 222, 90);
			this.uiLabel17.Name = "uiLabel17";
			this.uiLabel17.TabIndex = 14;
			this.uiLabel17.Tag = "HELP_FAVORITE_LIST";
			this.uiLabel17.Text = "The list can be added to or removed from the favorites with the current filters." +
    " Favorites are user-defined main menu items, that serve as shortcuts to lists, " +
    "cards or reports.";
			// 
			// uiCheckBox1
			// 
			this.uiCheckBox1.AutoSize = false;
			this.uiCheckBox1.Checked = true;
			this.uiCheckBox1.CheckState = Resco.UIElements.CheckState.Checked;
			this.uiCheckBox1.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 518, 0, 0, 32, 32);
			this.uiCheckBox1.Name = "uiCheckBox1";
			this.uiCheckBox1.TabIndex = 15;
			// 
			// uiCheckBox2
			// 
			this.uiCheckBox2.AutoSize = false;
			this.uiCheckBox2.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 550, 0, 0, 32, 32);
			this.uiCheckBox2.Name = "uiCheckBox2";
			this.uiCheckBox2.TabIndex = 16;
			// 
			// uiImage70
			// 
			this.uiImage70.Image = GetImage("Resources.barcode");
			this.uiImage70.ImageSizeMode = Resco.UIElements.ImageSizeMode.StretchImage;
			this.uiImage70.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 486, 0, 0, 32, 32);
			this.uiImage70.Name = "uiImage70";
			this.uiImage70.TabIndex = 11;
			// 
			// uiLabel111
			// 
			this.uiLabel111.AutoSize = false;
			this.uiLabel111.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 47, 486, 0, 0, 180, 32);
			this.uiLabel111.Name = "uiLabel111";
			this.uiLabel111.TabIndex = 10;
			this.uiLabel111.Tag = "HELP_FILTER_BARCODE";
			this.uiLabel111.Text = "fill in based on barcode";
			this.uiLabel111.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// _CardTab
			// 
			this._CardTab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._CardTab.Controls.Add(this.uiElementPanelControl3);
			this._CardTab.Location = new System.Drawing.Point(0, 0);
			this._CardTab.Name = "_CardTab";
			this._CardTab.Size = new System.Drawing.Size(233, 322);
			this._CardTab.TabItem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
			this._CardTab.TabItem.CustomSize = new System.Drawing.Size(80, 20);
			this._CardTab.TabItem.FocusedColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			this._CardTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._CardTab.TabItem.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._CardTab.TabItem.ImageDefault = GetImage("Resources.help_topic_select");
			this._CardTab.TabItem.ImageDefaultVGA = GetImage("Resources.help_topic_select");
			this._CardTab.TabItem.ImagePressed = GetImage("Resources.help_topic");
			this._CardTab.TabItem.ImagePressedVGA = GetImage("Resources.help_topic");
			this._CardTab.TabItem.ItemSizeType = Resco.Controls.CommonControls.ToolbarItemSizeType.CustomFixed;
			this._CardTab.TabItem.Name = "";
			this._CardTab.TabItem.StretchImage = true;
			this._CardTab.TabItem.Text = "Card";
			this._CardTab.Tag = "HELP_TITLE_CARD";
			// 
			// uiElementPanelControl3
			// 
			this.uiElementPanelControl3.BackColor = System.Drawing.Color.Transparent;
			this.uiElementPanelControl3.Children.Add(this.uiImage28);
			this.uiElementPanelControl3.Children.Add(this.uiLabel30);
			this.uiElementPanelControl3.Children.Add(this.uiImage27);
			this.uiElementPanelControl3.Children.Add(this.uiLabel29);
			this.uiElementPanelControl3.Children.Add(this.uiLabel28);
			this.uiElementPanelControl3.Children.Add(this.uiImage26);
			this.uiElementPanelControl3.Children.Add(this.uiLabel26);
			this.uiElementPanelControl3.Children.Add(this.uiImage24);
			this.uiElementPanelControl3.Children.Add(this.uiImage23);
			this.uiElementPanelControl3.Children.Add(this.uiLabel24);
			this.uiElementPanelControl3.Children.Add(this.uiImage22);
			this.uiElementPanelControl3.Children.Add(this.uiLabel23);
			this.uiElementPanelControl3.Children.Add(this.uiLabel20);
			this.uiElementPanelControl3.Children.Add(this.uiImage17);
			this.uiElementPanelControl3.Children.Add(this.uiLabel19);
			this.uiElementPanelControl3.Children.Add(this.uiImage14);
			this.uiElementPanelControl3.Children.Add(this.uiLabel18);
			this.uiElementPanelControl3.Children.Add(this.uiLabel21);
			this.uiElementPanelControl3.Children.Add(this.uiLabel22);
			this.uiElementPanelControl3.Children.Add(this.uiLabel35);
			this.uiElementPanelControl3.Children.Add(this.uiLabel36);
			this.uiElementPanelControl3.Children.Add(this.uiLabel37);
			this.uiElementPanelControl3.Children.Add(this.uiLabel38);
			this.uiElementPanelControl3.Children.Add(this.uiLabel32);
			this.uiElementPanelControl3.Children.Add(this.uiLabel34);
			this.uiElementPanelControl3.Children.Add(this.uiLabel39);
			this.uiElementPanelControl3.Children.Add(this.uiLabel40);
			this.uiElementPanelControl3.Children.Add(this.uiLabel41);
			this.uiElementPanelControl3.Children.Add(this.uiLabel42);
			this.uiElementPanelControl3.Children.Add(this.uiLabel43);
			this.uiElementPanelControl3.Children.Add(this.uiImage18);
			this.uiElementPanelControl3.Children.Add(this.uiImage19);
			this.uiElementPanelControl3.Children.Add(this.uiImage20);
			this.uiElementPanelControl3.Children.Add(this.uiImage21);
			this.uiElementPanelControl3.Children.Add(this.uiImage29);
			this.uiElementPanelControl3.Children.Add(this.uiImage30);
			this.uiElementPanelControl3.Children.Add(this.uiImage31);
			this.uiElementPanelControl3.Children.Add(this.uiLabel33);
			this.uiElementPanelControl3.Children.Add(this.uiLabel44);
			this.uiElementPanelControl3.Children.Add(this.uiImage32);
			this.uiElementPanelControl3.Children.Add(this.uiLabel45);
			this.uiElementPanelControl3.Children.Add(this.uiLabel46);
			this.uiElementPanelControl3.Children.Add(this.uiLabel47);
			this.uiElementPanelControl3.Children.Add(this.uiLabel48);
			this.uiElementPanelControl3.Children.Add(this.uiImage12);
			this.uiElementPanelControl3.Children.Add(this.uiLabel13);
			this.uiElementPanelControl3.Children.Add(this.uiImage15);
			this.uiElementPanelControl3.Children.Add(this.uiImage16);
			this.uiElementPanelControl3.Children.Add(this.uiLabel27);
			this.uiElementPanelControl3.Children.Add(this.uiLabel95);
			this.uiElementPanelControl3.Children.Add(this.uiLabel96);
			this.uiElementPanelControl3.Children.Add(this.uiImage60);
			this.uiElementPanelControl3.Children.Add(this.uiLabel102);
			this.uiElementPanelControl3.Children.Add(this.uiImage61);
			this.uiElementPanelControl3.Children.Add(this.uiImage62);
			this.uiElementPanelControl3.Children.Add(this.uiImage63);
			this.uiElementPanelControl3.Children.Add(this.uiImage64);
			this.uiElementPanelControl3.Children.Add(this.uiLabel103);
			this.uiElementPanelControl3.Children.Add(this.uiLabel104);
			this.uiElementPanelControl3.Children.Add(this.uiLabel105);
			this.uiElementPanelControl3.Children.Add(this.uiLabel106);
			this.uiElementPanelControl3.Children.Add(this.uiImage65);
			this.uiElementPanelControl3.Children.Add(this.uiLabel107);
			this.uiElementPanelControl3.Children.Add(this.uiImage66);
			this.uiElementPanelControl3.Children.Add(this.uiImage67);
			this.uiElementPanelControl3.Children.Add(this.uiImage68);
			this.uiElementPanelControl3.Children.Add(this.uiLabel108);
			this.uiElementPanelControl3.Children.Add(this.uiLabel109);
			this.uiElementPanelControl3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiElementPanelControl3.Name = "uiElementPanelControl3";
			this.uiElementPanelControl3.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
			this.uiElementPanelControl3.Size = new System.Drawing.Size(233, 322);
			this.uiElementPanelControl3.TabIndex = 3;
			// 
			// uiImage28
			// 
			this.uiImage28.Image = GetImage("Resources.ea_pdf");
			this.uiImage28.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 488, 0, 0, 32, 32);
			this.uiImage28.Name = "uiImage28";
			this.uiImage28.TabIndex = 3;
			// 
			// uiLabel30
			// 
			this.uiLabel30.AutoSize = false;
			this.uiLabel30.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 488, 0, 0, 180, 34);
			this.uiLabel30.Name = "uiLabel30";
			this.uiLabel30.TabIndex = 4;
			this.uiLabel30.Tag = "HELP_DETAILS_EXTRA_ACTION_PDF";
			this.uiLabel30.Text = "open PDF document";
			this.uiLabel30.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage27
			// 
			this.uiImage27.Image = GetImage("Resources.ea_gallery");
			this.uiImage27.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 454, 0, 0, 32, 32);
			this.uiImage27.Name = "uiImage27";
			this.uiImage27.TabIndex = 11;
			// 
			// uiLabel29
			// 
			this.uiLabel29.AutoSize = false;
			this.uiLabel29.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 454, 0, 0, 180, 32);
			this.uiLabel29.Name = "uiLabel29";
			this.uiLabel29.TabIndex = 10;
			this.uiLabel29.Tag = "HELP_DETAILS_EXTRA_ACTION_IMAGE";
			this.uiLabel29.Text = "display image";
			this.uiLabel29.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel28
			// 
			this.uiLabel28.AutoSize = false;
			this.uiLabel28.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 420, 0, 0, 180, 32);
			this.uiLabel28.Name = "uiLabel28";
			this.uiLabel28.TabIndex = 9;
			this.uiLabel28.Tag = "HELP_DETAILS_EXTRA_ACTION_HYPERLINK";
			this.uiLabel28.Text = "open hyperlink";
			this.uiLabel28.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage26
			// 
			this.uiImage26.Image = GetImage("Resources.ea_hyperlink");
			this.uiImage26.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 420, 0, 0, 32, 32);
			this.uiImage26.Name = "uiImage26";
			this.uiImage26.TabIndex = 7;
			// 
			// uiLabel26
			// 
			this.uiLabel26.AutoSize = false;
			this.uiLabel26.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 352, 0, 0, 180, 34);
			this.uiLabel26.Name = "uiLabel26";
			this.uiLabel26.TabIndex = 4;
			this.uiLabel26.Tag = "HELP_DETAILS_EXTRA_ACTION_MAIL";
			this.uiLabel26.Text = "instant email sending";
			this.uiLabel26.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage24
			// 
			this.uiImage24.Image = GetImage("Resources.ea_mail");
			this.uiImage24.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 352, 0, 0, 32, 32);
			this.uiImage24.Name = "uiImage24";
			this.uiImage24.TabIndex = 3;
			// 
			// uiImage23
			// 
			this.uiImage23.Image = GetImage("Resources.ea_map");
			this.uiImage23.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 318, 0, 0, 32, 32);
			this.uiImage23.Name = "uiImage23";
			this.uiImage23.TabIndex = 3;
			// 
			// uiLabel24
			// 
			this.uiLabel24.AutoSize = false;
			this.uiLabel24.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 318, 1, 0, 179, 34);
			this.uiLabel24.Name = "uiLabel24";
			this.uiLabel24.TabIndex = 4;
			this.uiLabel24.Tag = "HELP_DETAILS_EXTRA_ACTION_MAP";
			this.uiLabel24.Text = "show address on the map";
			this.uiLabel24.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage22
			// 
			this.uiImage22.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 88, 0, 0, 32, 32);
			this.uiImage22.Name = "uiImage22";
			this.uiImage22.TabIndex = 3;
			// 
			// uiLabel23
			// 
			this.uiLabel23.AutoSize = false;
			this.uiLabel23.BackColor = System.Drawing.Color.Khaki;
			this.uiLabel23.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 10, 148, 10, 0, 213, 34);
			this.uiLabel23.Name = "uiLabel23";
			this.uiLabel23.TabIndex = 4;
			this.uiLabel23.Tag = "HELP_DETAILS_PROGRESSBAR";
			this.uiLabel23.Text = "the field is being modified";
			this.uiLabel23.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel20
			// 
			this.uiLabel20.AutoSize = false;
			this.uiLabel20.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 109, 0, 0, 180, 32);
			this.uiLabel20.Name = "uiLabel20";
			this.uiLabel20.TabIndex = 6;
			this.uiLabel20.Tag = "HELP_DETAILS_EDIT";
			this.uiLabel20.Text = "unsaved changes";
			this.uiLabel20.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage17
			// 
			this.uiImage17.Image = GetImage("Resources.edit");
			this.uiImage17.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 109, 0, 0, 32, 32);
			this.uiImage17.Name = "uiImage17";
			this.uiImage17.TabIndex = 5;
			// 
			// uiLabel19
			// 
			this.uiLabel19.AutoSize = false;
			this.uiLabel19.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 23, 0, 0, 180, 86);
			this.uiLabel19.Name = "uiLabel19";
			this.uiLabel19.TabIndex = 4;
			this.uiLabel19.Tag = "HELP_DETAILS_FILL_FIELD_BY_BARCODE";
			this.uiLabel19.Text = "mező kitöltése vonalkódolvasással; a vonalkódolvasás a vonalkódfókuszban lévő mez" +
    "őre vonatkozik";
			this.uiLabel19.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage14
			// 
			this.uiImage14.Image = GetImage("Resources.barcode");
			this.uiImage14.ImageSizeMode = Resco.UIElements.ImageSizeMode.StretchImage;
			this.uiImage14.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 32, 0, 0, 32, 32);
			this.uiImage14.Name = "uiImage14";
			this.uiImage14.TabIndex = 3;
			// 
			// uiLabel18
			// 
			this.uiLabel18.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel18.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 5, 0, 0, 115, 18);
			this.uiLabel18.Name = "uiLabel18";
			this.uiLabel18.TabIndex = 2;
			this.uiLabel18.Tag = "HELP_DETAILS_EDIT_TITLE";
			this.uiLabel18.Text = "Edit: short click";
			// 
			// uiLabel21
			// 
			this.uiLabel21.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel21.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 186, 0, 0, 68, 18);
			this.uiLabel21.Name = "uiLabel21";
			this.uiLabel21.TabIndex = 2;
			this.uiLabel21.Tag = "HELP_DETAILS_CREATION_TITLE";
			this.uiLabel21.Text = "Creation:";
			// 
			// uiLabel22
			// 
			this.uiLabel22.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel22.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(166)))), ((int)(((byte)(13)))), ((int)(((byte)(20)))));
			this.uiLabel22.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 108, 186, 0, 0, 72, 18);
			this.uiLabel22.Name = "uiLabel22";
			this.uiLabel22.TabIndex = 2;
			this.uiLabel22.Tag = "HELP_DETAILS_REQUIREINSERT_LABEL_TEXT";
			this.uiLabel22.Text = "red labels";
			// 
			// uiLabel35
			// 
			this.uiLabel35.AutoSize = false;
			this.uiLabel35.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 10, 209, 10, 0, 213, 64);
			this.uiLabel35.Name = "uiLabel35";
			this.uiLabel35.TabIndex = 13;
			this.uiLabel35.Tag = "HELP_DETAILS_REQUIREINSERT_DETAIL";
			this.uiLabel35.Text = "Fields with red labels should be filled before the item gets inserted into the da" +
    "tabase.";
			// 
			// uiLabel36
			// 
			this.uiLabel36.AutoSize = false;
			this.uiLabel36.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel36.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 273, 0, 0, 227, 42);
			this.uiLabel36.Name = "uiLabel36";
			this.uiLabel36.TabIndex = 2;
			this.uiLabel36.Tag = "HELP_DETAILS_EXTRA_ACTION_TITLE";
			this.uiLabel36.Text = "Extra functions: click on the icon";
			// 
			// uiLabel37
			// 
			this.uiLabel37.AutoSize = false;
			this.uiLabel37.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 659, 5, 0, 205, 32);
			this.uiLabel37.Name = "uiLabel37";
			this.uiLabel37.TabIndex = 6;
			this.uiLabel37.Tag = "HELP_DETAILS_EXTRA_ACTION_OTHER";
			this.uiLabel37.Text = "open related element or drill-down";
			this.uiLabel37.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel38
			// 
			this.uiLabel38.AutoSize = false;
			this.uiLabel38.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.uiLabel38.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 10, 630, 1, 0, 222, 32);
			this.uiLabel38.Name = "uiLabel38";
			this.uiLabel38.TabIndex = 6;
			this.uiLabel38.Tag = "HELP_DETAILS_EXTRA_ACTION_OTHER_ICONS";
			this.uiLabel38.Text = "Other";
			this.uiLabel38.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel32
			// 
			this.uiLabel32.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel32.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 691, 0, 0, 62, 18);
			this.uiLabel32.Name = "uiLabel32";
			this.uiLabel32.TabIndex = 2;
			this.uiLabel32.Tag = "HELP_DETAILS_MENU_TITLE";
			this.uiLabel32.Text = "Toolbar:";
			// 
			// uiLabel34
			// 
			this.uiLabel34.AutoSize = false;
			this.uiLabel34.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 930, 6, 0, 174, 47);
			this.uiLabel34.Name = "uiLabel34";
			this.uiLabel34.TabIndex = 4;
			this.uiLabel34.Tag = "HELP_DETAILS_MENU_FUNCTION";
			this.uiLabel34.Text = "perform operation (eg: creating order from quote) oko oko oko oko ";
			this.uiLabel34.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel39
			// 
			this.uiLabel39.AutoSize = false;
			this.uiLabel39.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 886, 0, 0, 180, 32);
			this.uiLabel39.Name = "uiLabel39";
			this.uiLabel39.TabIndex = 10;
			this.uiLabel39.Tag = "HELP_DETAILS_MENU_EXPORT";
			this.uiLabel39.Text = "display imageexport data to contact list";
			this.uiLabel39.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel40
			// 
			this.uiLabel40.AutoSize = false;
			this.uiLabel40.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 852, 0, 0, 180, 32);
			this.uiLabel40.Name = "uiLabel40";
			this.uiLabel40.TabIndex = 9;
			this.uiLabel40.Tag = "HELP_DETAILS_MENU_IMPORT";
			this.uiLabel40.Text = "import data from contact list";
			this.uiLabel40.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel41
			// 
			this.uiLabel41.AutoSize = false;
			this.uiLabel41.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 784, 0, 0, 180, 32);
			this.uiLabel41.Name = "uiLabel41";
			this.uiLabel41.TabIndex = 6;
			this.uiLabel41.Tag = "HELP_DETAILS_MENU_SHOWHIDEFIELDS";
			this.uiLabel41.Text = "show/hide fields";
			this.uiLabel41.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel42
			// 
			this.uiLabel42.AutoSize = false;
			this.uiLabel42.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 750, 0, 0, 180, 34);
			this.uiLabel42.Name = "uiLabel42";
			this.uiLabel42.TabIndex = 4;
			this.uiLabel42.Tag = "HELP_DETAILS_MENU_DELETE";
			this.uiLabel42.Text = "delete the current item";
			this.uiLabel42.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel43
			// 
			this.uiLabel43.AutoSize = false;
			this.uiLabel43.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 716, 6, 0, 174, 34);
			this.uiLabel43.Name = "uiLabel43";
			this.uiLabel43.TabIndex = 4;
			this.uiLabel43.Tag = "HELP_DETAILS_MENU_REFRESH";
			this.uiLabel43.Text = "reload the current item";
			this.uiLabel43.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage18
			// 
			this.uiImage18.Image = GetImage("Resources.refresh");
			this.uiImage18.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 716, 0, 0, 32, 32);
			this.uiImage18.Name = "uiImage18";
			this.uiImage18.TabIndex = 3;
			// 
			// uiImage19
			// 
			this.uiImage19.Image = GetImage("Resources.delete");
			this.uiImage19.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 750, 0, 0, 32, 32);
			this.uiImage19.Name = "uiImage19";
			this.uiImage19.TabIndex = 3;
			// 
			// uiImage20
			// 
			this.uiImage20.Image = GetImage("Resources.show_hide_fields");
			this.uiImage20.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 784, 0, 0, 32, 32);
			this.uiImage20.Name = "uiImage20";
			this.uiImage20.TabIndex = 5;
			// 
			// uiImage21
			// 
			this.uiImage21.Image = GetImage("Resources.export_import");
			this.uiImage21.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 852, 0, 0, 32, 32);
			this.uiImage21.Name = "uiImage21";
			this.uiImage21.TabIndex = 7;
			// 
			// uiImage29
			// 
			this.uiImage29.Image = GetImage("Resources.export_import");
			this.uiImage29.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 886, 0, 0, 32, 32);
			this.uiImage29.Name = "uiImage29";
			this.uiImage29.TabIndex = 11;
			// 
			// uiImage30
			// 
			this.uiImage30.Image = GetImage("Resources.function_call");
			this.uiImage30.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 937, 0, 0, 32, 32);
			this.uiImage30.Name = "uiImage30";
			this.uiImage30.TabIndex = 3;
			// 
			// uiImage31
			// 
			this.uiImage31.Image = GetImage("Resources.signature");
			this.uiImage31.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 999, 0, 0, 32, 32);
			this.uiImage31.Name = "uiImage31";
			this.uiImage31.TabIndex = 11;
			// 
			// uiLabel33
			// 
			this.uiLabel33.AutoSize = false;
			this.uiLabel33.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 991, 0, 0, 180, 48);
			this.uiLabel33.Name = "uiLabel33";
			this.uiLabel33.TabIndex = 10;
			this.uiLabel33.Tag = "HELP_DETAILS_MENU_IMAGE";
			this.uiLabel33.Text = "handling of image-type attachment (eg: signing order) oko oko ";
			this.uiLabel33.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel44
			// 
			this.uiLabel44.AutoSize = false;
			this.uiLabel44.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 1046, 0, 0, 180, 49);
			this.uiLabel44.Name = "uiLabel44";
			this.uiLabel44.TabIndex = 4;
			this.uiLabel44.Tag = "HELP_DETAILS_MENU_PDF";
			this.uiLabel44.Text = "creating/handling PDF-type document (eg: preview order or quote)";
			this.uiLabel44.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage32
			// 
			this.uiImage32.Image = GetImage("Resources.ea_pdf");
			this.uiImage32.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 1055, 0, 0, 32, 32);
			this.uiImage32.Name = "uiImage32";
			this.uiImage32.TabIndex = 3;
			// 
			// uiLabel45
			// 
			this.uiLabel45.AutoSize = false;
			this.uiLabel45.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.uiLabel45.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 1165, 12, 0, 211, 32);
			this.uiLabel45.Name = "uiLabel45";
			this.uiLabel45.TabIndex = 6;
			this.uiLabel45.Tag = "HELP_DETAILS_EXTRA_ACTION_OTHER_ICONS";
			this.uiLabel45.Text = "Other";
			this.uiLabel45.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel46
			// 
			this.uiLabel46.AutoSize = false;
			this.uiLabel46.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 1194, 5, 0, 205, 32);
			this.uiLabel46.Name = "uiLabel46";
			this.uiLabel46.TabIndex = 6;
			this.uiLabel46.Tag = "HELP_DETAILS_MENU_LIST";
			this.uiLabel46.Text = "display related items in a separate list (drill-down)";
			this.uiLabel46.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel47
			// 
			this.uiLabel47.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel47.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 1511, 0, 0, 74, 18);
			this.uiLabel47.Name = "uiLabel47";
			this.uiLabel47.TabIndex = 2;
			this.uiLabel47.Tag = "HELP_DETAILS_FAVORITE_TEXT";
			this.uiLabel47.Text = "Favorites:";
			// 
			// uiLabel48
			// 
			this.uiLabel48.AutoSize = false;
			this.uiLabel48.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 23, 1545, 0, 0, 200, 90);
			this.uiLabel48.Name = "uiLabel48";
			this.uiLabel48.TabIndex = 13;
			this.uiLabel48.Tag = "HELP_DETAILS_FAVORITE_DETAIL_CARD";
			this.uiLabel48.Text = "The card can be added to or removed from the favorites. Favorites are user-define" +
    "d main menu items, that serve as shortcuts to lists, cards or reports.";
			// 
			// uiImage12
			// 
			this.uiImage12.Image = GetImage("Resources.barcode_focused");
			this.uiImage12.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 64, 0, 0, 32, 32);
			this.uiImage12.Name = "uiImage12";
			this.uiImage12.TabIndex = 3;
			// 
			// uiLabel13
			// 
			this.uiLabel13.AutoSize = false;
			this.uiLabel13.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 386, 0, 0, 180, 34);
			this.uiLabel13.Name = "uiLabel13";
			this.uiLabel13.TabIndex = 4;
			this.uiLabel13.Tag = "HELP_DETAILS_EXTRA_ACTION_CALL";
			this.uiLabel13.Text = "instant call";
			this.uiLabel13.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage15
			// 
			this.uiImage15.Image = GetImage("Resources.ea_call");
			this.uiImage15.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 386, 0, 0, 32, 32);
			this.uiImage15.Name = "uiImage15";
			this.uiImage15.TabIndex = 3;
			// 
			// uiImage16
			// 
			this.uiImage16.Image = GetImage("Resources.nav_panel");
			this.uiImage16.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 818, 0, 0, 32, 32);
			this.uiImage16.Name = "uiImage16";
			this.uiImage16.TabIndex = 5;
			// 
			// uiLabel27
			// 
			this.uiLabel27.AutoSize = false;
			this.uiLabel27.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 818, 0, 0, 180, 32);
			this.uiLabel27.Name = "uiLabel27";
			this.uiLabel27.TabIndex = 6;
			this.uiLabel27.Tag = "HELP_DETAILS_SHOW_HIDE_NAVIGATION_TOOLBAR";
			this.uiLabel27.Text = "show/hide navigation toolbar";
			this.uiLabel27.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel95
			// 
			this.uiLabel95.AutoSize = false;
			this.uiLabel95.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 23, 1271, 0, 0, 200, 65);
			this.uiLabel95.Name = "uiLabel95";
			this.uiLabel95.TabIndex = 13;
			this.uiLabel95.Tag = "HELP_DETAILS_NAVIGATION_TOOLBAR_TEXT";
			this.uiLabel95.Text = "Navigation toolbar lets you quickly browse through cards of the parent list.";
			// 
			// uiLabel96
			// 
			this.uiLabel96.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel96.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 1247, 0, 0, 143, 18);
			this.uiLabel96.Name = "uiLabel96";
			this.uiLabel96.TabIndex = 2;
			this.uiLabel96.Tag = "HELP_DETAILS_NAVIGATION_TOOLBAR";
			this.uiLabel96.Text = "Navigation toolbar:";
			// 
			// uiImage60
			// 
			this.uiImage60.Image = GetImage("Resources.nav_panel_first");
			this.uiImage60.ImageSizeMode = Resco.UIElements.ImageSizeMode.StretchImage;
			this.uiImage60.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 1334, 0, 0, 32, 32);
			this.uiImage60.Name = "uiImage60";
			this.uiImage60.TabIndex = 3;
			// 
			// uiLabel102
			// 
			this.uiLabel102.AutoSize = false;
			this.uiLabel102.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 1334, 6, 0, 174, 34);
			this.uiLabel102.Name = "uiLabel102";
			this.uiLabel102.TabIndex = 4;
			this.uiLabel102.Tag = "HELP_DETAILS_NAVIGATION_FIRST";
			this.uiLabel102.Text = "open first item";
			this.uiLabel102.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage61
			// 
			this.uiImage61.Image = GetImage("Resources.nav_panel_prev");
			this.uiImage61.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 1368, 0, 0, 32, 32);
			this.uiImage61.Name = "uiImage61";
			this.uiImage61.TabIndex = 3;
			// 
			// uiImage62
			// 
			this.uiImage62.Image = GetImage("Resources.nav_panel_last");
			this.uiImage62.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 1470, 0, 0, 32, 32);
			this.uiImage62.Name = "uiImage62";
			this.uiImage62.TabIndex = 3;
			// 
			// uiImage63
			// 
			this.uiImage63.Image = GetImage("Resources.nav_panel_next");
			this.uiImage63.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 1436, 0, 0, 32, 32);
			this.uiImage63.Name = "uiImage63";
			this.uiImage63.TabIndex = 3;
			// 
			// uiImage64
			// 
			this.uiImage64.Image = GetImage("Resources.nav_panel_add");
			this.uiImage64.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 1402, 0, 0, 32, 32);
			this.uiImage64.Name = "uiImage64";
			this.uiImage64.TabIndex = 3;
			// 
			// uiLabel103
			// 
			this.uiLabel103.AutoSize = false;
			this.uiLabel103.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 1436, 6, 0, 174, 34);
			this.uiLabel103.Name = "uiLabel103";
			this.uiLabel103.TabIndex = 4;
			this.uiLabel103.Tag = "HELP_DETAILS_NAVIGATION_NEXT";
			this.uiLabel103.Text = "open next item";
			this.uiLabel103.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel104
			// 
			this.uiLabel104.AutoSize = false;
			this.uiLabel104.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 1470, 6, 0, 174, 34);
			this.uiLabel104.Name = "uiLabel104";
			this.uiLabel104.TabIndex = 4;
			this.uiLabel104.Tag = "HELP_DETAILS_NAVIGATION_LAST";
			this.uiLabel104.Text = "open last item";
			this.uiLabel104.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel105
			// 
			this.uiLabel105.AutoSize = false;
			this.uiLabel105.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 1402, 6, 0, 174, 34);
			this.uiLabel105.Name = "uiLabel105";
			this.uiLabel105.TabIndex = 4;
			this.uiLabel105.Tag = "HELP_LIST_ADD";
			this.uiLabel105.Text = "create new item";
			this.uiLabel105.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel106
			// 
			this.uiLabel106.AutoSize = false;
			this.uiLabel106.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 1368, 6, 0, 174, 34);
			this.uiLabel106.Name = "uiLabel106";
			this.uiLabel106.TabIndex = 4;
			this.uiLabel106.Tag = "HELP_DETAILS_NAVIGATION_PREVIOUS";
			this.uiLabel106.Text = "open previous item";
			this.uiLabel106.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage65
			// 
			this.uiImage65.Image = GetImage("Resources.ea_excel");
			this.uiImage65.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 1109, 0, 0, 32, 32);
			this.uiImage65.Name = "uiImage65";
			this.uiImage65.TabIndex = 14;
			// 
			// uiLabel107
			// 
			this.uiLabel107.AutoSize = false;
			this.uiLabel107.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 1100, 0, 0, 180, 49);
			this.uiLabel107.Name = "uiLabel107";
			this.uiLabel107.TabIndex = 15;
			this.uiLabel107.Tag = "HELP_DETAILS_MENU_EXCEL";
			this.uiLabel107.Text = "creating/handling EXCEL-type document (eg: preview order or quote)";
			this.uiLabel107.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage66
			// 
			this.uiImage66.Image = GetImage("Resources.ea_excel");
			this.uiImage66.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 522, 0, 0, 32, 32);
			this.uiImage66.Name = "uiImage66";
			this.uiImage66.TabIndex = 16;
			// 
			// uiImage67
			// 
			this.uiImage67.Image = GetImage("Resources.increase");
			this.uiImage67.ImageSizeMode = Resco.UIElements.ImageSizeMode.StretchImage;
			this.uiImage67.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 560, 0, 0, 32, 32);
			this.uiImage67.Name = "uiImage67";
			this.uiImage67.TabIndex = 17;
			// 
			// uiImage68
			// 
			this.uiImage68.Image = GetImage("Resources.decrease");
			this.uiImage68.ImageSizeMode = Resco.UIElements.ImageSizeMode.StretchImage;
			this.uiImage68.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 10, 592, 0, 0, 32, 32);
			this.uiImage68.Name = "uiImage68";
			this.uiImage68.TabIndex = 18;
			// 
			// uiLabel108
			// 
			this.uiLabel108.AutoSize = false;
			this.uiLabel108.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 522, 0, 0, 180, 34);
			this.uiLabel108.Name = "uiLabel108";
			this.uiLabel108.TabIndex = 19;
			this.uiLabel108.Tag = "HELP_DETAILS_EXTRA_ACTION_EXCEL";
			this.uiLabel108.Text = "open EXCEL document";
			this.uiLabel108.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel109
			// 
			this.uiLabel109.AutoSize = false;
			this.uiLabel109.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 53, 560, 0, 0, 180, 59);
			this.uiLabel109.Name = "uiLabel109";
			this.uiLabel109.TabIndex = 20;
			this.uiLabel109.Tag = "HELP_DETAILS_INCREASE_DECREASE";
			this.uiLabel109.Text = "increase/decrease value";
			this.uiLabel109.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// _ReportTab
			// 
			this._ReportTab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._ReportTab.Controls.Add(this.uiElementPanelControl4);
			this._ReportTab.Location = new System.Drawing.Point(0, 0);
			this._ReportTab.Name = "_ReportTab";
			this._ReportTab.Size = new System.Drawing.Size(233, 322);
			this._ReportTab.TabItem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
			this._ReportTab.TabItem.CustomSize = new System.Drawing.Size(80, 20);
			this._ReportTab.TabItem.FocusedColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			this._ReportTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._ReportTab.TabItem.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._ReportTab.TabItem.ImageDefault = GetImage("Resources.help_topic_select");
			this._ReportTab.TabItem.ImageDefaultVGA = GetImage("Resources.help_topic_select");
			this._ReportTab.TabItem.ImagePressed = GetImage("Resources.help_topic");
			this._ReportTab.TabItem.ImagePressedVGA = GetImage("Resources.help_topic");
			this._ReportTab.TabItem.ItemSizeType = Resco.Controls.CommonControls.ToolbarItemSizeType.CustomFixed;
			this._ReportTab.TabItem.Name = "";
			this._ReportTab.TabItem.StretchImage = true;
			this._ReportTab.TabItem.Text = "Report";
			this._ReportTab.Tag = "HELP_TITLE_REPORT";
			// 
			// uiElementPanelControl4
			// 
			this.uiElementPanelControl4.BackColor = System.Drawing.Color.Transparent;
			this.uiElementPanelControl4.Children.Add(this.uiLabel65);
			this.uiElementPanelControl4.Children.Add(this.uiLabel64);
			this.uiElementPanelControl4.Children.Add(this.uiImage45);
			this.uiElementPanelControl4.Children.Add(this.uiLabel61);
			this.uiElementPanelControl4.Children.Add(this.uiLabel58);
			this.uiElementPanelControl4.Children.Add(this.uiImage42);
			this.uiElementPanelControl4.Children.Add(this.uiLabel57);
			this.uiElementPanelControl4.Children.Add(this.uiLabel56);
			this.uiElementPanelControl4.Children.Add(this.uiLabel55);
			this.uiElementPanelControl4.Children.Add(this.uiImage39);
			this.uiElementPanelControl4.Children.Add(this.uiLabel54);
			this.uiElementPanelControl4.Children.Add(this.uiImage38);
			this.uiElementPanelControl4.Children.Add(this.uiLabel52);
			this.uiElementPanelControl4.Children.Add(this.uiImage36);
			this.uiElementPanelControl4.Children.Add(this.uiLabel50);
			this.uiElementPanelControl4.Children.Add(this.uiImage33);
			this.uiElementPanelControl4.Children.Add(this.uiLabel49);
			this.uiElementPanelControl4.Children.Add(this.uiImage35);
			this.uiElementPanelControl4.Children.Add(this.uiLabel53);
			this.uiElementPanelControl4.Children.Add(this.uiImage43);
			this.uiElementPanelControl4.Children.Add(this.uiLabel60);
			this.uiElementPanelControl4.Children.Add(this.uiLabel62);
			this.uiElementPanelControl4.Children.Add(this.uiImage41);
			this.uiElementPanelControl4.Children.Add(this.uiLabel59);
			this.uiElementPanelControl4.Children.Add(this.uiImage37);
			this.uiElementPanelControl4.Children.Add(this.uiLabel63);
			this.uiElementPanelControl4.Children.Add(this.uiImage44);
			this.uiElementPanelControl4.Children.Add(this.uiLabel51);
			this.uiElementPanelControl4.Children.Add(this.uiImage69);
			this.uiElementPanelControl4.Children.Add(this.uiLabel110);
			this.uiElementPanelControl4.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiElementPanelControl4.Name = "uiElementPanelControl4";
			this.uiElementPanelControl4.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
			this.uiElementPanelControl4.Size = new System.Drawing.Size(233, 322);
			this.uiElementPanelControl4.TabIndex = 3;
			// 
			// uiLabel65
			// 
			this.uiLabel65.AutoSize = false;
			this.uiLabel65.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 10, 709, 10, 0, 214, 76);
			this.uiLabel65.Name = "uiLabel65";
			this.uiLabel65.TabIndex = 14;
			this.uiLabel65.Tag = "HELP_FAVORITE_REPORT";
			this.uiLabel65.Text = "The report can be added to or removed from the favorites. Favorites are user-defi" +
    "ned main menu items, that serve as shortcuts to lists, cards or reports.";
			// 
			// uiLabel64
			// 
			this.uiLabel64.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel64.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 540, 0, 0, 62, 18);
			this.uiLabel64.Name = "uiLabel64";
			this.uiLabel64.TabIndex = 2;
			this.uiLabel64.Tag = "HELP_DETAILS_MENU_TITLE";
			this.uiLabel64.Text = "Toolbar:";
			// 
			// uiImage45
			// 
			this.uiImage45.Image = GetImage("Resources.edit");
			this.uiImage45.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 492, 0, 0, 32, 32);
			this.uiImage45.Name = "uiImage45";
			this.uiImage45.TabIndex = 3;
			// 
			// uiLabel61
			// 
			this.uiLabel61.AutoSize = false;
			this.uiLabel61.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 53, 492, 0, 0, 174, 34);
			this.uiLabel61.Name = "uiLabel61";
			this.uiLabel61.TabIndex = 4;
			this.uiLabel61.Tag = "HELP_REPORT_PARAM_EDIT";
			this.uiLabel61.Text = "modified parameter";
			this.uiLabel61.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel58
			// 
			this.uiLabel58.AutoSize = false;
			this.uiLabel58.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 51, 312, 0, 0, 174, 34);
			this.uiLabel58.Name = "uiLabel58";
			this.uiLabel58.TabIndex = 6;
			this.uiLabel58.Tag = "HELP_REPORT_FILTER_EDIT";
			this.uiLabel58.Text = "modified filter";
			this.uiLabel58.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage42
			// 
			this.uiImage42.Image = GetImage("Resources.barcode");
			this.uiImage42.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 282, 0, 0, 32, 32);
			this.uiImage42.Name = "uiImage42";
			this.uiImage42.TabIndex = 5;
			// 
			// uiLabel57
			// 
			this.uiLabel57.AutoSize = false;
			this.uiLabel57.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 51, 280, 0, 0, 174, 34);
			this.uiLabel57.Name = "uiLabel57";
			this.uiLabel57.TabIndex = 4;
			this.uiLabel57.Tag = "HELP_FILTER_BARCODE";
			this.uiLabel57.Text = "fill in based on barcode";
			this.uiLabel57.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel56
			// 
			this.uiLabel56.AutoSize = false;
			this.uiLabel56.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel56.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 420, 0, 0, 219, 40);
			this.uiLabel56.Name = "uiLabel56";
			this.uiLabel56.TabIndex = 2;
			this.uiLabel56.Tag = "HELP_REPORT_PARAM_TITLE";
			this.uiLabel56.Text = "Edit parameter: short click";
			// 
			// uiLabel55
			// 
			this.uiLabel55.AutoSize = false;
			this.uiLabel55.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 53, 219, 0, 0, 174, 34);
			this.uiLabel55.Name = "uiLabel55";
			this.uiLabel55.TabIndex = 4;
			this.uiLabel55.Tag = "HELP_FILTER_ANY_MATCH";
			this.uiLabel55.Text = "match any part of field";
			this.uiLabel55.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage39
			// 
			this.uiImage39.BackgroundImage = GetImage("Resources.pop_up");
			this.uiImage39.BackgroundImageLayout = Resco.UIElements.ImageLayout.Stretch;
			this.uiImage39.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 250, 0, 0, 32, 32);
			this.uiImage39.Name = "uiImage39";
			this.uiImage39.TabIndex = 3;
			// 
			// uiLabel54
			// 
			this.uiLabel54.AutoSize = false;
			this.uiLabel54.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 53, 185, 0, 0, 174, 34);
			this.uiLabel54.Name = "uiLabel54";
			this.uiLabel54.TabIndex = 4;
			this.uiLabel54.Tag = "HELP_FILTER_FULL_MATCH";
			this.uiLabel54.Text = "match whole field";
			this.uiLabel54.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage38
			// 
			this.uiImage38.Text = "a";
			this.uiImage38.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 185, 0, 0, 32, 32);
			this.uiImage38.BackColor = System.Drawing.Color.Transparent;
			this.uiImage38.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(86)))), ((int)(((byte)(123)))));
			this.uiImage38.BorderThickness = 0;
			this.uiImage38.DisabledBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage38.DisabledBackground.BorderThickness = -1;
			this.uiImage38.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage38.FocusedBackground.BorderThickness = -1;
			this.uiImage38.RoundedCornerRadius = 5;
			this.uiImage38.ForeColor = System.Drawing.Color.White;
			this.uiImage38.Name = "uiImage38";
			this.uiImage38.TabIndex = 12;
			// 
			// uiLabel52
			// 
			this.uiLabel52.AutoSize = false;
			this.uiLabel52.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 346, 0, 0, 225, 60);
			this.uiLabel52.Name = "uiLabel52";
			this.uiLabel52.TabIndex = 9;
			this.uiLabel52.Tag = "HELP_FILTER_TEXT";
			this.uiLabel52.Text = "Special characters used for filtering (eg: ..>&lt;=|&amp;*?) work similarly to the" +
    " Microsoft Dynamics NAV system.";
			// 
			// uiImage36
			// 
			this.uiImage36.Image = GetImage("Resources.filter_empty");
			this.uiImage36.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 111, 0, 0, 32, 32);
			this.uiImage36.Name = "uiImage36";
			this.uiImage36.TabIndex = 8;
			// 
			// uiLabel50
			// 
			this.uiLabel50.AutoSize = false;
			this.uiLabel50.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 53, 251, 0, 0, 174, 34);
			this.uiLabel50.Name = "uiLabel50";
			this.uiLabel50.TabIndex = 4;
			this.uiLabel50.Tag = "HELP_FILTER_POP_UP";
			this.uiLabel50.Text = "select button (to enter date, option, etc.)";
			this.uiLabel50.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage33
			// 
			this.uiImage33.Text = "*a*";
			this.uiImage33.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 219, 0, 0, 32, 32);
			this.uiImage33.BackColor = System.Drawing.Color.Transparent;
			this.uiImage33.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(86)))), ((int)(((byte)(123)))));
			this.uiImage33.BorderThickness = 0;
			this.uiImage33.DisabledBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage33.DisabledBackground.BorderThickness = -1;
			this.uiImage33.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage33.FocusedBackground.BorderThickness = -1;
			this.uiImage33.RoundedCornerRadius = 5;
			this.uiImage33.ForeColor = System.Drawing.Color.White;
			this.uiImage33.Name = "uiImage33";
			this.uiImage33.TabIndex = 3;
			// 
			// uiLabel49
			// 
			this.uiLabel49.AutoSize = false;
			this.uiLabel49.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel49.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 36, 111, 0, 0, 194, 40);
			this.uiLabel49.Name = "uiLabel49";
			this.uiLabel49.TabIndex = 2;
			this.uiLabel49.Tag = "HELP_REPORT_FILTER_TITLE";
			this.uiLabel49.Text = "Edit filter: short click";
			// 
			// uiImage35
			// 
			this.uiImage35.Image = GetImage("Resources.ea_pdf");
			this.uiImage35.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 565, 0, 0, 32, 32);
			this.uiImage35.Name = "uiImage35";
			this.uiImage35.TabIndex = 15;
			// 
			// uiLabel53
			// 
			this.uiLabel53.AutoSize = false;
			this.uiLabel53.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 53, 565, 0, 0, 174, 34);
			this.uiLabel53.Name = "uiLabel53";
			this.uiLabel53.TabIndex = 16;
			this.uiLabel53.Tag = "HELP_REPORT_MENU_PDF";
			this.uiLabel53.Text = "generate report based on set parameters/filters";
			// 
			// uiImage43
			// 
			this.uiImage43.Image = GetImage("Resources.show_hide_fields");
			this.uiImage43.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 16, 639, 0, 0, 32, 32);
			this.uiImage43.Name = "uiImage43";
			this.uiImage43.TabIndex = 17;
			// 
			// uiLabel60
			// 
			this.uiLabel60.AutoSize = false;
			this.uiLabel60.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 53, 639, -1, 0, 174, 34);
			this.uiLabel60.Name = "uiLabel60";
			this.uiLabel60.TabIndex = 18;
			this.uiLabel60.Tag = "HELP_DETAILS_MENU_SHOWHIDEFIELDS";
			this.uiLabel60.Text = "show/hide fields";
			this.uiLabel60.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel62
			// 
			this.uiLabel62.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel62.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 2, 687, 0, 0, 74, 18);
			this.uiLabel62.Name = "uiLabel62";
			this.uiLabel62.TabIndex = 19;
			this.uiLabel62.Tag = "HELP_DETAILS_FAVORITE_TEXT";
			this.uiLabel62.Text = "Favorites:";
			// 
			// uiImage41
			// 
			this.uiImage41.Text = "a*";
			this.uiImage41.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 151, 0, 0, 32, 32);
			this.uiImage41.BackColor = System.Drawing.Color.Transparent;
			this.uiImage41.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(17)))), ((int)(((byte)(86)))), ((int)(((byte)(123)))));
			this.uiImage41.BorderThickness = 0;
			this.uiImage41.DisabledBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage41.DisabledBackground.BorderThickness = -1;
			this.uiImage41.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
			this.uiImage41.FocusedBackground.BorderThickness = -1;
			this.uiImage41.RoundedCornerRadius = 5;
			this.uiImage41.ForeColor = System.Drawing.Color.White;
			this.uiImage41.Name = "uiImage41";
			this.uiImage41.TabIndex = 20;
			// 
			// uiLabel59
			// 
			this.uiLabel59.AutoSize = false;
			this.uiLabel59.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 53, 151, 0, 0, 174, 34);
			this.uiLabel59.Name = "uiLabel59";
			this.uiLabel59.TabIndex = 21;
			this.uiLabel59.Tag = "HELP_FILTER_BEGIN_MATCH";
			this.uiLabel59.Text = "match beginning of field";
			this.uiLabel59.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage37
			// 
			this.uiImage37.Image = GetImage("Resources.edit");
			this.uiImage37.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 312, 0, 0, 32, 32);
			this.uiImage37.Name = "uiImage37";
			this.uiImage37.TabIndex = 22;
			// 
			// uiLabel63
			// 
			this.uiLabel63.AutoSize = false;
			this.uiLabel63.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 5, 0, 0, 225, 106);
			this.uiLabel63.Name = "uiLabel63";
			this.uiLabel63.TabIndex = 13;
			this.uiLabel63.Tag = "HELP_REPORT_TEXT";
			this.uiLabel63.Text = resources.GetString("uiLabel63.Text");
			// 
			// uiImage44
			// 
			this.uiImage44.Image = GetImage("Resources.barcode");
			this.uiImage44.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 460, 0, 0, 32, 32);
			this.uiImage44.Name = "uiImage44";
			this.uiImage44.TabIndex = 23;
			// 
			// uiLabel51
			// 
			this.uiLabel51.AutoSize = false;
			this.uiLabel51.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 53, 468, 0, 0, 174, 34);
			this.uiLabel51.Name = "uiLabel51";
			this.uiLabel51.TabIndex = 24;
			this.uiLabel51.Tag = "HELP_DETAILS_BARCODE";
			this.uiLabel51.Text = "fill in based on barcode";
			// 
			// uiImage69
			// 
			this.uiImage69.Image = GetImage("Resources.ea_excel");
			this.uiImage69.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 19, 602, 0, 0, 32, 32);
			this.uiImage69.Name = "uiImage69";
			this.uiImage69.TabIndex = 25;
			// 
			// uiLabel110
			// 
			this.uiLabel110.AutoSize = false;
			this.uiLabel110.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 53, 602, 0, 0, 174, 34);
			this.uiLabel110.Name = "uiLabel110";
			this.uiLabel110.TabIndex = 26;
			this.uiLabel110.Tag = "HELP_REPORT_MENU_EXCEL";
			this.uiLabel110.Text = "generate report based on set parameters/filters";
			this.uiLabel110.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// _SyncTab
			// 
			this._SyncTab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._SyncTab.Controls.Add(this.uiElementPanelControl5);
			this._SyncTab.Location = new System.Drawing.Point(0, 0);
			this._SyncTab.Name = "_SyncTab";
			this._SyncTab.Size = new System.Drawing.Size(233, 322);
			this._SyncTab.TabItem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
			this._SyncTab.TabItem.CustomSize = new System.Drawing.Size(100, 20);
			this._SyncTab.TabItem.FocusedColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			this._SyncTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._SyncTab.TabItem.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._SyncTab.TabItem.ImageDefault = GetImage("Resources.help_topic_select");
			this._SyncTab.TabItem.ImageDefaultVGA = GetImage("Resources.help_topic_select");
			this._SyncTab.TabItem.ImagePressed = GetImage("Resources.help_topic");
			this._SyncTab.TabItem.ImagePressedVGA = GetImage("Resources.help_topic");
			this._SyncTab.TabItem.ItemSizeType = Resco.Controls.CommonControls.ToolbarItemSizeType.CustomFixed;
			this._SyncTab.TabItem.Name = "";
			this._SyncTab.TabItem.StretchImage = true;
			this._SyncTab.TabItem.Text = "Synchronization";
			this._SyncTab.Tag = "MENU_SYNC";
			// 
			// uiElementPanelControl5
			// 
			this.uiElementPanelControl5.BackColor = System.Drawing.Color.Transparent;
			this.uiElementPanelControl5.Children.Add(this.uiLabel66);
			this.uiElementPanelControl5.Children.Add(this.uiImage46);
			this.uiElementPanelControl5.Children.Add(this.uiImage48);
			this.uiElementPanelControl5.Children.Add(this.uiLabel67);
			this.uiElementPanelControl5.Children.Add(this.uiImage47);
			this.uiElementPanelControl5.Children.Add(this.uiImage49);
			this.uiElementPanelControl5.Children.Add(this.uiLabel68);
			this.uiElementPanelControl5.Children.Add(this.uiLabel69);
			this.uiElementPanelControl5.Children.Add(this.uiLabel70);
			this.uiElementPanelControl5.Children.Add(this.uiLabel71);
			this.uiElementPanelControl5.Children.Add(this.uiImage50);
			this.uiElementPanelControl5.Children.Add(this.uiImage51);
			this.uiElementPanelControl5.Children.Add(this.uiImage53);
			this.uiElementPanelControl5.Children.Add(this.uiImage54);
			this.uiElementPanelControl5.Children.Add(this.uiImage55);
			this.uiElementPanelControl5.Children.Add(this.uiLabel72);
			this.uiElementPanelControl5.Children.Add(this.uiLabel73);
			this.uiElementPanelControl5.Children.Add(this.uiLabel74);
			this.uiElementPanelControl5.Children.Add(this.uiLabel75);
			this.uiElementPanelControl5.Children.Add(this.uiLabel76);
			this.uiElementPanelControl5.Children.Add(this.uiImage52);
			this.uiElementPanelControl5.Children.Add(this.uiLabel112);
			this.uiElementPanelControl5.Children.Add(this.uiImage71);
			this.uiElementPanelControl5.Children.Add(this.uiLabel113);
			this.uiElementPanelControl5.Children.Add(this.uiImage72);
			this.uiElementPanelControl5.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiElementPanelControl5.Name = "uiElementPanelControl5";
			this.uiElementPanelControl5.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
			this.uiElementPanelControl5.Size = new System.Drawing.Size(233, 322);
			this.uiElementPanelControl5.TabIndex = 1;
			// 
			// uiLabel66
			// 
			this.uiLabel66.AutoSize = false;
			this.uiLabel66.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel66.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 8, 6, 0, 0, 215, 37);
			this.uiLabel66.Name = "uiLabel66";
			this.uiLabel66.Tag = "HELP_SYNCH_SYNCH_OPTIONS";
			this.uiLabel66.Text = "Synchronization options:";
			// 
			// uiImage46
			// 
			this.uiImage46.Image = GetImage("Resources.pending_only_off");
			this.uiImage46.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 43, 0, 0, 32, 32);
			this.uiImage46.Name = "uiImage46";
			this.uiImage46.TabIndex = 1;
			// 
			// uiImage48
			// 
			this.uiImage48.Image = GetImage("Resources.pending_only_on");
			this.uiImage48.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 75, 0, 0, 32, 32);
			this.uiImage48.Name = "uiImage48";
			this.uiImage48.TabIndex = 2;
			// 
			// uiLabel67
			// 
			this.uiLabel67.AutoSize = false;
			this.uiLabel67.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 49, 43, 0, 0, 174, 64);
			this.uiLabel67.Name = "uiLabel67";
			this.uiLabel67.TabIndex = 3;
			this.uiLabel67.Tag = "HELP_SYNCH_OPTION_PENDING_ONLY";
			this.uiLabel67.Text = "show pending modifications only (on/off)";
			this.uiLabel67.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage47
			// 
			this.uiImage47.Image = GetImage("Resources.start_sync");
			this.uiImage47.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 118, 0, 0, 32, 32);
			this.uiImage47.Name = "uiImage47";
			this.uiImage47.TabIndex = 4;
			// 
			// uiImage49
			// 
			this.uiImage49.Image = GetImage("Resources.syn_dismissed");
			this.uiImage49.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 509, 312, 0, 32, 32);
			this.uiImage49.Name = "uiImage49";
			this.uiImage49.TabIndex = 5;
			// 
			// uiLabel68
			// 
			this.uiLabel68.AutoSize = false;
			this.uiLabel68.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 49, 118, 0, 0, 174, 32);
			this.uiLabel68.Name = "uiLabel68";
			this.uiLabel68.TabIndex = 6;
			this.uiLabel68.Tag = "HELP_SYNCH_OPTION_SYNCHRONIZE";
			this.uiLabel68.Text = "start synchronization, upload modifications to the server";
			this.uiLabel68.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel69
			// 
			this.uiLabel69.AutoSize = false;
			this.uiLabel69.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 49, 161, 0, 0, 174, 32);
			this.uiLabel69.Name = "uiLabel69";
			this.uiLabel69.TabIndex = 7;
			this.uiLabel69.Tag = "HELP_SYNCH_OPTION_REVERT_ALL";
			this.uiLabel69.Text = "revert all modifications";
			this.uiLabel69.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel70
			// 
			this.uiLabel70.AutoSize = false;
			this.uiLabel70.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 8, 355, 0, 0, 215, 91);
			this.uiLabel70.Name = "uiLabel70";
			this.uiLabel70.TabIndex = 8;
			this.uiLabel70.Tag = "HELP_SYNCH_SELECT_ITEM";
			this.uiLabel70.Text = "Selecting a modification with synchronization failure the related card will be o" +
    "pened, where you can try to resolve the problem. Selecting a pending modificati" +
    "on you can revert it.";
			// 
			// uiLabel71
			// 
			this.uiLabel71.AutoSize = false;
			this.uiLabel71.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel71.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 8, 461, 0, 0, 225, 37);
			this.uiLabel71.Name = "uiLabel71";
			this.uiLabel71.TabIndex = 9;
			this.uiLabel71.Tag = "HELP_SYNCH_OPERATION_STATES";
			this.uiLabel71.Text = "Synchronization states:";
			// 
			// uiImage50
			// 
			this.uiImage50.Image = GetImage("Resources.pending_only_off");
			this.uiImage50.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 498, 0, 0, 32, 32);
			this.uiImage50.Name = "uiImage50";
			this.uiImage50.TabIndex = 10;
			// 
			// uiImage51
			// 
			this.uiImage51.Image = GetImage("Resources.syn_ok");
			this.uiImage51.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 536, 0, 0, 32, 32);
			this.uiImage51.Name = "uiImage51";
			this.uiImage51.TabIndex = 11;
			// 
			// uiImage53
			// 
			this.uiImage53.Image = GetImage("Resources.syn_warning");
			this.uiImage53.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 574, 0, 0, 32, 32);
			this.uiImage53.Name = "uiImage53";
			this.uiImage53.TabIndex = 12;
			// 
			// uiImage54
			// 
			this.uiImage54.Image = GetImage("Resources.syn_error");
			this.uiImage54.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 612, 0, 0, 32, 32);
			this.uiImage54.Name = "uiImage54";
			this.uiImage54.TabIndex = 13;
			// 
			// uiImage55
			// 
			this.uiImage55.Image = GetImage("Resources.syn_dismissed");
			this.uiImage55.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 650, 0, 0, 32, 32);
			this.uiImage55.Name = "uiImage55";
			this.uiImage55.TabIndex = 14;
			// 
			// uiLabel72
			// 
			this.uiLabel72.AutoSize = false;
			this.uiLabel72.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 49, 498, 0, 0, 184, 32);
			this.uiLabel72.Name = "uiLabel72";
			this.uiLabel72.TabIndex = 15;
			this.uiLabel72.Tag = "HELP_SYNCH_OPERATION_STATE_PENDING";
			this.uiLabel72.Text = "pending, not yet uploaded";
			this.uiLabel72.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel73
			// 
			this.uiLabel73.AutoSize = false;
			this.uiLabel73.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 49, 536, 0, 0, 174, 32);
			this.uiLabel73.Name = "uiLabel73";
			this.uiLabel73.TabIndex = 16;
			this.uiLabel73.Tag = "HELP_SYNCH_OPERATION_STATE_SUCCEEDED";
			this.uiLabel73.Text = "successfully uploaded";
			this.uiLabel73.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel74
			// 
			this.uiLabel74.AutoSize = false;
			this.uiLabel74.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 49, 574, 0, 0, 174, 32);
			this.uiLabel74.Name = "uiLabel74";
			this.uiLabel74.TabIndex = 17;
			this.uiLabel74.Tag = "HELP_SYNCH_OPERATION_STATE_WARNING";
			this.uiLabel74.Text = "confirmation needed";
			this.uiLabel74.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel75
			// 
			this.uiLabel75.AutoSize = false;
			this.uiLabel75.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 49, 612, 0, 0, 174, 32);
			this.uiLabel75.Name = "uiLabel75";
			this.uiLabel75.TabIndex = 18;
			this.uiLabel75.Tag = "HELP_SYNCH_OPERATION_STATE_ERROR";
			this.uiLabel75.Text = "error occurred";
			this.uiLabel75.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel76
			// 
			this.uiLabel76.AutoSize = false;
			this.uiLabel76.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 49, 650, 0, 0, 174, 32);
			this.uiLabel76.Name = "uiLabel76";
			this.uiLabel76.TabIndex = 19;
			this.uiLabel76.Tag = "HELP_SYNCH_OPERATION_STATE_REVERTED";
			this.uiLabel76.Text = "reverted modification";
			this.uiLabel76.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage52
			// 
			this.uiImage52.Image = GetImage("Resources.revert_all");
			this.uiImage52.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 161, 0, 0, 32, 32);
			this.uiImage52.Name = "uiImage52";
			this.uiImage52.TabIndex = 20;
			// 
			// uiLabel112
			// 
			this.uiLabel112.AutoSize = false;
			this.uiLabel112.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 49, 201, 0, 0, 174, 64);
			this.uiLabel112.Name = "uiLabel112";
			this.uiLabel112.TabIndex = 7;
			this.uiLabel112.Tag = "HELP_SYNCH_OPTION_REFRESH";
			this.uiLabel112.Text = "refresh state, refresh state of the modifications managed by the Offline Admin";
			this.uiLabel112.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage71
			// 
			this.uiImage71.Image = GetImage("Resources.status_sync");
			this.uiImage71.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 217, 0, 0, 32, 32);
			this.uiImage71.Name = "uiImage71";
			this.uiImage71.TabIndex = 20;
			// 
			// uiLabel113
			// 
			this.uiLabel113.AutoSize = false;
			this.uiLabel113.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 49, 275, 0, 0, 174, 64);
			this.uiLabel113.Name = "uiLabel113";
			this.uiLabel113.TabIndex = 7;
			this.uiLabel113.Tag = "HELP_SYNCH_OPTION_UPLOAD";
			this.uiLabel113.Text = "start upload, upload modifications for the Offline Admin WITHOUT validation";
			this.uiLabel113.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage72
			// 
			this.uiImage72.Image = GetImage("Resources.start_sync_svr");
			this.uiImage72.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 17, 291, 0, 0, 32, 32);
			this.uiImage72.Name = "uiImage72";
			this.uiImage72.TabIndex = 20;
			// 
			// _SettingsTab
			// 
			this._SettingsTab.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this._SettingsTab.Controls.Add(this.uiElementPanelControl6);
			this._SettingsTab.Location = new System.Drawing.Point(0, 0);
			this._SettingsTab.Name = "_SettingsTab";
			this._SettingsTab.Size = new System.Drawing.Size(233, 322);
			this._SettingsTab.TabItem.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
			this._SettingsTab.TabItem.CustomSize = new System.Drawing.Size(80, 20);
			this._SettingsTab.TabItem.FocusedColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			this._SettingsTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._SettingsTab.TabItem.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Bold);
			this._SettingsTab.TabItem.ImageDefault = GetImage("Resources.help_topic_select");
			this._SettingsTab.TabItem.ImageDefaultVGA = GetImage("Resources.help_topic_select");
			this._SettingsTab.TabItem.ImagePressed = GetImage("Resources.help_topic");
			this._SettingsTab.TabItem.ImagePressedVGA = GetImage("Resources.help_topic");
			this._SettingsTab.TabItem.ItemSizeType = Resco.Controls.CommonControls.ToolbarItemSizeType.CustomFixed;
			this._SettingsTab.TabItem.Name = "_SettingsTab";
			this._SettingsTab.TabItem.StretchImage = true;
			this._SettingsTab.TabItem.Text = "Settings";
			this._SettingsTab.Tag = "MENU_SETTINGS";
			// 
			// uiElementPanelControl6
			// 
			this.uiElementPanelControl6.BackColor = System.Drawing.Color.Transparent;
			this.uiElementPanelControl6.Children.Add(this.uiLabel77);
			this.uiElementPanelControl6.Children.Add(this.uiLabel78);
			this.uiElementPanelControl6.Children.Add(this.uiLabel79);
			this.uiElementPanelControl6.Children.Add(this.uiLabel80);
			this.uiElementPanelControl6.Children.Add(this.uiLabel81);
			this.uiElementPanelControl6.Children.Add(this.uiLabel82);
			this.uiElementPanelControl6.Children.Add(this.uiLabel83);
			this.uiElementPanelControl6.Children.Add(this.uiLabel84);
			this.uiElementPanelControl6.Children.Add(this.uiLabel85);
			this.uiElementPanelControl6.Children.Add(this.uiLabel86);
			this.uiElementPanelControl6.Children.Add(this.uiLabel87);
			this.uiElementPanelControl6.Children.Add(this.uiLabel88);
			this.uiElementPanelControl6.Children.Add(this.uiLabel89);
			this.uiElementPanelControl6.Children.Add(this.uiLabel90);
			this.uiElementPanelControl6.Children.Add(this.uiLabel91);
			this.uiElementPanelControl6.Children.Add(this.uiLabel94);
			this.uiElementPanelControl6.Dock = System.Windows.Forms.DockStyle.Fill;
			this.uiElementPanelControl6.Name = "uiElementPanelControl6";
			this.uiElementPanelControl6.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
			this.uiElementPanelControl6.Size = new System.Drawing.Size(233, 322);
			// 
			// uiLabel77
			// 
			this.uiLabel77.AutoSize = false;
			this.uiLabel77.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel77.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 5, 0, 0, 218, 38);
			this.uiLabel77.Name = "uiLabel77";
			this.uiLabel77.Tag = "HELP_SETTINGS_SCANNERMODE_TITLE";
			this.uiLabel77.Text = "Barcode scanner mode:";
			// 
			// uiLabel78
			// 
			this.uiLabel78.AutoSize = false;
			this.uiLabel78.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.uiLabel78.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 43, 11, 0, 217, 22);
			this.uiLabel78.Name = "uiLabel78";
			this.uiLabel78.TabIndex = 6;
			this.uiLabel78.Tag = "HELP_SETTINGS_SCANNERMODE_OFF_TITLE";
			this.uiLabel78.Text = "Off:";
			this.uiLabel78.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel79
			// 
			this.uiLabel79.AutoSize = false;
			this.uiLabel79.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 65, 12, 0, 205, 32);
			this.uiLabel79.Name = "uiLabel79";
			this.uiLabel79.TabIndex = 6;
			this.uiLabel79.Tag = "HELP_SETTINGS_SCANNERMODE_OFF_TEXT";
			this.uiLabel79.Text = "barcode scanner is not used.";
			this.uiLabel79.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel80
			// 
			this.uiLabel80.AutoSize = false;
			this.uiLabel80.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.uiLabel80.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 97, 11, 0, 217, 22);
			this.uiLabel80.Name = "uiLabel80";
			this.uiLabel80.TabIndex = 6;
			this.uiLabel80.Tag = "HELP_SETTINGS_SCANNERMODE_DEVICE_SPECIFIC_TITLE";
			this.uiLabel80.Text = "Device-specific:";
			this.uiLabel80.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel81
			// 
			this.uiLabel81.AutoSize = false;
			this.uiLabel81.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 119, 12, 0, 205, 80);
			this.uiLabel81.Name = "uiLabel81";
			this.uiLabel81.TabIndex = 6;
			this.uiLabel81.Tag = "HELP_SETTINGS_SCANNERMODE_DEVICE_SPECIFIC_TEXT";
			this.uiLabel81.Text = "the device\'s built-in barcode solution is used. Some devices may not be supported." +
    "";
			this.uiLabel81.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel82
			// 
			this.uiLabel82.AutoSize = false;
			this.uiLabel82.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
			this.uiLabel82.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 199, 11, 0, 217, 22);
			this.uiLabel82.Name = "uiLabel82";
			this.uiLabel82.TabIndex = 6;
			this.uiLabel82.Tag = "HELP_SETTINGS_SCANNERMODE_CHARACTER_TITLE";
			this.uiLabel82.Text = "Character mode:";
			this.uiLabel82.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel83
			// 
			this.uiLabel83.AutoSize = false;
			this.uiLabel83.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 221, 12, 0, 205, 80);
			this.uiLabel83.Name = "uiLabel83";
			this.uiLabel83.TabIndex = 6;
			this.uiLabel83.Tag = "HELP_SETTINGS_SCANNERMODE_CHARACTER_TEXT";
			this.uiLabel83.Text = "if your device\'s barcode scanner is configured to simulate keyboard, use this mod" +
    "e.";
			this.uiLabel83.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel84
			// 
			this.uiLabel84.AutoSize = false;
			this.uiLabel84.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel84.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 919, 0, 0, 218, 38);
			this.uiLabel84.Name = "uiLabel84";
			this.uiLabel84.TabIndex = 7;
			this.uiLabel84.Tag = "HELP_SETTINGS_START_SCAN_TITLE";
			this.uiLabel84.Text = "Start scan:";
			// 
			// uiLabel85
			// 
			this.uiLabel85.AutoSize = false;
			this.uiLabel85.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel85.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 301, 0, 0, 218, 38);
			this.uiLabel85.Name = "uiLabel85";
			this.uiLabel85.TabIndex = 8;
			this.uiLabel85.Tag = "HELP_SETTINGS_NEXT_FIELD_AFTER_SCAN_TITLE";
			this.uiLabel85.Text = "Next field after scan:";
			// 
			// uiLabel86
			// 
			this.uiLabel86.AutoSize = false;
			this.uiLabel86.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 339, 12, 0, 205, 96);
			this.uiLabel86.Name = "uiLabel86";
			this.uiLabel86.TabIndex = 6;
			this.uiLabel86.Tag = "HELP_SETTINGS_NEXT_FIELD_AFTER_SCAN_TEXT";
			this.uiLabel86.Text = "After successfully scanning a barcode on a card, barcode focus jumps to next fiel" +
    "d available for barcode scanning.";
			this.uiLabel86.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel87
			// 
			this.uiLabel87.AutoSize = false;
			this.uiLabel87.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel87.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 435, 0, 0, 218, 38);
			this.uiLabel87.Name = "uiLabel87";
			this.uiLabel87.TabIndex = 9;
			this.uiLabel87.Tag = "HELP_SETTINGS_NEXT_BACODE_FIELD_TITLE";
			this.uiLabel87.Text = "Next barcode field:";
			// 
			// uiLabel88
			// 
			this.uiLabel88.AutoSize = false;
			this.uiLabel88.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 473, 12, 0, 205, 48);
			this.uiLabel88.Name = "uiLabel88";
			this.uiLabel88.TabIndex = 6;
			this.uiLabel88.Tag = "HELP_SETTINGS_NEXT_BACODE_FIELD_TEXT";
			this.uiLabel88.Text = "Set key to move barcode focus.";
			this.uiLabel88.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel89
			// 
			this.uiLabel89.AutoSize = false;
			this.uiLabel89.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 957, 12, 0, 205, 64);
			this.uiLabel89.Name = "uiLabel89";
			this.uiLabel89.TabIndex = 6;
			this.uiLabel89.Tag = "HELP_SETTINGS_START_SCAN_TEXT";
			this.uiLabel89.Text = "It is necessary on certain devices to define a key to start barcode scanning.";
			this.uiLabel89.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel90
			// 
			this.uiLabel90.AutoSize = false;
			this.uiLabel90.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
			this.uiLabel90.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 5, 521, 0, 0, 218, 38);
			this.uiLabel90.Name = "uiLabel90";
			this.uiLabel90.TabIndex = 10;
			this.uiLabel90.Tag = "HELP_SETTINGS_CONFIGURE_CHAR_MODE_TITLE";
			this.uiLabel90.Text = "Configure character mode:";
			// 
			// uiLabel91
			// 
			this.uiLabel91.AutoSize = false;
			this.uiLabel91.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 559, 12, 0, 205, 180);
			this.uiLabel91.Name = "uiLabel91";
			this.uiLabel91.TabIndex = 6;
			this.uiLabel91.Tag = "HELP_SETTINGS_CONFIGURE_CHAR_MODE_TEXT_1";
			this.uiLabel91.Text = resources.GetString("uiLabel91.Text");
			this.uiLabel91.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiLabel94
			// 
			this.uiLabel94.AutoSize = false;
			this.uiLabel94.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 0, 739, 12, 0, 205, 180);
			this.uiLabel94.Name = "uiLabel94";
			this.uiLabel94.TabIndex = 6;
			this.uiLabel94.Tag = "HELP_SETTINGS_CONFIGURE_CHAR_MODE_TEXT_2";
			this.uiLabel94.Text = resources.GetString("uiLabel94.Text");
			this.uiLabel94.TextAlignment = Resco.Drawing.Alignment.CenterLeft;
			// 
			// uiImage40
			// 
			this.uiImage40.Image = GetImage("Resources.edit");
			this.uiImage40.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 100, 127, 0, 0, 32, 32);
			this.uiImage40.Name = "uiImage40";
			this.uiImage40.TabIndex = 3;
			// 
			// uiImage34
			// 
			this.uiImage34.Image = GetImage("Resources.edit");
			this.uiImage34.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 100, 127, 0, 0, 32, 32);
			this.uiImage34.Name = "uiImage34";
			this.uiImage34.TabIndex = 3;
			// 
			// uiImage25
			// 
			this.uiImage25.Image = GetImage("Resources.refresh");
			this.uiImage25.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 13, 78, 0, 0, 32, 1477);
			this.uiImage25.Name = "uiImage25";
			this.uiImage25.TabIndex = 3;
			// 
			// uiImage56
			// 
			this.uiImage56.Image = GetImage("Resources.delete");
			this.uiImage56.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 13, 112, 0, 0, 32, 1443);
			this.uiImage56.Name = "uiImage56";
			this.uiImage56.TabIndex = 3;
			// 
			// uiImage57
			// 
			this.uiImage57.Image = GetImage("Resources.show_hide_fields");
			this.uiImage57.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 13, 148, 0, 0, 32, 1407);
			this.uiImage57.Name = "uiImage57";
			this.uiImage57.TabIndex = 5;
			// 
			// uiImage58
			// 
			this.uiImage58.Image = GetImage("Resources.nav_panel");
			this.uiImage58.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 13, 182, 0, 0, 32, 1373);
			this.uiImage58.Name = "uiImage58";
			this.uiImage58.TabIndex = 5;
			// 
			// uiImage59
			// 
			this.uiImage59.Image = GetImage("Resources.export_import");
			this.uiImage59.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 13, 212, 0, 0, 32, 32);
			this.uiImage59.Name = "uiImage59";
			this.uiImage59.TabIndex = 7;
			// 
			// HelpForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			this.Controls.Add(this.tabControl1);
			this.Name = "HelpForm";
			this.Size = new System.Drawing.Size(233, 342);
			((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
			this.tabControl1.ResumeLayout(false);
			this._ListTab.ResumeLayout(false);
			this.uiElementPanelControl1.ResumeElementLayout(false);
			this._CardTab.ResumeLayout(false);
			this.uiElementPanelControl3.ResumeElementLayout(false);
			this._ReportTab.ResumeLayout(false);
			this.uiElementPanelControl4.ResumeElementLayout(false);
			this._SyncTab.ResumeLayout(false);
			this.uiElementPanelControl5.ResumeElementLayout(false);
			this._SettingsTab.ResumeLayout(false);
			this.uiElementPanelControl6.ResumeElementLayout(false);
			this.ResumeLayout(false);

        }
    }
}
