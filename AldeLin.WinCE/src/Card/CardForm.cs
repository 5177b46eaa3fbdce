/*
 * Shows a card's fields as rows of an AdvancedList, each with a name line, a value line and
 * optional right-side elements: action buttons, quantity plus and minus buttons, an edit mark and
 * a filter icon. The constructor builds and scales the designer layout, stores how much width the
 * text cells lose per occupied slot, and draws the plus and minus bitmaps. SetRows gives each item
 * its own cloned row template (two when shortcuts are on), and OnCustomizeCell repositions
 * elements and narrows the text cells while the list draws. Cell, button and row-select events go
 * to the callbacks handed to Init, so Init must run before SetRows. Destroy clears the images and
 * callbacks.
 */
using Microsoft.WindowsCE.Forms;
using AldeLin.Controls;
using AldeLin.Converters;
using AldeLin.State;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Resco.Controls.AdvancedList;
using Resco.UIElements;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AldeLin.Card
{
    /// <summary>
    /// Card view on top of the shared list-and-card base form. The base class reaches the header,
    /// toolbar and image menu through the overrides below, and everything else runs through the
    /// ICardView members.
    /// </summary>
    public class CardForm : ListAndCard.ListAndCardFormBase, ICardView
    {
        #region Sender
        /// <summary>
        /// These strings must equal the Name values given to the cells in InitializeComponent,
        /// because every lookup in CellTemplates uses them. For example, action slot 0 is found as
        /// "buttonCell0".
        /// </summary>
        const string CELL_TEMPLATE_ID_ACTION_BUTTON_PREFIX = "buttonCell";
        const string CELL_TEMPLATE_ID_FIELDNAME = "textCellName";
        const string CELL_TEMPLATE_ID_VALUE_FIELDNAME = "textCellValue";
        const string CELL_TEMPLATE_ID_UPDATE_IN_PROGRESS = "editInProgress";
        const string CELL_TEMPLATE_ID_FILTER_FIELD = "isFilterField";
        const string CELL_TEMPLATE_ID_INC_BUTTON_ID = "incButton";
        const string CELL_TEMPLATE_ID_DEC_BUTTON_ID = "decButton";
        const string MENU_ID_MORE = "MENU_ID_MORE";
        const int MAX_COUNT_OF_TOOLBAR_BUTTONS = 3;

        /// <summary>
        /// Filled once in the constructor and only read afterwards. With two action buttons in the
        /// template the list holds four entries: two for the actions, then dec, then inc.
        /// </summary>
        private List<int> _TextCellLengthDiffs = new List<int>();
        /// <summary>
        /// Maps an action's image name or path to its slot in _ImageList, so each image is loaded
        /// and appended only once across repeated SetRows calls. Barcode images bypass this cache.
        /// </summary>
        private Dictionary<string, int> _ImageIndexes = new Dictionary<string, int>();
        /// <summary>
        /// Starts in unscaled pixels. ApplyScale multiplies it once, and a second ApplyScale call
        /// would multiply it again.
        /// </summary>
        private int _ButtonMargin = 2;
        /// <summary>
        /// When true, the next RowSelect only clears the flag instead of acting as a click. Init
        /// sets it, and OnItemClicked and SetRowFocus set it again.
        /// </summary>
        private bool _SelectOnly = true;

        /// <summary>
        /// The flat row list from the last SetRows call, or null before that. Its order is the
        /// order of the list's data rows and of the per-row templates, so one list index addresses
        /// all three.
        /// </summary>
        private IList<CardItemRow> _Rows;
        /// <summary>
        /// These callbacks are supplied by Init and set to null in Destroy. Click handlers call
        /// them without a null check, so events after Destroy or before Init reach a null delegate.
        /// </summary>
        private Action<CardItemRow, string, MNRect> _ExtraActionClicked;
        private Action<CardItemRow, MNRect, ModalDialogState> _ItemClicked;
        private Action<CardItemRow, bool> _IncDecClicked;
        private Action<CardItemRow, bool> _PrevNextImageClicked;
        private IList<MNMenuItem> _ToolbarItems;
        /// <summary>
        /// Set by SetNavigationToolBarClicked and invoked when a navigation toolbar item is
        /// clicked.
        /// </summary>
        private Func<string, bool> _NavigationClicked;
        /// <summary>
        /// Fixed by Init. It decides whether each item gets one template or a standard and shortcut
        /// pair, which all template index arithmetic below depends on.
        /// </summary>
        private bool _IsShortcutEnabled;
        #endregion

        #region Designer
        private IContainer components;
        /// <summary>
        /// The designer adds _RowTemplate at template index 0 and _RowTemplateFocused at index 1.
        /// SetRows keeps only index 0 and appends the per-row clones after it.
        /// </summary>
        private Resco.Controls.AdvancedList.AdvancedList _List;
        private CustomToolbar _Toolbar;
        private CustomToolbar _NavToolbar;
        private ImageList _ImageList;
        /// <summary>
        /// The master layout that SetRows clones for every row. The constructor also reads its
        /// button bounds to compute the width diffs and moves its first two action buttons.
        /// </summary>
        private RowTemplate _RowTemplate;
        private RowTemplate _RowTemplateFocused;
        private Resco.Controls.ImageListEx _EditImageList;
        private HeaderControl _Header;
        /// <summary>
        /// Empty after the designer runs. The constructor adds the drawn plus bitmap in slot 0 and
        /// the minus bitmap in slot 1.
        /// </summary>
        private Resco.Controls.ImageListEx _IncDecImageList;
        private ButtonCell _IncButton;
        private ButtonCell _DecButton;
        private ButtonCell _IncButtonFocused;
        private ButtonCell _DecButtonFocused;
        private TextCell _TextCellNameFocused;
        private TextCell _TextCellValueFocused;
        private ButtonCell _ButtonCell0Focused;
        private ButtonCell _ButtonCell1Focused;
        private ImageCell editInProgressFocused;
        private ImageCell isFilterFieldFocused;
        private Cell back;
        private Cell backFocused;
        private TextCell _TextCellName;
        private TextCell _TextCellValue;
        private ButtonCell _ButtonCell0;
        private ButtonCell _ButtonCell1;
        private ImageCell editInProgress;
        private ImageCell isFilterField;
        #endregion

        #region Initializer
        /// <summary>
        /// Disposes the component container when one exists, then lets the base form release the
        /// rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) { components.Dispose(); }
            base.Dispose(disposing);
        }

        #region Designer

        /// <summary>
        /// Builds the header, the navigation toolbar, the list and the bottom toolbar, plus two row
        /// templates with matching cells. The plain template and the focused template differ in
        /// their 1-pixel inset and in cell size. The list's draw and click events and the header's
        /// menu and close events are wired to handlers in this class, so renaming a handler means
        /// updating these subscriptions too.
        /// </summary>
        private void InitializeComponent()
        {
            this._EditImageList = new Resco.Controls.ImageListEx();
            this._TextCellNameFocused = new Resco.Controls.AdvancedList.TextCell();
            this._TextCellValueFocused = new Resco.Controls.AdvancedList.TextCell();
            this._ButtonCell0Focused = new Resco.Controls.AdvancedList.ButtonCell();
            this._ButtonCell1Focused = new Resco.Controls.AdvancedList.ButtonCell();
            this.editInProgressFocused = new Resco.Controls.AdvancedList.ImageCell();
            this.isFilterFieldFocused = new Resco.Controls.AdvancedList.ImageCell();
            this._IncButton = new Resco.Controls.AdvancedList.ButtonCell();
            this._IncDecImageList = new Resco.Controls.ImageListEx();
            this._IncButtonFocused = new Resco.Controls.AdvancedList.ButtonCell();
            this._DecButton = new Resco.Controls.AdvancedList.ButtonCell();
            this._DecButtonFocused = new Resco.Controls.AdvancedList.ButtonCell();
            this._List = new Resco.Controls.AdvancedList.AdvancedList();
            this._RowTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this._RowTemplateFocused = new Resco.Controls.AdvancedList.RowTemplate();
            this.backFocused = new Resco.Controls.AdvancedList.Cell();
            this._Toolbar = new AldeLin.Controls.CustomToolbar();
            this._NavToolbar = new AldeLin.Controls.CustomToolbar();
            this._ImageList = new System.Windows.Forms.ImageList();
            this._Header = new AldeLin.Controls.HeaderControl();
            this.back = new Resco.Controls.AdvancedList.Cell();
            this._TextCellName = new Resco.Controls.AdvancedList.TextCell();
            this._TextCellValue = new Resco.Controls.AdvancedList.TextCell();
            this._ButtonCell0 = new Resco.Controls.AdvancedList.ButtonCell();
            this._ButtonCell1 = new Resco.Controls.AdvancedList.ButtonCell();
            this.editInProgress = new Resco.Controls.AdvancedList.ImageCell();
            this.isFilterField = new Resco.Controls.AdvancedList.ImageCell();
            ((System.ComponentModel.ISupportInitialize)(this._EditImageList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._IncDecImageList)).BeginInit();
            this.SuspendLayout();
            // 
            // _TextCellName
            // 
            this._TextCellName.CustomizeCell = true;
            this._TextCellName.CellSource.ColumnName = "FirstLineColId";
            this._TextCellName.DesignName = "_TextCellName";
            this._TextCellName.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this._TextCellName.Location = new System.Drawing.Point(0, 0);
            this._TextCellName.Name = "textCellName";
            this._TextCellName.SelectedBackColor = System.Drawing.Color.Transparent;
            this._TextCellName.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this._TextCellName.Size = new System.Drawing.Size(-1, 16);
            this._TextCellName.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // _TextCellValue
            // 
            this._TextCellValue.CustomizeCell = true;
            this._TextCellValue.CellSource.ColumnName = "SecondLineColId";
            this._TextCellValue.DesignName = "_TextCellValue";
            this._TextCellValue.Location = new System.Drawing.Point(5, 16);
            this._TextCellValue.Name = "textCellValue";
            this._TextCellValue.Size = new System.Drawing.Size(-1, 16);
            // 
            // _ButtonCell0
            // 
            this._ButtonCell0.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._ButtonCell0.AutoResizeImage = true;
            this._ButtonCell0.AutoTransparent = true;
            this._ButtonCell0.BorderColor = System.Drawing.Color.Transparent;
            this._ButtonCell0.DesignName = "_ButtonCell0";
            this._ButtonCell0.Location = new System.Drawing.Point(200, 0);
            this._ButtonCell0.Name = "buttonCell0";
            this._ButtonCell0.PressedBackColor = System.Drawing.Color.Transparent;
            this._ButtonCell0.PressedBorderColor = System.Drawing.Color.Transparent;
            this._ButtonCell0.Selectable = true;
            this._ButtonCell0.Size = new System.Drawing.Size(32, 32);
            this._ButtonCell0.Visible = false;
            // 
            // _ButtonCell1
            // 
            this._ButtonCell1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._ButtonCell1.AutoResizeImage = true;
            this._ButtonCell1.AutoTransparent = true;
            this._ButtonCell1.BorderColor = System.Drawing.Color.Transparent;
            this._ButtonCell1.DesignName = "_ButtonCell1";
            this._ButtonCell1.Location = new System.Drawing.Point(166, 0);
            this._ButtonCell1.Name = "buttonCell1";
            this._ButtonCell1.PressedBackColor = System.Drawing.Color.Transparent;
            this._ButtonCell1.PressedBorderColor = System.Drawing.Color.Transparent;
            this._ButtonCell1.Selectable = true;
            this._ButtonCell1.Size = new System.Drawing.Size(32, 32);
            this._ButtonCell1.Visible = false;
            // 
            // editInProgress
            // 
            this.editInProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.editInProgress.AutoTransparent = true;
            this.editInProgress.CellSource.ConstantData = "0";
            this.editInProgress.DesignName = "editInProgress";
            this.editInProgress.ImageIndex = 0;
            this.editInProgress.ImageList = this._EditImageList;
            this.editInProgress.Location = new System.Drawing.Point(88, 4);
            this.editInProgress.Name = "editInProgress";
            this.editInProgress.Size = new System.Drawing.Size(24, 24);
            this.editInProgress.Visible = false;
            // 
            // _EditImageList
            // 
            this._EditImageList.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this._EditImageList.Images.Add(AldeLin.Utils.ImageHelper.GetResourceImage("Resources.edit"));
            this._EditImageList.Images.Add(AldeLin.Utils.ImageHelper.GetResourceImage("Resources.filter_empty"));
            this._EditImageList.ImageSize = new System.Drawing.Size(24, 24);
            // 
            // isFilterField
            // 
            this.isFilterField.AutoResize = true;
            this.isFilterField.CellSource.ConstantData = "1";
            this.isFilterField.DesignName = "isFilterField";
            this.isFilterField.ImageIndex = 1;
            this.isFilterField.ImageList = this._EditImageList;
            this.isFilterField.Location = new System.Drawing.Point(0, 0);
            this.isFilterField.Name = "isFilterField";
            this.isFilterField.Size = new System.Drawing.Size(16, 16);
            this.isFilterField.Visible = false;
            // 
            // _TextCellNameFocused
            // 
            this._TextCellNameFocused.CustomizeCell = true;
            this._TextCellNameFocused.CellSource.ColumnName = "FirstLineColId";
            this._TextCellNameFocused.DesignName = "_TextCellNameFocused";
            this._TextCellNameFocused.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this._TextCellNameFocused.Location = new System.Drawing.Point(1, 1);
            this._TextCellNameFocused.Name = "textCellName";
            this._TextCellNameFocused.SelectedBackColor = System.Drawing.Color.Transparent;
            this._TextCellNameFocused.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this._TextCellNameFocused.Size = new System.Drawing.Size(-1, 15);
            this._TextCellNameFocused.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // _TextCellValueFocused
            // 
            this._TextCellValueFocused.CustomizeCell = true;
            this._TextCellValueFocused.CellSource.ColumnName = "SecondLineColId";
            this._TextCellValueFocused.DesignName = "_TextCellValueFocused";
            this._TextCellValueFocused.Location = new System.Drawing.Point(5, 16);
            this._TextCellValueFocused.Name = "textCellValue";
            this._TextCellValueFocused.Size = new System.Drawing.Size(-1, 15);
            // 
            // _ButtonCell0Focused
            // 
            this._ButtonCell0Focused.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._ButtonCell0Focused.AutoResizeImage = true;
            this._ButtonCell0Focused.AutoTransparent = true;
            this._ButtonCell0Focused.BorderColor = System.Drawing.Color.Transparent;
            this._ButtonCell0Focused.DesignName = "_ButtonCell0Focused";
            this._ButtonCell0Focused.Location = new System.Drawing.Point(200, 1);
            this._ButtonCell0Focused.Name = "buttonCell0";
            this._ButtonCell0Focused.PressedBackColor = System.Drawing.Color.Transparent;
            this._ButtonCell0Focused.PressedBorderColor = System.Drawing.Color.Transparent;
            this._ButtonCell0Focused.Selectable = true;
            this._ButtonCell0Focused.Size = new System.Drawing.Size(30, 30);
            this._ButtonCell0Focused.Visible = false;
            // 
            // _ButtonCell1Focused
            // 
            this._ButtonCell1Focused.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._ButtonCell1Focused.AutoResizeImage = true;
            this._ButtonCell1Focused.AutoTransparent = true;
            this._ButtonCell1Focused.BorderColor = System.Drawing.Color.Transparent;
            this._ButtonCell1Focused.DesignName = "_ButtonCell1Focused";
            this._ButtonCell1Focused.Location = new System.Drawing.Point(166, 1);
            this._ButtonCell1Focused.Name = "buttonCell1";
            this._ButtonCell1Focused.PressedBackColor = System.Drawing.Color.Transparent;
            this._ButtonCell1Focused.PressedBorderColor = System.Drawing.Color.Transparent;
            this._ButtonCell1Focused.Selectable = true;
            this._ButtonCell1Focused.Size = new System.Drawing.Size(30, 30);
            this._ButtonCell1Focused.Visible = false;
            // 
            // editInProgressFocused
            // 
            this.editInProgressFocused.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.editInProgressFocused.AutoTransparent = true;
            this.editInProgressFocused.CellSource.ConstantData = "0";
            this.editInProgressFocused.DesignName = "editInProgressFocused";
            this.editInProgressFocused.ImageIndex = 0;
            this.editInProgressFocused.ImageList = this._EditImageList;
            this.editInProgressFocused.Location = new System.Drawing.Point(88, 4);
            this.editInProgressFocused.Name = "editInProgress";
            this.editInProgressFocused.Size = new System.Drawing.Size(24, 24);
            this.editInProgressFocused.Visible = false;
            // 
            // isFilterFieldFocused
            // 
            this.isFilterFieldFocused.AutoResize = true;
            this.isFilterFieldFocused.CellSource.ConstantData = "1";
            this.isFilterFieldFocused.DesignName = "isFilterFieldFocused";
            this.isFilterFieldFocused.ImageIndex = 1;
            this.isFilterFieldFocused.ImageList = this._EditImageList;
            this.isFilterFieldFocused.Location = new System.Drawing.Point(1, 1);
            this.isFilterFieldFocused.Name = "isFilterField";
            this.isFilterFieldFocused.Size = new System.Drawing.Size(16, 16);
            this.isFilterFieldFocused.Visible = false;
            // 
            // _IncButton
            // 
            this._IncButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._IncButton.AutoResizeImage = true;
            this._IncButton.AutoTransparent = true;
            this._IncButton.BorderColor = System.Drawing.Color.Transparent;
            this._IncButton.CellSource.ConstantData = "1";
            this._IncButton.DesignName = "_IncButton";
            this._IncButton.ImageIndex = 1;
            this._IncButton.ImageList = this._IncDecImageList;
            this._IncButton.Location = new System.Drawing.Point(98, 0);
            this._IncButton.Name = "incButton";
            this._IncButton.PressedBackColor = System.Drawing.Color.Transparent;
            this._IncButton.PressedBorderColor = System.Drawing.Color.Transparent;
            this._IncButton.Selectable = true;
            this._IncButton.Size = new System.Drawing.Size(32, 32);
            this._IncButton.Visible = false;
            // 
            // _IncDecImageList
            // 
            this._IncDecImageList.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this._IncDecImageList.ImageSize = new System.Drawing.Size(64, 64);
            // 
            // _IncButtonFocused
            // 
            this._IncButtonFocused.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._IncButtonFocused.AutoResizeImage = true;
            this._IncButtonFocused.AutoTransparent = true;
            this._IncButtonFocused.BorderColor = System.Drawing.Color.Transparent;
            this._IncButtonFocused.CellSource.ConstantData = "1";
            this._IncButtonFocused.DesignName = "_IncButtonFocused";
            this._IncButtonFocused.ImageIndex = 1;
            this._IncButtonFocused.ImageList = this._IncDecImageList;
            this._IncButtonFocused.Location = new System.Drawing.Point(98, 1);
            this._IncButtonFocused.Name = "incButton";
            this._IncButtonFocused.PressedBackColor = System.Drawing.Color.Transparent;
            this._IncButtonFocused.PressedBorderColor = System.Drawing.Color.Transparent;
            this._IncButtonFocused.Selectable = true;
            this._IncButtonFocused.Size = new System.Drawing.Size(30, 30);
            this._IncButtonFocused.Visible = false;
            // 
            // _DecButton
            // 
            this._DecButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._DecButton.AutoResizeImage = true;
            this._DecButton.AutoTransparent = true;
            this._DecButton.BorderColor = System.Drawing.Color.Transparent;
            this._DecButton.CellSource.ConstantData = "0";
            this._DecButton.DesignName = "_DecButton";
            this._DecButton.ImageIndex = 0;
            this._DecButton.ImageList = this._IncDecImageList;
            this._DecButton.Location = new System.Drawing.Point(132, 0);
            this._DecButton.Name = "decButton";
            this._DecButton.PressedBackColor = System.Drawing.Color.Transparent;
            this._DecButton.PressedBorderColor = System.Drawing.Color.Transparent;
            this._DecButton.Selectable = true;
            this._DecButton.Size = new System.Drawing.Size(32, 32);
            this._DecButton.Visible = false;
            // 
            // _DecButtonFocused
            // 
            this._DecButtonFocused.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._DecButtonFocused.AutoResizeImage = true;
            this._DecButtonFocused.AutoTransparent = true;
            this._DecButtonFocused.BorderColor = System.Drawing.Color.Transparent;
            this._DecButtonFocused.CellSource.ConstantData = "0";
            this._DecButtonFocused.DesignName = "_DecButtonFocused";
            this._DecButtonFocused.ImageIndex = 0;
            this._DecButtonFocused.ImageList = this._IncDecImageList;
            this._DecButtonFocused.Location = new System.Drawing.Point(132, 1);
            this._DecButtonFocused.Name = "decButton";
            this._DecButtonFocused.PressedBackColor = System.Drawing.Color.Transparent;
            this._DecButtonFocused.PressedBorderColor = System.Drawing.Color.Transparent;
            this._DecButtonFocused.Selectable = true;
            this._DecButtonFocused.Size = new System.Drawing.Size(30, 30);
            this._DecButtonFocused.Visible = false;
            // 
            // _List
            // 
            this._List.BackColor = System.Drawing.Color.White;
            // 
            // _List.DataRows
            // 
            this._List.DataRows.Clear();
            this._List.Dock = System.Windows.Forms.DockStyle.Top;
            this._List.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(171)))), ((int)(((byte)(171)))), ((int)(((byte)(171)))));
            this._List.Location = new System.Drawing.Point(0, 66);
            this._List.Name = "_List";
            this._List.Size = new System.Drawing.Size(238, 181);
            this._List.TabIndex = 5;
            this._List.Templates.Add(this._RowTemplate);
            this._List.Templates.Add(this._RowTemplateFocused);
            this._List.TouchScrolling = true;
            this._List.CustomizeCell += new Resco.Controls.AdvancedList.CustomizeCellEventHandler(this.OnCustomizeCell);
            this._List.ButtonClick += new Resco.Controls.AdvancedList.ButtonEventHandler(this.OnButtonClicked);
            this._List.RowSelect += new Resco.Controls.AdvancedList.RowEventHandler(this.OnRowSelected);
            this._List.CellClick += new Resco.Controls.AdvancedList.CellEventHandler(this.OnCellClicked);
            // 
            // _RowTemplate
            // 
            this._RowTemplate.BackColor = System.Drawing.Color.White;
            // 
            // _RowTemplate.CellTemplates
            // 
            this._RowTemplate.CellTemplates.Add(this._TextCellName);
            this._RowTemplate.CellTemplates.Add(this._TextCellValue);
            this._RowTemplate.CellTemplates.Add(this._ButtonCell0);
            this._RowTemplate.CellTemplates.Add(this._ButtonCell1);
            this._RowTemplate.CellTemplates.Add(this._IncButton);
            this._RowTemplate.CellTemplates.Add(this._DecButton);
            this._RowTemplate.CellTemplates.Add(this.editInProgress);
            this._RowTemplate.CellTemplates.Add(this.isFilterField);
            this._RowTemplate.ForeColor = System.Drawing.Color.Black;
            this._RowTemplate.Height = 32;
            this._RowTemplate.Name = "_RowTemplate";
            // 
            // _RowTemplateFocused
            // 
            this._RowTemplateFocused.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            // 
            // _RowTemplateFocused.CellTemplates
            // 
            this._RowTemplateFocused.CellTemplates.Add(this.backFocused);
            this._RowTemplateFocused.CellTemplates.Add(this._TextCellNameFocused);
            this._RowTemplateFocused.CellTemplates.Add(this._TextCellValueFocused);
            this._RowTemplateFocused.CellTemplates.Add(this._ButtonCell0Focused);
            this._RowTemplateFocused.CellTemplates.Add(this._ButtonCell1Focused);
            this._RowTemplateFocused.CellTemplates.Add(this._IncButtonFocused);
            this._RowTemplateFocused.CellTemplates.Add(this._DecButtonFocused);
            this._RowTemplateFocused.CellTemplates.Add(this.editInProgressFocused);
            this._RowTemplateFocused.CellTemplates.Add(this.isFilterFieldFocused);
            this._RowTemplateFocused.ForeColor = System.Drawing.Color.Black;
            this._RowTemplateFocused.Height = 32;
            this._RowTemplateFocused.Name = "_RowTemplateFocused";
            // 
            // backFocused
            // 
            this.backFocused.BackColor = System.Drawing.Color.White;
            this.backFocused.DesignName = "backFocused";
            this.backFocused.Location = new System.Drawing.Point(1, 1);
            this.backFocused.Size = new System.Drawing.Size(-1, 32);
            // 
            // _Toolbar
            // 
            this._Toolbar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this._Toolbar.Location = new System.Drawing.Point(0, 247);
            this._Toolbar.Name = "_Toolbar";
            this._Toolbar.Size = new System.Drawing.Size(238, 48);
            this._Toolbar.MaximumItemPerRow = 4;
            this._Toolbar.TabIndex = 6;
            // 
            // _NavToolbar
            // 
            this._NavToolbar.Dock = System.Windows.Forms.DockStyle.Top;
            this._NavToolbar.Location = new System.Drawing.Point(0, 36);
            this._NavToolbar.Name = "_NavToolbar";
            this._NavToolbar.Size = new System.Drawing.Size(238, 30);
            this._NavToolbar.TabIndex = 6;
            // 
            // _ImageList
            // 
            this._ImageList.ImageSize = new System.Drawing.Size(64, 64);
            // 
            // _Header
            // 
            this._Header.Dock = System.Windows.Forms.DockStyle.Top;
            this._Header.IsOfflineIconVisible = false;
            this._Header.IsBackgroundSyncInProgress = false;
            this._Header.Location = new System.Drawing.Point(0, 0);
            this._Header.Name = "_Header";
            this._Header.Size = new System.Drawing.Size(238, 36);
            this._Header.TabIndex = 7;
            this._Header.MainMenuClicked += new Func<List<MNMenuItem>>(this.OnMainMenuClicked);
            this._Header.MainMenuItemClicked += new Action<String>(this.OnMainMenuItemClicked);
            this._Header.CloseClicked += new Action(this.OnCloseClicked);
            // 
            // back
            // 
            this.back.BackColor = System.Drawing.Color.White;
            this.back.DesignName = "back";
            this.back.Location = new System.Drawing.Point(1, 1);
            this.back.Size = new System.Drawing.Size(-1, 32);
            // 
            // CardForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this.Controls.Add(this._List);
            this.Controls.Add(this._NavToolbar);
            this.Controls.Add(this._Toolbar);
            this.Controls.Add(this._Header);
            this.Name = "CardForm";
            this.Size = new System.Drawing.Size(238, 295);
            ((System.ComponentModel.ISupportInitialize)(this._EditImageList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._IncDecImageList)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        #region AbstractOverride
        /// <summary>
        /// Gives the base form the image menu button that lives inside the header control.
        /// </summary>
        protected override UIButton ImageMenu
        {
            get { return _Header.GetImageMenu(); }
        }

        #endregion

        #region Customizer
        /// <summary>
        /// Not read anywhere in this class, and its value is left to callers.
        /// </summary>
        public bool JustCreated { get; set; }
        /// <summary>
        /// The order of steps matters. Layout is scaled first, then the width diffs are measured
        /// from the scaled cells, then the quantity bitmaps are drawn, the first two action buttons
        /// are moved, and finally colours are applied.
        /// </summary>
        public CardForm() : base()
        {
            this.InitializeComponent();

            ApplyResources();
            // Must run before the diff loop below, because the diffs read the scaled button
            // bounds, margin and scrollbar width.
            ApplyScale();

            // Counts action slots. The loop stops at the first "buttonCellN" name the template
            // does not contain.
            int index = 0;
            ButtonCell currButton;

            // This walks buttonCell0, buttonCell1 and so on until a lookup returns null. Each
            // entry stores how much width the text cells lose when that many buttons are present,
            // counting margins and the scrollbar.
            while ((currButton = (ButtonCell)_RowTemplate.CellTemplates[GetExtraActionCellTemplateId(index)]) != null)
            {
                // As an example, if buttonCell0 is at X 200, the margin is 2, the scrollbar is 10
                // and the list is 238 wide, the entry is 238 - (200 - 4 - 10) = 52.
                _TextCellLengthDiffs.Add(_List.Width - (currButton.Bounds.X - _ButtonMargin * 2 - _List.ScrollbarWidth));
                index++;
            }

            
            // Looked up by the cell names set in the designer, so renaming those cells breaks the
            // cast-and-read below.
            ButtonCell incCell = (ButtonCell)_RowTemplate.CellTemplates[CELL_TEMPLATE_ID_INC_BUTTON_ID];
            ButtonCell decCell = (ButtonCell)_RowTemplate.CellTemplates[CELL_TEMPLATE_ID_DEC_BUTTON_ID];

            // The dec and inc diffs come after the action-button diffs. OnCustomizeCell indexes
            // this list by the count of visible right-side elements, so the order must stay the
            // same.
            _TextCellLengthDiffs.Add(_List.Width - (decCell.Bounds.X  - _ButtonMargin * 2 - _List.ScrollbarWidth));
            _TextCellLengthDiffs.Add(_List.Width - (incCell.Bounds.X - _ButtonMargin * 2 - _List.ScrollbarWidth));
            
            // GENERATE BUTTON BITMAPS FOR INCREMENT/DECREMENT BUTTONS

            int scrWidth = Screen.PrimaryScreen.Bounds.Width;
            // Integer division gives a whole scale step: 1 below 480 pixels wide, 2 at 480 to 719.
            // For example, 480 gives edim 64 and lineDim 10.
            int scaleDiv = (scrWidth / 240);
            int edim = 32 * scaleDiv;
            int lineDim = 5 * scaleDiv;

            // Both bitmaps are edim pixels square. The Graphics objects are released by using
            // blocks once drawing is done.
            Bitmap pic = new Bitmap(edim, edim);

            using (Graphics gr = Graphics.FromImage(pic))
            {
                // The red fill sits behind the drawn circle. The plus image (pic) draws a vertical
                // and a horizontal bar, and the minus image (pic2) draws only the horizontal bar.
                gr.FillRectangle(new SolidBrush(Color.Red), 0, 0, pic.Width, pic.Width);
                // The circle is inset by half a stroke on each side. At edim 32 and lineDim 5 it
                // starts at 2,2 and is 27 pixels across.
                gr.FillEllipse(new SolidBrush(
                    GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarForeground)), (lineDim / 2), (lineDim / 2), edim - lineDim, edim - lineDim);
                // The vertical bar runs down the centre column. At scaleDiv 1 it goes from y 25 up
                // to y 8 at x 16, and at scaleDiv 2 from y 49 up to y 16 at x 32.
                gr.DrawLine(new Pen(Color.White, lineDim), (edim / 2), pic.Height - 8 * scaleDiv + 1, (edim / 2), 8 * scaleDiv);
                // The horizontal bar spans the same range across the centre row. pic2 below
                // repeats only this stroke, which makes it the minus sign.
                gr.DrawLine(new Pen(Color.White, lineDim), pic.Width - 8 * scaleDiv + 1, (edim / 2), 8 * scaleDiv, (edim / 2));
            }

            // A second bitmap with the same background and circle but only one bar.
            Bitmap pic2 = new Bitmap(edim, edim);
            using (Graphics gr2 = Graphics.FromImage(pic2))
            {
                gr2.FillRectangle(new SolidBrush(Color.Red), 0, 0, pic2.Width, pic2.Width);
                gr2.FillEllipse(new SolidBrush(
                    GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.TitleToolbarForeground)), (lineDim / 2), (lineDim / 2), edim - lineDim, edim - lineDim);

                gr2.DrawLine(new Pen(Color.White, lineDim), pic2.Width - 8 * scaleDiv + 1, (edim / 2), 8 * scaleDiv, (edim / 2));
            }

            // Slot 0 holds plus and slot 1 holds minus. SetRows gives inc index 0 and dec index 1,
            // which reverses the designer's ConstantData and ImageIndex values.
            _IncDecImageList.Images.Add(pic);
            _IncDecImageList.Images.Add(pic2);

            // These are the cells of the master template, so the positions set below are inherited
            // by every clone that SetRows makes afterwards.
            ButtonCell firstButton = (ButtonCell)_RowTemplate.CellTemplates[GetExtraActionCellTemplateId(0)];
            ButtonCell secondButton = (ButtonCell)_RowTemplate.CellTemplates[GetExtraActionCellTemplateId(1)];

            // SET THESE BUTTONS TO THE RIGHT
            
            int x = Screen.PrimaryScreen.Bounds.Width - _ButtonMargin - firstButton.Bounds.Width - _List.ScrollbarWidth;
            // The first button's right edge is placed a margin plus a scrollbar width in from the
            // screen's right edge. With a 240-pixel screen, a 32-wide button, margin 2 and
            // scrollbar 10, x is 196. The diffs above were measured before this move.
            firstButton.Bounds = new Rectangle(x, firstButton.Bounds.Y,
                firstButton.Bounds.Width,
                firstButton.Bounds.Height);

            // x moves left by the button width minus the margin. With equal 32-pixel widths and
            // margin 2, the second button starts 30 pixels left of the first.
            x -= firstButton.Bounds.Width - _ButtonMargin;
            secondButton.Bounds = new Rectangle(x, secondButton.Bounds.Y,
                secondButton.Bounds.Width,
                secondButton.Bounds.Height);

            // Runs last, so the theme colours replace the colours the designer gave the name cells
            // and the focused template.
            ApplyColors();
        }

        /// <summary>
        /// Turns designer pixel values into device pixels by multiplying them by
        /// MNUserControl.Scale. It runs once from the constructor, and each multiplication here
        /// would compound if it ran again.
        /// </summary>
        private void ApplyScale()
        {
            // The header lays itself out; the two toolbars below get their location and size
            // scaled directly.
            MNUserControl.ApplyLayout(_Header);

            _Toolbar.Location = MNUserControl.GetScaledLocation(_Toolbar.Location);
            _Toolbar.Size = MNUserControl.GetScaledSize(_Toolbar.Size);

            _NavToolbar.Location = MNUserControl.GetScaledLocation(_NavToolbar.Location);
            _NavToolbar.Size = MNUserControl.GetScaledSize(_NavToolbar.Size);

            // The name cells keep their bold font style when their text is rescaled.
            MNUserControl.ApplyTemplateTextCellScale(_TextCellName, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(_TextCellValue);
            // The button and image cells receive the list width so they can be placed relative to
            // the list's right side after scaling.
            MNUserControl.ApplyTemplateButtonCellScaleFromRight(_ButtonCell0, _List.Width);
            MNUserControl.ApplyTemplateButtonCellScaleFromRight(_ButtonCell1, _List.Width);

            editInProgress.Location = MNUserControl.GetScaledLocationFromRight(_List.Width, editInProgress.Location);
            editInProgress.Size = MNUserControl.GetScaledSize(editInProgress.Size);
            // The edit image list is resized to match the scaled 24-pixel icon cells.
            _EditImageList.ImageSize = new Size(24 * MNUserControl.Scale, 24 * MNUserControl.Scale);

            MNUserControl.ApplyTemplateImageCellScale(isFilterField);

            MNUserControl.ApplyTemplateTextCellScale(_TextCellNameFocused, FontStyle.Bold);
            MNUserControl.ApplyTemplateTextCellScale(_TextCellValueFocused);
            MNUserControl.ApplyTemplateButtonCellScaleFromRight(_ButtonCell0Focused, _List.Width);
            MNUserControl.ApplyTemplateButtonCellScaleFromRight(_ButtonCell1Focused, _List.Width);

            editInProgressFocused.Location = MNUserControl.GetScaledLocationFromRight(_List.Width, editInProgressFocused.Location);
            editInProgressFocused.Size = MNUserControl.GetScaledSize(editInProgressFocused.Size);
            
            MNUserControl.ApplyTemplateImageCellScale(isFilterFieldFocused);

            MNUserControl.ApplyTemplateButtonCellScaleFromRight(_IncButton, _List.Width);
            // This image list holds the two bitmaps that the constructor draws after this method
            // returns.
            _IncDecImageList.ImageSize = new Size(64 * MNUserControl.Scale, 64 * MNUserControl.Scale);

            MNUserControl.ApplyTemplateButtonCellScaleFromRight(_IncButtonFocused, _List.Width);
            MNUserControl.ApplyTemplateButtonCellScaleFromRight(_DecButton, _List.Width);
            MNUserControl.ApplyTemplateButtonCellScaleFromRight(_DecButtonFocused, _List.Width);


            // The focused height multiplies the already scaled standard height, so it is scaled
            // twice. At Scale 2 the standard row is 64 and the focused row 128.
            _RowTemplate.Height *= MNUserControl.Scale;
            // The standard template height is scaled in place before being used as the base for
            // the focused height.
            _RowTemplateFocused.Height = _RowTemplate.Height * MNUserControl.Scale;
            
            // backFocused and back keep a one-unit inset at each scale, with heights matching 32
            // pixels times the scale.
            backFocused.Location = new Point(MNUserControl.Scale, MNUserControl.Scale);
            backFocused.Size = new Size(-1, 32 * MNUserControl.Scale);

            // Holds the barcode images from Init and every action image cached through
            // _ImageIndexes.
            _ImageList.ImageSize = new Size(64 * MNUserControl.Scale, 64 * MNUserControl.Scale);

            back.Location = new Point(MNUserControl.Scale, MNUserControl.Scale);
            back.Size = new Size(-1, 32 * MNUserControl.Scale);

            // The margin and scrollbar width are scaled last. The diffs computed in the
            // constructor after ApplyScale already use these scaled values.
            _ButtonMargin *= MNUserControl.Scale;

            // The scrollbar width is set on the list itself, so the list and the diff arithmetic
            // both see the scaled value.
            _List.ScrollbarWidth *= MNUserControl.Scale;
        }
        #endregion

        #region Util
        /// <summary>
        /// Builds the cell name for an action slot. Index 1, for example, gives "buttonCell1".
        /// </summary>
        private static string GetExtraActionCellTemplateId(int index)
        {
            string result = CELL_TEMPLATE_ID_ACTION_BUTTON_PREFIX + index;

            return result;
        }

        /// <summary>
        /// The inverse of GetExtraActionCellTemplateId: "buttonCell1" gives 1, and any name without
        /// the prefix gives -1.
        /// </summary>
        private static int GetExtraActionIndex(string cellTemplateId)
        {
            if (!cellTemplateId.StartsWith(CELL_TEMPLATE_ID_ACTION_BUTTON_PREFIX))
            {
                return -1;
            }

            // Only names with the prefix reach this point. A non-numeric suffix would throw.
            return int.Parse(cellTemplateId.Substring(CELL_TEMPLATE_ID_ACTION_BUTTON_PREFIX.Length));
        }

        /// <summary>
        /// Hands the base form the bottom toolbar.
        /// </summary>
        protected override CustomToolbar GetToolbar()
        {
            return _Toolbar;
        }

        /// <summary>
        /// Returns the top-level position of the item, or of the top-level group that contains it
        /// at any depth. For items [A, Group{B, C}], looking up C gives 1, not C's position inside
        /// the group.
        /// </summary>
        private int FindParentGroupToolbarItemIndex(IList<MNMenuItem> toolbarItems, MNMenuItem ctxMenuItem)
        {
            // Counts every top-level entry, groups included, so the result is a position in
            // toolbarItems itself.
            int index = 0;

            foreach (MNMenuItem menuItem in toolbarItems)
            {
                if (menuItem is MNMenuItemGroup)
                {
                    if (FindParentGroupToolbarItemIndex(((MNMenuItemGroup)menuItem).Items, ctxMenuItem) >= 0)
                    {
                        return index;
                    }
                }
                else if (menuItem == ctxMenuItem)
                {
                    return index;
                }

                index++;
            }

            // It should never happen if the tree structure is consistent with the caller
            return -1;
        }
        #endregion

        #region Events

        /// <summary>
        /// Runs for each cell as the list draws it. The handler reads the row's own template clone
        /// to see which right-side elements are visible. The bounds it assigns stay on that clone,
        /// so each row keeps its own layout.
        /// </summary>
        private void OnCustomizeCell(object sender, CustomizeCellEventArgs e)
        {

            // Only text cells are resized. Buttons and icons keep the positions set here from this
            // row's template.
            if (!(e.Cell is TextCell))
            {
                return;
            }

            ButtonCell currentCell;
            int offset = 0;
            int firstElementLocation = -1;

            //Datarow is the addressed row for changing the sizes + cells
            ButtonCell firstButton = (ButtonCell)e.DataRow.Template.CellTemplates[GetExtraActionCellTemplateId(0)];
            ButtonCell secondButton = (ButtonCell)e.DataRow.Template.CellTemplates[GetExtraActionCellTemplateId(1)];

            // The space right of the first button. At X 200 and width 32 in a 238-wide list it is
            // 6.
            int calculatedLength = _List.Width - firstButton.Bounds.X - firstButton.Bounds.Width;

            //Set the second button position
            offset = firstButton.Bounds.X - secondButton.Bounds.X - firstButton.Bounds.Width;

            // This counts the consecutive visible action buttons from buttonCell0.
            // firstElementLocation ends as that count minus 1, or -1 when there are none.
            while ((currentCell = (ButtonCell)e.DataRow.Template.CellTemplates[GetExtraActionCellTemplateId(firstElementLocation + 1)]) != null)
            {
                if (!currentCell.Visible)
                {
                    break;
                }
                firstElementLocation++;
            }

            // The inc and dec cells are only visible on editable rows with a visible quantity, and
            // both are shown together. Checking inc alone is therefore enough.
            ButtonCell incCell = (ButtonCell)e.DataRow.Template.CellTemplates[CELL_TEMPLATE_ID_INC_BUTTON_ID];
            ButtonCell decCell = (ButtonCell)e.DataRow.Template.CellTemplates[CELL_TEMPLATE_ID_DEC_BUTTON_ID];


            // The dec and inc buttons are packed to the left of the visible action buttons, and
            // each counts as another occupied slot.
            if (incCell.Visible)
            {
                // This starting value equals firstButton.Bounds.X, because calculatedLength is the
                // list width minus that X and width.
                int toSetWidth = _List.Width - calculatedLength - firstButton.Bounds.Width;

                if (firstElementLocation != -1)
                {
                    // Each visible action button shifts it one button width left. With two
                    // actions, X 200 and width 32 it becomes 136.
                    toSetWidth = toSetWidth - ((firstElementLocation + 1) * firstButton.Bounds.Width);
                }

                decCell.Bounds = new Rectangle(toSetWidth, decCell.Bounds.Y,
                    decCell.Bounds.Width,
                    decCell.Bounds.Height);

                ++firstElementLocation;

                // The inc cell goes left of dec by its width minus offset. With width 32 and
                // offset -2 it sits 34 pixels further left.
                toSetWidth = toSetWidth - (incCell.Bounds.Width - offset);

                incCell.Bounds = new Rectangle(toSetWidth, incCell.Bounds.Y,
                    incCell.Bounds.Width,
                    incCell.Bounds.Height);
                ++firstElementLocation;

            }

            ImageCell editDirtyCell = (ImageCell)e.DataRow.Template.CellTemplates[CELL_TEMPLATE_ID_UPDATE_IN_PROGRESS];

            // The edit mark goes left of everything already placed and takes one more slot.
            if (editDirtyCell.Visible)
            {
                // The edit mark's right edge starts aligned with the first button's right edge
                // before being shifted by the occupied slots.
                int toSetWidth = _List.Width - calculatedLength - editDirtyCell.Bounds.Width;

                if (firstElementLocation != -1)
                {
                    // Every occupied slot counts as one action button width, whatever the
                    // element's own width.
                    toSetWidth = toSetWidth - ((firstElementLocation + 1) * firstButton.Bounds.Width);
                }

                editDirtyCell.Bounds = new Rectangle(toSetWidth, editDirtyCell.Bounds.Y,
                    editDirtyCell.Bounds.Width,
                    editDirtyCell.Bounds.Height);

                ++firstElementLocation;
            }

            //Set the width of the nameTextCell + valueTextCell
            //Set the width to the default (screen )
            int newSize = _List.Width;
            // firstElementLocation is now the number of occupied slots minus one, and -1 leaves
            // the text cell at the full list width.
            if (firstElementLocation != -1)
            {
                //Set the width to the (screenwidth -( (pos + 1) * buttonWidth))
                newSize = 0;
                // When the slot count equals the diff list length, no stored diff covers it. The
                // last diff is used, with the edit icon width and the gap removed as well.
                if (_TextCellLengthDiffs.Count == firstElementLocation)
                {
                    // This branch is reached with two actions, quantity buttons and the edit mark:
                    // five slots give firstElementLocation 4, which equals the four stored diffs,
                    // so the last diff is used.
                    newSize = _List.Width - (_TextCellLengthDiffs[firstElementLocation - 1]);
                    //We need to decrease the width more in this case, because we want to accomodate for the edit icon as well
                    newSize = newSize - editDirtyCell.Bounds.Width - offset;
                }
                else
                {

                    // With one visible action, firstElementLocation is 0 and the width is the list
                    // width minus the first diff. With the earlier example numbers that is 238 -
                    // 52 = 186.
                    newSize = _List.Width - (_TextCellLengthDiffs[firstElementLocation]);
                }
            }

            ImageCell filterField = (ImageCell)e.DataRow.Template.CellTemplates[CELL_TEMPLATE_ID_FILTER_FIELD];
            int newLeftBounds = e.Cell.Bounds.X;
            if (filterField.Visible)
            {
                // Only the name cell shifts right to make room for the filter icon at the row's
                // left edge. The value cell keeps its left edge.
                if (e.Cell.Name == CELL_TEMPLATE_ID_FIELDNAME)
                {
                    newSize -= filterField.Bounds.Width;
                    newLeftBounds += filterField.Bounds.Width;
                }
            }

            // Only the left edge and the width change; the top and height from the template are
            // kept.
            e.Cell.Bounds = new Rectangle(newLeftBounds, e.Cell.Bounds.Y, newSize, e.Cell.Bounds.Height);
        }
        //Called when a cell is clicked (TextCell is clicked, button is clicked )
        private void OnCellClicked(object sender, CellEventArgs e)
        {
            // The click offset is passed on so the popup can be anchored near the touched point.
            OnItemClicked(e.RowIndex, e.Offset);
        }


        /// <summary>
        /// rowIndex indexes _Rows directly, which relies on SetRows adding data rows in _Rows
        /// order.
        /// </summary>
        private void OnItemClicked(int rowIndex, int offset)
        {
            if (_Rows[rowIndex].IsReadOnly)
            {
                return;
            }

            // With shortcuts off, the RowSelect that follows this click must only select, so it
            // does not fire the click a second time.
            if (!_IsShortcutEnabled)
            {
                _SelectOnly = true;
            }

            // No modal dialog state is passed on a plain row click.
            _ItemClicked(_Rows[rowIndex], GetRowRectByOffset(offset), null);
        }

        /// <summary>
        /// Converts the list's bounds for the given row into an MNRect for callers.
        /// </summary>
        public MNRect GetRowRect(int index)
        {
            Rectangle bounds = _List.GetCellBounds(index, -1);
            return new MNRect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        private MNRect GetRowRectByOffset(int offset)
        {
            // This is a popup anchor, not a real cell rect. It uses a fixed x of 10, and y is the
            // click offset shifted down by the header height.
            return new MNRect(10, offset + _Header.Height, 0, 0);
        }
        /// <summary>
        /// The quantity buttons are checked before the action mapping, because their names carry no
        /// slot number.
        /// </summary>
        private void OnButtonClicked(object sender, CellEventArgs e)
        {
            CardItemRow item = _Rows[e.RowIndex];

            if (e.Cell.Name == CELL_TEMPLATE_ID_INC_BUTTON_ID)
            {
                _IncDecClicked(item, true);
                return;
            }
            if (e.Cell.Name == CELL_TEMPLATE_ID_DEC_BUTTON_ID)
            {
                _IncDecClicked(item, false);
                return;
            }

            // Cell names "buttonCellN" map N back to the Nth entry of the same ordered list that
            // SetRows used to fill the cells. The two orderings must stay in step.
            int index = GetExtraActionIndex(e.Cell.Name);

            //Need to get the item in the cell template
            string id = GetOrderedVisibleExtraActionItems(item)[index].Id;

            _ExtraActionClicked(item, id, GetRowRectByOffset(e.Offset));
        }

        #region Barcode

        /// <summary>
        /// Changes only the barcode image in buttonCell0 of the item's template, or of both
        /// templates when shortcuts are on, using the same index arithmetic as SetRowModified. The
        /// refresh is needed because no data changed, only the template.
        /// </summary>
        public void SetBarcodeFocus(int index, BarcodeFocusState focusState, BarcodeFocusScrollBehavior focusScrollBehavior)
        {
            // _ImageList.Images[0] - default barcode image
            // _ImageList.Images[1] - focused barcode image
            ((ButtonCell)_List.Templates[((_IsShortcutEnabled) ? 2 : 1) * index + 1].CellTemplates[GetExtraActionCellTemplateId(0)]).ImageIndex =
                (focusState == BarcodeFocusState.Focused) ? 1 : 0;

            if (_IsShortcutEnabled)
            {
                ((ButtonCell)_List.Templates[index * 2 + 2].CellTemplates[GetExtraActionCellTemplateId(0)]).ImageIndex =
                    (focusState == BarcodeFocusState.Focused) ? 1 : 0;
            }

            _List.Refresh();

            if (focusScrollBehavior == BarcodeFocusScrollBehavior.ScrollToFocus)
            {
                // Scrolling happens only when asked for, so focus can move without moving the
                // list.
                _List.EnsureVisible(index);
            }
        }

        public MNRect GetBarcodeButtonRect(int index)
        {
            MNRect rowRect = GetRowRect(index);

            // This always uses index + 1, which matches the template layout only when shortcuts
            // are off. With shortcuts on, item i's standard template is at 2i + 1.
            RowTemplate barcodeRow = _List.Templates[index + 1];
            ButtonCell barcodeButton = (ButtonCell)barcodeRow.CellTemplates[GetExtraActionCellTemplateId(0)];

            // The rect takes its x from the button cell and its y from the row. The 10 by 10 size
            // is fixed.
            return new MNRect(barcodeButton.Location.X, rowRect.Y, 10, 10);
        }

        #endregion

        /// <summary>
        /// Hands the base form the header control.
        /// </summary>
        protected override HeaderControl GetHeaderControl()
        {
            return _Header;
        }

        /// <summary>
        /// Gives the list's top-left corner with a fixed 10 by 10 size.
        /// </summary>
        public MNRect GetRowListRect()
        {
            Point loc = _List.Location;
            return new MNRect(loc.X, _List.Location.Y, 10, 10);
        }

        /// <summary>
        /// A null list is stored and returns early with the displayed rows left untouched, and
        /// later calls that look rows up in _Rows will then fail. deleteRows is not read, because
        /// the list is always rebuilt. EndUpdate runs in finally, so the list is released even if
        /// building a row throws.
        /// </summary>
        public void SetRows(IList<CardItemRow> rows, bool deleteRows)
        {
            _Rows = rows;

            if (_Rows == null)
            {
                return;
            }

            _List.BeginUpdate();

            try
            {
                int scrollPos = _List.ScrollPos;
                _List.DataRows.Clear();

                // Everything after template 0 is rebuilt for each call, so template indexes always
                // match the row order of _Rows. The index arithmetic in SetRowModified,
                // SetRowUpdateInProgress and SetBarcodeFocus depends on this.
                RowTemplate firstTemplate = _List.Templates[0];
                _List.Templates.Clear();
                _List.Templates.Add(firstTemplate);

                // The column names must match CellSource.ColumnName of the name and value cells.
                // The data arrays below supply the name first and the visible value second.
                Mapping rowMapping = new Mapping(new[] { "FirstLineColId", "SecondLineColId" });

                foreach (CardItemRow item in _Rows)
                {
                    // Each row gets its own clones, so setting visibility, images and colours on
                    // one row never touches the shared designer templates or any other row.
                    RowTemplate standardRowTemplate = _RowTemplate.Clone();
                    RowTemplate shortcutRowTemplate = _RowTemplate.Clone();

                    shortcutRowTemplate.BackColor =
                           GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);

                    // Cell template 0 is the name cell, because the designer added it first.
                    standardRowTemplate.CellTemplates[0].ForeColor = MNColorToColorConverter.Convert(item.NameColor);
                    shortcutRowTemplate.CellTemplates[0].ForeColor = MNColorToColorConverter.Convert(item.NameColor);
                    IList<ExtraActionItem> actions = GetOrderedVisibleExtraActionItems(item);

                    for (int extraActionIndex = 0; extraActionIndex < actions.Count; extraActionIndex++)
                    {
                        int imageIndex;

                        // The barcode action always uses _ImageList slots 0 and 1, which Init
                        // fills. Init must therefore run before SetRows, or the slots will hold
                        // other images.
                        if (actions[extraActionIndex].Id == "EXAC_ID_BARCODE")
                        {
                            // A barcode image path containing "barcode_focused" picks slot 1, and
                            // any other path picks slot 0.
                            imageIndex = (actions[extraActionIndex].ImageNameOrPath.Contains("barcode_focused")) ? 1 : 0;
                        }
                        else if (_ImageIndexes.ContainsKey(actions[extraActionIndex].ImageNameOrPath))
                        {
                            imageIndex = _ImageIndexes[actions[extraActionIndex].ImageNameOrPath];
                        }
                        else
                        {
                            // The loaded image is appended and its new last slot is cached under
                            // its name or path.
                            _ImageList.Images.Add(ImageHelper.LoadImage(actions[extraActionIndex].ImageNameOrPath));

                            imageIndex = _ImageList.Images.Count - 1;
                            _ImageIndexes[actions[extraActionIndex].ImageNameOrPath] = imageIndex;
                        }

                        // Action buttons take cells buttonCell0, buttonCell1 and so on, in the
                        // order of GetOrderedVisibleExtraActionItems. The template defines only
                        // buttonCell0 and buttonCell1, so more than two visible actions finds no
                        // cell.
                        string cellTemplateId = GetExtraActionCellTemplateId(extraActionIndex);

                        ButtonCell standardActionCell = (ButtonCell)standardRowTemplate.CellTemplates[cellTemplateId];
                        if (standardActionCell == null)
                        {
                            // A missing cell stops the loop, so any remaining actions get no
                            // button in this row.
                            break;
                        }
                        standardActionCell.ImageList = _ImageList;
                        standardActionCell.ImageIndex = imageIndex;
                        standardActionCell.Visible = true;

                        ButtonCell shortcutActionCell = (ButtonCell)shortcutRowTemplate.CellTemplates[cellTemplateId];
                        shortcutActionCell.ImageList = _ImageList;
                        shortcutActionCell.ImageIndex = imageIndex;
                        shortcutActionCell.Visible = true;
                    }

                    ImageCell editInProgressCell = (ImageCell)standardRowTemplate.CellTemplates[CELL_TEMPLATE_ID_UPDATE_IN_PROGRESS];
                    ImageCell editInProgressCellShortcut = (ImageCell)shortcutRowTemplate.CellTemplates[CELL_TEMPLATE_ID_UPDATE_IN_PROGRESS];


                    // The background colour on both templates marks a row whose update is still
                    // running.
                    if (item.IsUpdateInProgress)
                    {
                        standardRowTemplate.BackColor = Color.Khaki;
                        shortcutRowTemplate.BackColor = Color.Khaki;
                    }

                    // Showing the edit mark here also makes OnCustomizeCell count it as an
                    // occupied slot.
                    if (item.IsModified)
                    {
                        editInProgressCell.Visible = true;
                        editInProgressCellShortcut.Visible = true;
                    }

                    //TextCell fieldName
                    TextCell nameCell = (TextCell)standardRowTemplate.CellTemplates[CELL_TEMPLATE_ID_FIELDNAME];
                    TextCell nameCellShortcut = (TextCell)shortcutRowTemplate.CellTemplates[CELL_TEMPLATE_ID_FIELDNAME];

                    // Both branches give the standard name cell the item's colour. They differ
                    // only in the shortcut name colour and in the quantity buttons.
                    if (!item.IsEditable)
                    {
                        nameCell.ForeColor = MNColorToColorConverter.Convert(item.NameColor); // LIST CELL TEXT COLOR
                        nameCellShortcut.ForeColor = MNColorToColorConverter.Convert(item.NameColor); //LIST  CELL TEXT COLOR
                    }
                    else
                    {
                        nameCell.ForeColor = MNColorToColorConverter.Convert(item.NameColor); // LIST CELL TEXT COLOR (shortcut off)

                        // LIST ROW TEXT COLOR (shortcut on)
                        nameCellShortcut.ForeColor = (item.NameColor.Type == MNColorType.PrimaryText) ? Color.White : MNColorToColorConverter.Convert(item.NameColor);

                        // The quantity buttons appear only on editable rows, and they are set the
                        // same way on both templates.
                        if (item.IsQuantityVisible)
                        {
                            ButtonCell incButton = (ButtonCell)standardRowTemplate.CellTemplates[CELL_TEMPLATE_ID_INC_BUTTON_ID];
                            incButton.Visible = true;
                            incButton.ImageList = _IncDecImageList;
                            incButton.ImageIndex = 0;

                            ButtonCell decButton = (ButtonCell)standardRowTemplate.CellTemplates[CELL_TEMPLATE_ID_DEC_BUTTON_ID];
                            decButton.Visible = true;
                            decButton.ImageList = _IncDecImageList;
                            decButton.ImageIndex = 1;

                            ButtonCell incButtonShortcut = (ButtonCell)shortcutRowTemplate.CellTemplates[CELL_TEMPLATE_ID_INC_BUTTON_ID];
                            incButtonShortcut.Visible = true;
                            incButtonShortcut.ImageList = _IncDecImageList;
                            incButtonShortcut.ImageIndex = 0;

                            ButtonCell decButtonShortcut = (ButtonCell)shortcutRowTemplate.CellTemplates[CELL_TEMPLATE_ID_DEC_BUTTON_ID];
                            decButtonShortcut.Visible = true;
                            decButtonShortcut.ImageList = _IncDecImageList;
                            decButtonShortcut.ImageIndex = 1;
                        }
                    }

                    //TextCell value
                    TextCell valueCell = (TextCell)standardRowTemplate.CellTemplates[CELL_TEMPLATE_ID_VALUE_FIELDNAME];
                    valueCell.ForeColor = MNColorToColorConverter.Convert(item.ValueColor);
                    TextCell valueCellShortcut = (TextCell)shortcutRowTemplate.CellTemplates[CELL_TEMPLATE_ID_VALUE_FIELDNAME];

                    // The shortcut value turns white when the item uses the window foreground
                    // colour.
                    valueCellShortcut.ForeColor = item.ValueColor.Type == MNColorType.WindowForeground ? Color.White : MNColorToColorConverter.Convert(item.ValueColor);

                    // FILTERABLE Image
                    ImageCell filterImageCell = (ImageCell)standardRowTemplate.CellTemplates[CELL_TEMPLATE_ID_FILTER_FIELD];
                    // Filter fields show the filter icon. OnCustomizeCell then shifts the name
                    // cell right by the icon's width.
                    filterImageCell.Visible = item.Field.IsFilter;
                    ImageCell filterImageCellShortcut = (ImageCell)shortcutRowTemplate.CellTemplates[CELL_TEMPLATE_ID_FILTER_FIELD];
                    filterImageCellShortcut.Visible = item.Field.IsFilter;

                    shortcutRowTemplate.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);


                    _List.Templates.Add(standardRowTemplate);

                    // The index is read back after adding, so it reflects the template's real
                    // position in the list.
                    int standardRowTemplateIndex = _List.Templates.IndexOf(standardRowTemplate);
                    int shortcutRowTemplateIndex = -1;

                    if (_IsShortcutEnabled)
                    {
                        _List.Templates.Add(shortcutRowTemplate);
                        shortcutRowTemplateIndex = _List.Templates.IndexOf(shortcutRowTemplate);
                    }

                    // The second template index is the one used when the row is selected. With
                    // shortcuts off, a selected row keeps its standard template.
                    _List.DataRows.Add(new Row(standardRowTemplateIndex,
                        (_IsShortcutEnabled) ? shortcutRowTemplateIndex : standardRowTemplateIndex,
                        new[] { item.Name, item.VisibleValue },
                        rowMapping));
                }

                // The scroll position is saved before the rows are cleared and restored
                // afterwards, so a refresh does not jump the list back to the top.
                _List.ScrollPos = scrollPos;
            }
            finally
            {
                _List.EndUpdate();
            }
        }

        /// <summary>
        /// Builds a new list on each call. SetRows uses it to fill the buttons and OnButtonClicked
        /// uses it to map a clicked button back to an action id, so both see the same order.
        /// </summary>
        private static IList<ExtraActionItem> GetOrderedVisibleExtraActionItems(CardItemRow item)
        {
            List<ExtraActionItem> resultList = new List<ExtraActionItem>();

            // The barcode action always comes first, so it lands in buttonCell0. The barcode focus
            // and rect code reads buttonCell0 for this reason. Filter rows show only the barcode
            // action.
            resultList.AddRange(item.ExtraActions.Where(ex => ex.Id == "EXAC_ID_BARCODE"));

            if (!item.Field.IsFilter)
            {
                resultList.AddRange(item.ExtraActions.Where(ex => ex.Id != "EXAC_ID_BARCODE"));
            }

            return resultList;
        }

        /// <summary>
        /// Looks up the first row with the given field name, and unknown names are ignored. The
        /// edit mark is toggled on the item's template or templates, and the row's data is replaced
        /// with the item's name and the new visible value.
        /// </summary>
        public void SetRowModified(string fieldName, string visibleValue, string editableValue, bool modified)
        {
            CardItemRow item = _Rows.Where(r => r.Field.Name == fieldName).FirstOrDefault();
            if (item == null)
            {
                return;
            }

            int index = _Rows.IndexOf(item);

            // Row templates sit in _List.Templates after the base template at index 0. With
            // shortcuts off each item owns one template, so item i is at i + 1. With shortcuts on
            // each item owns a standard and a shortcut pair, so item i's standard template is at
            // 2i + 1 and its shortcut template at 2i + 2. For example, item 3 maps to 4 with
            // shortcuts off, and to 7 and 8 with them on.
            RowTemplate rowTemplate = _List.Templates[((_IsShortcutEnabled) ? 2 : 1) * index + 1];
            ImageCell editInProgressCell = (ImageCell)rowTemplate.CellTemplates[CELL_TEMPLATE_ID_UPDATE_IN_PROGRESS];
            editInProgressCell.Visible = modified;

            if (_IsShortcutEnabled)
            {
                RowTemplate shortcutRowTemplate = _List.Templates[index * 2 + 2];
                ImageCell shortcutEditInProgressCell = (ImageCell)shortcutRowTemplate.CellTemplates[CELL_TEMPLATE_ID_UPDATE_IN_PROGRESS];
                shortcutEditInProgressCell.Visible = modified;
            }

            // Only the displayed data changes here; the CardItemRow in _Rows keeps its old values.
            _List.DataRows[index].SetData(new[] { item.Name, visibleValue });
        }

        /// <summary>
        /// Updates the displayed value only. The templates, colours and edit mark stay as they
        /// were.
        /// </summary>
        public void SetRow(string fieldName, string visibleValue, string editableValue)
        {
            CardItemRow item = _Rows.Where(r => r.Field.Name == fieldName).FirstOrDefault();
            if (item == null)
            {
                return;
            }

            int index = _Rows.IndexOf(item);

            _List.DataRows[index].SetData(new[] { item.Name, visibleValue });
        }

        /// <summary>
        /// Looks up the row by field name and ignores unknown names. It recolours the name cell and
        /// background of the item's template, and of its shortcut template when shortcuts are on.
        /// </summary>
        public void SetRowUpdateInProgress(string fieldName, bool inProgress)
        {
            CardItemRow item = _Rows.Where(r => r.Field.Name == fieldName).FirstOrDefault();
            if (item == null)
            {
                return;
            }

            int index = _Rows.IndexOf(item);
            // The mandatory-caption colour marks the name while the update runs.
            MNColor cellColor = new MNColor(MNColorType.CardMandatoryCaption);

            // Only the template colours change here. The base colour returns to White rather than
            // to the colour SetRows gave the row.
            RowTemplate rowTemplate = _List.Templates[((_IsShortcutEnabled) ? 2 : 1) * index + 1];
            rowTemplate.BackColor = (inProgress) ? Color.Khaki : Color.White;
            TextCell nameCell = (TextCell)rowTemplate.CellTemplates[CELL_TEMPLATE_ID_FIELDNAME];
            //NAME COLOR
            nameCell.ForeColor = (inProgress) ? MNColorToColorConverter.Convert(cellColor) : Color.FromArgb(34, 125, 175);

            if (_IsShortcutEnabled)
            {
                RowTemplate shortcutRowTemplate = _List.Templates[index * 2 + 2];
                TextCell shortcutNameCell = (TextCell)shortcutRowTemplate.CellTemplates[CELL_TEMPLATE_ID_FIELDNAME];
                shortcutNameCell.ForeColor = (inProgress) ? MNColorToColorConverter.Convert(cellColor) : Color.White;

            }
        }

        public void UpdateCurrentCacheableImage(string fieldName)
        {
            //Not used on WinCE
        }

        #endregion

        #region ICardView implementation

        /// <summary>
        /// Stores the callbacks and the shortcut mode, then appends the barcode and focused barcode
        /// images. _ImageList starts empty, so they land in slots 0 and 1, which SetRows and
        /// SetBarcodeFocus expect.
        /// </summary>
        public void Init(
            Action<CardItemRow, MNRect, ModalDialogState> itemClicked,
            Action<CardItemRow, String, MNRect> extraActionClicked,
            Action<CardItemRow, bool> incDecClicked,
            Action<CardItemRow, bool> prevNextImageClicked,
            Func<CardItemRow, bool> booleanActionClicked,
            Action onLoaded,
            Action<CardItemGroupRow> onGroupHeaderClicked,
            Action refreshClicked,
            string barcodeImageId,
            string focusedBarcodeImageId,
            bool isShortcutEnabled,
            AldeLin.Style.CardPageStyle pageStyle)
        {
            // The base form keeps the loaded callback.
            SetOnLoadedDelegate(onLoaded);
            this._ItemClicked = itemClicked;
            this._ExtraActionClicked = extraActionClicked;
            this._IncDecClicked = incDecClicked;
            this._PrevNextImageClicked = prevNextImageClicked;

            // Must be set before the first SetRows, because it decides how many templates each row
            // gets.
            this._IsShortcutEnabled = isShortcutEnabled;
            // With shortcuts on, the first selection already acts as a click.
            this._SelectOnly = !isShortcutEnabled;

            _ImageList.Images.Add(ImageHelper.LoadImage(barcodeImageId));
            _ImageList.Images.Add(ImageHelper.LoadImage(focusedBarcodeImageId));
        }

        /// <summary>
        /// Only the bottom toolbar is toggled; the list is not resized here.
        /// </summary>
        public void SetToolbarVisibility(bool visible)
        {
            this._Toolbar.Visible = visible;
        }

        /// <summary>
        /// The toolbar shows at most five items per row. The click handler is installed only when
        /// there are items, and it calls the delegate from SetNavigationToolBarClicked, so that
        /// must be set before a click arrives.
        /// </summary>
        public void SetNavigationBarItems(bool isShown, IList<MNMenuItem> items)
        {
            _NavToolbar.MaximumItemPerRow = 5;
            _NavToolbar.SetToolBarItems(items, true);

            if (items.Count > 0)
            {
                // The bool result of the navigation callback is ignored here.
                Action<string, MNRect, bool?> onLegacyToolbarItemClick = (id, rec, yesAnswered) => {
                    _NavigationClicked(id);
                };

                _NavToolbar.SetToolBarClicked(onLegacyToolbarItemClick);
            }
            
            ShowHideNavigationBar(isShown);
        }

        /// <summary>
        /// When hiding a 30-pixel bar with the list at y 66, the list moves to y 36 and grows by
        /// 30. Showing it reverses that.
        /// </summary>
        public void ShowHideNavigationBar(bool show)
        {
            // The list moves and resizes only when visibility actually changes, so repeated calls
            // do not shift it twice.
            if (_NavToolbar.Visible && !show)
            {
                _List.Location = new Point(_List.Location.X, _List.Location.Y - _NavToolbar.Height);
                _List.Height += _NavToolbar.Height;
            }
            else if (!_NavToolbar.Visible)
            {
                if (show)
                {
                    _List.Location = new Point(_List.Location.X, _List.Location.Y + _NavToolbar.Height);
                    _List.Height -= _NavToolbar.Height;
                }
            }

            _NavToolbar.Visible = show;
        }

        /// <summary>
        /// Reads the menu item from the button's Tag and passes its id to the navigation callback.
        /// </summary>
        private void OnNavigationToolbarButtonClicked(object sender, UIMouseEventArgs e)
        {
            UIButton button = (UIButton)sender;
            MNMenuItem item = (MNMenuItem)button.Tag;
            _NavigationClicked(item.Id);
        }

        /// <summary>
        /// Stores the callback that both navigation click paths call.
        /// </summary>
        public void SetNavigationToolBarClicked(Func<string, bool> del)
        {
            _NavigationClicked = del;
        }

        public void ResetNavigationBar()
        {
        }

        /// <summary>
        /// Does nothing on an empty list. _SelectOnly is armed only when the selection actually
        /// changes, so the RowSelect it triggers does not act as a click, and reselecting the
        /// current row changes nothing.
        /// </summary>
        public void SetRowFocus(int index)
        {
            if (_List.DataRows.Count == 0)
            {
                return;
            }

            // The index is not range-checked. An empty list is the only case guarded.
            Row row = _List.DataRows[index];

            if (_List.SelectedRow != row)
            {
                _SelectOnly = true;
                _List.SelectedRow = row;
            }
        }

        public void UpdatePrevNextImageExisting(string fieldName)
        {
            // Not implemented
        }

        /// <summary>
        /// Always reports true, and assignments are ignored.
        /// </summary>
        public bool IsEditable
        {
            get { return true; }
            set { }
        }

        #endregion

        #region MenuProvider Members
        private List<MenuItem> _MoreMenuItems;

        #endregion

        #region IListForm Members

        public void SetRowFocus(int groupIndex, int index)
        {

        }

        public void RemoveRowFocus()
        {
            // Empty implementation
        }


        #endregion

        /// <summary>
        /// _SelectOnly swallows exactly one RowSelect, the one caused by a click or by SetRowFocus.
        /// After that, selecting a row counts as a click.
        /// </summary>
        void OnRowSelected(object sender, RowEventArgs e)
        {
            if (!_SelectOnly)
            {
                // e.Offset becomes the popup anchor's y through GetRowRectByOffset.
                OnItemClicked(e.RowIndex, e.Offset);
            }
            else
            {
                _SelectOnly = false;
            }
        }


        /// <summary>
        /// The name colours set here live on the master templates. SetRows later gives each row
        /// clone its own name colour, and the focused template colour and form background share one
        /// theme colour.
        /// </summary>
        private void ApplyColors()
        {
            _TextCellName.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            _TextCellName.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            _TextCellNameFocused.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            _TextCellNameFocused.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            
            //List
            _RowTemplateFocused.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);

            this.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.ButtonTitleBackground);
        }

        public void ScrollToItem(string fieldName)
        {
        }

        /// <summary>
        /// The card shows the rows of all its groups in one list, one group after the other.
        /// </summary>
        private CardItemGroupRowsContainer _Groups;

        /// <summary>
        /// Groups are flattened in order into one list, and they are kept so that group and row
        /// pairs can be turned back into list indexes.
        /// </summary>
        public void SetRows(CardItemGroupRowsContainer groups, bool deleteRows, bool workFlowInProgress)
        {
            _Groups = groups;
            SetRows(groups.Groups.SelectMany(g => g.Rows).ToList(), deleteRows);
        }

        /// <summary>
        /// Any change builds the rows again.
        /// </summary>
        public void ShowRowChanges(CardItemGroupRowAction? groupAction, Dictionary<string, List<CardItemGroupRowProperty>> groupRowChanges,
            CardItemRowAction? rowAction, Dictionary<int, List<CardItemRowPropertyChangeInfo>> rowChanges)
        {
            // Ignores the change details and rebuilds every row from the current _Rows, keeping
            // the scroll position.
            SetRows(_Rows, false);
        }

        /// <summary>
        /// Adds up the row counts of the earlier groups. With groups of 3 and 2 rows, group 1 row 1
        /// maps to 4.
        /// </summary>
        private int GetListIndex(int groupIndex, int rowIndex)
        {
            return _Groups.Groups.Take(groupIndex).Sum(g => g.Rows.Count) + rowIndex;
        }

        /// <summary>
        /// Converts the group and row pair to a list index and reuses the single-index version.
        /// </summary>
        public MNRect GetBarcodeButtonRect(int groupIndex, int rowIndex)
        {
            return GetBarcodeButtonRect(GetListIndex(groupIndex, rowIndex));
        }

        public MNRect GetRowRect(int groupIndex, int rowIndex)
        {
            return GetRowRect(GetListIndex(groupIndex, rowIndex));
        }

        /// <summary>
        /// fieldName is not needed here, because the position alone picks the row.
        /// </summary>
        public void ScrollToItem(int groupIndex, int itemIndexInGroup, string fieldName)
        {
            _List.EnsureVisible(GetListIndex(groupIndex, itemIndexInGroup));
        }

        /// <summary>
        /// Scrolls to the group's first row. For an empty group this is the index where that
        /// group's rows would start.
        /// </summary>
        public void ScrollToGroup(int groupIndex)
        {
            _List.EnsureVisible(GetListIndex(groupIndex, 0));
        }

        public void ReInit(AldeLin.Style.CardPageStyle pageStyle)
        {
        }

        #endregion


        public override void Destroy()
        {
            base.Destroy();
            // The image list is cleared after base.Destroy and before the callbacks are dropped.
            // No event can use cached indexes after this.
            // A page closed by the pages' controller is destroyed twice (its dialog's close, then the
            // controller's destroy): the image list is gone at the second call.
            _ImageIndexes = null;
            if (_ImageList != null)
                _ImageList.Images.Clear();
            _ImageList = null;

            _ExtraActionClicked = null;
            _ItemClicked = null;
            _IncDecClicked = null;
            _PrevNextImageClicked = null;
            _NavigationClicked = null;

            // The header and toolbar are torn down after the form's own images and callbacks are
            // cleared.
            _Header.Destroy();
            _Toolbar.Destroy();

        }
    }
}
