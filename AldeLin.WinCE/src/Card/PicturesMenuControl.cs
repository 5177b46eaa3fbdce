/*
 * A picture-size choice panel: a caption, a "remember" check box and four size buttons. The caller
 * shows or hides the small, medium and large buttons and passes a callback through Init. Each
 * button click passes one PictureSize value to that callback. The caller can then read IsChecked
 * to learn whether the choice should be kept. Resources, colours and scaling are applied once in
 * the constructor, after the designer layout is built.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AldeLin.Card
{
	public class PicturesMenuControl : MNUserControl, IPicturesMenuView
	{
        /// <summary>
        /// Released in Dispose when it is not null. Nothing in this class assigns it.
        /// </summary>
        private IContainer components;
        private Button _SmallButton;
        private Button _MediumButton;
        private Button _LargeButton;
        private Button _OriginalButton;
        private CheckBox _RememberCheckBox;
        private Label label1;
        /// <summary>
        /// Set only by Init and cleared by Destroy. All four click handlers call it directly, so
        /// Init must run before any button can be clicked.
        /// </summary>
        private Action<PictureSize> _MenuButtonPressed;

		public PicturesMenuControl()
		{
			// This call is required by the designer.
			InitializeComponent();
			// Add any initialization after the InitializeComponent() call.
            new ResourceHandler(this).ApplyResources();
            // Runs after InitializeComponent so that the controls exist. The designer colour set
            // there is then replaced by the colour from the window background setting.
            ApplyColors();
            // Runs last, so scaling works on the final text and colours.
            ApplyScale();
		}

        private void InitializeComponent()
        {
            this._SmallButton = new Button();
            this._MediumButton = new Button();
            this._LargeButton = new Button();
            this._OriginalButton = new Button();
            this._RememberCheckBox = new CheckBox();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // _SmallButton
            // 
            this._SmallButton.Location = new Point(39, 93);
            this._SmallButton.Name = "_SmallButton";
            this._SmallButton.Size = new Size(128, 20);
            this._SmallButton.TabIndex = 0;
            this._SmallButton.Tag = "IMAGE_SIZE_SMALL";
            this._SmallButton.Text = "Small";
            this._SmallButton.Click += new EventHandler(this.OnSmallButtonClicked);
            // 
            // _MediumButton
            // 
            this._MediumButton.Location = new Point(39, 119);
            this._MediumButton.Name = "_MediumButton";
            this._MediumButton.Size = new Size(128, 20);
            this._MediumButton.TabIndex = 1;
            this._MediumButton.Tag = "IMAGE_SIZE_MEDIUM";
            this._MediumButton.Text = "Medium";
            this._MediumButton.Click += new EventHandler(this.OnMediumButtonClicked);
            // 
            // _LargeButton
            // 
            this._LargeButton.Location = new Point(39, 145);
            this._LargeButton.Name = "_LargeButton";
            this._LargeButton.Size = new Size(128, 20);
            this._LargeButton.TabIndex = 2;
            this._LargeButton.Tag = "IMAGE_SIZE_LARGE";
            this._LargeButton.Text = "Large";
            this._LargeButton.Click += new EventHandler(this.OnLargeButtonClicked);
            // 
            // _OriginalButton
            // 
            this._OriginalButton.Location = new Point(39, 182);
            this._OriginalButton.Name = "_OriginalButton";
            this._OriginalButton.Size = new Size(128, 20);
            this._OriginalButton.TabIndex = 3;
            this._OriginalButton.Tag = "IMAGE_SIZE_ORIGINAL";
            this._OriginalButton.Text = "Original";
            this._OriginalButton.Click += new EventHandler(this.OnOriginalButtonClicked);
            // 
            // _RememberCheckBox
            // 
            this._RememberCheckBox.Location = new Point(14, 57);
            this._RememberCheckBox.Name = "_RememberCheckBox";
            this._RememberCheckBox.Size = new Size(162, 20);
            this._RememberCheckBox.TabIndex = 4;
            this._RememberCheckBox.Tag = "QUESTION_DIALOG_REMEMBER";
            this._RememberCheckBox.Text = "Remember";
            // 
            // label1
            // 
            this.label1.Location = new Point(14, 14);
            this.label1.Name = "label1";
            this.label1.Size = new Size(179, 40);
            this.label1.Tag = "ASK_IMAGE_SIZE";
            this.label1.Text = "Please choose the size of your picture.";
            // 
            // PicturesMenuControl
            // 
            this.AutoScaleDimensions = new SizeF(96F, 96F);
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.FromArgb(225, 242, 251);
            this.Controls.Add(this.label1);
            this.Controls.Add(this._RememberCheckBox);
            this.Controls.Add(this._OriginalButton);
            this.Controls.Add(this._LargeButton);
            this.Controls.Add(this._MediumButton);
            this.Controls.Add(this._SmallButton);
            this.Name = "PicturesMenuControl";
            this.Size = new Size(208, 220);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Passes each child control to the inherited ApplyLayout, one at a time. A control added
        /// in the designer also needs a line here to be scaled.
        /// </summary>
        private void ApplyScale()
        {
            ApplyLayout(_SmallButton);
            ApplyLayout(_MediumButton);
            ApplyLayout(_LargeButton);
            ApplyLayout(_OriginalButton);
            ApplyLayout(_RememberCheckBox);
            ApplyLayout(label1);
        }

        /// <summary>
        /// Only three buttons are switched here. The Original button keeps its designer visibility.
        /// A later call replaces the callback.
        /// </summary>
        public void Init(bool smallPictureVisible, bool mediumPictureVisible, bool largePicturevisible, Action<PictureSize> menuButtonPressed)
        {
            _SmallButton.Visible = smallPictureVisible;
            _MediumButton.Visible = mediumPictureVisible;
            _LargeButton.Visible = largePicturevisible;
            _MenuButtonPressed = menuButtonPressed;
        }

        /// <summary>
        /// Reads the check box live, so it holds the state at the moment of reading. The caller can
        /// read it inside the callback to decide whether to store the chosen size.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return _RememberCheckBox.Checked;
            }
        }

        private void OnSmallButtonClicked(object sender, EventArgs e)
        {
            _MenuButtonPressed(PictureSize.Image_Small);
        }

        private void OnMediumButtonClicked(object sender, EventArgs e)
        {
            _MenuButtonPressed(PictureSize.Image_Medium);
        }

        private void OnLargeButtonClicked(object sender, EventArgs e)
        {
            _MenuButtonPressed(PictureSize.Image_Large);
        }

        private void OnOriginalButtonClicked(object sender, EventArgs e)
        {
            _MenuButtonPressed(PictureSize.Image_Original);
        }

        private void ApplyColors()
        {
            BackColor = Utils.GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
        }

        /// <summary>
        /// Drops this control's reference to the caller's callback after the base cleanup.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            _MenuButtonPressed = null;
        }

        /// <summary>
        /// Disposes of resources (other than memory) used by the 
        /// <see cref="T:System.Windows.Forms.Panel" />.
        /// </summary>
        /// <param name="disposing">
        /// True to release both managed and unmanaged resources; false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The disposing check keeps managed disposal out of the finalizer path.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
	}
}
