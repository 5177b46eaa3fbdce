/*
 * Shows shortcuts in a two-page tab control: a Local page for the current screen, with an extra
 * global section when isCard is set, and a Global page. InitializeComponent builds the pages,
 * lists and row templates. The constructor then applies colors and scale, clones one template per
 * list as a locked, tinted variant, and sizes the tab headers; this order fixes the template
 * indexes that Init relies on. Init clears and refills both lists, choosing each row's template
 * from whether the item is editable and has a key, and can remove the Local page. Button clicks in
 * either list pass the row's ShortcutItem to the callback given to SetAddOrRemoveShortcutClicked.
 */
using System;
using System.Collections.Generic;
using AldeLin.ViewModelController;
using AldeLin.Utils;
using Resco.Controls.CommonControls;
using Resco.Controls.AdvancedList;
using System.Drawing;
using AldeLin.Resources.Strings;
using AldeLin.Converters;

namespace AldeLin.Shortcut
{
    /// <summary>
    /// Shortcut list view with a Local tab (current screen, plus a global section on detail
    /// screens) and a Global tab. Row templates are chosen by index, so the template order set in
    /// InitializeComponent and the constructor must stay fixed.
    /// </summary>
    public class ShortcutUserControl : MNUserControl, IShortcutView
    {
        /// <summary>
        /// Callback for button clicks in both lists; it stays null until
        /// SetAddOrRemoveShortcutClicked is called, and OnButtonClicked does nothing while it is
        /// null.
        /// </summary>
        private Action<ShortcutItem> _AddOrRemoveShortcutAction;

        /// <summary>
        /// Used only as the Name of button cells in InitializeComponent; the image shown comes from
        /// ImageIndex, not from this name.
        /// </summary>
        private const string CELL_TEMPLATE_ID_INC_BUTTON_ID = "incButton";
        private const string CELL_TEMPLATE_ID_DEC_BUTTON_ID = "decButton";
        /// <summary>
        /// Lower bound for both tab headers when AlignWidthToText fits them to their text, set once
        /// in the constructor.
        /// </summary>
        int _MinTabWidth;

        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TabControl _Tab;
        private TabPage _TabLocal;
        private TabPage _TabGlobal;
        private AdvancedList _ListLocal;
        private AdvancedList _ListGlobal;
        private RowTemplate rowTemplate1;
        private ButtonCell buttonCell3;
        private ButtonCell buttonCell4;
        private TextCell textCell3;
        private RowTemplate rowTemplate2;
        private ButtonCell buttonCell1;
        private ButtonCell buttonCell2;
        private TextCell textCell4;
        private Resco.Controls.ImageListEx _IncDecImageList;
        private RowTemplate rowTemplate3;
        private ButtonCell buttonCell5;
        private RowTemplate rowTemplate4;
        private TextCell textCell7;
        private ButtonCell buttonCell6;
        private TextCell textCell8;
        private ButtonCell buttonCell7;
        private ButtonCell buttonCell8;
        private TextCell textCell1;
        private TextCell textCell5;
        private TextCell textCell2;
        private TextCell textCell6;
        private RowTemplate rowTemplate5;
        private TextCell textCell9;

        public ShortcutUserControl()
        {
            // Must run first, because every later step reads or changes the controls and templates
            // it creates.
            InitializeComponent();
            this.ApplyColors();
            this.ApplyScale();
            // Read after ApplyScale, so the minimum is the scaled designer width (120 at Scale 1,
            // 240 at Scale 2).
            _MinTabWidth = _TabLocal.TabItem.CustomSize.Width;
            // Tints the name text of locked rows in both cloned templates below.
            MNColor iconBgColor = new MNColor(MNColorType.CardDisabledCaption);

            // Must follow ApplyColors and ApplyScale so the clone inherits the scaled sizes and
            // colors. This becomes global template index 2, used for non-editable rows: name
            // tinted, delete button (cell 2 in this template) hidden.
            _ListGlobal.Templates.Add(rowTemplate1.Clone());
            // Index 2 exists here because InitializeComponent adds exactly two templates to the
            // global list before this clone.
            _ListGlobal.Templates[2].CellTemplates[0].ForeColor = MNColorToColorConverter.Convert(iconBgColor);
            _ListGlobal.Templates[2].CellTemplates[2].Visible = false;

            // Becomes local template index 3, because index 2 is the card-global header. Here the
            // delete button is cell 1, since rowTemplate3 orders its cells differently from
            // rowTemplate1.
            _ListLocal.Templates.Add(rowTemplate3.Clone());
            _ListLocal.Templates[3].CellTemplates[0].ForeColor = MNColorToColorConverter.Convert(iconBgColor);
            _ListLocal.Templates[3].CellTemplates[1].Visible = false;

            ApplyResources();
            // Fitted after ApplyResources, with _MinTabWidth as the lower bound.
            _TabGlobal.AlignWidthToText(_MinTabWidth);

        }

        /// <summary>
        /// Reads the current sizes and locations and writes back scaled ones, so it is meant to run
        /// once, from the constructor, before _MinTabWidth and the template clones take its
        /// results.
        /// </summary>
        private void ApplyScale()
        {
            ApplyTemplateTextCellScale(textCell1, System.Drawing.FontStyle.Bold);
            ApplyTemplateTextCellScale(textCell3, System.Drawing.FontStyle.Bold);
            ApplyTemplateTextCellScale(textCell5, System.Drawing.FontStyle.Bold);
            ApplyTemplateTextCellScale(textCell7, System.Drawing.FontStyle.Bold);
            ApplyTemplateTextCellScale(textCell9, System.Drawing.FontStyle.Bold);

            // Key column fonts are set directly rather than scaled from the designer font, e.g. 7
            // × 2 = 14 pt at Scale 2.
            textCell2.TextFont = new System.Drawing.Font("Tahoma", 7F * Scale, System.Drawing.FontStyle.Regular);
            textCell4.TextFont = new System.Drawing.Font("Tahoma", 7F * Scale, System.Drawing.FontStyle.Regular);
            textCell6.TextFont = new System.Drawing.Font("Tahoma", 7F * Scale, System.Drawing.FontStyle.Regular);
            textCell8.TextFont = new System.Drawing.Font("Tahoma", 7F * Scale, System.Drawing.FontStyle.Regular);

            // Must come after ApplyTemplateTextCellScale(textCell9, ...) above, which it overrides
            // with a regular header font.
            textCell9.TextFont = new System.Drawing.Font("Arial", 10F * Scale, System.Drawing.FontStyle.Regular);


            // Key cells are anchored right, so they are placed relative to the tab's right edge.
            textCell2.Location = GetScaledLocationFromRight(_Tab.Size.Width, textCell2.Location);
            textCell4.Location = GetScaledLocationFromRight(_Tab.Size.Width, textCell4.Location);
            textCell6.Location = GetScaledLocationFromRight(_Tab.Size.Width, textCell6.Location);
            textCell8.Location = GetScaledLocationFromRight(_Tab.Size.Width, textCell8.Location);
            textCell9.Location = GetScaledLocationFromRight(_Tab.Size.Width, textCell9.Location);


            // Key cells and the header cell get their size scaled after their right-relative
            // location, matching the designer pairs such as textCell2 at (170, 10) with size
            // 30x14.
            textCell2.Size = GetScaledSize(textCell2.Size);
            textCell4.Size = GetScaledSize(textCell4.Size);
            textCell6.Size = GetScaledSize(textCell6.Size);
            textCell8.Size = GetScaledSize(textCell8.Size);
            textCell9.Size = GetScaledSize(textCell9.Size);

            // button cells
            ApplyTemplateButtonCellScaleFromRight(buttonCell1, _Tab.Size.Width);
            ApplyTemplateButtonCellScaleFromRight(buttonCell2, _Tab.Size.Width);
            ApplyTemplateButtonCellScaleFromRight(buttonCell3, _Tab.Size.Width);
            ApplyTemplateButtonCellScaleFromRight(buttonCell4, _Tab.Size.Width);
            ApplyTemplateButtonCellScaleFromRight(buttonCell5, _Tab.Size.Width);
            ApplyTemplateButtonCellScaleFromRight(buttonCell6, _Tab.Size.Width);
            ApplyTemplateButtonCellScaleFromRight(buttonCell7, _Tab.Size.Width);
            ApplyTemplateButtonCellScaleFromRight(buttonCell8, _Tab.Size.Width);

            // Cast before multiplying: at Scale 2 the images are 128x128.
            _IncDecImageList.ImageSize = new Size(64 * (int)Scale, 64 * (int)Scale);

            // Scales the tab strip height, which the designer sets to 26, together with the header
            // sizes below.
            _Tab.ToolbarSize = GetScaledSize(_Tab.ToolbarSize);
            ApplyLayout(_TabLocal, true, System.Drawing.FontStyle.Regular, false);
            ApplyLayout(_TabGlobal, true, System.Drawing.FontStyle.Regular, false);
            _TabLocal.TabItem.CustomSize = GetScaledSize(_TabLocal.TabItem.CustomSize);
            // Normal and focused fonts are the same size, so a header does not change width when
            // selected; at Scale 2 both are 20 pt.
            _TabLocal.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F * Scale, System.Drawing.FontStyle.Bold);
            _TabLocal.TabItem.Font = new System.Drawing.Font("Arial", 10F * Scale, System.Drawing.FontStyle.Bold);
            _TabGlobal.TabItem.CustomSize = GetScaledSize(_TabGlobal.TabItem.CustomSize);
            _TabGlobal.TabItem.FocusedFont = new System.Drawing.Font("Arial", 10F * Scale, System.Drawing.FontStyle.Bold);
            _TabGlobal.TabItem.Font = new System.Drawing.Font("Arial", 10F * Scale, System.Drawing.FontStyle.Bold);

            //set cell size
            ApplyTemplateScale(rowTemplate1);
            ApplyTemplateScale(rowTemplate2);
            ApplyTemplateScale(rowTemplate3);
            ApplyTemplateScale(rowTemplate4);
            ApplyTemplateScale(rowTemplate5);
        }
     
        /// <summary>
        /// Rebuilds both lists from the given items and may drop the Local page. Global rows use
        /// templates 0, 1 and 2; local rows use 0, 1 and the locked template 3, plus header
        /// template 2 on detail screens. Each data row keeps its ShortcutItem in Tag for
        /// OnButtonClicked.
        /// </summary>
        public void Init(string localTitle, List<ShortcutItem> globalShortcuts, List<ShortcutItem> listShortcuts, List<ShortcutItem> cardShortcuts, List<ShortcutItem> cardGlobalShortcuts, bool isCard, string addImagePath, string deleteImagePath)
        {
            // When both lists are given, listShortcuts wins. When both are null, the Local tab is
            // dropped below.
            var shortcuts = (listShortcuts == null) ? cardShortcuts : listShortcuts;
            // Scroll positions are kept across the clear and refill, so a refresh after add or
            // remove does not jump to the top.
            var gsp = _ListGlobal.ScrollPos;
            var lsp = _ListLocal.ScrollPos;
            // Deferring redraw on both lists until the EndUpdate calls in finally hides the
            // clear-then-refill from the user.
            _ListGlobal.BeginUpdate();
            _ListLocal.BeginUpdate();
            try
            {
                // Also removes the designer's sample rows on the first call.
                _ListGlobal.DataRows.Clear();
                _ListLocal.DataRows.Clear();

                // globalShortcuts must not be null. Editable rows with a key use template 0
                // (delete button), editable rows without a key use 1 ("..." button), and all other
                // rows use the locked template.
                foreach (var shortcut in globalShortcuts)
                {
                    var key = shortcut.ShortcutKey;
                    // Maps array position 0 to the column the name cells bind to and position 1 to
                    // the key cells, so the data array below must keep this order.
                    var columns = new Mapping("NameColId", "KeyColId");
                    // ShortcutKey is nullable; a missing key shows as an empty key column.
                    string keyText = (key != null) ? MNPlatform.Inst.GetKeyText(key.Value) : string.Empty;
                    // Example: an editable item with no key gets template 1 with the "..." button,
                    // while a non-editable item gets template 2 whatever its key.
                    var templateIndex = shortcut.IsEditable ? (key != null ? 0 : 1) : 2;
                    // The index is passed for both the normal and the selected template, so
                    // selecting a row does not switch its layout.
                    _ListGlobal.DataRows.Add(new Row(templateIndex, templateIndex, new[] { shortcut.VisibleValue, keyText }, columns) { Tag = shortcut });
                }

                // Taken only when both listShortcuts and cardShortcuts are null.
                if (shortcuts == null)
                {
                    // The count check makes repeated Init calls remove only the Local page, never
                    // Global. Global is selected first so the selected page is not the one being
                    // removed.
                    if (_Tab.TabPages.Count == 2)
                    {
                        _Tab.SelectedIndex = 1;
                        _Tab.TabPages.RemoveAt(0);
                    }
                    // The finally block still restores scroll and ends both updates on this path.
                    return;
                }
                // Refit on every call, so a longer title widens the Local header, but never below
                // _MinTabWidth.
                _TabLocal.Text = localTitle;
                _TabLocal.AlignWidthToText(_MinTabWidth);

                foreach (var shortcut in shortcuts)
                {
                    var key = shortcut.ShortcutKey;
                    var columns = new Mapping("NameColId", "KeyColId");
                    string keyText = (key != null) ? MNPlatform.Inst.GetKeyText(key.Value) : string.Empty;
                    // Locked local rows use 3, not 2, because template 2 in this list is the
                    // header.
                    var templateIndex = shortcut.IsEditable ? (key != null ? 0 : 1) : 3;
                    _ListLocal.DataRows.Add(new Row(templateIndex, templateIndex, new[] { shortcut.VisibleValue, keyText }, columns) { Tag = shortcut });
                }

                // The global section is appended after all local rows, under its own header.
                if (isCard)
                {
                    // Header row. It has no Tag and no button, so it never reaches
                    // OnButtonClicked.
                    _ListLocal.DataRows.Add(new Row(2, 2, new [] { Strings.SHORTCUT_TITLE_GLOBAL }, new Mapping("cardGlobal")));
                    // cardGlobalShortcuts must not be null when isCard is true.
                    foreach (var shortcut in cardGlobalShortcuts)
                    {
                        var key = shortcut.ShortcutKey;
                        var columns = new Mapping("NameColId", "KeyColId");
                        string keyText = (key != null) ? MNPlatform.Inst.GetKeyText(key.Value) : string.Empty;
                        var templateIndex = shortcut.IsEditable ? (key != null ? 0 : 1) : 3;
                        _ListLocal.DataRows.Add(new Row(templateIndex, templateIndex, new[] { shortcut.VisibleValue, keyText }, columns) { Tag = shortcut });
                    }
                }
            }
            finally
            {
                // Scroll positions are put back before EndUpdate, so the restored positions are in
                // place when each list redraws.
                _ListGlobal.ScrollPos = gsp;
                _ListLocal.ScrollPos = lsp;
                _ListGlobal.EndUpdate();
                _ListLocal.EndUpdate();
            }
        }

        /// <summary>
        /// Replaces any earlier callback; passing null turns button clicks off again.
        /// </summary>
        public void SetAddOrRemoveShortcutClicked(Action<ShortcutItem> shortcutAction)
        {
            _AddOrRemoveShortcutAction = shortcutAction;
        }

        /// <summary>
        /// Shared by both lists for delete and "..." buttons alike. The callback decides whether to
        /// add or remove, based on the row's ShortcutItem. Clicks are ignored until
        /// SetAddOrRemoveShortcutClicked is called.
        /// </summary>
        private void OnButtonClicked(object sender, CellEventArgs e)
        {
            if (_AddOrRemoveShortcutAction != null)
            {                
                // Every row that has a button was added by Init with a ShortcutItem Tag, so the
                // cast holds for any click that reaches this line.
                _AddOrRemoveShortcutAction((ShortcutItem)e.DataRow.Tag);
            }
        }

        /// <summary>
        /// Replaces the designer's fixed colors with theme colors and runs from the constructor
        /// before ApplyScale and before the template clones, which copy these colors.
        /// </summary>
        private void ApplyColors()
        {
            // Normal and selected fore colors are equal, so a name keeps its color when its row is
            // selected.
            textCell1.ForeColor = textCell1.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);
            textCell5.ForeColor = textCell5.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);

            textCell3.ForeColor = textCell3.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);

            // Local is the selected page at start (designer SelectedIndex 0), so it gets the
            // selected header color, and Global gets Separator as the unselected one.
            _TabLocal.TabItem.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            _TabLocal.TabItem.FocusedColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);

            _ListLocal.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            // Row templates use the same background as their list, so rows and empty list area
            // look the same.
            rowTemplate3.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            // Pressed color for the delete button; the clone made in the constructor copies it.
            buttonCell5.PressedBackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);

            rowTemplate4.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            textCell7.ForeColor = textCell7.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);
            buttonCell7.PressedBackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);

            //Global
            _TabGlobal.TabItem.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.Separator);
            // Focused color matches the selected background that Tab_SelectedIndexChanging gives a
            // header.
            _TabGlobal.TabItem.FocusedColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);

            _ListGlobal.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            rowTemplate1.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            buttonCell4.PressedBackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);

            rowTemplate2.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            buttonCell1.PressedBackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);
            buttonCell8.PressedBackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);
            
            rowTemplate5.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder);
            textCell9.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ExtraActionColor);
        }

        /// <summary>
        /// Runs before the selection changes, so e.NewIndex is used rather than SelectedIndex. It
        /// loops over the current page count, so it still works after the Local page has been
        /// removed.
        /// </summary>
        private void Tab_SelectedIndexChanging(object sender, SelectionChaningEventArgs e)
        {
            for (int i = 0; i < _Tab.TabPages.Count; ++i)
            {
                // Example: with two pages and e.NewIndex 1, page 0 gets Separator and page 1 gets
                // DialogBorder.
                _Tab.TabPages[i].TabItem.BackColor = i == e.NewIndex
                    ? GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.DialogBorder)
                    : GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.Separator);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only managed components are released when disposing is true; the base class handles
            // the rest.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the tab control, both lists and their row templates. Templates are added to each
        /// list in the order that gives their indexes: global 0 and 1 with delete and "...", local
        /// 0 with delete, 1 with "...", 2 as header. The constructor's clones come after these.
        /// Both lists send ButtonClick to OnButtonClicked, and SelectedIndexChanging is wired to
        /// Tab_SelectedIndexChanging.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShortcutUserControl));
            this.textCell3 = new TextCell();
            this.textCell4 = new TextCell();
            this._Tab = new TabControl();
            this._TabLocal = new TabPage();
            this._ListLocal = new AdvancedList();
            this.rowTemplate3 = new RowTemplate();
            this.buttonCell5 = new ButtonCell();
            this._IncDecImageList = new Resco.Controls.ImageListEx();
            this.rowTemplate4 = new RowTemplate();
            this.textCell7 = new TextCell();
            this.buttonCell6 = new ButtonCell();
            this.buttonCell7 = new ButtonCell();
            this.textCell8 = new TextCell();
            this._TabGlobal = new TabPage();
            this._ListGlobal = new AdvancedList();
            this.rowTemplate1 = new RowTemplate();
            this.buttonCell4 = new ButtonCell();
            this.rowTemplate2 = new RowTemplate();
            this.buttonCell1 = new ButtonCell();
            this.buttonCell8 = new ButtonCell();
            this.buttonCell2 = new ButtonCell();
            this.buttonCell3 = new ButtonCell();
            this.textCell1 = new TextCell();
            this.textCell2 = new TextCell();
            this.textCell5 = new TextCell();
            this.textCell6 = new TextCell();
            this.rowTemplate5 = new RowTemplate();
            this.textCell9 = new TextCell();
            ((System.ComponentModel.ISupportInitialize)(this._Tab)).BeginInit();
            this._Tab.SuspendLayout();
            this._TabLocal.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._IncDecImageList)).BeginInit();
            this._TabGlobal.SuspendLayout();
            this.SuspendLayout();
            // 
            // textCell1
            // 
            this.textCell1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textCell1.CellSource.ColumnName = "NameColId";
            this.textCell1.CustomizeCell = true;
            this.textCell1.DesignName = "textCell1";
            this.textCell1.ForeColor = Color.FromArgb(34, 125, 175);
            this.textCell1.Location = new Point(0, 8);
            this.textCell1.Name = "textCell1";
            this.textCell1.SelectedBackColor = Color.Transparent;
            this.textCell1.SelectedForeColor = Color.FromArgb(34, 125, 175);
            this.textCell1.Size = new Size(170, 16);
            this.textCell1.TextFont = new Font("Tahoma", 8F, FontStyle.Bold);
            // 
            // textCell2
            // 
            this.textCell2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.textCell2.CellSource.ColumnName = "KeyColId";
            this.textCell2.CustomizeCell = true;
            this.textCell2.DesignName = "textCell2";
            this.textCell2.Location = new Point(170, 10);
            this.textCell2.Name = "textCell2";
            this.textCell2.Size = new Size(30, 14);
            this.textCell2.TextFont = new Font("Tahoma", 7F, FontStyle.Regular);
            // 
            // textCell5
            // 
            this.textCell5.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textCell5.CellSource.ColumnName = "NameColId";
            this.textCell5.CustomizeCell = true;
            this.textCell5.DesignName = "textCell5";
            this.textCell5.ForeColor = Color.FromArgb(34, 125, 175);
            this.textCell5.Location = new Point(0, 8);
            this.textCell5.Name = "textCell1";
            this.textCell5.SelectedBackColor = Color.Transparent;
            this.textCell5.SelectedForeColor = Color.FromArgb(34, 125, 175);
            this.textCell5.Size = new Size(170, 16);
            this.textCell5.TextFont = new Font("Tahoma", 8F, FontStyle.Bold);
            // 
            // textCell6
            // 
            this.textCell6.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.textCell6.CellSource.ColumnName = "KeyColId";
            this.textCell6.CustomizeCell = true;
            this.textCell6.DesignName = "textCell6";
            this.textCell6.Location = new Point(170, 10);
            this.textCell6.Name = "textCell6";
            this.textCell6.Size = new Size(30, 14);
            this.textCell6.TextFont = new Font("Tahoma", 7F, FontStyle.Regular);
            // 
            // textCell3
            // 
            this.textCell3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textCell3.CellSource.ColumnName = "NameColId";
            this.textCell3.CustomizeCell = true;
            this.textCell3.DesignName = "textCell3";
            this.textCell3.ForeColor = Color.FromArgb(34, 125, 175);
            this.textCell3.Location = new Point(0, 8);
            this.textCell3.Name = "textCell3";
            this.textCell3.SelectedBackColor = Color.Transparent;
            this.textCell3.SelectedForeColor = Color.FromArgb(34, 125, 175);
            this.textCell3.Size = new Size(170, 16);
            this.textCell3.TextFont = new Font("Tahoma", 8F, FontStyle.Bold);
            // 
            // textCell4
            // 
            this.textCell4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.textCell4.CellSource.ColumnName = "KeyColId";
            this.textCell4.CustomizeCell = true;
            this.textCell4.DesignName = "textCell4";
            this.textCell4.Location = new Point(170, 10);
            this.textCell4.Name = "textCell4";
            this.textCell4.Size = new Size(30, 14);
            this.textCell4.TextFont = new Font("Tahoma", 7F, FontStyle.Regular);
            // 
            // _Tab
            // 
            this._Tab.BackColor = Color.FromArgb(51, 51, 51);
            this._Tab.Dock = System.Windows.Forms.DockStyle.Fill;
            this._Tab.Location = new Point(0, 0);
            this._Tab.Name = "_Tab";
            this._Tab.SelectedIndex = 0;
            this._Tab.Size = new Size(240, 320);
            this._Tab.StretchBackgroundImage = true;
            this._Tab.TabIndex = 0;
            this._Tab.TabPages.Add(this._TabLocal);
            this._Tab.TabPages.Add(this._TabGlobal);
            this._Tab.Text = "tabControl1";
            this._Tab.ToolbarSize = new Size(240, 26);
            this._Tab.SelectedIndexChanging += new SelectionChangingEventHandler(this.Tab_SelectedIndexChanging);
            // 
            // _TabLocal
            // 
            this._TabLocal.BackColor = Color.White;
            this._TabLocal.Controls.Add(this._ListLocal);
            this._TabLocal.Location = new Point(0, 0);
            this._TabLocal.Name = "_TabLocal";
            this._TabLocal.Size = new Size(240, 294);
            this._TabLocal.TabItem.BackColor = Color.FromArgb(225, 242, 251);
            this._TabLocal.TabItem.CustomSize = new Size(120, 26);
            this._TabLocal.TabItem.FocusedColor = Color.FromArgb(225, 242, 251);
            this._TabLocal.TabItem.FocusedFont = new Font("Arial", 10F, FontStyle.Bold);
            this._TabLocal.TabItem.Font = new Font("Arial", 10F, FontStyle.Bold);
            this._TabLocal.TabItem.ForeColor = Color.White;
            this._TabLocal.TabItem.ImageDefault = ImageHelper.GetResourceImage("Resources.help_topic_select");
            this._TabLocal.TabItem.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.help_topic_select");
            this._TabLocal.TabItem.ItemSizeType = ToolbarItemSizeType.Custom;
            this._TabLocal.TabItem.Name = "_TabLocal";
            this._TabLocal.TabItem.StretchImage = true;
            this._TabLocal.TabItem.Text = "Local";
            this._TabLocal.Tag = "HELP_TITLE_LIST";
            // 
            // _ListLocal
            // 
            this._ListLocal.BackColor = Color.FromArgb(225, 242, 251);
            this._ListLocal.DataRows.Clear();
            this._ListLocal.DataRows.Add(new Row(1, 0, -1, -1, new string[] {
                resources.GetString("_ListLocal.DataRows"),
                resources.GetString("_ListLocal.DataRows1")}));
            this._ListLocal.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ListLocal.GridColor = Color.FromArgb(171, 171, 171);
            this._ListLocal.Location = new Point(0, 0);
            this._ListLocal.Name = "_ListLocal";
            this._ListLocal.Size = new Size(240, 294);
            this._ListLocal.TabIndex = 5;
            this._ListLocal.Templates.Add(this.rowTemplate3);
            this._ListLocal.Templates.Add(this.rowTemplate4);
            this._ListLocal.Templates.Add(this.rowTemplate5);
            this._ListLocal.TouchScrolling = true;
            this._ListLocal.ButtonClick += new ButtonEventHandler(this.OnButtonClicked);
            // 
            // rowTemplate3
            // 
            this.rowTemplate3.BackColor = Color.FromArgb(225, 242, 251);
            this.rowTemplate3.CellTemplates.Add(this.textCell5);
            this.rowTemplate3.CellTemplates.Add(this.buttonCell5);
            this.rowTemplate3.CellTemplates.Add(this.textCell6);
            this.rowTemplate3.ForeColor = Color.Black;
            this.rowTemplate3.Height = 32;
            this.rowTemplate3.Name = "rowTemplate3";
            // 
            // buttonCell5
            // 
            this.buttonCell5.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCell5.AutoResizeImage = true;
            this.buttonCell5.AutoTransparent = true;
            this.buttonCell5.BorderColor = Color.Transparent;
            this.buttonCell5.CellSource.ConstantData = "1";
            this.buttonCell5.DesignName = "buttonCell5";
            this.buttonCell5.ImageIndex = 1;
            this.buttonCell5.ImageList = this._IncDecImageList;
            this.buttonCell5.Location = new Point(200, 0);
            this.buttonCell5.Name = CELL_TEMPLATE_ID_DEC_BUTTON_ID;
            this.buttonCell5.PressedBackColor = Color.FromArgb(34, 125, 175);
            this.buttonCell5.PressedBorderColor = Color.Transparent;
            this.buttonCell5.Selectable = true;
            this.buttonCell5.Size = new Size(32, 32);
            // 
            // _IncDecImageList
            // 
            this._IncDecImageList.AutoScaleDimensions = new SizeF(96F, 96F);
            this._IncDecImageList.Images.Add(ImageHelper.GetResourceImage("Resources.increase"));
            this._IncDecImageList.Images.Add(ImageHelper.GetResourceImage("Resources.delete"));
            this._IncDecImageList.ImageSize = new Size(64, 64);
            // 
            // rowTemplate4
            // 
            this.rowTemplate4.BackColor = Color.FromArgb(225, 242, 251);
            this.rowTemplate4.CellTemplates.Add(this.textCell7);
            this.rowTemplate4.CellTemplates.Add(this.buttonCell6);
            this.rowTemplate4.CellTemplates.Add(this.buttonCell7);
            this.rowTemplate4.CellTemplates.Add(this.textCell8);
            this.rowTemplate4.ForeColor = Color.Black;
            this.rowTemplate4.Height = 32;
            this.rowTemplate4.Name = "rowTemplate4";
            // 
            // textCell7
            // 
            this.textCell7.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textCell7.CellSource.ColumnName = "NameColId";
            this.textCell7.CustomizeCell = true;
            this.textCell7.DesignName = "textCell7";
            this.textCell7.ForeColor = Color.FromArgb(34, 125, 175);
            this.textCell7.Location = new Point(0, 8);
            this.textCell7.Name = "textCell3";
            this.textCell7.SelectedBackColor = Color.Transparent;
            this.textCell7.SelectedForeColor = Color.FromArgb(34, 125, 175);
            this.textCell7.Size = new Size(170, 16);
            this.textCell7.TextFont = new Font("Tahoma", 8F, FontStyle.Bold);
            // 
            // buttonCell6
            // 
            this.buttonCell6.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCell6.AutoResizeImage = true;
            this.buttonCell6.AutoTransparent = true;
            this.buttonCell6.BorderColor = Color.Transparent;
            this.buttonCell6.CellSource.ConstantData = "0";
            this.buttonCell6.DesignName = "buttonCell6";
            this.buttonCell6.ImageIndex = 0;
            this.buttonCell6.ImageList = this._IncDecImageList;
            this.buttonCell6.Location = new Point(200, 0);
            this.buttonCell6.Name = CELL_TEMPLATE_ID_INC_BUTTON_ID;
            this.buttonCell6.PressedBackColor = Color.Transparent;
            this.buttonCell6.PressedBorderColor = Color.Transparent;
            this.buttonCell6.Selectable = true;
            this.buttonCell6.Size = new Size(32, 32);
            this.buttonCell6.Visible = false;
            // 
            // buttonCell7
            // 
            this.buttonCell7.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCell7.BorderColor = Color.Transparent;
            this.buttonCell7.DesignName = "buttonCell7";
            this.buttonCell7.ForeColor = Color.Black;
            this.buttonCell7.Location = new Point(200, 2);
            this.buttonCell7.PressedBackColor = Color.FromArgb(34, 125, 175);
            this.buttonCell7.PressedBorderColor = Color.Transparent;
            this.buttonCell7.Selectable = true;
            this.buttonCell7.Size = new Size(29, 29);
            this.buttonCell7.Text = "...";
            this.buttonCell7.TextAlignment = Alignment.BottomRight;
            this.buttonCell7.TextFont = new Font("Tahoma", 16F, FontStyle.Bold);
            // 
            // textCell8
            // 
            this.textCell8.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.textCell8.CellSource.ColumnName = "KeyColId";
            this.textCell8.CustomizeCell = true;
            this.textCell8.DesignName = "textCell8";
            this.textCell8.Location = new Point(170, 10);
            this.textCell8.Name = "textCell4";
            this.textCell8.Size = new Size(30, 14);
            this.textCell8.TextFont = new Font("Tahoma", 7F, FontStyle.Regular);
            // 
            // _TabGlobal
            // 
            this._TabGlobal.BackColor = Color.White;
            this._TabGlobal.Controls.Add(this._ListGlobal);
            this._TabGlobal.Location = new Point(0, 0);
            this._TabGlobal.Name = "_TabGlobal";
            this._TabGlobal.Size = new Size(240, 294);
            this._TabGlobal.TabItem.BackColor = Color.FromArgb(34, 125, 175);
            this._TabGlobal.TabItem.CustomSize = new Size(120, 26);
            this._TabGlobal.TabItem.FocusedColor = Color.FromArgb(225, 242, 251);
            this._TabGlobal.TabItem.FocusedFont = new Font("Arial", 10F, FontStyle.Bold);
            this._TabGlobal.TabItem.Font = new Font("Arial", 10F, FontStyle.Bold);
            this._TabGlobal.TabItem.ForeColor = Color.White;
            this._TabGlobal.TabItem.ImageDefault = ImageHelper.GetResourceImage("Resources.help_topic_select");
            this._TabGlobal.TabItem.ImageDefaultVGA = ImageHelper.GetResourceImage("Resources.help_topic_select");
            this._TabGlobal.TabItem.ItemSizeType = ToolbarItemSizeType.Custom;
            this._TabGlobal.TabItem.Name = "_TabGlobal";
            this._TabGlobal.TabItem.StretchImage = true;
            this._TabGlobal.TabItem.Text = "Global";
            this._TabGlobal.Tag = "SHORTCUT_TITLE_GLOBAL";
            // 
            // _ListGlobal
            // 
            this._ListGlobal.BackColor = Color.FromArgb(225, 242, 251);
            this._ListGlobal.DataRows.Clear();
            this._ListGlobal.DataRows.Add(new Row(1, 0, -1, -1, new string[] {
                resources.GetString("_ListGlobal.DataRows"),
                resources.GetString("_ListGlobal.DataRows1")}));
            this._ListGlobal.Dock = System.Windows.Forms.DockStyle.Fill;
            this._ListGlobal.GridColor = Color.FromArgb(171, 171, 171);
            this._ListGlobal.Location = new Point(0, 0);
            this._ListGlobal.Name = "_ListGlobal";
            this._ListGlobal.Size = new Size(240, 294);
            this._ListGlobal.TabIndex = 5;
            this._ListGlobal.Templates.Add(this.rowTemplate1);
            this._ListGlobal.Templates.Add(this.rowTemplate2);
            this._ListGlobal.TouchScrolling = true;
            this._ListGlobal.ButtonClick += new ButtonEventHandler(this.OnButtonClicked);
            // 
            // rowTemplate1
            // 
            this.rowTemplate1.BackColor = Color.FromArgb(225, 242, 251);
            this.rowTemplate1.CellTemplates.Add(this.textCell1);
            this.rowTemplate1.CellTemplates.Add(this.textCell2);
            this.rowTemplate1.CellTemplates.Add(this.buttonCell4);
            this.rowTemplate1.ForeColor = Color.Black;
            this.rowTemplate1.Height = 32;
            this.rowTemplate1.Name = "rowTemplate1";
            // 
            // buttonCell4
            // 
            this.buttonCell4.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCell4.AutoResizeImage = true;
            this.buttonCell4.AutoTransparent = true;
            this.buttonCell4.BorderColor = Color.Transparent;
            this.buttonCell4.CellSource.ConstantData = "1";
            this.buttonCell4.DesignName = "buttonCell4";
            this.buttonCell4.ImageIndex = 1;
            this.buttonCell4.ImageList = this._IncDecImageList;
            this.buttonCell4.Location = new Point(200, 0);
            this.buttonCell4.Name = CELL_TEMPLATE_ID_DEC_BUTTON_ID;
            this.buttonCell4.PressedBackColor = Color.FromArgb(34, 125, 175);
            this.buttonCell4.PressedBorderColor = Color.Transparent;
            this.buttonCell4.Selectable = true;
            this.buttonCell4.Size = new Size(32, 32);
            // 
            // rowTemplate2
            // 
            this.rowTemplate2.BackColor = Color.FromArgb(225, 242, 251);
            this.rowTemplate2.CellTemplates.Add(this.textCell3);
            this.rowTemplate2.CellTemplates.Add(this.textCell4);
            this.rowTemplate2.CellTemplates.Add(this.buttonCell1);
            this.rowTemplate2.CellTemplates.Add(this.buttonCell8);
            this.rowTemplate2.ForeColor = Color.Black;
            this.rowTemplate2.Height = 32;
            this.rowTemplate2.Name = "rowTemplate2";
            // 
            // buttonCell1
            // 
            this.buttonCell1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCell1.AutoResizeImage = true;
            this.buttonCell1.AutoTransparent = true;
            this.buttonCell1.BorderColor = Color.Transparent;
            this.buttonCell1.CellSource.ConstantData = "0";
            this.buttonCell1.DesignName = "buttonCell1";
            this.buttonCell1.ImageIndex = 0;
            this.buttonCell1.ImageList = this._IncDecImageList;
            this.buttonCell1.Location = new Point(200, 0);
            this.buttonCell1.Name = CELL_TEMPLATE_ID_INC_BUTTON_ID;
            this.buttonCell1.PressedBackColor = Color.FromArgb(34, 125, 175);
            this.buttonCell1.PressedBorderColor = Color.Transparent;
            this.buttonCell1.Selectable = true;
            this.buttonCell1.Size = new Size(32, 32);
            this.buttonCell1.Visible = false;
            // 
            // buttonCell8
            // 
            this.buttonCell8.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCell8.BorderColor = Color.Transparent;
            this.buttonCell8.DesignName = "buttonCell8";
            this.buttonCell8.Location = new Point(200, 2);
            this.buttonCell8.PressedBackColor = Color.FromArgb(34, 125, 175);
            this.buttonCell8.PressedBorderColor = Color.Transparent;
            this.buttonCell8.Selectable = true;
            this.buttonCell8.Size = new Size(29, 29);
            this.buttonCell8.Text = "...";
            this.buttonCell8.TextAlignment = Alignment.BottomRight;
            this.buttonCell8.TextFont = new Font("Tahoma", 16F, FontStyle.Bold);
            // 
            // buttonCell2
            // 
            this.buttonCell2.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCell2.AutoResizeImage = true;
            this.buttonCell2.AutoTransparent = true;
            this.buttonCell2.BorderColor = Color.Transparent;
            this.buttonCell2.CellSource.ConstantData = "0";
            this.buttonCell2.DesignName = "buttonCell2";
            this.buttonCell2.ImageIndex = 0;
            this.buttonCell2.Location = new Point(200, 0);
            this.buttonCell2.Name = CELL_TEMPLATE_ID_DEC_BUTTON_ID;
            this.buttonCell2.PressedBackColor = Color.Transparent;
            this.buttonCell2.PressedBorderColor = Color.Transparent;
            this.buttonCell2.Selectable = true;
            this.buttonCell2.Size = new Size(32, 32);
            this.buttonCell2.Visible = false;
            // 
            // buttonCell3
            // 
            this.buttonCell3.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.buttonCell3.AutoResizeImage = true;
            this.buttonCell3.AutoTransparent = true;
            this.buttonCell3.BorderColor = Color.Transparent;
            this.buttonCell3.CellSource.ConstantData = "1";
            this.buttonCell3.DesignName = "buttonCell3";
            this.buttonCell3.ImageIndex = 1;
            this.buttonCell3.Location = new Point(200, 0);
            this.buttonCell3.Name = CELL_TEMPLATE_ID_INC_BUTTON_ID;
            this.buttonCell3.PressedBackColor = Color.Transparent;
            this.buttonCell3.PressedBorderColor = Color.Transparent;
            this.buttonCell3.Selectable = true;
            this.buttonCell3.Size = new Size(32, 32);
            this.buttonCell3.Visible = false;
            // 
            // rowTemplate5
            // 
            this.rowTemplate5.BackColor = Color.FromArgb(255, 255, 255);
            this.rowTemplate5.CellTemplates.Add(this.textCell9);
            this.rowTemplate5.ForeColor = Color.Black;
            this.rowTemplate5.Height = 32;
            this.rowTemplate5.Name = "rowTemplate5";
            // 
            // textCell9
            // 
            this.textCell9.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textCell9.Alignment = Alignment.TopLeft;
            this.textCell9.CellSource.ColumnName = "cardGlobal";
            this.textCell9.DesignName = "textCell9";
            this.textCell9.ForeColor = Color.Black;
            this.textCell9.Location = new Point(0, 8);
            this.textCell9.Name = "textCell9";
            this.textCell9.Size = new Size(240, 20);
            this.textCell9.TextFont = new Font("Arial", 10F, FontStyle.Bold);
            // 
            // ShortcutUserControl
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.Controls.Add(this._Tab);
            this.Name = "ShortcutUserControl";
            this.Size = new Size(240, 320);
            ((System.ComponentModel.ISupportInitialize)(this._Tab)).EndInit();
            this._Tab.ResumeLayout(false);
            this._TabLocal.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._IncDecImageList)).EndInit();
            this._TabGlobal.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
