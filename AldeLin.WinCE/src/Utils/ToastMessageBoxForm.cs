/*
 * Shows a small bordered panel holding a word-wrapped label and a drawn cross button. The
 * constructor scales the panel, label and button by MNUserControl.Scale and then centres the form.
 * Show sets the text, shows the form and starts a UI-thread timer. Either the tick or a tap on the
 * cross calls Destroy, which closes and disposes the form.
 */
using System;
using System.Windows.Forms;
using Resco.UIElements;
using Resco.UIElements.Controls;

namespace AldeLin.Utils
{
    /// <summary>
    /// Borderless notice that closes itself after a timeout or when its cross button is tapped.
    /// Each close also disposes it, so an instance is shown once.
    /// </summary>
    public class ToastMessageBoxForm : Form
    {
        /// <summary>
        /// Null until Show creates it. Destroy unhooks the handler through this field, so Destroy
        /// relies on Show having run first.
        /// </summary>
        System.Windows.Forms.Timer _Timer;
        private System.ComponentModel.IContainer components;
        private UILabel _Label;
        private UIButton _Button;
        private UIElementPanelControl _Panel;

        public ToastMessageBoxForm()
        {
            InitializeComponent();

            ApplyColors();
            ApplyScale();

            this.CenterForm();
        }

        void ApplyColors()
        {
            _Panel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _Label.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
        }

        void ApplyScale()
        {
            // The panel's design size of 171x70 becomes 342x140 at Scale 2.
            _Panel.Size = MNUserControl.GetScaledSize(_Panel.Size);

            // The cross grows with screen width in 240-pixel steps (480 wide gives 2, so a
            // 40-pixel cross). A global Scale above 1 overrides this.
            int screeenScale = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / 240;
            if (MNUserControl.Scale > 1)
            {
                screeenScale = MNUserControl.Scale;
            }

            int size = 20 * screeenScale;
            int lineScaledThickness = 3 * screeenScale;

            var crossBmp = new System.Drawing.Bitmap(size, size);
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(crossBmp))
            {
                // The Fuchsia fill matches ImageTransparentColor below, so only the two diagonal
                // lines stay visible on the button.
                graphics.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.Fuchsia), 0, 0, crossBmp.Width, crossBmp.Width);
                // Each line is inset from its corners by the line thickness. With size 40 and
                // thickness 6, the first line runs from (34,34) to (6,6) and the second from
                // (34,6) to (6,34).
                graphics.DrawLine(new System.Drawing.Pen(GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground), lineScaledThickness), crossBmp.Width - lineScaledThickness, crossBmp.Width - lineScaledThickness, lineScaledThickness, lineScaledThickness);
                graphics.DrawLine(new System.Drawing.Pen(GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground), lineScaledThickness), crossBmp.Width - lineScaledThickness, lineScaledThickness, lineScaledThickness, crossBmp.Width - lineScaledThickness);
            }

            _Button.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            _Button.Image = crossBmp;

            _Button.Invalidate();
            _Button.InvalidateContent();
            _Button.Refresh();

            // Also replaces both fonts with Tahoma at 9 times Scale. At Scale 2 the label's 130x80
            // box and 10-pixel margin become 260x160 and 20, and the button's 20x20 box and
            // 2-pixel margins become 40x40 and 4.
            MNUserControl.ApplyLayout(_Label, true, System.Drawing.FontStyle.Regular);
            MNUserControl.ApplyLayout(_Button, true);
        }

        public void Show(string label, int millisecondsTimeout)
        {
            _Label.Text = label;
            base.Show();

            // A Windows Forms timer ticks on the UI thread, so Destroy can close the form directly
            // from the handler.
            _Timer = new System.Windows.Forms.Timer();
            _Timer.Interval = millisecondsTimeout;
            // Enabling the timer before the handler is attached loses no tick. Ticks arrive
            // through the UI thread's message loop, which cannot process them until Show returns.
            _Timer.Enabled = true;
            _Timer.Tick += _Timer_Tick;
        }

        void _Timer_Tick(object sender, EventArgs e)
        {
            Destroy();
        }

        private void _Button_Click(object sender, EventArgs e)
        {
            Destroy();

            this.Dispose(true);
        }

        /// <summary>
        /// Closes and disposes the form, then unhooks the tick handler so later ticks no longer
        /// reach the disposed form.
        /// </summary>
        private void Destroy()
        {
            this.Close();

            this.Dispose(true);

            _Timer.Tick -= _Timer_Tick;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes here are unscaled design pixels; ApplyScale multiplies them afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this._Button = new UIButton();
            this._Label = new UILabel();
            this._Panel = new UIElementPanelControl();
            this._Panel.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _Label
            // 
            this._Label.Layout = new ElementLayout(HAlignment.Center, VAlignment.Center, 0, 10, 0, 0, 130, 80);
            this._Label.TextAlignment = Resco.Drawing.Alignment.TopLeft;
            this._Label.AutoSize = false;
            this._Label.WordWrap = true;
            this._Label.Name = "_Label";
            // 
            // _Button
            // 
            this._Button.BackColor = System.Drawing.Color.Transparent;
            this._Button.BorderColor = System.Drawing.Color.Transparent;
            this._Button.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
            this._Button.Layout = new ElementLayout(HAlignment.Right, VAlignment.Top, 0, 2, 2, 0, 20, 20);
            this._Button.Name = "_Button";
            this._Button.TabIndex = 2;
            this._Button.TextImageRelation = Resco.UIElements.TextImageRelation.Overlay;
            this._Button.Click += this._Button_Click;
            // 
            // _Panel
            // 
            this._Panel.Children.Add(this._Label);
            this._Panel.Children.Add(this._Button);
            this._Panel.Location = new System.Drawing.Point(0, 0);
            this._Panel.BorderThickness = 1;
            this._Panel.Name = "_Panel";
            this._Panel.Size = new System.Drawing.Size(171, 70);
            // 
            // ToastMessageBoxForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(171, 70);
            this.ControlBox = false;
            this.Controls.Add(this._Panel);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ModalMenu";
            this.Text = "AldeLin";
            this._Panel.ResumeElementLayout(false);
            this._Panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
