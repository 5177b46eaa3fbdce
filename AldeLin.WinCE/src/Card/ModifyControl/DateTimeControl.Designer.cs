namespace AldeLin.Card.ModifyControl
{
    partial class DateTimeControl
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
            this._DatePicker = new System.Windows.Forms.DateTimePicker();
            this._TimePicker = new System.Windows.Forms.DateTimePicker();
            this._ClearButton = new System.Windows.Forms.Button();
            this._CurrentButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _DatePicker
            // 
            this._DatePicker.Location = new System.Drawing.Point(0, 1);
            this._DatePicker.Name = "_DatePicker";
            this._DatePicker.Size = new System.Drawing.Size(200, 24);
            this._DatePicker.TabIndex = 0;
            // 
            // _TimePicker
            // 
            this._TimePicker.CustomFormat = "HH:mm";
            this._TimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this._TimePicker.Location = new System.Drawing.Point(0, 30);
            this._TimePicker.Name = "_TimePicker";
            this._TimePicker.ShowUpDown = true;
            this._TimePicker.Size = new System.Drawing.Size(100, 24);
            this._TimePicker.TabIndex = 1;
            // 
            // _CurrentButton
            // 
            this._CurrentButton.Tag = "CURRENT_BUTTON_TEXT";
            this._CurrentButton.Name = "btnCurrent";
            this._CurrentButton.Size = new System.Drawing.Size(60, 20);
            this._CurrentButton.Text = "Current";
            this._CurrentButton.Click += new System.EventHandler(this.OnCurrentClicked);
            this._CurrentButton.Location = new System.Drawing.Point(3, 60);
            // 
            // _ClearButton
            // 
            this._ClearButton.Tag = "MENU_CLEAR";
            this._ClearButton.Name = "btnClear";
            this._ClearButton.Size = new System.Drawing.Size(60, 20);
            this._ClearButton.Text = "Clear";
            this._ClearButton.Click += new System.EventHandler(this.OnClearClicked);
            this._ClearButton.Location = new System.Drawing.Point(70, 60);
            // 
            // DateTimeControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(242)))), ((int)(((byte)(251)))));
            this.Controls.Add(this._TimePicker);
            this.Controls.Add(this._DatePicker);
            this.Controls.Add(this._ClearButton);
            this.Controls.Add(this._CurrentButton);
            this.Name = "DateTimeControl";
            this.Size = new System.Drawing.Size(200, 85);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DateTimePicker _DatePicker;
        private System.Windows.Forms.DateTimePicker _TimePicker;
        private System.Windows.Forms.Button _ClearButton;
        private System.Windows.Forms.Button _CurrentButton;

    }
}
