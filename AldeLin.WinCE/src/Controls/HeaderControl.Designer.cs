using AldeLin.Utils;
using Resco.Controls.AdvancedList.Design;
using Resco.Graphics;
using Resco.UIElements;
namespace AldeLin.Controls
{
    partial class HeaderControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( HeaderControl ) );
            this._UiElementPanelControl = new Resco.UIElements.Controls.UIElementPanelControl();
            this._ImageMenuButton = new Resco.UIElements.UIButton();
            this._BackgroundSyncInprogressImage = new Resco.UIElements.UIImage();
            this._BackgroundSyncErrorImage = new Resco.UIElements.UIImage();
            this._BackgroundSyncWarningImage = new Resco.UIElements.UIImage();
            this._UiPanel = new Resco.UIElements.UIPanel();
            this._TitleLabel = new Resco.UIElements.UILabel();
            this._CloseButton = new Resco.UIElements.UIButton();
            this._OfflineImage = new Resco.UIElements.UIImage();
            this._UiElementPanelControl.SuspendElementLayout();
            this.SuspendLayout();
            // 
            // _UiElementPanelControl
            // 
            this._UiElementPanelControl.Children.Add( this._ImageMenuButton );
            this._UiElementPanelControl.Children.Add( this._BackgroundSyncInprogressImage );
            this._UiElementPanelControl.Children.Add( this._BackgroundSyncErrorImage );
            this._UiElementPanelControl.Children.Add( this._BackgroundSyncWarningImage );
            this._UiElementPanelControl.Children.Add( this._UiPanel );
            this._UiElementPanelControl.Children.Add( this._CloseButton );
            this._UiElementPanelControl.Children.Add( this._OfflineImage );
            this._UiElementPanelControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._UiElementPanelControl.Name = "_UiElementPanelControl";
            this._UiElementPanelControl.ScrollBarsVisibility = System.Windows.Forms.ScrollBars.Vertical;
            this._UiElementPanelControl.Size = new System.Drawing.Size( 240, 36 );
            this._UiElementPanelControl.TabIndex = 48;
            // 
            // _ImageMenuButton
            // 
            this._ImageMenuButton.BackColor = System.Drawing.Color.Transparent;
            this._ImageMenuButton.BackgroundImage = Utils.ImageHelper.GetResourceImage( "Resources.icon" );
            this._ImageMenuButton.BackgroundImageLayout = Resco.UIElements.ImageLayout.Stretch;
            this._ImageMenuButton.BorderColor = System.Drawing.Color.Transparent;
            this._ImageMenuButton.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
            this._ImageMenuButton.Layout = new Resco.UIElements.ElementLayout( Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 9, 2, 0, 0, 32, 32 );
            this._ImageMenuButton.Name = "_ImageMenuButton";
            this._ImageMenuButton.PressedBackground.BackColor = System.Drawing.Color.Transparent;
            this._ImageMenuButton.TabIndex = 10;
            this._ImageMenuButton.TextImageRelation = Resco.UIElements.TextImageRelation.ImageOnly;
            this._ImageMenuButton.Click += new Resco.UIElements.UIMouseEventHandler( OnImageMenuClicked );
            // 
            // _BackgroundSyncInprogressImage
            // 
            this._BackgroundSyncInprogressImage.BackgroundImage = Utils.ImageHelper.GetResourceImage( "Resources.bgsync_inprogress" );
            this._BackgroundSyncInprogressImage.BackgroundImageLayout = Resco.UIElements.ImageLayout.Zoom;
            this._BackgroundSyncInprogressImage.BackColor = System.Drawing.Color.Transparent;
            this._BackgroundSyncInprogressImage.Layout = new Resco.UIElements.ElementLayout( Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 27, 22, 0, 0, 12, 12 );
            this._BackgroundSyncInprogressImage.Name = "_BackgroundSyncInprogressImage";
            this._BackgroundSyncInprogressImage.TabIndex = 2;
            this._BackgroundSyncInprogressImage.Click += new Resco.UIElements.UIMouseEventHandler( OnImageMenuClicked );
            // 
            // _BackgroundSyncErrorImage
            // 
            this._BackgroundSyncErrorImage.BackgroundImage = Utils.ImageHelper.GetResourceImage( "Resources.bgsync_error" );
            this._BackgroundSyncErrorImage.BackgroundImageLayout = Resco.UIElements.ImageLayout.Zoom;
            this._BackgroundSyncErrorImage.BackColor = System.Drawing.Color.Transparent;
            this._BackgroundSyncErrorImage.Layout = new Resco.UIElements.ElementLayout( Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 27, 22, 0, 0, 12, 12 );
            this._BackgroundSyncErrorImage.Name = "_BackgroundSyncErrorImage";
            this._BackgroundSyncErrorImage.TabIndex = 2;
            this._BackgroundSyncErrorImage.Click += new Resco.UIElements.UIMouseEventHandler( OnImageMenuClicked );
            // 
            // _BackgroundSyncWarningImage
            // 
            this._BackgroundSyncWarningImage.BackgroundImage = Utils.ImageHelper.GetResourceImage( "Resources.bgsync_warning" );
            this._BackgroundSyncWarningImage.BackgroundImageLayout = Resco.UIElements.ImageLayout.Zoom;
            this._BackgroundSyncWarningImage.BackColor = System.Drawing.Color.Transparent;
            this._BackgroundSyncWarningImage.Layout = new Resco.UIElements.ElementLayout( Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 27, 22, 0, 0, 12, 12 );
            this._BackgroundSyncWarningImage.Name = "_BackgroundSyncWarningImage";
            this._BackgroundSyncWarningImage.TabIndex = 2;
            this._BackgroundSyncWarningImage.Click += new Resco.UIElements.UIMouseEventHandler( OnImageMenuClicked );
            // 
            // _UiPanel
            // 
            this._UiPanel.Children.Add( this._TitleLabel );
            this._UiPanel.Layout = new Resco.UIElements.ElementLayout( Resco.UIElements.HAlignment.Center, Resco.UIElements.VAlignment.Top, 46, 0, 46, 0, 162, 35 );
            this._UiPanel.Name = "_UiPanel";
            this._UiPanel.TabIndex = 12;
            // 
            // _TitleLabel
            // 
            this._TitleLabel.Font = new System.Drawing.Font( "Tahoma", 12F, System.Drawing.FontStyle.Bold );
            this._TitleLabel.ForeColor = System.Drawing.Color.White;
            this._TitleLabel.Layout = new Resco.UIElements.ElementLayout( Resco.UIElements.HAlignment.Fill, Resco.UIElements.VAlignment.Fill, 0, 0, 0, 0, 112, 20 );
            this._TitleLabel.Name = "_TitleLabel";
            this._TitleLabel.Tag = "";
            this._TitleLabel.Text = "Card FirstLine";
            this._TitleLabel.TextAlignment = Resco.Drawing.Alignment.MiddleLeft;
            // 
            // _CloseButton
            // 
            this._CloseButton.BackColor = System.Drawing.Color.Transparent;
            this._CloseButton.BorderColor = System.Drawing.Color.Transparent;
            this._CloseButton.FocusedBackground.BorderColor = System.Drawing.Color.Transparent;
            this._CloseButton.Image = Utils.ImageHelper.GetResourceImage( "Resources.close" );
            this._CloseButton.Layout = new Resco.UIElements.ElementLayout( Resco.UIElements.HAlignment.Right, Resco.UIElements.VAlignment.Top, 208, 2, 0, 0, 32, 32 );
            this._CloseButton.Name = "_CloseButton";
            this._CloseButton.PressedBackground.BackColor = System.Drawing.Color.Transparent;
            this._CloseButton.TabIndex = 11;
            this._CloseButton.TextImageRelation = Resco.UIElements.TextImageRelation.ImageOnly;
            this._CloseButton.Click += new Resco.UIElements.UIMouseEventHandler( OnCloseClicked );
            // 
            // _OfflineImage
            // 
            this._OfflineImage.Image = Utils.ImageHelper.GetResourceImage( "Resources.offline" );
            this._OfflineImage.Layout = new Resco.UIElements.ElementLayout( Resco.UIElements.HAlignment.Left, Resco.UIElements.VAlignment.Top, 2, 2, 0, 0, 7, 32 );
            this._OfflineImage.Name = "_OfflineImage";
            this._OfflineImage.TabIndex = 2;
            this._OfflineImage.Click += new Resco.UIElements.UIMouseEventHandler( OnImageMenuClicked );
            // 
            // HeaderControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add( this._UiElementPanelControl );
            this.Name = "HeaderControl";
            this.Size = new System.Drawing.Size( 240, 36 );
            this._UiElementPanelControl.ResumeElementLayout( false );
            this.ResumeLayout( false );
        }

        #endregion

        private Resco.UIElements.Controls.UIElementPanelControl _UiElementPanelControl;
        private Resco.UIElements.UILabel _TitleLabel;
        private Resco.UIElements.UIButton _ImageMenuButton;
        private Resco.UIElements.UIButton _CloseButton;
        private Resco.UIElements.UIImage _OfflineImage;
        private UIPanel _UiPanel;
        private UIImage _BackgroundSyncInprogressImage;
        private UIImage _BackgroundSyncErrorImage;
        private UIImage _BackgroundSyncWarningImage;
    }
}
