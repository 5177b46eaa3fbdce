/*
 * Brings pictures into the app on Android, either picked from storage or taken with the camera,
 * and writes resized JPEG copies. SelectPicture and TakePicture start an external activity and
 * store a callback in OnImageSelected or OnImageTaken. When that callback is later invoked with
 * the result Intent, it reads the image size and hands a PictureImportInfo to the caller's
 * delegate. SavePictureToJpg decodes the original at a power-of-two sample size chosen from the
 * requested dimensions, compresses it at quality 80 and copies the orientation tag over. Each call
 * overwrites the callback field, so only the latest request is answered.
 */
using System;
using System.IO;
using System.Linq;
using AldeLin.Utils;
using AldeLin.ViewModelController;
using Xamarin.Forms;
using Android.Content;
using AldeLin.And;
using Plugin.CurrentActivity;
using Android.Provider;

namespace AldeLin.Card
{
    public class PictureImportHandler : PictureImportHandlerBase
    {
        public System.Action<Intent> OnImageTaken;//CallBack
        public System.Action<Intent> OnImageSelected;//CallBack

        /// <summary>
        /// Casts the current activity; every method here expects it to be a PagesView and fails
        /// with an invalid cast otherwise.
        /// </summary>
        private AldeLin.And.Native.Pages.PagesView Activity
        {
            get
            {
                return (AldeLin.And.Native.Pages.PagesView)CrossCurrentActivity.Current.Activity;
            }
        }

        public override void SavePictureToJpg(PictureResizeInfo info, bool useExternalStorage)
        {
            // The SD card folder is used only when external storage is requested and the
            // CacheableImagesLocation setting, which defaults to true, is false. Otherwise the
            // path is resolved by GetFullPath.
            var fullPath = useExternalStorage && !SessionManager.Instance.SettingsByLogin.LoadSettingBool("CacheableImagesLocation", true)
                ? MNPlatform.Inst.SystemFileHelper.CombinePath(MNPlatform.Inst.SystemFileHelper.GetSDCardFolder(), info.NewFilePath)
                : MNPlatform.Inst.SystemFileHelper.GetFullPath(info.NewFilePath);

            Android.Graphics.Bitmap bitmap = null;
            try
            {
                var originalSize = GetPictureSize(info.OriginalFilePath);
                // GetPictureSize reads only the bounds; a width or height of -1 means the file
                // could not be decoded as an image.
                if (originalSize.OutWidth == -1 || originalSize.OutHeight == -1)
                {
                    throw new Exception(Resources.Strings.Strings.ERROR_UPLOAD_WRONG_FILE_TYPE);
                }

                // A sample size of 1 keeps full resolution when the original already fits within
                // both new dimensions.
                int sampleSize = 1;

                if ((originalSize.OutHeight > info.NewHeight || originalSize.OutWidth > info.NewWidth))
                {
                    //felskálázási arány
                    var scale = ((double)(info.NewWidth > info.NewHeight ? info.NewWidth : info.NewHeight)) / Math.Max(originalSize.OutHeight, originalSize.OutWidth);            
                    // scale is the larger new side divided by the larger original side, and the
                    // exponent is log base 0.5 of scale, rounded to an integer. Example: original
                    // 4000x3000 and new 1000x750 give scale 0.25, exponent 2 and sampleSize 4,
                    // which decodes at 1000x750.
                    sampleSize = (int)Math.Pow(2, (int)Math.Round(Math.Log(scale) / Math.Log(0.5)));

                    // If the decoded width would still exceed the target, the exponent is
                    // recomputed from scale*0.75. Example: original 2800x2100 and new 1000x1000
                    // give scale 0.357 and exponent 1.49, rounded to 1. Since 2800/2 = 1400 >
                    // 1000, 0.268 gives 1.90, rounded to 2, so sampleSize is 4. A negative
                    // exponent casts to 0, hence the zero check before dividing.
                    if (sampleSize!=0 && originalSize.OutWidth/ sampleSize > info.NewWidth)
                    {
                        //Jelzi az OUT_width-et, ha nagyobb a sampleSize-al osztott méret mint amire szükség van.
                        //A scale-t átlagoljuk egymás utáni osztásokkal és a mérethez legközelebbit választja ki.
                        sampleSize = (int)Math.Pow(2, (int)Math.Round(Math.Log(scale*0.75) / Math.Log(0.5)));
                    }


                }
                bitmap = ScalePicture(info.OriginalFilePath, sampleSize);

                // The bitmap is compressed into memory first, and the bytes are then written to
                // fullPath in one call, replacing any existing file.
                using (var outputStream = new MemoryStream())
                {
                    bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 80, outputStream);
                    var javaFile = new Java.IO.File(fullPath);
                    using (Java.IO.FileOutputStream fos = new Java.IO.FileOutputStream(javaFile))
                    {
                        fos.Write(outputStream.ToArray());
                    }
                }
            }
            finally
            {
                // Recycle frees the native pixel memory even when compression or writing throws.
                if (bitmap != null)
                {
                    bitmap.Recycle();
                    bitmap = null;
                }
            }

            // Bitmap.Compress writes no Exif data, so the original's orientation tag is copied to
            // the new file; without it a rotated photo would display turned. The tag is skipped
            // when it reads "0".
            Android.Media.ExifInterface existingExif = new Android.Media.ExifInterface(info.OriginalFilePath);

            Android.Media.ExifInterface newExif = new Android.Media.ExifInterface(fullPath);

            if (existingExif.GetAttribute(Android.Media.ExifInterface.TagOrientation) != "0")
            {
                try
                {
                    newExif.SetAttribute(Android.Media.ExifInterface.TagOrientation, existingExif.GetAttribute(Android.Media.ExifInterface.TagOrientation));
                    newExif.SaveAttributes();
                }
                catch (Exception ex)
                {
                    // A failure to write the tag is caught and discarded, which leaves the saved
                    // JPEG without an orientation.
                    ex.ToString();
                }
            }
        }
        /// <summary>
        /// InSampleSize makes the decoder skip pixels; for example, 4 yields a quarter of the width
        /// and height.
        /// </summary>
        public static Android.Graphics.Bitmap ScalePicture(string imagePath, int scale)
        {
            var options = new Android.Graphics.BitmapFactory.Options();
            options.InSampleSize = scale;
            options.InPurgeable = true;

            return Android.Graphics.BitmapFactory.DecodeFile(imagePath, options);
        }

        public override void SelectPicture(Action<PictureImportInfo> pictureTakenDel, MNRect rect)
        {
            // The callback resolves the picked content URI to a file path and shows an error and
            // stops if that fails. Otherwise it reports the image size and path, with the first
            // two PictureImportInfo arguments left null.
            OnImageSelected = intent =>
            {
                string fileName;
                try
                {
                    fileName = FilesHelper.GetActualPathForFile(intent.Data, Activity);
                }
                catch (Exception e)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Resources.Strings.Strings.UNEXPECTED_EXCEPTION_OCCURED + e.Message, null);
                    return;
                }

                var size = PictureImportHandler.GetPictureSize(fileName);
                var info = new PictureImportInfo(null, null, size.OutWidth, size.OutHeight, fileName);
                pictureTakenDel?.Invoke(info);
            };

            try
            {
                var intent = new Intent(Intent.ActionGetContent);
                intent.SetType("image/*");

                Activity.StartActivityForResult(intent, RequestCode.BLOB_UPLOAD);
            }
            catch (Android.Content.ActivityNotFoundException)
            {
                MNPlatform.Inst.ToastHelper.Show(Resources.Strings.Strings.ERROR_INTENT_NOT_FOUND);
            }
            catch (Exception e)
            {
                Trace.LogError(e);

                MNPlatform.Inst.MessageBoxHelper.ShowError(Resources.Strings.Strings.UNEXPECTED_EXCEPTION_OCCURED + e.Message, null);
            }
        }

        public override void TakePicture(Action<PictureImportInfo> pictureTakenDel)
        {
            // The picture is taken at once when RequestCameraPermissions returns true. The lambda
            // covers the other path: it shows an error on denial and takes the picture otherwise.
            if (Activity.RequestCameraPermissions(deny =>
            {
                if (deny)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(Resources.Strings.Strings.PERMISSION_MESSAGE_DENIED, null);
                    return;
                }

                DoTakePicture(pictureTakenDel);
            }))
            {
                DoTakePicture(pictureTakenDel);
            }
        }

        void DoTakePicture(Action<PictureImportInfo> pictureTakenDel)
        {
            try
            {
                // The camera writes to a fresh temporary jpg. OnImageTaken ignores the returned
                // Intent and reads the size straight from that file.
                var imagePath = MNPlatform.Inst.SystemFileHelper.GetFullPath(SessionManager.Instance.FileHelper.GetTempFilePathWithExt("jpg"));
                var image = new Java.IO.File(imagePath);

                OnImageTaken = intent =>
                {
                    var size = PictureImportHandler.GetPictureSize(image.Path);
                    var info = new PictureImportInfo(null, null, size.OutWidth, size.OutHeight, image.Path);
                    pictureTakenDel?.Invoke(info);
                };

                var intent = new Intent(MediaStore.ActionImageCapture);
                // The camera app receives a content URI from the FileProvider rather than a file
                // path, which lets it write into this app's file.
                intent.PutExtra(MediaStore.ExtraOutput, AndroidX.Core.Content.FileProvider.GetUriForFile(Activity, "hu.lanvarel.aldelin.provider", image));

                Activity.StartActivityForResult(intent, RequestCode.BLOB_UPLOAD_CAMERA);
            }
            catch (Android.Content.ActivityNotFoundException e)
            {
                Trace.LogError(e);

                MNPlatform.Inst.ToastHelper.Show(Resources.Strings.Strings.ERROR_INTENT_NOT_FOUND);
            }
            catch (Exception e)
            {
                Trace.LogError(e);

                MNPlatform.Inst.MessageBoxHelper.ShowError(Resources.Strings.Strings.UNEXPECTED_EXCEPTION_OCCURED + e.Message, null);
            }
        }

        /// <summary>
        /// With InJustDecodeBounds, only the header is read and no bitmap is allocated. The
        /// returned options carry OutWidth and OutHeight, which are -1 when decoding fails.
        /// </summary>
        public static Android.Graphics.BitmapFactory.Options GetPictureSize(string imagePath)
        {
            var options = new Android.Graphics.BitmapFactory.Options();
            options.InJustDecodeBounds = true;
            options.InPurgeable = true;
            Android.Graphics.BitmapFactory.DecodeFile(imagePath, options);

            return options;
        }
    }
}
