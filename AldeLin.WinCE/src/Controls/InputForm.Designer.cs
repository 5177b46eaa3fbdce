using Resco.UIElements;

namespace AldeLin.Controls
{
    public partial class InputForm
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this._Panel = new Resco.UIElements.Controls.UIElementPanelControl();
            this._Description = new Resco.UIElements.UILabel();
            this._NewValue = new Resco.UIElements.UITextBox();
            this.btnDeleteValue = new Resco.UIElements.UITextBoxButton();
            this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel(components);

            this._Panel.SuspendElementLayout();
            this.SuspendLayout();

            #region _Panel
            this._Panel.Children.Add(this._Description);
            this._Panel.Children.Add(this._NewValue);
            this._Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this._Panel.Name = "_Panel";
            this._Panel.Size = new System.Drawing.Size(238, 88);
            this._Panel.TabIndex = 1;
            #endregion

            #region _Description
            this._Description.AutoSize = false;
            this._Description.Layout = new Resco.UIElements.ElementLayout(0, 0, 5, 5, 0, 0, 228, 48);
            this._Description.Name = "_Description";
            this._Description.TabIndex = 9;
            this._Description.Text = "Please provide a unique name for the new item.";
            #endregion

            #region _NewValue
            this._NewValue.Buttons.Add(btnDeleteValue);
            this._NewValue.Layout = new Resco.UIElements.ElementLayout(0, 0, 5, 53, 0, 0, 228, 26);
            this._NewValue.Name = "_NewValue";
            this._NewValue.TabIndex = 11;
            this._NewValue.Text = "newValue";
            this._NewValue.GotFocus += new System.EventHandler(Value_GotFocus);
            this._NewValue.LostFocus += new System.EventHandler(Value_LostFocus);
            #endregion

            #region btnDeleteValue
            this.btnDeleteValue.Action = TextBoxAction.Delete;
            this.btnDeleteValue.BackColor = System.Drawing.Color.Transparent;
            this.btnDeleteValue.BorderThickness = 0;
            this.btnDeleteValue.HorizontalAlignment = Resco.UIElements.HAlignment.Right;
            this.btnDeleteValue.Name = "btnDeleteValue";
            this.btnDeleteValue.PressedBackground.BackColor = System.Drawing.Color.Transparent;
            this.btnDeleteValue.Size = new System.Drawing.Size(18, 18);
            this.btnDeleteValue.StateIcon = Resco.UIElements.StateIcon.DeleteText;
            this.btnDeleteValue.VisibleMode = UITextBoxButtonVisibleMode.IfNonempty;
            #endregion

            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.Controls.Add(this._Panel);
            this.Name = "InputForm";
            this.Size = new System.Drawing.Size(238, 88);

            this._Panel.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private Resco.UIElements.Controls.UIElementPanelControl _Panel;
        private Resco.UIElements.UILabel _Description;
        private Resco.UIElements.UITextBox _NewValue;
        private Resco.UIElements.UITextBoxButton btnDeleteValue;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
    }
}
