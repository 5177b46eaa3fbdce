/*
 * Signature capture view that stacks a prompt label, an ink box and a clear button, scales them to
 * the display and writes the ink out as a BMP file. The constructor builds the controls, applies
 * resources, theme colors and scale, then hooks the ink box's paint event so IsUIReady can report
 * when it has first been drawn. SaveSignature saves the file and then calls the given callback on
 * the same thread, and Destroy removes the paint hook.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Resco.UIElements;

namespace AldeLin.Card.Signature
{
    /// <summary>
    /// Signature capture view; the ink box content is written out as a bitmap file when
    /// SaveSignature is called.
    /// </summary>
    public class SignatureForm : MNUserControl, ISignatureView
    {

        private System.ComponentModel.IContainer components = null;
        private Resco.UIElements.UIPanel Panel;
        private Resco.Controls.OutlookControls.InkBox _Signature;
        private Resco.UIElements.Controls.UIElementPanelControl _PleaseSignHerePanel;
        private Resco.UIElements.UILabel lblPleaseSignHere;
        private Resco.UIElements.Controls.UIElementPanelControl uiElementPanelControl1;
        private Resco.UIElements.UIButton _BtnClear;

        /// <summary>
        /// Set by the first paint of the ink box and never reset.
        /// </summary>
        private bool _FirstPaintReceived;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Top-docked controls stack with the last-added one at the top, so the order of the
        /// Controls.Add calls at the end puts the prompt above the ink box and the clear button
        /// below it.
        /// </summary>
        private void InitializeComponent()
        {
            this.Panel = new Resco.UIElements.UIPanel();
            this._PleaseSignHerePanel = new Resco.UIElements.Controls.UIElementPanelControl();
            this.lblPleaseSignHere = new Resco.UIElements.UILabel();
            this.uiElementPanelControl1 = new Resco.UIElements.Controls.UIElementPanelControl();
            this._BtnClear = new Resco.UIElements.UIButton();
            this._Signature = new Resco.Controls.OutlookControls.InkBox();
            this._PleaseSignHerePanel.SuspendElementLayout();
            this.uiElementPanelControl1.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // Panel
            // 
            this.Panel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(255)))));
            this.Panel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Panel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.Panel.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Stretch, Resco.UIElements.VAlignment.Stretch, 0, 0, 0, 0, 0, 0);
            this.Panel.Name = "Panel";
            this.Panel.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
            // 
            // _PleaseSignHerePanel
            // 
            this._PleaseSignHerePanel.BackColor = System.Drawing.Color.Transparent;
            this._PleaseSignHerePanel.Children.Add(this.lblPleaseSignHere);
            this._PleaseSignHerePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this._PleaseSignHerePanel.Location = new System.Drawing.Point(0, 30);
            this._PleaseSignHerePanel.Name = "_PleaseSignHerePanel";
            this._PleaseSignHerePanel.Size = new System.Drawing.Size(238, 35);
            this._PleaseSignHerePanel.TabIndex = 4;
            // 
            // lblPleaseSignHere
            // 
            this.lblPleaseSignHere.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.lblPleaseSignHere.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Center, 5, 0, 0, 0, 89, 17);
            this.lblPleaseSignHere.Name = "lblPleaseSignHere";
            this.lblPleaseSignHere.Tag = "PLEASE_SIGN_HERE_LABEL";
            this.lblPleaseSignHere.Text = "Pleas sign here";
            // 
            // uiElementPanelControl1
            // 
            this.uiElementPanelControl1.BackColor = System.Drawing.Color.Transparent;
            this.uiElementPanelControl1.Children.Add(this._BtnClear);
            this.uiElementPanelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.uiElementPanelControl1.Location = new System.Drawing.Point(0, 165);
            this.uiElementPanelControl1.Name = "uiElementPanelControl1";
            this.uiElementPanelControl1.Size = new System.Drawing.Size(238, 39);
            this.uiElementPanelControl1.TabIndex = 5;
            // 
            // _BtnClear
            // 
            this._BtnClear.BackColor = System.Drawing.Color.Transparent;
            this._BtnClear.BorderColor = System.Drawing.Color.Transparent;
            this._BtnClear.BorderThickness = 0;
            this._BtnClear.DisabledBackground.BorderColor = System.Drawing.Color.Transparent;
            this._BtnClear.DisabledBackground.BorderThickness = 0;
            this._BtnClear.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
            this._BtnClear.FocusedBackground.BorderThickness = 0;
            this._BtnClear.Image = AldeLin.Utils.ImageHelper.GetResourceImage("Resources.signature_clear");
            this._BtnClear.Layout = new Resco.UIElements.ElementLayout(Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Center, 203, 0, 2, 0, 32, 32);
            this._BtnClear.Name = "_BtnClear";
            this._BtnClear.PressedBackground.BackColor = System.Drawing.Color.Transparent;
            this._BtnClear.Click += new Resco.UIElements.UIMouseEventHandler(this.OnClearClicked);
            // 
            // _Signature
            // 
            this._Signature.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._Signature.Dock = System.Windows.Forms.DockStyle.Top;
            this._Signature.Location = new System.Drawing.Point(0, 65);
            this._Signature.Name = "_Signature";
            this._Signature.PenWidth = 2F;
            this._Signature.Size = new System.Drawing.Size(238, 100);
            this._Signature.TabIndex = 0;
            // 
            // SignatureForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.FromArgb(225, 242, 251);
            this.ClientSize = new System.Drawing.Size(238, 295);
            this.Controls.Add(this.uiElementPanelControl1);
            this.Controls.Add(this._Signature);
            this.Controls.Add(this._PleaseSignHerePanel);
            this.Name = "SignatureForm";
            this.Text = "AldeLin";
            this._PleaseSignHerePanel.ResumeElementLayout(false);
            this.uiElementPanelControl1.ResumeElementLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Stays false until the ink box paints once, so callers can wait for the control to be on
        /// screen before using it.
        /// </summary>
        public override bool IsUIReady
        {
            get { return _FirstPaintReceived; }
        }

        /// <summary>
        /// The clear button keeps the form's own image.
        /// </summary>
        public void Init(string clearImagePath)
        {
        }

        public SignatureForm()
        {
            InitializeComponent();
            // Runs after InitializeComponent, since it works on the controls that call creates.
            new ResourceHandler(this).ApplyResources();

            // Subscribed after InitializeComponent so the ink box exists; the handler removes
            // itself after the first paint.
            _Signature.Paint += OnPaint;
            ApplyColors();
            // Runs last, after the controls exist and carry their designer layouts.
            ApplyScale();
        }

        private void ApplyScale()
        {
            ApplyLayout(Panel);
            ApplyLayout(_PleaseSignHerePanel);
            ApplyLayout(lblPleaseSignHere);
            ApplyLayout(uiElementPanelControl1);
            ApplyLayout(_BtnClear);
            ApplyLayout(_Signature);

            // Pen width follows the display scale so a stroke keeps the same visual thickness as
            // the designer's 2-pixel pen at 96 DPI.
            _Signature.PenWidth = 2 * Scale;
        }

        private void OnPaint(object sender, PaintEventArgs e)
        {
            _FirstPaintReceived = true;

            // Removing the handler here keeps later repaints from doing any work.
            _Signature.Paint -= OnPaint;          
        }

        /// <summary>
        /// The path is resolved through the platform file helper before saving; the callback runs
        /// only after Save returns.
        /// </summary>
        public void SaveSignature(string filePath, System.Action savedCallback)
        {
            _Signature.Save(MNPlatform.Inst.SystemFileHelper.GetFullPath(filePath), Resco.Controls.OutlookControls.InkBox.BitmapType.Bmp, false);
            savedCallback();
        }

        private void OnClearClicked(object sender, UIMouseEventArgs e)
        {
            // Clears the ink only; any file saved earlier is left as it is.
            _Signature.Clear();
        }

        public void OnReShow()
        {
        }

        private void ApplyColors()
        {
            // Theme colors replace the fixed designer colors, so the view matches the current
            // color scheme.
            Panel.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);

            BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
        }

        /// <summary>
        /// Unsubscribes again in case the view is destroyed before it was ever painted.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _Signature.Paint -= OnPaint;
        }
    }
}
