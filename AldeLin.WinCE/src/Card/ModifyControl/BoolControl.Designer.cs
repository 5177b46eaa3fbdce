namespace AldeLin.Card.ModifyControl
{
    partial class BoolControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
            this._CheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // _CheckBox
            // 
            this._CheckBox.Location = new System.Drawing.Point(3, 3);
            this._CheckBox.Name = "_CheckBox";
            this._CheckBox.Size = new System.Drawing.Size(200, 20);
            this._CheckBox.TabIndex = 0;
            // 
            // BoolControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this.Controls.Add(this._CheckBox);
            this.Name = "BoolControl";
            this.Size = new System.Drawing.Size(200, 28);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.CheckBox _CheckBox;

    }
}
