namespace AldeLin.List.Filter
{
    partial class FilterSaveForm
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
            this.components = new System.ComponentModel.Container();
            this._Panel = new Resco.UIElements.Controls.UIElementPanelControl();
            this.uiLabel2 = new Resco.UIElements.UILabel();
            this.txtNewFilterName = new Resco.UIElements.UITextBox();
            this.btnDeleteFavoriteName = new Resco.UIElements.UITextBoxButton();
            this.chkDefaultFilter = new Resco.UIElements.UICheckBox();
            this.uiLabel1 = new Resco.UIElements.UILabel();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
            this._Panel.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _Panel
            // 
            this._Panel.Children.Add(this.uiLabel2);
            this._Panel.Children.Add(this.txtNewFilterName);
            this._Panel.Children.Add(this.chkDefaultFilter);
            this._Panel.Children.Add(this.uiLabel1);
            this._Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._Panel.Name = "_Panel";
            this._Panel.Size = new System.Drawing.Size(228, 131);
            this._Panel.TabIndex = 2;
            // 
            // uiLabel2
            // 
            this.uiLabel2.AutoSize = false;
            this.uiLabel2.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.None, Resco.UIElements.VAlignment.None, 15, 7, 0, 0, 200, 48);
            this.uiLabel2.Name = "uiLabel2";
            this.uiLabel2.TabIndex = 1;
            this.uiLabel2.Tag = "FILTER_SAVING_DESCRIPTION";
            this.uiLabel2.Text = "Please provide a unique name for the new filter item.";
            // 
            // txtNewFilterName
            // 
            this.txtNewFilterName.Buttons.Add(this.btnDeleteFavoriteName);
            this.txtNewFilterName.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.None, Resco.UIElements.VAlignment.None, 15, 61, 0, 0, 200, 26);
            this.txtNewFilterName.Name = "txtNewFilterName";
            this.txtNewFilterName.TabIndex = 2;
            this.txtNewFilterName.GotFocus += new System.EventHandler(this.txtNewFilterName_GotFocus);
            this.txtNewFilterName.LostFocus += new System.EventHandler(this.txtNewFilterName_LostFocus);
            // 
            // btnDeleteFavoriteName
            // 
            this.btnDeleteFavoriteName.Action = Resco.UIElements.TextBoxAction.Clear;
            this.btnDeleteFavoriteName.BackColor = System.Drawing.Color.Transparent;
            this.btnDeleteFavoriteName.BorderThickness = 0;
            this.btnDeleteFavoriteName.HorizontalAlignment = Resco.UIElements.HAlignment.Center;
            this.btnDeleteFavoriteName.Name = "btnDeleteFavoriteName";
            this.btnDeleteFavoriteName.PressedBackground.BackColor = System.Drawing.Color.Transparent;
            this.btnDeleteFavoriteName.Size = new System.Drawing.Size(18, 18);
            this.btnDeleteFavoriteName.StateIcon = Resco.UIElements.StateIcon.Delete;
            this.btnDeleteFavoriteName.VisibleMode = Resco.UIElements.UITextBoxButtonVisibleMode.Always;
            // 
            // chkDefaultFilter
            // 
            this.chkDefaultFilter.CheckAlign = Resco.Drawing.Alignment.MiddleLeft;
            this.chkDefaultFilter.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.None, Resco.UIElements.VAlignment.None, 136, 95, 0, 0, 29, 29);
            this.chkDefaultFilter.Name = "chkDefaultFilter";
            this.chkDefaultFilter.TabIndex = 4;
            // 
            // uiLabel1
            // 
            this.uiLabel1.AutoSize = false;
            this.uiLabel1.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.None, Resco.UIElements.VAlignment.None, 15, 93, 0, 0, 115, 32);
            this.uiLabel1.Name = "uiLabel1";
            this.uiLabel1.TabIndex = 3;
            this.uiLabel1.Tag = "FILTER_SAVING_DEFAULT";
            this.uiLabel1.Text = "Default filter: ";
            this.uiLabel1.TextAlignment = Resco.Drawing.Alignment.MiddleRight;
            // 
            // FilterSaveForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Controls.Add(_Panel);
            this.Name = "FilterSaveForm";
            this.Size = new System.Drawing.Size(228, 131);
            this._Panel.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private Resco.UIElements.Controls.UIElementPanelControl _Panel;
        private Resco.UIElements.UILabel uiLabel2;
        private Resco.UIElements.UITextBox txtNewFilterName;
        private Resco.UIElements.UITextBoxButton btnDeleteFavoriteName;
        private Resco.UIElements.UICheckBox chkDefaultFilter;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
        private Resco.UIElements.UILabel uiLabel1;
    }
}
