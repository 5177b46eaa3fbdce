/*
 * Implements IFileOpenSave with the Windows Forms dialogs. Open lets the user pick a file,
 * filtered to Excel or PDF where asked, and passes the path to a callback. Save decodes Base64
 * content into a file the user names, and SaveFile copies an existing file to the chosen place and
 * then deletes the source. Out-of-memory failures, whether thrown directly or named in another
 * exception's message, show the too-big-file error; the second kind is then rethrown, as is any
 * other failure apart from access errors in SaveFile.
 */
using System;
using System.IO;
using AldeLin.Resources.Strings;
using AldeLin.Utils;
using System.Windows.Forms;
using Convert = System.Convert;

namespace AldeLin.Card
{
    /// <summary>
    /// Shows file open and save dialogs.
    /// </summary>
    public class FileOpenSaveHandler : IFileOpenSave
    {
        /// <summary>
        /// Set just before a dialog is shown and cleared as soon as ShowDialog returns, before the
        /// result is acted on.
        /// </summary>
        public bool IsDialogVisible{get;private set;}

        public void Open(Action<string> fileSelectedDel, OpenFileType fileType, AldeLin.ViewModelController.MNRect rect)
        {
            IsDialogVisible = true;
            using (var OpenDiag = new OpenFileDialog())
            {
                // Any other file type sets no filter.
                if (fileType == OpenFileType.Excel)
                    OpenDiag.Filter = "excel (*.xls;*.xlsx)|*.xls;*.xlsx";
                else if (fileType == OpenFileType.PDF)
                    OpenDiag.Filter = "pdf (*.pdf)|*.pdf";

                DialogResult result = OpenDiag.ShowDialog();
                IsDialogVisible = false;
                if (DialogResult.OK == result)
                {
                    try
                    {
                        fileSelectedDel(OpenDiag.FileName);
                    }
                    catch (OutOfMemoryException)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BLOB_TOO_BIG_FILE);
                    }
                    catch (Exception exc)
                    {
                        // An out-of-memory failure wrapped in another exception is found only by
                        // its message text. The error is shown and the exception is still
                        // rethrown.
                        if (exc.Message.Contains("OutOfMemoryException"))
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BLOB_TOO_BIG_FILE);
                        }
                        throw exc;
                    }
                }
            }
        }

        public void Save(string base64content, string defaultFileName, AldeLin.ViewModelController.MNRect rect)
        {
            IsDialogVisible = true;
            using (var saveFileDialog = new SaveFileDialog())
            {
                // The dialog is seeded with the bare name and a filter built from the default
                // file's extension. For example, "report.pdf" gives the name "report" and the
                // filter ".pdf (*.pdf)|*.pdf".
                saveFileDialog.FileName = Path.GetFileNameWithoutExtension(defaultFileName);

                string extension = Path.GetExtension(defaultFileName);
                saveFileDialog.Filter = extension + " (*" + extension + ")|*" + extension;

                DialogResult result = saveFileDialog.ShowDialog();
                IsDialogVisible = false;
                if (DialogResult.OK == result)
                {
                    try
                    {
                        byte[] binaryContent = Convert.FromBase64String(base64content);

                        // If the user typed a name with no extension, the default file's extension
                        // is appended, so "copy" becomes "copy.pdf".
                        if (String.IsNullOrEmpty(Path.GetExtension(saveFileDialog.FileName)))
                        {
                            saveFileDialog.FileName += extension;
                        }
                        var fileInfo = new FileInfo(saveFileDialog.FileName);
                        // FileMode.Create overwrites an existing file of the same name.
                        using (FileStream output = fileInfo.Open(FileMode.Create))
                        {
                            output.Write(binaryContent, 0, binaryContent.Length);
                        }
                    }
                    catch (OutOfMemoryException)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BLOB_TOO_BIG_FILE);
                    }
                    catch (Exception exc)
                    {
                        if (exc.Message.Contains("OutOfMemoryException"))
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BLOB_TOO_BIG_FILE);
                        }
                        throw exc;
                    }
                }
            }
        }

        public void SaveFile(string filePath, string defaultFileName, AldeLin.ViewModelController.MNRect rect)
        {
            IsDialogVisible = true;
            using (var saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.FileName = Path.GetFileNameWithoutExtension(defaultFileName);

                string extension = Path.GetExtension(defaultFileName);
                saveFileDialog.Filter = extension + " (*" + extension + ")|*" + extension;

                DialogResult result = saveFileDialog.ShowDialog();
                IsDialogVisible = false;
                if (DialogResult.OK == result)
                {
                    try
                    {
                        // The copy, which overwrites any existing target, comes before the delete,
                        // so the source is removed only after the copy succeeds. Both steps
                        // resolve filePath through the platform's full-path helper.
                        var fi = new FileInfo(MNPlatform.Inst.SystemFileHelper.GetFullPath(filePath));
                        fi.CopyTo(saveFileDialog.FileName, true);
                        MNPlatform.Inst.SystemFileHelper.DeleteFile(MNPlatform.Inst.SystemFileHelper.GetFullPath(filePath));
                    }
                    catch (OutOfMemoryException)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BLOB_TOO_BIG_FILE);
                    }
                    catch (UnauthorizedAccessException exp)
                    {
                        MNPlatform.Inst.MessageBoxHelper.ShowError(exp.Message);
                    }
                    catch (Exception exc)
                    {
                        if (exc.Message.Contains("OutOfMemoryException"))
                        {
                            MNPlatform.Inst.MessageBoxHelper.ShowError(Strings.ERROR_BLOB_TOO_BIG_FILE);
                        }
                        throw exc;
                    }
                }
            }
        }
    }
}
