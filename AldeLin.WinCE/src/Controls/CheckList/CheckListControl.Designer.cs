namespace AldeLin.Controls.CheckList
{
    partial class CheckListControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
            this._List = new global::Resco.Controls.AdvancedList.AdvancedList();
            this.rowTemplateSelectable = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell9 = new Resco.Controls.AdvancedList.TextCell();
            this.imageCell2 = new Resco.Controls.AdvancedList.ImageCell();
            this.groupTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell10 = new Resco.Controls.AdvancedList.TextCell();
            this.SuspendLayout();
            // 
            // _List
            // 
            this._List.AutoSelectRow = false;
            this._List.BackColor = System.Drawing.Color.White;
            this._List.DataRows.Clear();
            this._List.Dock = System.Windows.Forms.DockStyle.Fill;
            this._List.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(171)))), ((int)(((byte)(171)))), ((int)(((byte)(171)))));
            this._List.Location = new System.Drawing.Point(0, 0);
            this._List.Name = "_List";
            this._List.Size = new System.Drawing.Size(240, 280);
            this._List.TabIndex = 4;
            this._List.Templates.Add(this.rowTemplateSelectable);
            this._List.Templates.Add(this.groupTemplate);
            this._List.TouchScrolling = true;
            this._List.CustomizeCell += this.OnCustomizeCell;
            this._List.RowSelect += this.OnRowSelected;
            this._List.CellClick += this.OnCellClicked;
            // 
            // rowTemplateSelectable
            // 
            this.rowTemplateSelectable.BackColor = System.Drawing.Color.White;
            this.rowTemplateSelectable.CellTemplates.Add(this.textCell9);
            this.rowTemplateSelectable.CellTemplates.Add(this.imageCell2);
            this.rowTemplateSelectable.ForeColor = System.Drawing.Color.Black;
            this.rowTemplateSelectable.Height = 32;
            this.rowTemplateSelectable.Name = "rowTemplateSelectable";
            // 
            // textCell9
            // 
            this.textCell9.CellSource.ColumnName = "FirstLineColId";
            this.textCell9.CustomizeCell = true;
            this.textCell9.DesignName = "textCell9";
            this.textCell9.ForeColor = System.Drawing.Color.Black;
            this.textCell9.Location = new System.Drawing.Point(0, 8);
            this.textCell9.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell9.SelectedForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(34)))), ((int)(((byte)(125)))), ((int)(((byte)(175)))));
            this.textCell9.Size = new System.Drawing.Size(-1, 16);
            this.textCell9.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // imageCell2
            // 
            this.imageCell2.Alignment = global::Resco.Controls.AdvancedList.Alignment.MiddleCenter;
            this.imageCell2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.imageCell2.CellSource.ColumnName = "Checked";
            this.imageCell2.DesignName = "imageCell2";
            this.imageCell2.Location = new System.Drawing.Point(220, 8);
            this.imageCell2.Name = "checkImageCell";
            this.imageCell2.Size = new System.Drawing.Size(15, 15);
            // 
            // groupTemplate
            // 
            this.groupTemplate.BackColor = System.Drawing.Color.Transparent;
            this.groupTemplate.CellTemplates.Add(this.textCell10);
            this.groupTemplate.ForeColor = System.Drawing.Color.Black;
            this.groupTemplate.Height = 32;
            this.groupTemplate.Name = "groupTemplate";
            // 
            // textCell10
            // 
            this.textCell10.Alignment = global::Resco.Controls.AdvancedList.Alignment.MiddleLeft;
            this.textCell10.CellSource.ColumnName = "FirstLineColId";
            this.textCell10.CustomizeCell = true;
            this.textCell10.DesignName = "textCell10";
            this.textCell10.ForeColor = System.Drawing.Color.Black;
            this.textCell10.Location = new System.Drawing.Point(0, 8);
            this.textCell10.SelectedBackColor = System.Drawing.Color.Transparent;
            this.textCell10.SelectedForeColor = System.Drawing.Color.Black;
            this.textCell10.Size = new System.Drawing.Size(-1, 16);
            this.textCell10.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // CheckListControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this._List);
            this.Name = "CheckListControl";
            this.Size = new System.Drawing.Size(240, 280);
            this.ResumeLayout(false);
        }

        #endregion

        private Resco.Controls.AdvancedList.AdvancedList _List;
        private Resco.Controls.AdvancedList.RowTemplate rowTemplateSelectable;
        private Resco.Controls.AdvancedList.TextCell textCell9;
        private Resco.Controls.AdvancedList.TextCell textCell10;
        private Resco.Controls.AdvancedList.ImageCell imageCell2;
        private Resco.Controls.AdvancedList.RowTemplate groupTemplate;
    }
}
