using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using AldeLin.ViewModelController;
using AldeLin.Utils.Modal;
using AldeLin.Utils;

namespace AldeLin.Card
{
    /// <summary>
    /// Class that supports methods to take a picture or to select an image from the mobile's library.
    /// </summary>
    public class PictureImporter
    {
        //upper limits of the sizes (properly ordered)
        private const int PICTURE_SMALL_SHORT = 240;
        /// <summary>
        /// The three long limits pair by index with the short limits, names and ids below, and both
        /// lists must stay in ascending order because GetAvailableSizes stops at the first size
        /// that already fits.
        /// </summary>
        private const int PICTURE_SMALL_LONG = 320;
        private const int PICTURE_MEDIUM_SHORT = 480;
        private const int PICTURE_MEDIUM_LONG = 640;
        private const int PICTURE_LARGE_SHORT = 960;
        private const int PICTURE_LARGE_LONG = 1280;

        private List<int> _LongImageSizes = null;
        private List<int> _ShortImageSizes = null;
        private List<string> _ImageSizeNames = null;
        private List<string> _ImageSizeIds = null;

        private const string IMAGE_SMALL = "IMAGE_SMALL";
        private const string IMAGE_MEDIUM = "IMAGE_MEDIUM";
        private const string IMAGE_LARGE = "IMAGE_LARGE";
        private const string IMAGE_ORIGINAL = "IMAGE_ORIGINAL";

        /// <summary>
        /// Saved remember values are the PictureSize index plus one, so zero means nothing was
        /// remembered; ORIGINAL (4) is stored when the original size was chosen.
        /// </summary>
        private const int DEFAULT_SIZE_ID_NOT_SET = 0;
        private const int DEFAULT_SIZE_ID_SMALL = 1;
        private const int DEFAULT_SIZE_ID_MEDIUM = 2;
        private const int DEFAULT_SIZE_ID_LARGE = 3;
        private const int DEFAULT_SIZE_ID_ORIGINAL = 4;

        /// <summary>
        /// Ctor. Initialize upper limits of sizes.
        /// Any image that is larger than "large" will be resized to think limit.
        /// </summary>
        public PictureImporter()
        {
            //initialize image limits
            _LongImageSizes = new List<int>();
            _LongImageSizes.Add(PICTURE_SMALL_LONG);
            _LongImageSizes.Add(PICTURE_MEDIUM_LONG);
            _LongImageSizes.Add(PICTURE_LARGE_LONG);

            _ShortImageSizes = new List<int>();
            _ShortImageSizes.Add(PICTURE_SMALL_SHORT);
            _ShortImageSizes.Add(PICTURE_MEDIUM_SHORT);
            _ShortImageSizes.Add(PICTURE_LARGE_SHORT);

            //size nam and size ID corresponds to each other on the position of the element

            //size names
            _ImageSizeNames = new List<string>();
            _ImageSizeNames.Add(AldeLin.Resources.Strings.Strings.IMAGE_SIZE_SMALL);
            _ImageSizeNames.Add(AldeLin.Resources.Strings.Strings.IMAGE_SIZE_MEDIUM);
            _ImageSizeNames.Add(AldeLin.Resources.Strings.Strings.IMAGE_SIZE_LARGE);

            //size id-s
            _ImageSizeIds = new List<string>();
            _ImageSizeIds.Add(IMAGE_SMALL);
            _ImageSizeIds.Add(IMAGE_MEDIUM);
            _ImageSizeIds.Add(IMAGE_LARGE);
        }

        /// <summary>
        /// Method that calls the platform specific "take picture" method.
        /// In case of success a jpg is created on the mobile.
        /// </summary>
        /// <param name="pictureTakenDel">delegate that gets called when a picture has been taken. 
        /// First parameter is the path of the image and the second is the file name</param>
        /// <param name="page">currently displayed card's page</param>
        /// <param name="field">the field of the selected blob</param>
        public void TakePicture(Action<string, string> pictureTakenDel, Model.Configuration.Page page, Model.Configuration.Field field)
        {
            //Get Remember ID for this page and field
            string rememberId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.ResizePicture, page, field);

            // The remember id is worked out before the platform call so that the callback only
            // captures a string and not the page or the field.
            MNPlatform.Inst.PictureImportHandler.TakePicture((PictureImportInfo info) => { OnImageReady(info, rememberId, pictureTakenDel); });
        }

        /// <summary>
        /// Method that calls the platform specific "select picture" method. (from the local library of the mobile)
        /// In case of success a jpg is created on the mobile.
        /// </summary>
        /// <param name="pictureTakenDel">delegate that gets called when a picture has been selected. 
        /// First parameter is the path of the image and the second is the file name</param>
        /// <param name="page">currently displayed card's page</param> 
        /// <param name="field">the field of the selected blob</param>
        public void SelectPicture(Action<string, string> pictureTakenDel, Model.Configuration.Page page, Model.Configuration.Field field, MNRect rect)
        {
            //Get Remember ID for this page and field
            string rememberId = DontAskOrRememberHelper.MakeSettingsId(DontAskOrRememberHelper.Id.ResizePicture, page, field);

            MNPlatform.Inst.PictureImportHandler.SelectPicture((PictureImportInfo info) => { OnImageReady(info, rememberId, pictureTakenDel); }, rect);
        }

        /// <summary>
        /// Gets called when an image picked/taken. Calculates the sizes which are smaller than the orginal and displays them to the user to select one the resize the image properly.
        /// </summary>
        /// <param name="pictureTakenDel">First parameter: path of the file. Second parameter: file name.</param>
        /// <param name="info">All the info about the picture.</param>
        /// <param name="rememberId">Id for the don't ask again.</param>
        private void OnImageReady(PictureImportInfo info, string rememberId, Action<string, string> pictureTakenDel)
        {
            try
            {
                //calculate sizes smaller than original
                List<string> availableSizes = GetAvailableSizes(info.LongSize, info.ShortSize);

                //if no available lower size, use original
                if (availableSizes.Count == 0)
                {
                    // The picture already fits within the small limits, so no size is offered and
                    // it is saved at its original dimensions.
                    info.NewHeight = info.OriginalHeight;
                    info.NewWidth = info.OriginalWidth;

                    SavePicture(info, pictureTakenDel);
                }
                else
                {
                    // These are declared before the call so the lambdas can capture them;
                    // picturesMenuView is only assigned through the out parameter after the dialog
                    // has been created.
                    ICloseableDialog sizeSelectorDialog = null;
                    IPicturesMenuView picturesMenuView = null;
                    PictureSize? selectedSize = null;

                    // When a size was remembered, ShowSizeSelectorDialog resizes at once and
                    // returns null, and neither callback then runs.
                    sizeSelectorDialog = ShowSizeSelectorDialog(availableSizes.Count, info,
                    (size) =>
                    {
                        selectedSize = size;
                        // Closing the dialog runs the closed callback below, so the resize happens
                        // after the dialog has gone and not inside the button handler.
                        sizeSelectorDialog.CloseDialog();
                    },
                    rememberId,
                    pictureTakenDel,
                    () =>
                    {
                        // A cancelled dialog leaves selectedSize unset, so nothing is saved and
                        // the picture is dropped.
                        if (!selectedSize.HasValue)
                        {
                            return;
                        }

                        if (picturesMenuView.IsChecked)
                        {
                            // One is added so that a remembered Image_Small (index 0) cannot be
                            // confused with the "not set" value 0.
                            SessionManager.Instance.SettingsByLogin.SaveSetting(rememberId, (int)selectedSize.Value + 1);
                        }

                        CallResizeImage(info, selectedSize.Value, pictureTakenDel);
                    }, out picturesMenuView);
                }
            }
            catch (OutOfMemoryException e)
            {
                Trace.LogError(e);
                MNPlatform.Inst.MessageBoxHelper.ShowError(AldeLin.Resources.Strings.Strings.ERROR_BLOB_TOO_BIG_FILE, null);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);
                ErrorHelper.ShowError(ex, null);
            }
        }

        /// <summary>
        /// Resizes the image by the given size id.
        /// </summary>
        /// <param name="info">Width and height of the image and all other data from image picker.</param>
        /// <param name="id">Selected size's ID</param>
        /// <param name="pictureTakenDel">First parameter: path of the file. Second parameter: file name.</param>
        private void CallResizeImage(PictureImportInfo info, PictureSize id, Action<string, string> pictureTakenDel)
        {
            try
            {
                ResizeImage(info, id, pictureTakenDel);
            }
            catch (OutOfMemoryException e)
            {
                Trace.LogError(e);
                MNPlatform.Inst.MessageBoxHelper.ShowError(AldeLin.Resources.Strings.Strings.ERROR_BLOB_TOO_BIG_FILE, null);
            }
            catch (Exception ex)
            {
                Trace.LogError(ex);

                // Platform code may wrap an out-of-memory failure in another exception, so the
                // inner exception is checked as well, to show the "file too big" message in that
                // case too.
                if (ex.InnerException != null && ex.InnerException is OutOfMemoryException)
                {
                    MNPlatform.Inst.MessageBoxHelper.ShowError(AldeLin.Resources.Strings.Strings.ERROR_BLOB_TOO_BIG_FILE, null);
                    return;
                }

                ErrorHelper.ShowError(ex, null);
            }
        }

        /// <summary>
        /// Resizes the image by the given size id.
        /// </summary>
        /// <param name="info">Width and height of the image and all other data from image picker.</param>
        /// <param name="id">Selected size's ID</param>
        /// <param name="pictureTakenDel">First parameter: path of the file. Second parameter: file name.</param>
        private void ResizeImage(PictureImportInfo info, PictureSize id, Action<string, string> pictureTakenDel)
        {
            switch (id)
            {
                //resize the picture accordingly
                case PictureSize.Image_Small:
                case PictureSize.Image_Medium:
                case PictureSize.Image_Large:
                    //new width and height will be the smaller one

                    int bigimagesize = _LongImageSizes[(int)id];
                    int smallimagesize = _ShortImageSizes[(int)id];

                    // The long side is fitted to its limit first. For example, 4000x3000 to Medium
                    // gives scale 640/4000 = 0.16 and a short side of 480, which is not below 480,
                    // so the height branch is used instead.
                    float scale = bigimagesize / (float)info.LongSize;
                    float smallSidelen = info.ShortSize * scale;

                    // If fitting the long side leaves the short side within its limit, that scale
                    // is kept; otherwise the picture is scaled by the short side so that neither
                    // limit is exceeded in the other direction.
                    if (smallSidelen < smallimagesize)
                    {
                        if (info.IsLandscape)
                        {
                            //width is bigger
                            info.NewWidth = bigimagesize;
                            info.NewHeight = (int)smallSidelen;
                        }
                        else
                        {
                            info.NewWidth = (int)smallSidelen;
                            info.NewHeight = bigimagesize;
                        }
                    }
                    else
                    {
                        //do it for heigth
                        scale = smallimagesize / (float)info.ShortSize;
                        float bigSidelen = info.LongSize * scale;

                        if (info.IsLandscape)
                        {
                            info.NewWidth = (int)bigSidelen;
                            info.NewHeight = smallimagesize;
                        }
                        else
                        {
                            info.NewWidth = smallimagesize;
                            info.NewHeight = (int)bigSidelen;
                        }
                    }

                    SavePicture(info, pictureTakenDel);

                    break;

                //use original, means no resizing
                case PictureSize.Image_Original:
                    info.NewHeight = info.OriginalHeight;
                    info.NewWidth = info.OriginalWidth;

                    SavePicture(info, pictureTakenDel);

                    break;

                //throw execption that something is wrong
                default:
                    throw new ArgumentException("Invalid ImageSize value!");
            }
        }

        /// <summary>
        /// Saves resized picture, gets the proper name for it, and calls the delegate
        /// </summary>
        /// <param name="info">File and size info about image</param>
        /// <param name="pictureTakenDel">First parameter: path of the file. Second parameter: file name</param>
        private void SavePicture(PictureImportInfo info, Action<string, string> pictureTakenDel)
        {
            // The result always gets a new temp path, so the original file is never overwritten.
            info.NewFilePath = SessionManager.Instance.FileHelper.GetTempFilePathWithExt("jpg");

            MNPlatform.Inst.PictureImportHandler.SavePictureToJpg(info, false);

            //get the right file name. It can be renamed as it is not necessary to keep original image name
            string fileName = MNPlatform.Inst.SystemFileHelper.GetFileName(info.OriginalFilePath);
            // GetFileExtension is assumed to return the extension including the dot, so only the
            // letters are replaced, e.g. "IMG_1.png" becomes "IMG_1.jpg".
            if (MNPlatform.Inst.SystemFileHelper.GetFileExtension(fileName).Length > 0)
            {
                fileName = fileName.Substring(0, fileName.Length - MNPlatform.Inst.SystemFileHelper.GetFileExtension(fileName).Length);
                fileName += "jpg";
            }
            else
            {
                fileName += ".jpg";
            }

            pictureTakenDel(info.NewFilePath, fileName);
        }

        /// <summary>
        /// Looks up which sizes are smaller than the original image.
        /// </summary>
        /// <param name="longSize">Height or width depends if it' landscape or not.</param>
        /// <param name="shortSize">Height or width depends if it' landscape or not.</param>
        /// <returns>Name of available sizes (M*DS names).</returns>
        private List<string> GetAvailableSizes(int longSize, int shortSize)
        {
            List<string> availableSizeNames = new List<string>();

            //look up if this size is smaller than the minimal for the item
            for (int i = 0; i < _LongImageSizes.Count; i++)
            {
                // The loop stops at the first size the picture already fits, so only smaller sizes
                // are offered; a picture larger than Large gets all three.
                if (longSize <= _LongImageSizes[i] && shortSize <= _ShortImageSizes[i])
                {
                    break;
                }

                availableSizeNames.Add(_ImageSizeNames[i]);
            }

            return availableSizeNames;
        }

        private ICloseableDialog ShowSizeSelectorDialog(int availableSizeCount, PictureImportInfo info, Action<PictureSize> menuButtonPressed, string rememberId, Action<string, string> pictureTakenDel, Action closed, out IPicturesMenuView viewModel)
        {
            int savedSize = SessionManager.Instance.SettingsByLogin.LoadSettingInt(rememberId);
            if (savedSize > 0)
            {
                if (savedSize == DEFAULT_SIZE_ID_ORIGINAL)
                {
                    // A remembered original maps to index 3, Image_Original, which is not clamped
                    // by the available count.
                    savedSize = (int)PictureSize.Image_Large + 1;
                }
                else
                {
                    // A remembered size that is bigger than what this picture allows is lowered to
                    // the largest offered size; for example, remembered Large (3) with 2 available
                    // becomes Medium.
                    if (savedSize > availableSizeCount)
                    {
                        savedSize = availableSizeCount;
                    }

                    savedSize--;
                }

                CallResizeImage(info, (PictureSize)savedSize, pictureTakenDel);
                viewModel = null;
                return null;
            }

            viewModel = MNPlatform.Inst.ViewFactory.CreatePicturesMenuView();
            // Each button is enabled only if at least that many sizes are available.
            viewModel.Init(availableSizeCount > 0, availableSizeCount > 1, availableSizeCount > 2, menuButtonPressed);

            ControllerWithViewBase controller = new ControllerWithViewBase(viewModel);

            return MNPlatform.Inst.ModalDialogHandler.ShowModalDialog(AldeLin.Resources.Strings.Strings.MENU_BLOB_UPLOAD, controller, ModalDialogButtonListHelper.GetCancelButton(), ModalDialogSize.Normal, ModalDialogStyle.AldeLinBlue, (b) => { closed(); }, false);
        }
    }
}
