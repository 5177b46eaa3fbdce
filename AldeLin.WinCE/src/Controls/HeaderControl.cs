/*
 * Runs a header strip with a title, a menu button, a close button and offline and background-sync
 * icons. The property setters store flags and switch icon visibility, and IsButtonsVisible
 * combines its value with each icon's own flag. A click on the menu button or on any status icon
 * asks the MainMenuClicked subscriber for items and shows them in a modal menu. The chosen id goes
 * to MainMenuItemClicked, and then the menu closes. Destroy closes any open menu and detaches the
 * click handlers that the designer code attached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Resco.UIElements;
using Resco.Graphics;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Resco.Controls.AdvancedList.Design;
using Screen = System.Windows.Forms.Screen;
using DefaultValueAttribute = System.ComponentModel.DefaultValueAttribute;


namespace AldeLin.Controls
{
    public partial class HeaderControl : UserControl
    {
        /// <summary>
        /// Because this is a Func event, invoking it returns the list from the last subscriber
        /// only. With no subscriber, menu and icon clicks do nothing.
        /// </summary>
        public event Func<List<MNMenuItem>> MainMenuClicked;
        public event Action<string> MainMenuItemClicked;

        public event Action CloseClicked;

        bool _IsButtonsVisible;

        [DefaultValue( true )]
        [Browsable( true )]
        public bool IsButtonsVisible
        {
            get { return _IsButtonsVisible; }
            set
            {
                _IsButtonsVisible = value;
                // ShowHideButtons sets the menu and close buttons to this value; the offline and
                // sync icons show only where their own flags are set as well.
                ShowHideButtons( _IsButtonsVisible );
            }
        }

        bool _IsOfflineIconVisible;

        [DefaultValue( true )]
        [Browsable( true )]
        public bool IsOfflineIconVisible
        {
            get { return _IsOfflineIconVisible; }
            set
            {
                _IsOfflineIconVisible = value;
                // A later IsButtonsVisible false hides the icon; true shows it as this flag says.
                _OfflineImage.Visible = value;
            }
        }
        bool _IsBackgroundSyncInProgress;

        [DefaultValue( true )]
        [Browsable( true )]
        public bool IsBackgroundSyncInProgress
        {
            get { return _IsBackgroundSyncInProgress; }
            set
            {
                // This shows the icon directly, without checking IsButtonsVisible, the same way
                // IsOfflineIconVisible does.
                _IsBackgroundSyncInProgress = value;
                _BackgroundSyncInprogressImage.Visible = value;
            }
        }
        bool _IsBackgroundSyncError;

        [DefaultValue( true )]
        [Browsable( true )]
        public bool IsBackgroundSyncError
        {
            get { return _IsBackgroundSyncError; }
            set
            {
                _IsBackgroundSyncError = value;
                _BackgroundSyncErrorImage.Visible = value;
            }
        }
        bool _IsBackgroundSyncWarning;

        [DefaultValue( true )]
        [Browsable( true )]
        public bool IsBackgroundSyncWarning
        {
            get { return _IsBackgroundSyncWarning; }
            set
            {
                _IsBackgroundSyncWarning = value;
                _BackgroundSyncWarningImage.Visible = value;
            }
        }
        string _Title;

        [DefaultValue( "TITLE" )]
        [Browsable( true )]
        public string Title
        {
            get { return _Title; }
            set
            {
                _Title = value;
                SetTitle( _Title );
            }
        }

        public HeaderControl()
        {
            // InitializeComponent must run first, because ApplyColors and ApplyScale work on the
            // elements it creates. ApplyColors also replaces the close image that the designer
            // set.
            InitializeComponent();
            ApplyColors();
            ApplyScale();
        }


        private void ApplyScale()
        {
            // Each element is passed to MNUserControl.ApplyLayout, and the title font is set again
            // at 12 bold, the same as in the designer code.
            MNUserControl.ApplyLayout( _UiPanel );
            MNUserControl.ApplyLayout( _TitleLabel );
            MNUserControl.ApplyFont( _TitleLabel, 12, FontStyle.Bold );
            MNUserControl.ApplyLayout( _ImageMenuButton );
            MNUserControl.ApplyLayout( _BackgroundSyncInprogressImage );
            MNUserControl.ApplyLayout( _BackgroundSyncErrorImage );
            MNUserControl.ApplyLayout( _BackgroundSyncWarningImage );
            MNUserControl.ApplyLayout( _CloseButton );
            MNUserControl.ApplyLayout( _OfflineImage );
        }

        void OnImageMenuClicked( object sender, UIMouseEventArgs e )
        {
            if( MainMenuClicked == null )
            {
                return;
            }
            // The menu is anchored to the menu button's bounds even when one of the status icons
            // was the element clicked.
            var location = new MNRect( _ImageMenuButton.Location.X, _ImageMenuButton.Location.Y, _ImageMenuButton.Width, _ImageMenuButton.Height );
            // The selected id is forwarded first, and then the modal menu is closed, so a
            // subscriber runs while the menu is still registered.
            var menuItemHandler = new Action<string>( ( string id ) =>
            {
                if( MainMenuItemClicked != null ) MainMenuItemClicked( id );
                UnregisterContextMenu();
            } );

            // The item list is requested on every click, so it reflects the subscriber's state at
            // that moment.
            MNPlatform.Inst.ModalMenuHandler.Show( MainMenuClicked(), menuItemHandler, null, location );
        }

        void UnregisterContextMenu()
        {
            MNPlatform.Inst.ModalMenuHandler.Close();
        }


        void OnCloseClicked( object sender, UIMouseEventArgs e )
        {
            if( CloseClicked != null )
            {
                CloseClicked();
            }
        }


        private void SetTitle( string title )
        {

            SizeF size = GraphicsHelper.MeasureString( title, _TitleLabel.Font );
            // The available width is the screen width minus the panel's side margins. With a
            // 240-pixel screen and the designer margins of 46, that leaves 148. A title measuring
            // 160 gets Left alignment; one measuring 120 gets Fill.
            var width = Screen.PrimaryScreen.Bounds.Width - _UiPanel.Layout.LeftMargin - _UiPanel.Layout.RightMargin;
            if( size.Width > width )
            {
                _TitleLabel.HorizontalAlignment = HAlignment.Left;
            }
            else
            {
                _TitleLabel.HorizontalAlignment = HAlignment.Fill;
            }
            _TitleLabel.Text = title;
        }

        private void ShowHideButtons( bool show )
        {
            _OfflineImage.Visible = show && _IsOfflineIconVisible;
            _BackgroundSyncInprogressImage.Visible = show && _IsBackgroundSyncInProgress;
            _BackgroundSyncErrorImage.Visible = show && _IsBackgroundSyncError;
            _BackgroundSyncWarningImage.Visible = show && _IsBackgroundSyncWarning;
            _CloseButton.Visible = show;
            _ImageMenuButton.Visible = show;
        }

        internal UIButton GetImageMenu()
        {
            return _ImageMenuButton;
        }

        public void ApplyColors()
        {
            _UiElementPanelControl.BackColor = GraphicsHelper.GetColor( AldeLin.ViewModelController.MNColorType.TitleToolbarBackground );
            _TitleLabel.ForeColor = GraphicsHelper.GetColor( AldeLin.ViewModelController.MNColorType.WindowForeground );

            // This uses integer division, so a 480-pixel-wide screen gives 2 and a 240-pixel
            // screen gives 1. Any MNUserControl.Scale above 1 takes precedence.
            var sizeDiv = Screen.PrimaryScreen.Bounds.Width / 240;
            if( MNUserControl.Scale > 1 )
                sizeDiv = MNUserControl.Scale;

            // With sizeDiv 2, the bitmap is 64×64 and the pen is 8 wide. The two lines run from
            // (56,56) to (8,8) and from (56,8) to (8,56), which draws an X inset by the margin.
            var lineSize = 32 * sizeDiv;
            var lineMargin = 4 * sizeDiv;
            var bitmap = new System.Drawing.Bitmap( lineSize, lineSize );
            using( var graph = System.Drawing.Graphics.FromImage( bitmap ) )
            {
                graph.FillRectangle( new System.Drawing.SolidBrush( System.Drawing.Color.Fuchsia ), 0, 0, bitmap.Width, bitmap.Width );
                graph.DrawLine( new System.Drawing.Pen( GraphicsHelper.GetColor( AldeLin.ViewModelController.MNColorType.WindowForeground ), lineMargin ), bitmap.Width - lineMargin, bitmap.Width - lineMargin, lineMargin, lineMargin );
                graph.DrawLine( new System.Drawing.Pen( GraphicsHelper.GetColor( AldeLin.ViewModelController.MNColorType.WindowForeground ), lineMargin ), bitmap.Width - lineMargin, lineMargin, lineMargin, bitmap.Width - lineMargin );
            }
            _CloseButton.ImageTransparentColor = System.Drawing.Color.Fuchsia;
            _CloseButton.Image = bitmap;
            // These calls make the button repaint with the new bitmap instead of the image it held
            // before.
            _CloseButton.Invalidate();
            _CloseButton.InvalidateContent();
            _CloseButton.Refresh();


            // The menu button's background is replaced with the result of ImageHelper.LoadImage
            // only when MNPlatform.Inst exists. Otherwise the designer's icon stays.
            if( MNPlatform.Inst != null )
            {
                _ImageMenuButton.BackgroundImage = ImageHelper.LoadImage( "", true );
            }
        }


        public void Destroy()
        {
            // Any menu that is still open is closed first, because its item handler raises
            // MainMenuItemClicked on this control. After that, every click handler the designer
            // attached is removed.
            UnregisterContextMenu();
            _ImageMenuButton.Click -= OnImageMenuClicked;
            _CloseButton.Click -= OnCloseClicked;
            _OfflineImage.Click -= OnImageMenuClicked;
            _BackgroundSyncInprogressImage.Click -= OnImageMenuClicked;
            _BackgroundSyncErrorImage.Click -= OnImageMenuClicked;
            _BackgroundSyncWarningImage.Click -= OnImageMenuClicked;
        }
    }
}
