namespace AldeLin.Card.ModifyControl
{
    partial class TextControl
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
            this._InputPanel = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
            this._Panel = new Resco.UIElements.Controls.UIElementPanelControl();
            this._TextBox = new Resco.UIElements.UITextBox();
            this._Panel.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _InputPanel
            // 
            this._InputPanel.EnabledChanged += new System.EventHandler(this.OnInputPanelChanged);
            // 
            // _Panel
            // 
            this._Panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._Panel.Children.Add(this._TextBox);
            this._Panel.Name = "_Panel";
            this._Panel.Size = new System.Drawing.Size(247, 50);
            this._Panel.TabIndex = 2;
            // 
            // _TextBox
            // 
            this._TextBox.DefaultTextColor = System.Drawing.SystemColors.WindowText;
            this._TextBox.DefaultTextFont = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this._TextBox.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Stretch, 0, 0, 0, 0, 247, 50);
            this._TextBox.Multiline = true;
            this._TextBox.Name = "_TextBox";
            this._TextBox.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
            this._TextBox.TabIndex = 1;
            this._TextBox.Text = "TextBox";
            this._TextBox.TextAlignment = Resco.Drawing.Alignment.TopLeft;
            this._TextBox.GotFocus += new System.EventHandler(this.OnTextBoxGotFocus);
            this._TextBox.TextChanged += new System.EventHandler(this.OnValueTextChanged);
            this._TextBox.LostFocus += new System.EventHandler(this.OnTextBoxLostFocus);
            this._TextBox.Click += new Resco.UIElements.UIMouseEventHandler(this.OnValueClicked);
            // 
            // TextControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this._Panel);
            this.Name = "TextControl";
            this.Size = new System.Drawing.Size(247, 372);
            this._Panel.ResumeElementLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private Microsoft.WindowsCE.Forms.InputPanel _InputPanel;
        private Resco.UIElements.Controls.UIElementPanelControl _Panel;
        private Resco.UIElements.UITextBox _TextBox;
    }
}
