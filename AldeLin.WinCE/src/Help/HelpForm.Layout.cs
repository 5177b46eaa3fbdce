/*
 * Scales the help form's controls to the screen and, on Init, brings the help page for the calling
 * screen to the front. ApplyScale walks a fixed list of labels, images, check boxes, panels and
 * tab pages, page by page, passing each to ApplyLayout. It also resizes each tab's header through
 * GetScaledSize and the shared MNUserControl.Scale factor. Init records the requested HelpType and
 * reorders the tab control's pages so that page sits first and is selected. Both methods touch the
 * same tab pages: ApplyScale resizes their headers, and Init only changes their order and
 * selection.
 */
using AldeLin;
using Resco.Controls.CommonControls;
using Resco.Controls.OutlookControls;
using System.Windows.Forms;

namespace AldeLin.Help
{
    public partial class HelpForm : AldeLin.MNUserControl, IHelpView, AldeLin.IViewBase
    {
        /// <summary>
        /// Resizes controls for the current MNUserControl.Scale in a fixed order: loose labels
        /// first, then the tab toolbar, then for each page its header size and fonts, the page
        /// itself and the controls on it. A control added in the designer gets no scaling unless a
        /// matching ApplyLayout call is added here in its page's block.
        /// </summary>
        private void ApplyScale()
        {
            // These labels come before the tab control and sit outside every page block below.
            ApplyLayout(this.uiLabel25);
            ApplyLayout(this.uiLabel31);
            ApplyLayout(this.uiLabel92);
            ApplyLayout(this.uiLabel93);
            ApplyLayout(this.uiLabel97);
            ApplyLayout(this.uiLabel98);
            ApplyLayout(this.uiLabel99);
            ApplyLayout(this.uiLabel100);
            ApplyLayout(this.uiLabel101);

            // The toolbar size and each header's CustomSize are read back and passed through
            // GetScaledSize, so the new value depends on the size held at the moment of the call,
            // not on a fixed design value.
            this.tabControl1.ToolbarSize = GetScaledSize(this.tabControl1.ToolbarSize);
            this._ListTab.TabItem.CustomSize = GetScaledSize(this._ListTab.TabItem.CustomSize);
            // Fonts are built fresh from a 10 point base rather than from the current font. With
            // Scale at 1.5, both the focused and the normal header fonts become 15 point Arial
            // bold, whatever they held before. Each assignment creates its own Font instance.
            this._ListTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);
            this._ListTab.TabItem.Font = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);
            
            // The page itself takes the four-argument ApplyLayout overload, unlike the controls on
            // it, which use the one-argument form.
            ApplyLayout(this._ListTab, true, System.Drawing.FontStyle.Regular, false);
            // Controls on the list page, starting with its panel.
            ApplyLayout(this.uiElementPanelControl1);
            ApplyLayout(this.uiLabel1);
            ApplyLayout(this.uiImage1);
            ApplyLayout(this.uiLabel2);
            ApplyLayout(this.uiImage3);
            ApplyLayout(this.uiLabel4);
            ApplyLayout(this.uiImage4);
            ApplyLayout(this.uiImage5);
            ApplyLayout(this.uiLabel5);
            ApplyLayout(this.uiLabel6);
            ApplyLayout(this.uiImage6);
            ApplyLayout(this.uiImage7);
            ApplyLayout(this.uiLabel7);
            ApplyLayout(this.uiImage8);
            ApplyLayout(this.uiLabel8);
            ApplyLayout(this.uiImage9);
            ApplyLayout(this.uiLabel3);
            ApplyLayout(this.uiImage2);
            ApplyLayout(this.uiLabel9);
            ApplyLayout(this.uiImage10);
            ApplyLayout(this.uiLabel10);
            ApplyLayout(this.uiImage11);
            ApplyLayout(this.uiLabel11);
            ApplyLayout(this.uiLabel12);
            ApplyLayout(this.uiImage13);
            ApplyLayout(this.uiLabel14);
            ApplyLayout(this.uiLabel15);
            ApplyLayout(this.uiLabel16);
            ApplyLayout(this.uiLabel17);
            // Check boxes go through the same one-argument ApplyLayout as the labels and images.
            ApplyLayout(this.uiCheckBox1);
            ApplyLayout(this.uiCheckBox2);
            ApplyLayout(this.uiImage70);
            ApplyLayout(this.uiLabel111);

            // The card page header gets the same treatment as the list page: scaled CustomSize and
            // 10 point based bold fonts.
            this._CardTab.TabItem.CustomSize = GetScaledSize(this._CardTab.TabItem.CustomSize);
            this._CardTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);
            this._CardTab.TabItem.Font = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);

            ApplyLayout(this._CardTab, true, System.Drawing.FontStyle.Regular, false);
            // Controls on the card page, starting with its panel.
            ApplyLayout(this.uiElementPanelControl3);
            ApplyLayout(this.uiImage28);
            ApplyLayout(this.uiLabel30);
            ApplyLayout(this.uiImage27);
            ApplyLayout(this.uiLabel29);
            ApplyLayout(this.uiLabel28);
            ApplyLayout(this.uiImage26);
            ApplyLayout(this.uiLabel26);
            ApplyLayout(this.uiImage24);
            ApplyLayout(this.uiImage23);
            ApplyLayout(this.uiLabel24);
            ApplyLayout(this.uiImage22);
            ApplyLayout(this.uiLabel23);
            ApplyLayout(this.uiLabel20);
            ApplyLayout(this.uiImage17);
            ApplyLayout(this.uiLabel19);
            ApplyLayout(this.uiImage14);
            ApplyLayout(this.uiLabel18);
            ApplyLayout(this.uiLabel21);
            ApplyLayout(this.uiLabel22);
            ApplyLayout(this.uiLabel35);
            ApplyLayout(this.uiLabel36);
            ApplyLayout(this.uiLabel37);
            ApplyLayout(this.uiLabel38);
            ApplyLayout(this.uiLabel32);
            ApplyLayout(this.uiLabel34);
            ApplyLayout(this.uiLabel39);
            ApplyLayout(this.uiLabel40);
            ApplyLayout(this.uiLabel41);
            ApplyLayout(this.uiLabel42);
            ApplyLayout(this.uiLabel43);
            ApplyLayout(this.uiImage18);
            ApplyLayout(this.uiImage19);
            ApplyLayout(this.uiImage20);
            ApplyLayout(this.uiImage21);
            ApplyLayout(this.uiImage29);
            ApplyLayout(this.uiImage30);
            ApplyLayout(this.uiImage31);
            ApplyLayout(this.uiLabel33);
            ApplyLayout(this.uiLabel44);
            ApplyLayout(this.uiImage32);
            ApplyLayout(this.uiLabel45);
            ApplyLayout(this.uiLabel46);
            ApplyLayout(this.uiLabel47);
            ApplyLayout(this.uiLabel48);
            ApplyLayout(this.uiImage12);
            ApplyLayout(this.uiLabel13);
            ApplyLayout(this.uiImage15);
            ApplyLayout(this.uiImage16);
            ApplyLayout(this.uiLabel27);
            ApplyLayout(this.uiLabel95);
            ApplyLayout(this.uiLabel96);
            ApplyLayout(this.uiImage60);
            ApplyLayout(this.uiLabel102);
            ApplyLayout(this.uiImage61);
            ApplyLayout(this.uiImage62);
            ApplyLayout(this.uiImage63);
            ApplyLayout(this.uiImage64);
            ApplyLayout(this.uiLabel103);
            ApplyLayout(this.uiLabel104);
            ApplyLayout(this.uiLabel105);
            ApplyLayout(this.uiLabel106);
            ApplyLayout(this.uiImage65);
            ApplyLayout(this.uiLabel107);
            ApplyLayout(this.uiImage66);
            ApplyLayout(this.uiImage67);
            ApplyLayout(this.uiImage68);
            ApplyLayout(this.uiLabel108);
            ApplyLayout(this.uiLabel109);

            // The report page header is sized and given fonts the same way as the pages before it.
            this._ReportTab.TabItem.CustomSize = GetScaledSize(this._ReportTab.TabItem.CustomSize);
            this._ReportTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);
            this._ReportTab.TabItem.Font = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);

            ApplyLayout(this._ReportTab, true, System.Drawing.FontStyle.Regular, false);
            // Controls on the report page, starting with its panel.
            ApplyLayout(this.uiElementPanelControl4);
            ApplyLayout(this.uiLabel65);
            ApplyLayout(this.uiLabel64);
            ApplyLayout(this.uiImage45);
            ApplyLayout(this.uiLabel61);
            ApplyLayout(this.uiLabel58);
            ApplyLayout(this.uiImage42);
            ApplyLayout(this.uiLabel57);
            ApplyLayout(this.uiLabel56);
            ApplyLayout(this.uiLabel55);
            ApplyLayout(this.uiImage39);
            ApplyLayout(this.uiLabel54);
            ApplyLayout(this.uiImage38);
            ApplyLayout(this.uiLabel52);
            ApplyLayout(this.uiImage36);
            ApplyLayout(this.uiLabel50);
            ApplyLayout(this.uiImage33);
            ApplyLayout(this.uiLabel49);
            ApplyLayout(this.uiImage35);
            ApplyLayout(this.uiLabel53);
            ApplyLayout(this.uiImage43);
            ApplyLayout(this.uiLabel60);
            ApplyLayout(this.uiLabel62);
            ApplyLayout(this.uiImage41);
            ApplyLayout(this.uiLabel59);
            ApplyLayout(this.uiImage37);
            ApplyLayout(this.uiLabel63);
            ApplyLayout(this.uiImage44);
            ApplyLayout(this.uiLabel51);
            ApplyLayout(this.uiImage69);
            ApplyLayout(this.uiLabel110);

            // The sync page header follows the same pattern.
            this._SyncTab.TabItem.CustomSize = GetScaledSize(this._SyncTab.TabItem.CustomSize);
            this._SyncTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);
            this._SyncTab.TabItem.Font = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);

            ApplyLayout(this._SyncTab, true, System.Drawing.FontStyle.Regular, false);
            // Controls on the sync page, starting with its panel.
            ApplyLayout(this.uiElementPanelControl5);
            ApplyLayout(this.uiLabel66);
            ApplyLayout(this.uiImage46);
            ApplyLayout(this.uiImage48);
            ApplyLayout(this.uiLabel67);
            ApplyLayout(this.uiImage47);
            ApplyLayout(this.uiImage49);
            ApplyLayout(this.uiLabel68);
            ApplyLayout(this.uiLabel69);
            ApplyLayout(this.uiLabel70);
            ApplyLayout(this.uiLabel71);
            ApplyLayout(this.uiImage50);
            ApplyLayout(this.uiImage51);
            ApplyLayout(this.uiImage53);
            ApplyLayout(this.uiImage54);
            ApplyLayout(this.uiImage55);
            ApplyLayout(this.uiLabel72);
            ApplyLayout(this.uiLabel73);
            ApplyLayout(this.uiLabel74);
            ApplyLayout(this.uiLabel75);
            ApplyLayout(this.uiLabel76);
            ApplyLayout(this.uiImage52);
            ApplyLayout(this.uiLabel112);
            ApplyLayout(this.uiImage71);
            ApplyLayout(this.uiLabel113);

            // This image is scaled on its own, between the sync block and the settings header.
            ApplyLayout(this.uiImage72);

            // The settings page header follows the same pattern as the other four headers.
            this._SettingsTab.TabItem.CustomSize = GetScaledSize(this._SettingsTab.TabItem.CustomSize);
            this._SettingsTab.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);
            this._SettingsTab.TabItem.Font = new System.Drawing.Font("Arial", 10f * AldeLin.MNUserControl.Scale, System.Drawing.FontStyle.Bold);

            ApplyLayout(this._SettingsTab, true, System.Drawing.FontStyle.Regular, false);
            // Controls on the settings page, starting with its panel.
            ApplyLayout(this.uiElementPanelControl6);
            ApplyLayout(this.uiLabel77);
            ApplyLayout(this.uiLabel78);
            ApplyLayout(this.uiLabel79);
            ApplyLayout(this.uiLabel80);
            ApplyLayout(this.uiLabel81);
            ApplyLayout(this.uiLabel82);
            ApplyLayout(this.uiLabel83);
            ApplyLayout(this.uiLabel84);
            ApplyLayout(this.uiLabel85);
            ApplyLayout(this.uiLabel86);
            ApplyLayout(this.uiLabel87);
            ApplyLayout(this.uiLabel88);
            ApplyLayout(this.uiLabel89);
            ApplyLayout(this.uiLabel90);
            ApplyLayout(this.uiLabel91);
            ApplyLayout(this.uiLabel94);
            ApplyLayout(this.uiImage40);
            ApplyLayout(this.uiImage34);
            ApplyLayout(this.uiImage25);
            ApplyLayout(this.uiImage56);
            ApplyLayout(this.uiImage57);
            ApplyLayout(this.uiImage58);
            ApplyLayout(this.uiImage59);
        }

        /// <summary>
        /// Brings the help page for the calling screen to the front and selects it. Remove and
        /// Insert work on the page object, so the moved page always ends up first, but the first
        /// SelectedIndex in each case assumes the designer order List, Card, Report, Sync,
        /// Settings.
        /// </summary>
        /// <summary>
        /// The pages show the form's own images, and the card page lists its own toolbar items.
        /// </summary>
        public void Init(HelpType type, HelpImagePathes imagePathes, string cardSpecificToolbarItemsTitle, System.Collections.Generic.IEnumerable<HelpToolbarItem> cardSpecificToolbarItems)
        {
            // The type is stored before the switch, so it is set even when the default branch
            // leaves the pages untouched.
            this._Type = type;
            switch (this._Type)
            {
                // The list page is already first in designer order, so it is only selected, not
                // moved.
                case HelpType.List:
                    this.tabControl1.SelectedIndex = 0;
                    break;
                case HelpType.Card:
                    // First select the card page at its designer index, then move that page object
                    // to the front. Remove shifts the later pages down, and Insert places the card
                    // page at 0, so the final index 0 selects it again.
                    this.tabControl1.SelectedIndex = 1;
                    this.tabControl1.TabPages.Remove(this._CardTab);
                    this.tabControl1.TabPages.Insert(0, this._CardTab);
                    this.tabControl1.SelectedIndex = 0;
                    break;
                case HelpType.Report:
                    // Trace for Report, starting from List, Card, Report, Sync, Settings: index 2
                    // selects Report; Remove leaves List, Card, Sync, Settings; Insert gives
                    // Report, List, Card, Sync, Settings; and index 0 selects Report.
                    this.tabControl1.SelectedIndex = 2;
                    this.tabControl1.TabPages.Remove(this._ReportTab);
                    this.tabControl1.TabPages.Insert(0, this._ReportTab);
                    this.tabControl1.SelectedIndex = 0;
                    break;
                case HelpType.Sync:
                    // The sync page uses the same pattern at designer index 3. If Init ran again
                    // on a form whose pages had already been moved, this index would point at
                    // whatever page now sits there, though the final index 0 still lands on the
                    // sync page.
                    this.tabControl1.SelectedIndex = 3;
                    this.tabControl1.TabPages.Remove(this._SyncTab);
                    this.tabControl1.TabPages.Insert(0, this._SyncTab);
                    this.tabControl1.SelectedIndex = 0;
                    break;
                case HelpType.Settings:
                    // The settings page uses the same pattern at designer index 4, the last page
                    // in designer order.
                    this.tabControl1.SelectedIndex = 4;
                    this.tabControl1.TabPages.Remove(this._SettingsTab);
                    this.tabControl1.TabPages.Insert(0, this._SettingsTab);
                    this.tabControl1.SelectedIndex = 0;
                    break;
                // Any other HelpType value leaves the page order and the selection as they were.
                default:
                    break;
            }
        }
    }
}
