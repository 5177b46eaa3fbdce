/*
 * Turns a stored image reference into a full path for display, and prefers a downscaled copy made
 * by ImageResizer. The reference must exist first. Then it is resized, and the chosen file name is
 * joined onto a root folder picked by the same rule ImageResizer uses.
 */
using Android.Content;
using AldeLin.Card;
using System;


namespace AldeLin.Utils
{
    public class CacheableImageHelper
    {
        public static string GetCacheableImagePath(object value, bool isListSize)
        {
            if (value == null)
            {
                return null;
            }

            string filePath = value.ToString();
            // Files under the offline directory count as local storage. The flag is passed
            // inverted to the existence checks, and it also forces the personal folder as root.
            bool isFileAtLocalStorage = filePath.StartsWith(SessionManager.Instance.FileHelper.GetOfflineDir());

            if (MNPlatform.Inst.SystemFileHelper.IsFileExists(filePath, !isFileAtLocalStorage) == false)
            {
                return null;
            }

            try
            {
                var pathToPicture = value.ToString();

                // This root choice must stay in step with ImageResizer.ResizeImage, which picks it
                // the same way. The setting defaults to true, so when it is unset the personal
                // folder is used.
                string rootDir = (isFileAtLocalStorage || SessionManager.Instance.SettingsByLogin.LoadSettingBool("CacheableImagesLocation", true))
                    ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                    : MNPlatform.Inst.SystemFileHelper.GetSDCardFolder();

                string resizedFile = ImageResizer.ResizeImage(pathToPicture, isListSize);

                if (MNPlatform.Inst.SystemFileHelper.IsFileExists(resizedFile, !isFileAtLocalStorage))
                {
                    //prefer using resized image in success case
                    pathToPicture = resizedFile;
                }

                return MNPlatform.Inst.SystemFileHelper.CombinePath(rootDir, pathToPicture);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                // Any exception, including one thrown during resizing, gives null, the same as a
                // missing file.
                return null;
            }
          
        }

    }
}
