/*
 * Small Windows CE UI helpers. They center controls on the working area, scale sizes, widen tabs
 * to fit their text, and take a still photo with the camera dialog. The photo goes to the
 * temporary directory, and errors are shown to the user rather than thrown.
 */
using System;
using System.Windows.Forms;
using Resco.Controls.CommonControls;
using System.Drawing;
using System.IO;
using Microsoft.WindowsMobile.Forms;
using AldeLin.Resources.Strings;
using Microsoft.Win32;
using Resco.UIElements.Controls;
using Resco.Controls.OutlookControls;

namespace AldeLin.Utils
{
    public static class FormExtensions
    {
        public static void CenterForm(this Control form)
        {
            // Example: a working area of 240 by 294 and a control of 200 by 100 give the location
            // (20, 97).
            form.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width / 2 - form.Width / 2, Screen.PrimaryScreen.WorkingArea.Height / 2 - form.Height / 2);
        }

        public static void CenterForm(this UIElementPanelControl form)
        {
            form.Location = new Point(Screen.PrimaryScreen.WorkingArea.Width / 2 - form.Width / 2, Screen.PrimaryScreen.WorkingArea.Height / 2 - form.Height / 2);
        }
    }

    public static class SizeExtensions
    {
        public static Size GetScaledSize(this Size size)
        {
            // Scaling is delegated entirely to MNUserControl.
            return MNUserControl.GetScaledSize(size);
        }
    }

    public static class TabPageExtensions
    {
        const int TAB_INNER_MARGIN = 15;
        public static void AlignWidthToText(this Resco.Controls.CommonControls.TabPage page, int minWidth)
        {
            SizeF sizeText = GraphicsHelper.MeasureString(page.TabItem.Text, page.TabItem.Font);

            // Integer division gives 2 for a 480-pixel-wide screen and 1 for a 240-wide one, while
            // a screen narrower than 240 gives 0, and the next division by 0 throws.
            int smallresolutionCoef = Screen.PrimaryScreen.Bounds.Width / 240;

            int textWidth = (int)sizeText.Width / smallresolutionCoef;

            // Example: text 160 wide on a 480-wide screen gives 80, so with the margin of 15 the
            // width becomes 95 only if that exceeds minWidth, and otherwise the custom size is
            // left unchanged.
            if (textWidth + TAB_INNER_MARGIN > minWidth)
            {
                Size tabSize = page.TabItem.CustomSize;
                tabSize.Width = textWidth + TAB_INNER_MARGIN;
                page.TabItem.CustomSize = tabSize;
            }
        }
    }

    public class CameraManager
    {
        public static string CreatePhoto(Control owner)
        {
            CameraCaptureDialog camera = new CameraCaptureDialog();

            camera.Owner = owner;
            camera.Title = "AldeLin";
            camera.Mode = CameraCaptureMode.Still;
            camera.StillQuality = CameraCaptureStillQuality.Low;
            // The photo size comes from the SettingsPhotoSizeW and SettingsPhotoSizeH settings,
            // which default to 480 by 640.
            camera.Resolution = new Size(SessionManager.Instance.AppDataBaseManager.LoadSettingInt("SettingsPhotoSizeW", 480), SessionManager.Instance.AppDataBaseManager.LoadSettingInt("SettingsPhotoSizeH", 640));

            camera.InitialDirectory = MNPlatform.Inst.SystemFileHelper.GetFullPath(SessionManager.Instance.FileHelper.GetTempDirectory());
            var initialFile = "photo.jpg";
            var initialPath = Path.Combine(camera.InitialDirectory, initialFile);
            // Any earlier photo.jpg under the default name is removed before capturing.
            if (File.Exists(initialPath))
            {
                File.Delete(initialPath);
            }
            camera.DefaultFileName = initialFile;

            try
            {
                if (DialogResult.OK == camera.ShowDialog())
                {
                    // On OK the path is returned only if the file exists, and otherwise control
                    // falls through to the null return.
                    if (File.Exists(camera.FileName))
                    {
                        return camera.FileName;
                    }
                }
                else // cancel
                {
                    File.Delete(initialPath);
                }
            }
            catch (OutOfMemoryException)
            {
                // Besides showing the error, the camera's Resolution registry value is set to 0.
                MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_TOO_BIG_FILE);
                string regKey = @"HKEY_CURRENT_USER\Software\Microsoft\Pictures\Camera\USER";
                Registry.SetValue(regKey, "Resolution", 0);
            }
            catch (Exception exc)
            {
                MNPlatform.Inst.MessageBoxHelper.ShowError(exc.Message);
            }
            // null means no photo was taken: the dialog was cancelled, the file was missing or an
            // error occurred.
            return null;
        }
    }
}
