/*
 * Imports card pictures from the camera or a file dialog and saves resized, upright JPEG copies.
 * The two import paths open the chosen file as a stream, build a Bitmap from it and hand both to
 * the caller's delegate in a PictureImportInfo. IsDialogVisible is true while the camera or dialog
 * is shown. SavePictureToJpg takes an image stream, reads its EXIF orientation through
 * GetAngleFromExif, turns the pixels with RotateBitmap, scales them and writes a JPEG, then
 * disposes the stream.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ExifLib;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Image = System.Drawing.Image;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace AldeLin.Card
{
    class PictureImportHandler : IPictureImportHandler
    {
        public bool CanTakePicture
        {
            get { return true; }
        }

        /// <summary>
        /// A null delegate returns before the camera is opened. A null or empty file name from
        /// CameraManager delivers nothing.
        /// </summary>
        public void TakePicture(Action<PictureImportInfo> pictureTakenDel)
        {
            IsDialogVisible = false;
            if (pictureTakenDel == null) return;
            IsDialogVisible = true;
            string fileName = CameraManager.CreatePhoto(null);
            IsDialogVisible = false;
            if (!string.IsNullOrEmpty(fileName))
            {
                // The stream is not disposed here; it stays open and travels with the bitmap
                // inside PictureImportInfo.
                var fs = MNPlatform.Inst.SystemFileHelper.OpenFile(fileName);
                var bitmap = new Bitmap(fs);
                pictureTakenDel(new PictureImportInfo(fs, bitmap, bitmap.Width, bitmap.Height, fileName));
            }
        }

        public void SelectPicture(Action<PictureImportInfo> pictureTakenDel, MNRect rect)
        {
            IsDialogVisible = true;
            using (var openFileDialog1 = new OpenFileDialog())
            {
                // The localized label and the extension pattern form the single label|pattern pair
                // that OpenFileDialog expects.
                openFileDialog1.Filter = Strings.IMAGE_FILTERS + "(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG";
                DialogResult result = openFileDialog1.ShowDialog();
                IsDialogVisible = false;

                if (DialogResult.OK == result)
                {
                    try
                    {
                        var fs = MNPlatform.Inst.SystemFileHelper.OpenFile(openFileDialog1.FileName);
                        var bitmap = new Bitmap(fs);
                        pictureTakenDel(new PictureImportInfo(fs, bitmap, bitmap.Width, bitmap.Height,
                            openFileDialog1.FileName));

                    }
                    catch (OutOfMemoryException)
                    {
                        // An OutOfMemoryException while loading shows the too-big-file error and
                        // is swallowed.
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BLOB_TOO_BIG_FILE, null);
                    }
                    catch (Exception ex)
                    {
                        // Other exceptions whose message is exactly that text get the same error
                        // box. Every exception reaching this block is rethrown.
                        if (ex.Message == "OutOfMemoryException")
                            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BLOB_TOO_BIG_FILE, null);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Writes back into info: a negative NewWidth or NewHeight is replaced by a value derived
        /// from the other, and the two may be swapped. The finally block disposes the input stream
        /// even when decoding or saving throws.
        /// </summary>
        public void SavePictureToJpg(PictureResizeInfo info, bool useExternalStorage)
        {
            var imageAsStream = (System.IO.Stream)info.ImageAsStream;
            try
            {
                using (var originalBitmap = new Bitmap(imageAsStream))
                {
                    var rotationAngle = GetAngleFromExif(imageAsStream);

                    Bitmap rotatedBitmap;

                    // For 90 and 270, the target has width and height exchanged. For 180, it keeps
                    // the shape. Any other angle reuses originalBitmap without copying.
                    switch (rotationAngle)
                    {
                        case 90:
                        case 270:
                            rotatedBitmap = new Bitmap(originalBitmap.Height, originalBitmap.Width);
                            RotateBitmap(rotationAngle, originalBitmap, rotatedBitmap);
                            break;
                        case 180:
                            rotatedBitmap = new Bitmap(originalBitmap.Width, originalBitmap.Height);
                            RotateBitmap(rotationAngle, originalBitmap, rotatedBitmap);
                            break;
                        default:
                            rotatedBitmap = originalBitmap;
                            break;
                    }

                    // A negative dimension is derived from the unrotated image's aspect ratio,
                    // using integer division. For example, a 640x480 original with NewHeight 240
                    // and NewWidth -1 gets NewWidth 640*240/480 = 320. If both are negative,
                    // neither is computed.
                    if (info.NewWidth < 0 && info.NewHeight > 0)
                    {
                        info.NewWidth = originalBitmap.Width * info.NewHeight / originalBitmap.Height;
                    }
                    else if (info.NewHeight < 0 && info.NewWidth > 0)
                    {
                        info.NewHeight = originalBitmap.Height * info.NewWidth / originalBitmap.Width;
                    }

                    // The height changes only for a 90 or 270 turn of a non-square image. In that
                    // case the size derived from the unrotated shape is swapped: in the example,
                    // 320x240 becomes 240x320 for the 480x640 rotated bitmap.
                    if (rotatedBitmap.Height != originalBitmap.Height)
                    {
                        var swp = info.NewWidth;
                        info.NewWidth = info.NewHeight;
                        info.NewHeight = swp;
                    }

                    using (var bitmap = new Bitmap(info.NewWidth, info.NewHeight))
                    {
                        using (Graphics gr = Graphics.FromImage(bitmap))
                        {
                            gr.DrawImage(rotatedBitmap, new Rectangle(0, 0, info.NewWidth,
                                info.NewHeight), new Rectangle(0, 0, rotatedBitmap.Width, rotatedBitmap.Height), GraphicsUnit.Pixel);

                            bitmap.Save(MNPlatform.Inst.SystemFileHelper.GetFullPath(info.NewFilePath), ImageFormat.Jpeg);
                        }
                    }

                    // Only the extra bitmap made for rotation is disposed here; originalBitmap is
                    // released by its using block.
                    if (rotatedBitmap != originalBitmap)
                        rotatedBitmap.Dispose();
                }
            }
            finally
            {
                imageAsStream.Dispose();
            }
        }

        /// <summary>
        /// Saves the stream position, rewinds to 0 for ExifReader and restores the position
        /// afterwards. TopRight, BottomRight and BottomLeft map to 90, 180 and 270; every other
        /// orientation gives 0, which means no rotation.
        /// </summary>
        private static int GetAngleFromExif(System.IO.Stream imageStream)
        {
            var currentStreamPosition = imageStream.Position;

            imageStream.Position = 0;
            var imageOrientation = ExifReader.ReadJpeg(imageStream).Orientation;
            imageStream.Position = currentStreamPosition;
            switch (imageOrientation)
            {
                case ExifOrientation.TopRight:
                    return 90;
                case ExifOrientation.BottomRight:
                    return 180;
                case ExifOrientation.BottomLeft:
                    return 270;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// sourceWidth and sourceHeight hold the rotated bitmap's size, while width and height hold
        /// the original's. Both bitmaps are locked as 32-bit pixels, so each row is exactly width
        /// ints and source pixel (j, i) is at j + i * width.
        /// </summary>
        private static void RotateBitmap(int rotationAngle, Bitmap originalBitmap, Bitmap rotatedBitmap)
        {
            int sourceWidth = rotatedBitmap.Width;
            int sourceHeight = rotatedBitmap.Height;
            int width = originalBitmap.Width;
            int height = originalBitmap.Height;
            int sourceWidthMinusOne = sourceWidth - 1;
            int sourceHeightMinusOne = sourceHeight - 1;

            var sourceBitmapData = originalBitmap.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
            var rotatedBitmapData = rotatedBitmap.LockBits(new Rectangle(0, 0, rotatedBitmap.Width, rotatedBitmap.Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

            unsafe
            {
                var pSourceBase = (int*)sourceBitmapData.Scan0.ToPointer();
                var pRotatedBase = (int*)rotatedBitmapData.Scan0.ToPointer();
                switch (rotationAngle)
                {
                    // Source (j, i) goes to column sourceWidth - 1 - i of row j. For example, in a
                    // 4x3 original with a 3x4 result, (0, 0) lands at (2, 0), the top-right
                    // corner.
                    case 90:
                        for (int i = 0; i < height; i++)
                        {
                            int i1 = sourceWidthMinusOne - i;
                            for (int j = 0; j < width; j++)
                            {
                                int sourcecIndex = j + i * width;
                                int x = j;
                                int rotatedIndex = i1 + x * sourceWidth;
                                pRotatedBase[rotatedIndex] = pSourceBase[sourcecIndex];
                            }
                        }
                        break;
                    // Both coordinates are mirrored, so in a 4x3 image (0, 0) lands at (3, 2).
                    case 180:
                        for (int i = 0; i < height; i++)
                        {
                            int i1 = (sourceHeightMinusOne - i) * sourceWidth;
                            for (int j = 0; j < width; j++)
                            {
                                int sourcecIndex = j + i * width;
                                int j1 = sourceWidthMinusOne - j;
                                int rotatedIndex = j1 + i1;
                                pRotatedBase[rotatedIndex] = pSourceBase[sourcecIndex];
                            }
                        }
                        break;
                    // Source (j, i) goes to column i of row sourceHeight - 1 - j. For a 4x3
                    // original, (0, 0) lands at (0, 3), the bottom-left corner of the 3x4 result.
                    case 270:
                        for (int i = 0; i < height; i++)
                        {
                            int i1 = i;
                            for (int j = 0; j < width; j++)
                            {
                                int sourcecIndex = j + i * width;
                                int j1 = sourceHeightMinusOne - j;
                                int rotatedIndex = i1 + j1 * sourceWidth;
                                pRotatedBase[rotatedIndex] = pSourceBase[sourcecIndex];
                            }
                        }
                        break;
                }
                // Unlocking commits the copied pixels to rotatedBitmap, which must happen before
                // DrawImage reads it.
                originalBitmap.UnlockBits(sourceBitmapData);
                rotatedBitmap.UnlockBits(rotatedBitmapData);
            }
        }

        public bool IsDialogVisible { get; private set; }
    }
}
