/*
 * Takes or selects a picture, each reporting through a PictureImportInfo callback, and saves
 * pictures as JPEG.
 */
using System;
using AldeLin.ViewModelController;

namespace AldeLin.Card
{
    public interface IPictureImportHandler
    {
        void TakePicture(Action<PictureImportInfo> pictureTakenDel);

        bool CanTakePicture { get; }

        /// <summary>
        /// Unlike TakePicture, it also takes a rect.
        /// </summary>
        void SelectPicture(Action<PictureImportInfo> pictureTakenDel, MNRect rect);

        void SavePictureToJpg(PictureResizeInfo info, bool useExternalStorage);

        bool IsDialogVisible { get; }
    }
}
