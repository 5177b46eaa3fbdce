namespace AldeLin.Settings.PrinterSettings
{
    partial class PrinterListForm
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
            this._List = new Resco.Controls.AdvancedList.AdvancedList();
            this.NormalTemplate = new Resco.Controls.AdvancedList.RowTemplate();
            this.textCell2 = new Resco.Controls.AdvancedList.TextCell();
            this.ButtonCell1 = new Resco.Controls.AdvancedList.ButtonCell();
            this._lblEmptyList = new Resco.UIElements.UILabel();
            this._EmptyListPanel = new Resco.UIElements.Controls.UIElementPanelControl();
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
            this._List.Size = new System.Drawing.Size(238, 295);
            this._List.TabIndex = 4;
            this._List.Templates.Add(this.NormalTemplate);
            this._List.TouchScrolling = true;
            this._List.ButtonClick += new Resco.Controls.AdvancedList.ButtonEventHandler(this.OnButtonClicked);
            this._List.CellClick += new Resco.Controls.AdvancedList.CellEventHandler(this.OnCellClicked);
            // 
            // NormalTemplate
            // 
            this.NormalTemplate.BackColor = System.Drawing.Color.White;
            this.NormalTemplate.CellTemplates.Add(this.textCell2);
            this.NormalTemplate.CellTemplates.Add(this.ButtonCell1);
            this.NormalTemplate.ForeColor = System.Drawing.Color.Black;
            this.NormalTemplate.Height = 32;
            this.NormalTemplate.Name = "NormalTemplate";
            // 
            // textCell2
            // 
            this.textCell2.CellSource.ColumnName = COL_ID_SAVED_PRINTER_LINE;
            this.textCell2.DesignName = "textCell2";
            this.textCell2.ForeColor = System.Drawing.Color.Black;
            this.textCell2.Location = new System.Drawing.Point(5, 9);
            this.textCell2.SelectedForeColor = System.Drawing.Color.Black;
            this.textCell2.Size = new System.Drawing.Size(-1, 16);
            this.textCell2.TextFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
            // 
            // ButtonCell1
            // 
            this.ButtonCell1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonCell1.AutoResizeImage = true;
            this.ButtonCell1.AutoTransparent = true;
            this.ButtonCell1.BorderColor = System.Drawing.Color.Transparent;
            this.ButtonCell1.DesignName = "ButtonCell1";
            this.ButtonCell1.Location = new System.Drawing.Point(208, 0);
            this.ButtonCell1.PressedBackColor = System.Drawing.Color.Transparent;
            this.ButtonCell1.PressedBorderColor = System.Drawing.Color.Transparent;
            this.ButtonCell1.Selectable = true;
            this.ButtonCell1.Size = new System.Drawing.Size(32, 32);
            // 
            // _EmptyListPanel
            // 
            this._EmptyListPanel.BackColor = System.Drawing.Color.White;
            this._EmptyListPanel.Children.Add(this._lblEmptyList);
            this._EmptyListPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._EmptyListPanel.Location = new System.Drawing.Point(0, 36);
            this._EmptyListPanel.Name = "_EmptyListPanel";
            this._EmptyListPanel.Size = new System.Drawing.Size(238, 211);
            this._EmptyListPanel.TabIndex = 0;
            // 
            // _lblEmptyList
            // 
            this._lblEmptyList.AutoSize = false;
            this._lblEmptyList.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold);
            this._lblEmptyList.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Stretch, 0, 0, 0, 0, 238, 211);
            this._lblEmptyList.Text = "There is no saved printer.";
            this._lblEmptyList.Tag = "PRINT_NO_SAVED_PRINTER";
            this._lblEmptyList.TextAlignment = Resco.Drawing.Alignment.TopLeft;
            this._lblEmptyList.TextImageRelation = Resco.UIElements.TextImageRelation.ImageBeforeText;
            // 
            // PrinterListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Controls.Add(this._EmptyListPanel);
            this.Controls.Add(this._List);
            this.Name = "ZplListForm";
            this.Size = new System.Drawing.Size(238, 295);
            this.ResumeLayout(false);

        }

        #endregion

        private Resco.Controls.AdvancedList.AdvancedList _List;
        private Resco.Controls.AdvancedList.RowTemplate NormalTemplate;
        private Resco.Controls.AdvancedList.TextCell textCell2;
        private Resco.Controls.AdvancedList.ButtonCell ButtonCell1;
        private Resco.UIElements.Controls.UIElementPanelControl _EmptyListPanel;
        private Resco.UIElements.UILabel _lblEmptyList;
    }
}
