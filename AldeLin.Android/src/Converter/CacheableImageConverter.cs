/*
 * Turns a bound file name into a Xamarin.Forms image source and, when the converter parameter
 * gives a width, uses a resized JPG copy of the image instead. GetCacheableImagePath first checks
 * that the file exists. It then picks a base folder: the personal folder when the name starts with
 * the offline directory or when the per-login "CacheableImagesLocation" setting is true (the
 * default), and the SD card folder otherwise. Convert wraps any non-empty path with
 * ImageSource.FromFile and returns null for everything else. Exceptions while building the path
 * are logged and also give null; ConvertBack always throws.
 */
using System;
using System.Globalization;
using AldeLin.Card;
using AldeLin.Utils;
using Xamarin.Forms;

namespace AldeLin.Converter
{
    public class CacheableImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var fileName = GetCacheableImagePath(value, parameter);
            if (!string.IsNullOrEmpty(fileName))
            {
                return ImageSource.FromFile(fileName);
            }

            return null;
        }

        public static string GetCacheableImagePath(object value, object parameter)
        {
            if (value == null)
            {
                return null;
            }

            var fileName = value.ToString();

            // This flag is negated into every existence check and the resize call below, and it
            // also forces the personal folder as the base.
            var locationOffline = fileName.StartsWith(SessionManager.Instance.FileHelper.GetOfflineDir());
            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(fileName, !locationOffline))
            {
                return null;
            }

            try
            {
                var stringName = value.ToString();

                var offlineDir = locationOffline || SessionManager.Instance.SettingsByLogin.LoadSettingBool("CacheableImagesLocation", true) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : MNPlatform.Inst.SystemFileHelper.GetSDCardFolder();

                if (parameter != null)
                {
                    var extension = MNPlatform.Inst.SystemFileHelper.GetFileExtension(stringName);
                    // Builds the resized name by inserting "_" plus the parameter before the
                    // extension, e.g. "photo.png" with parameter 120 gives "photo_" + "120.png" =
                    // "photo_120.png".
                    var subDirName = stringName.Substring(0, stringName.Length - extension.Length - 1) + "_" + parameter + "." + extension;
                    if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(subDirName, !locationOffline))
                    {
                        var pictureResizeInfo = new PictureResizeInfo(null);
                        // A non-numeric parameter makes int.Parse throw, which the catch below
                        // turns into a null result.
                        var width = int.Parse(parameter.ToString());
                        var density = UIHelper.GetDensity();
                        // Scales the requested width by screen density, e.g. 120 at density 2 asks
                        // for 240 pixels.
                        pictureResizeInfo.NewWidth = (int)(width * density);
                        pictureResizeInfo.NewHeight = -1;
                        pictureResizeInfo.NewFilePath = subDirName;
                        pictureResizeInfo.OriginalFilePath = MNPlatform.Inst.SystemFileHelper.CombinePath(offlineDir, stringName);
                        MNPlatform.Inst.PictureImportHandler.SavePictureToJpg(pictureResizeInfo, !locationOffline);
                    }

                    // If the resized file still does not exist after the save attempt, the
                    // original name is kept.
                    if (MNPlatform.Inst.SystemFileHelper.IsFileExists(subDirName, !locationOffline))
                    {
                        stringName = subDirName;
                    }
                }

                return MNPlatform.Inst.SystemFileHelper.CombinePath(offlineDir, stringName);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
