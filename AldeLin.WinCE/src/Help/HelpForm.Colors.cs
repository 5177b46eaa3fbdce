/*
 * Themes the help screen from the app's color scheme, which is read through
 * GraphicsHelper.GetColor. ApplyColors draws two round badge bitmaps sized to the screen width,
 * puts them into two image controls, and colors the tab pages and separator images. It reads
 * designer fields such as uiImage67 and _ListTab, so it needs those controls to exist already.
 * When the selected tab is about to change, the tab headers are recolored. Dispose releases the
 * designer components container before calling the base class.
 */
using System.Drawing;
using System.Windows.Forms;
using Resco.Controls.CommonControls;
using AldeLin.Utils;

namespace AldeLin.Help {
    /// <summary>
    /// This form displays help to the user.
    /// </summary>
    public partial class HelpForm : MNUserControl, IHelpView {
        private void ApplyColors() {
            // Integer division, so a 480-pixel-wide screen gives 2 and a 320-pixel one gives 1;
            // every size drawn below is multiplied by this value.
            int monitorScale = Screen.PrimaryScreen.Bounds.Width / 240;
            // At scale 2 the badge is 64 pixels square and each stroke is 10 pixels thick.
            int ballDiameter = 32 * monitorScale;
            int iStrikeThick = 5 * monitorScale;
            // The first badge is a disc with a vertical and a horizontal bar crossing at its
            // center.
            Bitmap bitmap = new Bitmap(ballDiameter, ballDiameter);
            using (Graphics graphics = Graphics.FromImage(bitmap)) {
                // The Fuchsia fill becomes see-through once the image controls set
                // ImageTransparentColor to Fuchsia, so only the disc and its bars show. The square
                // uses Width for both sides, which works because the bitmap is square.
                graphics.FillRectangle(new SolidBrush(Color.Fuchsia), new Rectangle(0, 0, bitmap.Width, bitmap.Width));
                // The disc is inset by half a stroke on each side; at scale 2 that is offset 5 and
                // diameter 54.
                graphics.FillEllipse(new SolidBrush(GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.GroupSeparator)), iStrikeThick / 2, iStrikeThick / 2, ballDiameter - iStrikeThick, ballDiameter - iStrikeThick);
                // Vertical bar at the center column; at scale 2 it runs from y=49 up to y=16,
                // ending 16 pixels from each edge.
                graphics.DrawLine(new Pen(Color.White, iStrikeThick), (ballDiameter / 2), bitmap.Height - (8 * monitorScale) + 1, (ballDiameter / 2), (8 * monitorScale));
                graphics.DrawLine(new Pen(Color.White, iStrikeThick), bitmap.Width - (8 * monitorScale) + 1, ballDiameter / 2, (8 * monitorScale), (ballDiameter / 2));
            }

            // The second badge is the same disc with only the horizontal bar.
            Bitmap bitmap2 = new Bitmap(ballDiameter, ballDiameter);
            using (Graphics graphics = Graphics.FromImage(bitmap2)) {
                graphics.FillRectangle(new SolidBrush(Color.Fuchsia), new Rectangle(0, 0, bitmap2.Width, bitmap2.Width));
                graphics.FillEllipse(new SolidBrush(GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.GroupSeparator)), iStrikeThick / 2, iStrikeThick / 2, ballDiameter - iStrikeThick, ballDiameter - iStrikeThick);
                graphics.DrawLine(new Pen(Color.White, iStrikeThick), bitmap2.Width - (8 * monitorScale) + 1, ballDiameter / 2, (8 * monitorScale), (ballDiameter / 2));
            }

            this.uiImage67.ImageTransparentColor = Color.Fuchsia;
            this.uiImage67.Image = bitmap;
            // The new bitmap is only seen once the control repaints, so it is invalidated and then
            // refreshed straight away.
            this.uiImage67.Invalidate();
            this.uiImage67.InvalidateContent();
            this.uiImage67.Refresh();
            this.uiImage68.ImageTransparentColor = Color.Fuchsia;
            this.uiImage68.Image = bitmap2;
            this.uiImage68.Invalidate();
            this.uiImage68.InvalidateContent();
            this.uiImage68.Refresh();
            // Controls
            this._ListTab.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            // Each tab page uses the window background. Its header uses the page background and
            // turns to the window background when focused, and the same three settings repeat for
            // all five tabs.
            _ListTab.TabItem.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
            _ListTab.TabItem.FocusedColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            this._CardTab.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _CardTab.TabItem.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
            _CardTab.TabItem.FocusedColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            this._ReportTab.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _ReportTab.TabItem.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
            _ReportTab.TabItem.FocusedColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            this._SyncTab.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _SyncTab.TabItem.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
            _SyncTab.TabItem.FocusedColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            this._SettingsTab.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            _SettingsTab.TabItem.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.PageBackground);
            _SettingsTab.TabItem.FocusedColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            this.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground);
            // These six images share one look: separator color behind window-foreground text.
            this.uiImage2.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.GroupSeparator);
            this.uiImage10.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.GroupSeparator);
            this.uiImage11.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.GroupSeparator);
            this.uiImage41.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.GroupSeparator);
            this.uiImage38.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.GroupSeparator);
            this.uiImage33.BackColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.GroupSeparator);
            this.uiImage10.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            this.uiImage38.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            this.uiImage41.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            this.uiImage2.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            this.uiImage11.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
            this.uiImage33.ForeColor = GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowForeground);
        }

        /// <summary>
        /// e.NewIndex is the tab about to be selected. Its header gets the window background and
        /// every other header gets the separator color. This replaces the page-background header
        /// color set in ApplyColors from the first switch on.
        /// </summary>
        private void TabControl1_SelectedIndexChanging(object sender, SelectionChaningEventArgs e) {
            for (int i = 0; i < tabControl1.TabPages.Count; i++) {
                tabControl1.TabPages[i].TabItem.BackColor = (i == e.NewIndex)
                    ? GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.WindowBackground)
                    : GraphicsHelper.GetColor(AldeLin.ViewModelController.MNColorType.GroupSeparator);
            }
        }

        /// <summary>
        /// Loads a bitmap from the app's resources by its id, passing straight through to
        /// ImageHelper.
        /// </summary>
        private Bitmap GetImage(string imageId) {
            return ImageHelper.GetResourceImage(imageId);
        }

		/// <summary>
		/// Adds nothing and passes straight to the base class.
		/// </summary>
		public override void Destroy() {
			base.Destroy();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // The designer container is disposed only on an explicit dispose and never from a
            // finalizer, while the base class is called in both cases.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
