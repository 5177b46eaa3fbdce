namespace AldeLin.Sort
{
	partial class SortForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this._MainMenu = new System.Windows.Forms.MainMenu();
			this._List = new AldeLin.Controls.CheckList.CheckListControl();
			this._RadioPanel = new Resco.UIElements.Controls.UIElementPanelControl();
			this._GridAscending = new Resco.UIElements.UIUniformGrid();
			this._RadioAsc = new Resco.UIElements.UIRadioButton();
			this._RadioDesc = new Resco.UIElements.UIRadioButton();
			this._RadioPanel.SuspendElementLayout();
			this.SuspendLayout();
			// 
			// _List
			// 
			this._List.Dock = System.Windows.Forms.DockStyle.Fill;
			this._List.Location = new System.Drawing.Point(0, 30);
			this._List.Name = "_List";
			this._List.Size = new System.Drawing.Size(238, 265);
			this._List.TabIndex = 4;
			// 
			// _RadioPanel
			// 
			this._RadioPanel.Children.Add(this._GridAscending);
			this._RadioPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this._RadioPanel.Name = "_RadioPanel";
			this._RadioPanel.Size = new System.Drawing.Size(238, 30);
			this._RadioPanel.TabIndex = 5;
			// 
			// _GridAscending
			// 
			this._GridAscending.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			this._GridAscending.Children.Add(this._RadioAsc);
			this._GridAscending.Children.Add(this._RadioDesc);
			this._GridAscending.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Top, 0, 0, 0, 0, 238, 30);
			this._GridAscending.Name = "_GridAscending";
			this._GridAscending.Rows = 1;
			// 
			// _RadioAsc
			// 
			this._RadioAsc.Group = "ascending";
			this._RadioAsc.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Center, Resco.UIElements.VAlignment.Center, 0, 0, 0, 0, 82, 28);
			this._RadioAsc.Name = "_RadioAsc";
			this._RadioAsc.Tag = "SORT_ASCENDING";
			this._RadioAsc.Text = "Ascending";
			// 
			// _RadioDesc
			// 
			this._RadioDesc.Group = "ascending";
			this._RadioDesc.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Center, Resco.UIElements.VAlignment.Center, 0, 0, 0, 0, 90, 28);
			this._RadioDesc.Name = "_RadioDesc";
			this._RadioDesc.TabIndex = 1;
			this._RadioDesc.Tag = "SORT_DESCENDING";
			this._RadioDesc.Text = "Descending";
			// 
			// SortForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
			this.Controls.Add(this._List);
			this.Controls.Add(this._RadioPanel);
			this.Name = "SortForm";
			this.Size = new System.Drawing.Size(238, 295);
			this._RadioPanel.ResumeElementLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private System.Windows.Forms.MainMenu _MainMenu;
		private AldeLin.Controls.CheckList.CheckListControl _List;
		private Resco.UIElements.Controls.UIElementPanelControl _RadioPanel;
		private Resco.UIElements.UIUniformGrid _GridAscending;
		private Resco.UIElements.UIRadioButton _RadioAsc;
		private Resco.UIElements.UIRadioButton _RadioDesc;
	}
}
