/*
 * Shows a tappable list of contact names and reports which one was tapped by its position. Init
 * stores the caller's callback and fills the list, tagging each row with its zero-based index in
 * the given names. A cell click reads that tag back and passes it to the callback. The constructor
 * builds the controls, then replaces the built-in colours with theme colours and applies scaling.
 * Destroy drops the callback.
 */
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using Resco.Controls.AdvancedList;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AldeLin.Card.Contact
{
	public class ContactListForm : MNUserControl, IContactListView, IViewBase
    {
        /// <summary>
        /// Shared by the text cell's CellSource and the Mapping built in Init; both must use the
        /// same name or the rows show no text.
        /// </summary>
        private const string COL_ID_NAME = "NameColId";

        private IContainer components;
        private TextCell _TextCell;
        private RowTemplate _RowTemplate;
        private AdvancedList _List;

        private Action<int> _NameSelectedListener;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._TextCell = new Resco.Controls.AdvancedList.TextCell();
            this._RowTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this._List = new Resco.Controls.AdvancedList.AdvancedList();
            this.SuspendLayout();
            // 
            // _TextCell
            // 
            this._TextCell.Alignment = Resco.Controls.AdvancedList.Alignment.Default;
            this._TextCell.CellSource.ColumnName = COL_ID_NAME;
            this._TextCell.DesignName = "_TextCell";
            this._TextCell.ForeColor = Color.FromArgb(34, 125, 175);
            this._TextCell.Location = new System.Drawing.Point(20, 0);
            this._TextCell.SelectedBackColor = Color.Transparent;
            this._TextCell.SelectedForeColor = Color.FromArgb(34, 125, 175);
            this._TextCell.Size = new System.Drawing.Size(-1, 16);
            this._TextCell.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // _RowTemplate
            // 
            this._RowTemplate.BackColor = Color.White;
            this._RowTemplate.CellTemplates.Add(this._TextCell);
            this._RowTemplate.ForeColor = Color.Black;
            this._RowTemplate.Height = 32;
            this._RowTemplate.Name = "_RowTemplate";
            // 
            // _List
            // 
            this._List.AutoSelectRow = false;
            this._List.BackColor = Color.White;
            this._List.DataRows.Clear();
            this._List.Dock = DockStyle.Fill;
            this._List.GridColor = Color.FromArgb(171, 171, 171);
            this._List.Location = new System.Drawing.Point(0, 0);
            this._List.Name = "_List";
            this._List.Size = new System.Drawing.Size(238, 295);
            this._List.TabIndex = 54;
            this._List.Templates.Add(this._RowTemplate);
            this._List.TouchScrolling = true;
            this._List.CellClick += new Resco.Controls.AdvancedList.CellEventHandler(this.OnCellClicked);
            // 
            // ContactListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Controls.Add(this._List);
            this.Name = "ContactListForm";
            this.Size = new System.Drawing.Size(238, 295);
            this.ResumeLayout(false);
        }

        public ContactListForm()
        {
            InitializeComponent();

            ApplyResources();
            ApplyColors();
            ApplyScale();
        }

        private void ApplyScale()
        {
            ApplyTemplateTextCellScale(_TextCell, FontStyle.Bold);
            ApplyTemplateScale(_RowTemplate);
        }

        private void OnCellClicked(object sender, CellEventArgs e)
        {
            // The tag is the index set in Init, so tapping the third name passes 2.
            _NameSelectedListener((int)e.DataRow.Tag);
        }

        #region IContactListView

        public void Init(IList<string> names, Action<int> listener)
        {
            _NameSelectedListener = listener;
            var mapping = new Mapping(COL_ID_NAME);

            // BeginUpdate and EndUpdate wrap the row additions into one update; the finally block
            // makes EndUpdate run even if adding a row throws.
            _List.BeginUpdate();
            try
            {
                // Clearing first makes a second Init replace the rows rather than append to them.
                _List.DataRows.Clear();
                int counter = 0;
                foreach (var contactName in names)
                {
                    _List.DataRows.Add(new Row(0, 0, new object[] { contactName }, mapping)
                                           {
                                               Tag = counter
                                           });
                    counter++;
                }
            }
            finally
            {
                _List.EndUpdate();
            }
        }
        #endregion

        private void ApplyColors()
        {
            // Replaces the colour set in InitializeComponent with the theme's highlight colour,
            // for both normal and selected text.
            _TextCell.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
            _TextCell.SelectedForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
        }

        public override void Destroy()
        {
            base.Destroy();
            _NameSelectedListener = null;
        }
    }
}
