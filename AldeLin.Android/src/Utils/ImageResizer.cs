/*
 * Creates, and later reuses, downscaled copies of images stored next to the originals. The copy's
 * name has the target size appended. A copy is produced only when no such file exists yet, so
 * later calls return the cached copy without resizing again.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using AldeLin.Card;


namespace AldeLin.Utils
{
    public class ImageResizer
    {
        public const int LIST_THUMBNAIL_SIZE = 100;
        public const int CARD_THUMBNAIL_SIZE = 400;

        /// <summary>
        /// List thumbnails use 100 and card thumbnails use 400, before density scaling.
        /// </summary>
        public static int GetSize(bool isListSize)
        {
            return isListSize ? LIST_THUMBNAIL_SIZE : CARD_THUMBNAIL_SIZE;
        }

        public static string ResizeImage(string filePath, bool isListSize)
        {
            int size = GetSize(isListSize);
            bool isFileAtLocalStorage = filePath.StartsWith(SessionManager.Instance.FileHelper.GetOfflineDir());
            string rootDir = isFileAtLocalStorage || SessionManager.Instance.SettingsByLogin.LoadSettingBool("CacheableImagesLocation", true) ? System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) : MNPlatform.Inst.SystemFileHelper.GetSDCardFolder();

            string extension = MNPlatform.Inst.SystemFileHelper.GetFileExtension(filePath);
            // If the extension comes back without its dot, photos/cat.png at list size becomes
            // photos/cat_100.png.
            string resizedFilePath = filePath.Substring(0, filePath.Length - extension.Length - 1) + "_" + size.ToString() + "." + extension; //1. remove extension 2. put _"size number"

            if (!MNPlatform.Inst.SystemFileHelper.IsFileExists(resizedFilePath, !isFileAtLocalStorage))
            {
                // The width is the size times the screen density; for example, 100 at density 2.0
                // gives 200. The height is passed as -1.
                int newWidth = (int)(int.Parse(size.ToString()) * UIHelper.GetDensity());

                PictureResizeInfo info = new PictureResizeInfo(null)
                {
                    NewWidth = newWidth,
                    NewHeight = -1,
                    NewFilePath = resizedFilePath,
                    OriginalFilePath = MNPlatform.Inst.SystemFileHelper.CombinePath(rootDir, filePath),
                };

                MNPlatform.Inst.PictureImportHandler.SavePictureToJpg(info, !isFileAtLocalStorage);
            }

            return resizedFilePath;
        }
    }
}
