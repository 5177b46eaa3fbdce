/*
 * Builds the help screen, a user control that shows help content on Resco tab pages, one each for
 * list, card, report, sync and settings topics, filled with labels, images, buttons and two check
 * boxes. The constructor first builds the controls, then reads the width of the first tab as a
 * common base. Only after that does it apply localized resources and add the help menu caption to
 * the text. It then passes the base width to every tab and finishes with the colour and scale
 * passes. The fields are control references used by the layout code, plus one HelpType value.
 */
using System.ComponentModel;
using System.Windows.Forms;
using AldeLin.Resources.Strings;
using AldeLin.Help;
using AldeLin.Utils;

namespace AldeLin.Help
{
    public partial class HelpForm : MNUserControl, IHelpView
    {  
        /// <summary>
        /// Holds the HelpType for this view; the constructor does not assign it, so after
        /// construction it keeps the enum's default value.
        /// </summary>
        private HelpType _Type;

        /// <summary>
        /// Container for the designer-created components, in the usual Windows Forms pattern;
        /// InitializeComponent is the code expected to fill it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Panel holding the UI elements of one of the help tabs; the other UIElementPanelControl
        /// fields below play the same role for the other tabs.
        /// </summary>
        private Resco.UIElements.Controls.UIElementPanelControl uiElementPanelControl1;
        /// <summary>
        /// Tab strip whose TabPages collection the constructor reads for the base tab width and
        /// then walks to align each tab.
        /// </summary>
        private Resco.Controls.CommonControls.TabControl tabControl1;
        /// <summary>
        /// The tab pages are named after the topics they cover: list, card, report and sync here,
        /// and settings further down. Together with _SettingsTab, they are the only pages this
        /// class declares.
        /// </summary>
        private Resco.Controls.CommonControls.TabPage _ListTab;
        private Resco.Controls.CommonControls.TabPage _CardTab;
        private Resco.Controls.CommonControls.TabPage _ReportTab;
        private Resco.Controls.CommonControls.TabPage _SyncTab;
        private Resco.UIElements.UILabel uiLabel1;
        private Resco.UIElements.UIImage uiImage1;
        private Resco.UIElements.UILabel uiLabel2;
        private Resco.UIElements.UIImage uiImage3;
        private Resco.UIElements.UILabel uiLabel4;
        private Resco.UIElements.UIImage uiImage4;
        private Resco.UIElements.UIImage uiImage5;
        private Resco.UIElements.UILabel uiLabel5;
        private Resco.UIElements.UILabel uiLabel6;
        private Resco.UIElements.UIImage uiImage6;
        private Resco.UIElements.UIImage uiImage7;
        private Resco.UIElements.UILabel uiLabel7;
        private Resco.UIElements.UIImage uiImage8;
        private Resco.UIElements.UILabel uiLabel8;
        private Resco.UIElements.UIImage uiImage9;
        private Resco.UIElements.UILabel uiLabel3;
        /// <summary>
        /// Declared as a UIButton despite its name; the same holds for uiImage10, uiImage11,
        /// uiImage33, uiImage38 and uiImage41.
        /// </summary>
        private Resco.UIElements.UIButton uiImage2;
        private Resco.UIElements.UILabel uiLabel9;
        private Resco.UIElements.UIButton uiImage10;
        private Resco.UIElements.UILabel uiLabel10;
        private Resco.UIElements.UIButton uiImage11;
        private Resco.UIElements.UILabel uiLabel11;
        private Resco.UIElements.UILabel uiLabel12;
        private Resco.UIElements.UIImage uiImage13;
        private Resco.UIElements.UILabel uiLabel14;
        private Resco.UIElements.UILabel uiLabel15;
        private Resco.UIElements.UILabel uiLabel16;
        private Resco.UIElements.UILabel uiLabel17;
        private Resco.UIElements.Controls.UIElementPanelControl uiElementPanelControl3;
        private Resco.UIElements.UIImage uiImage28;
        private Resco.UIElements.UILabel uiLabel30;
        private Resco.UIElements.UIImage uiImage27;
        private Resco.UIElements.UILabel uiLabel29;
        private Resco.UIElements.UILabel uiLabel28;
        private Resco.UIElements.UIImage uiImage26;
        private Resco.UIElements.UILabel uiLabel26;
        private Resco.UIElements.UIImage uiImage24;
        private Resco.UIElements.UIImage uiImage23;
        private Resco.UIElements.UILabel uiLabel24;
        private Resco.UIElements.UIImage uiImage22;
        private Resco.UIElements.UILabel uiLabel23;
        private Resco.UIElements.UILabel uiLabel20;
        private Resco.UIElements.UIImage uiImage17;
        private Resco.UIElements.UILabel uiLabel19;
        private Resco.UIElements.UIImage uiImage14;
        private Resco.UIElements.UILabel uiLabel18;
        private Resco.UIElements.UILabel uiLabel21;
        private Resco.UIElements.UILabel uiLabel22;
        private Resco.UIElements.UILabel uiLabel35;
        private Resco.UIElements.UILabel uiLabel36;
        private Resco.UIElements.UILabel uiLabel37;
        private Resco.UIElements.UILabel uiLabel38;
        private Resco.UIElements.UILabel uiLabel25;
        private Resco.UIElements.UILabel uiLabel31;
        private Resco.UIElements.UILabel uiLabel32;
        private Resco.UIElements.UILabel uiLabel34;
        private Resco.UIElements.UILabel uiLabel39;
        private Resco.UIElements.UILabel uiLabel40;
        private Resco.UIElements.UILabel uiLabel41;
        private Resco.UIElements.UILabel uiLabel42;
        private Resco.UIElements.UILabel uiLabel43;
        private Resco.UIElements.UIImage uiImage18;
        private Resco.UIElements.UIImage uiImage19;
        private Resco.UIElements.UIImage uiImage20;
        private Resco.UIElements.UIImage uiImage21;
        private Resco.UIElements.UIImage uiImage29;
        private Resco.UIElements.UIImage uiImage30;
        private Resco.UIElements.UIImage uiImage31;
        private Resco.UIElements.UILabel uiLabel33;
        private Resco.UIElements.UILabel uiLabel44;
        private Resco.UIElements.UIImage uiImage32;
        private Resco.UIElements.UILabel uiLabel45;
        private Resco.UIElements.UILabel uiLabel46;
        private Resco.UIElements.UILabel uiLabel47;
        private Resco.UIElements.UILabel uiLabel48;
        private Resco.UIElements.Controls.UIElementPanelControl uiElementPanelControl4;
        private Resco.UIElements.UILabel uiLabel65;
        private Resco.UIElements.UILabel uiLabel64;
        private Resco.UIElements.UIImage uiImage45;
        private Resco.UIElements.UILabel uiLabel61;
        private Resco.UIElements.UILabel uiLabel58;
        private Resco.UIElements.UIImage uiImage42;
        private Resco.UIElements.UILabel uiLabel57;
        private Resco.UIElements.UILabel uiLabel56;
        private Resco.UIElements.UILabel uiLabel55;
        private Resco.UIElements.UIImage uiImage39;
        private Resco.UIElements.UILabel uiLabel54;
        private Resco.UIElements.UIButton uiImage38;
        private Resco.UIElements.UILabel uiLabel52;
        private Resco.UIElements.UIImage uiImage36;
        private Resco.UIElements.UILabel uiLabel50;
        private Resco.UIElements.UIButton uiImage33;
        private Resco.UIElements.UILabel uiLabel49;
        private Resco.UIElements.UIImage uiImage35;
        private Resco.UIElements.UILabel uiLabel53;
        private Resco.UIElements.UIImage uiImage43;
        private Resco.UIElements.UILabel uiLabel60;
        private Resco.UIElements.UIImage uiImage40;
        private Resco.UIElements.UILabel uiLabel62;
        private Resco.UIElements.UIButton uiImage41;
        private Resco.UIElements.UILabel uiLabel59;
        private Resco.UIElements.UIImage uiImage34;
        private Resco.UIElements.UIImage uiImage37;
        private Resco.UIElements.UILabel uiLabel63;
        private Resco.UIElements.UIImage uiImage44;
        private Resco.UIElements.UILabel uiLabel51;
        /// <summary>
        /// Settings help page, declared after the report-tab elements but part of the same tab set
        /// that the constructor aligns.
        /// </summary>
        private Resco.Controls.CommonControls.TabPage _SettingsTab;
        private Resco.UIElements.Controls.UIElementPanelControl uiElementPanelControl5;
        private Resco.UIElements.UILabel uiLabel66;
        private Resco.UIElements.UIImage uiImage46;
        private Resco.UIElements.UIImage uiImage48;
        private Resco.UIElements.UILabel uiLabel67;
        private Resco.UIElements.UIImage uiImage47;
        private Resco.UIElements.UIImage uiImage49;
        private Resco.UIElements.UILabel uiLabel68;
        private Resco.UIElements.UILabel uiLabel69;
        private Resco.UIElements.UILabel uiLabel70;
        private Resco.UIElements.UILabel uiLabel71;
        private Resco.UIElements.UIImage uiImage50;
        private Resco.UIElements.UIImage uiImage51;
        private Resco.UIElements.UIImage uiImage53;
        private Resco.UIElements.UIImage uiImage54;
        private Resco.UIElements.UIImage uiImage55;
        private Resco.UIElements.UILabel uiLabel72;
        private Resco.UIElements.UILabel uiLabel73;
        private Resco.UIElements.UILabel uiLabel74;
        private Resco.UIElements.UILabel uiLabel75;
        private Resco.UIElements.UILabel uiLabel76;
        private Resco.UIElements.UIImage uiImage52;
        /// <summary>
        /// The only check boxes on the screen; the constructor reads no state from them.
        /// </summary>
        private Resco.UIElements.UICheckBox uiCheckBox1;
        private Resco.UIElements.UICheckBox uiCheckBox2;
        private Resco.UIElements.Controls.UIElementPanelControl uiElementPanelControl6;
        private Resco.UIElements.UILabel uiLabel77;
        private Resco.UIElements.UILabel uiLabel78;
        private Resco.UIElements.UILabel uiLabel79;
        private Resco.UIElements.UILabel uiLabel80;
        private Resco.UIElements.UILabel uiLabel81;
        private Resco.UIElements.UILabel uiLabel82;
        private Resco.UIElements.UILabel uiLabel83;
        private Resco.UIElements.UILabel uiLabel84;
        private Resco.UIElements.UILabel uiLabel85;
        private Resco.UIElements.UILabel uiLabel86;
        private Resco.UIElements.UILabel uiLabel87;
        private Resco.UIElements.UILabel uiLabel88;
        private Resco.UIElements.UILabel uiLabel89;
        private Resco.UIElements.UILabel uiLabel90;
        private Resco.UIElements.UILabel uiLabel91;
        private Resco.UIElements.UILabel uiLabel94;
        private Resco.UIElements.UILabel uiLabel92;
        private Resco.UIElements.UILabel uiLabel93;
        private Resco.UIElements.UIImage uiImage12;
        private Resco.UIElements.UILabel uiLabel13;
        private Resco.UIElements.UIImage uiImage15;
        private Resco.UIElements.UIImage uiImage16;
        private Resco.UIElements.UILabel uiLabel27;
        private Resco.UIElements.UILabel uiLabel95;
        private Resco.UIElements.UILabel uiLabel96;
        private Resco.UIElements.UIImage uiImage60;
        private Resco.UIElements.UILabel uiLabel102;
        private Resco.UIElements.UIImage uiImage25;
        private Resco.UIElements.UIImage uiImage56;
        private Resco.UIElements.UIImage uiImage57;
        private Resco.UIElements.UIImage uiImage58;
        private Resco.UIElements.UIImage uiImage59;
        private Resco.UIElements.UILabel uiLabel97;
        private Resco.UIElements.UILabel uiLabel98;
        private Resco.UIElements.UILabel uiLabel99;
        private Resco.UIElements.UILabel uiLabel100;
        private Resco.UIElements.UILabel uiLabel101;
        private Resco.UIElements.UIImage uiImage61;
        private Resco.UIElements.UIImage uiImage62;
        private Resco.UIElements.UIImage uiImage63;
        private Resco.UIElements.UIImage uiImage64;
        private Resco.UIElements.UILabel uiLabel103;
        private Resco.UIElements.UILabel uiLabel104;
        private Resco.UIElements.UILabel uiLabel105;
        private Resco.UIElements.UILabel uiLabel106;
        private Resco.UIElements.UIImage uiImage65;
        private Resco.UIElements.UILabel uiLabel107;
        private Resco.UIElements.UIImage uiImage66;
        private Resco.UIElements.UIImage uiImage67;
        private Resco.UIElements.UIImage uiImage68;
        private Resco.UIElements.UILabel uiLabel108;
        private Resco.UIElements.UILabel uiLabel109;
        private Resco.UIElements.UIImage uiImage69;
        private Resco.UIElements.UILabel uiLabel110;
        private Resco.UIElements.UIImage uiImage70;
        private Resco.UIElements.UILabel uiLabel111;
        private Resco.UIElements.UILabel uiLabel112;
        private Resco.UIElements.UIImage uiImage71;
        private Resco.UIElements.UILabel uiLabel113;
        private Resco.UIElements.UIImage uiImage72;

        #region Construction

        /// <summary>
        /// Each step needs the controls from InitializeComponent, and the tab alignment needs the
        /// width taken before ApplyResources runs. ApplyColors and ApplyScale come last, so they
        /// work on controls that already carry their final text and tab widths.
        /// </summary>
        public HelpForm()
        {
            // Must run first; every later step reads or changes controls that exist only after
            // this call.
            InitializeComponent();

            // Takes the designer-set CustomSize width of the first tab as the shared base; for
            // example, if it is 100, every tab is later aligned with 100. The Count guard avoids
            // indexing an empty collection, with 80 as the fallback. Because this is read before
            // ApplyResources, any change that call makes to the tab items does not affect the
            // base.
            var normalCount = tabControl1.TabPages.Count > 0 ? tabControl1.TabPages[0].TabItem.CustomSize.Width : 80;
            (new ResourceHandler(this)).ApplyResources();
            // Appends a space and the localized help menu string to whatever Text holds after
            // resources are applied. If Text were "AldeLin" it would become "AldeLin " followed by
            // the MENU_HELP string. Running it before ApplyResources could let that call replace
            // the text and drop the suffix.
            Text = Text + " " + Strings.MENU_HELP;

            // Walks every page, including the first one whose width supplied the base, so all tabs
            // receive the same argument.
            foreach (Resco.Controls.CommonControls.TabPage tab in tabControl1.TabPages)
            {
                // Runs after ApplyResources, so the tab text it works with is the localized text,
                // not the designer text.
                tab.AlignWidthToText(normalCount);
            }

            // Runs once the resource and alignment steps are done, on the fully built control
            // tree.
            ApplyColors();
            // The last step of construction, so any scaling it performs covers the widths set by
            // the alignment loop.
            ApplyScale();

        }

        #endregion
       
    }
}
