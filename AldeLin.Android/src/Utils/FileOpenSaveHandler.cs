/*
 * Implements the app's file open and save contract on Android through intents. Opening stores the
 * caller's callback in OnFileSelected and launches a document picker under a request code; the
 * chosen file is delivered when OnFileSelected is invoked with a path. Saving first places the
 * content in a temp folder on external storage, either by decoding base64 text or by copying an
 * existing file. It then offers that file to other apps through a share chooser that carries a
 * file or content URI.
 */
using Android.Content;
using Android.Net;
using Android.Widget;
using AldeLin.And.Native.Pages;
using AldeLin.Card;
using AldeLin.Resources.Strings;
using AldeLin.ViewModelController;
using Plugin.CurrentActivity;
using System;
using System.IO;

namespace AldeLin.Utils
{
    public class FileOpenSaveHandler : IFileOpenSave
    {
        /// <summary>
        /// Only the latest Open's callback is kept, so a new Open replaces a pending one.
        /// </summary>
        public Action<string> OnFileSelected;

        /// <summary>
        /// Always reports false, because no picker state is tracked.
        /// </summary>
        public bool IsDialogVisible
        {
            get { return false; }
        }

        public void Open(Action<string> fileSelectedDel, OpenFileType fileType, MNRect rect)
        {
            OnFileSelected = fileSelectedDel;


            Intent fileIntent = null;

            fileIntent = new Intent(Intent.ActionGetContent, null);
            string[] mimeTypes = GetIntentType(fileType);

            if (mimeTypes.Length == 1)
            {
                fileIntent.SetType(mimeTypes[0]);
            }
            else
            {
                fileIntent.SetType("*/*");
                fileIntent.PutExtra(Intent.ExtraMimeTypes, mimeTypes);
            }

            try
            {
                CrossCurrentActivity.Current.Activity.StartActivityForResult(fileIntent, RequestCode.BLOB);
            }
            catch (Exception ex)
            {
                // Launch failures are logged and shown to the user. OnFileSelected stays set but
                // is not called here.
                Trace.LogError(ex);
                MNPlatform.Inst.MessageBoxHelper.ShowError(ex.Message, null);
            }
        }

        public void Save(string base64content, string defaultFileName, MNRect rect)
        {
            string filePath = SaveFileToExternalTemp(defaultFileName, null, base64content);
            ShareIntent(Strings.MENU_SAVE, filePath);
        }

        public void SaveFile(string filePath, string defaultFileName, MNRect rect)
        {
            // The source path is expanded to a full path before copying. Both save methods then
            // share the same temp-copy and share flow.
            string newFilePath = SaveFileToExternalTemp(defaultFileName, MNPlatform.Inst.SystemFileHelper.GetFullPath(filePath), null);
            ShareIntent(Strings.MENU_SAVE, newFilePath);
        }


        /// <summary>
        /// copies filePath (or writes base64content) into a temp folder on external storage
        /// </summary>
        /// <param name="defaultFileName"></param>
        /// <param name="filePath"></param>
        /// <returns>path on the disk</returns>
        private string SaveFileToExternalTemp(string defaultFileName, string filePath, string base64content)
        {
            // A non-empty filePath takes precedence over base64content. A file with the same name
            // already in temp is overwritten, and invalid base64 throws FormatException to the
            // caller.
            string externalFileDirPath = MNPlatform.Inst.SystemFileHelper.GetSDCardFolder();
            string tempDir = MNPlatform.Inst.SystemFileHelper.CombinePath(externalFileDirPath, "temp");

            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            string finalFilePath = MNPlatform.Inst.SystemFileHelper.CombinePath(tempDir, defaultFileName);

            if (!string.IsNullOrEmpty(filePath))
            {
                File.Copy(filePath, finalFilePath, true);
            }
            else
            {
                File.WriteAllBytes(finalFilePath, Convert.FromBase64String(base64content));
            }

            return finalFilePath;
        }

        private void ShareIntent(string title, string filePath)
        {             
            // Takes the text after the last dot and lowercases it, so report.PDF gives pdf. With
            // no dot, LastIndexOf returns -1, the whole lowercased path becomes the key, and the
            // default MIME type applies.
            string extensionOfFile = filePath.Substring(filePath.LastIndexOf(".") + 1).ToLower();
            string mimeType = string.Empty;
 
            switch (extensionOfFile)
            {
                case "pdf":
                    mimeType = "application/pdf";
                    break;
                case "jpg":
                case "jpeg":
                    mimeType = "image/jpg";
                    break;
                case "png":
                    mimeType = "image/png";
                    break;
                case "xml":
                    mimeType = "application/xml";
                    break;
                case "zip":
                    mimeType = "application/zip";
                    break;
                case "xls":
                case "xlsx":
                    mimeType = "application/vnd.ms-excel";
                    break;
                default:
                    mimeType = "application/octetstream";
                    break;
            }

            // Marks the file readable by its owner only. Other apps reach it through the URI
            // permission granted on the intent.
            var file = new Java.IO.File(MNPlatform.Inst.SystemFileHelper.GetFullPath(filePath));
            file.SetReadable(true, true);

            var uri = WrapFileWithUri(CrossCurrentActivity.Current.AppContext, file);

            var sharingIntent = new Intent(Intent.ActionSend);
            sharingIntent.PutExtra(Intent.ExtraStream, uri);
            sharingIntent.SetDataAndType(uri, mimeType);
            // GrantReadUriPermission lets the receiving app open the content URI.
            sharingIntent.SetFlags(ActivityFlags.GrantReadUriPermission);

            Intent openInChooser = Intent.CreateChooser(sharingIntent, title ?? string.Empty);
            openInChooser.SetFlags(ActivityFlags.ClearTop);
            openInChooser.SetFlags(ActivityFlags.NewTask);
            openInChooser.SetFlags(ActivityFlags.GrantReadUriPermission);
            CrossCurrentActivity.Current.Activity.StartActivity(openInChooser);
        }

        /// <summary>
        /// Below API 24 this returns a plain file URI. From 24 on, FileProvider builds a content
        /// URI whose authority is the package name plus .provider. That authority must match a
        /// provider the app declares, or GetUriForFile throws.
        /// </summary>
        public static Android.Net.Uri WrapFileWithUri(Context context, Java.IO.File file)
        {
            Android.Net.Uri uri;

            if ((int)Android.OS.Build.VERSION.SdkInt < 24)
            {
                uri = Android.Net.Uri.FromFile(file);
            }
            else
            {
                uri = AndroidX.Core.Content.FileProvider.GetUriForFile(context, context.ApplicationContext.PackageName + ".provider", file);
            }
            return uri;
        }

        public static string[] GetIntentType(OpenFileType fileType)
        {
            switch (fileType)
            {
                case OpenFileType.Image:
                    return new string[] { "image/*" };
                case OpenFileType.PDF:
                    return new string[] { "application/pdf" };
                case OpenFileType.Excel:
                    return new string[] { "application/vnd.ms-excel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" };
            };

            // default
            return new string[] { "*/*" };
        }
    }
}
