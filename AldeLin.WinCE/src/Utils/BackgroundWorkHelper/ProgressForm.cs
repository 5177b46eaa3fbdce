/*
 * Shows a centred overlay panel with a marquee progress bar above a message label while other work
 * runs. The constructor builds the controls and takes colours from GraphicsHelper. It then
 * multiplies the design sizes by MNUserControl.Scale, centres the panel and starts the marquee.
 * Worker code calls SetMessage to change the text and InvokeFinished to run a completion callback;
 * both use BeginInvoke when called off the UI thread. Show and Hide wrap the base calls and then
 * flip OverlayForm's private init state by reflection.
 */
using System;
using System.Drawing;
using Resco.Controls.MessageBox;
using Resco.UIElements;
using Resco.UIElements.Controls;
using System.Windows.Forms;

namespace AldeLin.Utils.BackgroundWorkHelper
{
    /// <summary>
    /// Overlay with a marquee bar and a message, shown while background work runs. The bar animates
    /// without reporting a real percentage.
    /// </summary>
    public class ProgressForm : OverlayForm
    {
        private System.ComponentModel.IContainer components;
        private Resco.Controls.ProgressBar.ProgressBar _ProgressBar;
        private System.Windows.Forms.Panel _Panel;
        private UILabel _MessageLabel;
        private UIElementPanelControl uiElementPanelControl1;

        Action _ProgressViewShown;

        public ProgressForm()
        {
            InitializeComponent();
            
            ApplyColors();
            ApplyScale();
            // Centring comes after ApplyScale, so the enlarged panel size is the one centred.
            _Panel.CenterForm();

            _ProgressBar.BarStyle = Resco.Controls.ProgressBar.ProgressBarBarStyle.Marquee;
            // The marquee starts in the constructor, so it is already moving when Show is first
            // called.
            _ProgressBar.StartMarquee();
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
        /// All values here are unscaled design pixels at Scale 1; ApplyScale multiplies them
        /// afterwards. The panel's design Location is replaced when the constructor centres the
        /// panel.
        /// </summary>
        private void InitializeComponent()
        {
            this._ProgressBar = new Resco.Controls.ProgressBar.ProgressBar();
            this._Panel = new System.Windows.Forms.Panel();
            this.uiElementPanelControl1 = new UIElementPanelControl();
            this._MessageLabel = new UILabel();
            this._Panel.SuspendLayout();
            this.uiElementPanelControl1.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _ProgressBar
            // 
            this._ProgressBar.Location = new Point(3, 3);
            this._ProgressBar.Name = "_ProgressBar";
            this._ProgressBar.Size = new Size(164, 20);
            this._ProgressBar.TabIndex = 1;
            this._ProgressBar.Text = "0 %";
            // 
            // _Panel
            // 
            this._Panel.Controls.Add(this.uiElementPanelControl1);
            this._Panel.Controls.Add(this._ProgressBar);
            this._Panel.Location = new Point(35, 112);
            this._Panel.Name = "_Panel";
            this._Panel.Size = new Size(171, 97);
            // 
            // uiElementPanelControl1
            // 
            this.uiElementPanelControl1.BackColor = SystemColors.Control;
            this.uiElementPanelControl1.Children.Add(this._MessageLabel);
            this.uiElementPanelControl1.Location = new Point(3, 29);
            this.uiElementPanelControl1.Name = "uiElementPanelControl1";
            this.uiElementPanelControl1.Size = new Size(164, 62);
            this.uiElementPanelControl1.TabIndex = 1;
            // 
            // _MessageLabel
            // 
            this._MessageLabel.AutoSize = false;
            this._MessageLabel.BackColor = SystemColors.Control;
            this._MessageLabel.Layout = new ElementLayout(HAlignment.Left, VAlignment.Top, 0, 0, 0, 0, 164, 62);
            this._MessageLabel.Name = "_MessageLabel";
            this._MessageLabel.TextAlignment = Resco.Drawing.Alignment.TopLeft;
            // 
            // ProgressForm
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this._Panel);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "ProgressForm";
            this.Text = "AldeLin";
            this.Activated += this.OnActivated;
            this.Load += this.ProgressForm_Load;
            this._Panel.ResumeLayout(false);
            this.uiElementPanelControl1.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// At Scale 2 the panel grows from 171x97 to 342x194. The bar moves from (3,3) to (6,6) and
        /// grows from 164x20 to 328x40. The label host moves from (3,29) to (6,58) and grows to
        /// 328x124. Only the panel's Location is left unscaled, because the constructor centres it
        /// afterwards.
        /// </summary>
        void ApplyScale()
        {
            _ProgressBar.Location = MNUserControl.GetScaledLocation(_ProgressBar.Location);
            _ProgressBar.Size = MNUserControl.GetScaledSize(_ProgressBar.Size);

            _Panel.Size = MNUserControl.GetScaledSize(_Panel.Size);

            uiElementPanelControl1.Location = MNUserControl.GetScaledLocation(uiElementPanelControl1.Location);
            uiElementPanelControl1.Size = MNUserControl.GetScaledSize(uiElementPanelControl1.Size);

            // Scales the label's own 164x62 layout together with its host and gives it a Tahoma
            // font of 9 times Scale.
            MNUserControl.ApplyLayout(_MessageLabel, true, System.Drawing.FontStyle.Regular);
        }

        public void SetMessage(string message)
        {
            // BeginInvoke queues the change on the UI thread, so worker threads may call this. On
            // the UI thread the text is set at once.
            if (!this.InvokeRequired)
            {
                _MessageLabel.Text = message;
                return;
            }
            this.BeginInvoke((Action)(() =>
            {
                _MessageLabel.Text = message;
            }));
        }
        
        public void SetProgressViewShown(Action progressShown)
        {
            _ProgressViewShown = progressShown;
        }

        protected override Rectangle CalcClientRect()
        {
            // Round-trips the panel bounds through screen coordinates, writes them back to the
            // panel, and hands them to OverlayForm as its client area.
            var bounds = RectangleToClient(RectangleToScreen(_Panel.Bounds));
            _Panel.Bounds = bounds;
            return bounds;
        }

        private void ProgressForm_Load(object sender, EventArgs e)
        {
        }

        public void InvokeFinished(Action<object> invokable, object param)
        {
            // Callbacks from other threads are queued to the UI thread; on the UI thread they run
            // at once.
            if (this.InvokeRequired)
                this.BeginInvoke(invokable, param);
            else
                invokable.Invoke(param);
        }

        void OnActivated(object sender, EventArgs e)
        {
        }

        public void ApplyColors()
        {
            _MessageLabel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _ProgressBar.BackgroundColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _ProgressBar.BarColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.HighlightBackground);
        }

        /// <summary>
        /// Declared with new rather than override, so only calls made through a ProgressForm
        /// reference reach this method and update the state. A call through an OverlayForm or Form
        /// reference shows the form without it.
        /// </summary>
        new public void Show()
        {
            base.Show();
            SetState(false);
        }

        new public void Hide()
        {
            base.Hide();
            SetState(true);
        }

        void SetState(bool state)
        {
            // Sets OverlayForm's private m_initState by reflection: 1 while shown, 0 while hidden.
            // If the library lacks that field, GetField returns null and SetValue throws.
            var field = typeof(OverlayForm).GetField("m_initState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            field.SetValue(this, state ? 0 : 1);
        }
    }
}
