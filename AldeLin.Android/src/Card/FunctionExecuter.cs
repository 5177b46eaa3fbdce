/*
 * Runs server-side functions bound to pages and fields, turns file results into files in a
 * temporary folder, and builds change-log upload records for function calls and for blob imports
 * or deletions. Every call goes through SessionManager.Instance.ServerCaller. For file-producing
 * fields the server returns a file path, and MoveFunctionResultToFile moves that file to a path
 * built by GetDownloadedTempFilePath. That helper names the file after the given name or the
 * field, adds an extension from the field kind, checks Excel results to choose between .xls and
 * .xlsx, and replaces invalid characters.
 */
using System;
using System.Collections.Generic;
using System.IO;

using AldeLin.Database;
using AldeLin.Favorite;
using AldeLin.List.Filter;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Offline;
using AldeLin.Synchronization;
using AldeLin.Utils;
using AldeLin.WebService;
using AldeLin.WebService.Caller;

namespace AldeLin.Card
{
    public class FunctionExecuter
    {
        #region constants
        /// <summary>
        /// Compared with the first two bytes of a downloaded Excel result file; a match makes
        /// GetDownloadedTempFilePath use .xlsx instead of .xls.
        /// </summary>
        public static readonly byte[] PKZIP_IDENTIFIER_ARRAY = new byte[] { 0x50, 0x4B };
        public const string NO_FUNCTION_RESULT = "-1";
        /// <summary>
        /// Prefix tested against a base64 function result in GetDownloadedTempFilePath; a match
        /// selects .xlsx.
        /// </summary>
        public const string PKZIP_IDENTIFIER_BASE64 = "UEs";
        #endregion

        /// <summary>
        /// Blob operation passed to the server; only EXP makes ExecuteBlob send an output path and
        /// place the result on disk.
        /// </summary>
        public enum BlobFunctionMode
        {
            EXP,
            IMP,
            DEL
        }

        #region execution
        /// <summary>
        /// Sends no parameters and never sets the upload-file flag, and returns the server's
        /// FunctionResult unchanged.
        /// </summary>
        public FunctionResult Execute(string pageName, string fieldName, string functionName, string key)
        {
            var result = SessionManager.Instance.ServerCaller.ExecuteFunction(pageName, fieldName, functionName, key, null, false);
            return result;
        }

        /// <summary>
        /// The literal field names "OnOpen" and "OnClose" mark the page event, while the function
        /// name comes from the page's configuration.
        /// </summary>
        public FunctionResult ExecuteOnOpen(Page page, string key)
        {
            return Execute(page.Name, "OnOpen", page.OnOpenFunctionName, key);
        }

        public FunctionResult ExecuteOnClose(Page page, string key)
        {
            return Execute(page.Name, "OnClose", page.OnCloseFunctionName, key);
        }

        /// <summary>
        /// For PDF, Excel, image and signature fields the result is a file: the method returns its
        /// local path and leaves returnValue null, or returns null if the server gave no FilePath.
        /// For other fields it returns null and puts the server's ReturnValue into returnValue.
        /// </summary>
        public string Execute(string pageName, Field field, string key, IList<FilterCriteriaCommon> parameters, out string returnValue)
        {
            returnValue = null;
            bool uploadFile = field.IsPDF || field.IsExcel || field.IsImageOrSignature;
            // The server always gets a new list, which is empty when parameters is null, with
            // field names rewritten by ConvertParameters.
            IList<FilterCriteriaCommon> convertedParameters = ConvertParameters(parameters);
            FunctionResult result = SessionManager.Instance.ServerCaller.ExecuteFunction(pageName, field.Name, field.FunctionName, key, convertedParameters, uploadFile);

            if (!uploadFile)
            {
                returnValue = result.ReturnValue;
                return null;
            }

            string fullPath = null;
            if (!string.IsNullOrEmpty(result.FilePath))
            {
                fullPath = MoveFunctionResultToFile(field, result.FilePath, result.FileName);
            }
            return fullPath;
        }

        /// <summary>
        /// Lower-cases only the first character of each field name and keeps the value, e.g.
        /// "CustomerId" becomes "customerId"; the input list is not modified.
        /// </summary>
        private static IList<FilterCriteriaCommon> ConvertParameters(IList<FilterCriteriaCommon> parameters)
        {
            IList<FilterCriteriaCommon> newParameters = new List<FilterCriteriaCommon>();
            if (parameters != null)
            {
                foreach (FilterCriteriaCommon criterion in parameters)
                {
                    string firstLetterLowerCasedFieldName = criterion.FieldName.Substring(0, 1).ToLower() + criterion.FieldName.Substring(1); ;
                    newParameters.Add(new FilterCriteriaCommon(firstLetterLowerCasedFieldName, criterion.Value));
                }
            }
            return newParameters;
        }

        /// <summary>
        /// Reads the input file, if one is given, as base64 and sends it with the request. In
        /// export mode the server writes to outputFilePath. When the caller gives no path, a temp
        /// file path is used instead, and the result is then moved to a field-derived name so
        /// result.FilePath points to the moved file. Outside export mode no output path is sent.
        /// </summary>
        public FunctionResult ExecuteBlob(string pageName, Field field, string key, BlobFunctionMode mode, string inputFilePath, string inputFileName, string outputFilePath)
        {
            bool exportMode = mode == BlobFunctionMode.EXP;
            string inputFileBase64 = null;
            #region read input file
            if (inputFilePath != null)
            {
                inputFileBase64 = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(inputFilePath);
                #region determine file name if needed
                // The file name falls back to the input path's own file name only when the caller
                // supplied none.
                if (inputFileName == null)
                {
                    inputFileName = MNPlatform.Inst.SystemFileHelper.GetFileName(inputFilePath);
                }
                #endregion
            }
            #endregion

            #region determine output file path for export mode if needed
            string outputFilePath2 = null;
            if (exportMode)
            {
                outputFilePath2 = outputFilePath;
                if (outputFilePath2 == null)
                {
                    outputFilePath2 = SessionManager.Instance.FileHelper.GetTempFilePath();
                }
            }
            #endregion


            FunctionResult result = SessionManager.Instance.ServerCaller.ExecuteBlobFunction(pageName, field.Name, field.FunctionName, key, exportMode, mode, inputFileBase64, inputFileName, outputFilePath2);

            // Tests the caller's original outputFilePath, not outputFilePath2, so a caller-chosen
            // export file stays where the server wrote it.
            if (exportMode && outputFilePath == null)
            {
                result.FilePath = MoveFunctionResultToFile(field, result.FilePath, result.FileName);
            }

            return result;
        }

        /// <summary>
        /// Builds the same record as a deletion upload, but keeps the change-log item's own Type
        /// and carries modifiedValues as Parameters.
        /// </summary>
        public UploadChangeLogInfo CreateFunctionUploadInfo(ClientInfo clientInfo, VisibleChangeLogItem changeLogItem, string key, CLStatus uploadedState, IList<ChangeLogModifiedValue> modifiedValues)
        {
            var uploadInfo = new UploadChangeLogInfo { DeviceId = clientInfo.DeviceId,
                QueryId = clientInfo.QueryId,
                ChangeLogId = changeLogItem.Id,
                CreationTime = changeLogItem.CreationTime,
                PageName = changeLogItem.PageName,
                Id = changeLogItem.CardId,
                Key = key,
                Type = changeLogItem.Type,
                Status = uploadedState,
                Parameters = modifiedValues,
                FirstLine = changeLogItem.FirstLine,
                SecondLine = changeLogItem.SecondLine,
                ErrorType = changeLogItem.ErrorType,
                ErrorMessage = changeLogItem.ErrorText
            };
            return uploadInfo;
        }

        /// <summary>
        /// For an import, the file at filePath is read as base64 and sent as NewValue, with
        /// fileName as the visible value. For a deletion no file is read, and the single parameter
        /// carries only the field name.
        /// </summary>
        public UploadChangeLogInfo CreateUploadOrDeleteBlobUploadInfo(ClientInfo clientInfo, VisibleChangeLogItem changeLogItem, string key, CLStatus uploadedState, Field functionField, bool deletion, string filePath, string fileName)
        {
            string base64FileBody = null;
            if (!deletion)
            {
                base64FileBody = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(filePath);
            }


            var uploadInfo = new UploadChangeLogInfo
            {
                DeviceId = clientInfo.DeviceId,
                QueryId = clientInfo.QueryId,
                ChangeLogId = changeLogItem.Id,
                CreationTime = changeLogItem.CreationTime,
                PageName = changeLogItem.PageName,
                Id = changeLogItem.CardId,
                Key = key,
                Type = deletion ? CLType.BlobDeletion : CLType.BlobImport,
                Status = uploadedState,
                Parameters = deletion ? new[] { new ChangeLogModifiedValue
                {
                    FieldName = functionField.Name
                } } : new[] { new ChangeLogModifiedValue
                {
                    FieldName = functionField.Name,
                    NewValue = base64FileBody,
                    NewVisibleValue = fileName,
                } },
                FirstLine = changeLogItem.FirstLine,
                SecondLine = changeLogItem.SecondLine,
                ErrorType = changeLogItem.ErrorType,
                ErrorMessage = changeLogItem.ErrorText
            };
            return uploadInfo;
        }
        #endregion

        #region file helpers
        /// <summary>
        /// Builds the target path from the field and the server's file name, passing no base64
        /// result so Excel detection reads the file itself. It then creates the folder if it is
        /// missing, moves the file and returns the new path.
        /// </summary>
        private static string MoveFunctionResultToFile(Field field, string filePath, string fileName)
        {
            string newFilePath = GetDownloadedTempFilePath(field, fileName, null, filePath);
            string newFileDirPath = MNPlatform.Inst.SystemFileHelper.GetDirectory(newFilePath);
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(newFileDirPath))
            {
                MNPlatform.Inst.SystemFileHelper.CreateDirectory(newFileDirPath);
            }
            MNPlatform.Inst.SystemFileHelper.MoveFile(filePath, newFilePath);
            return newFilePath;
        }

        /// <summary>
        /// Combines the temp folder with a sanitized file name. An extension is added only when
        /// name is empty, in which case the field name is the base, or when name has no extension.
        /// Example: name null on a PDF field "Invoice" gives "Invoice.pdf". Name "report" on an
        /// Excel field whose file starts with the marker bytes gives "report.xlsx". When no field
        /// kind matches, extension stays null and the name is unchanged.
        /// </summary>
        public static string GetDownloadedTempFilePath(Field field, string name, string base64Result, string filePath)
        {
            string tempFilePath = SessionManager.Instance.FileHelper.GetTempFilePath();
            string extension = null;

            bool appendNameWithDefaultTypeExtension = string.IsNullOrEmpty(name);
            bool appendNameWithUndefinedExtension = !appendNameWithDefaultTypeExtension && string.IsNullOrEmpty(MNPlatform.Inst.SystemFileHelper.GetFileExtension(name));
            if (appendNameWithDefaultTypeExtension || appendNameWithUndefinedExtension)
            {
                if (field.IsPDF || field.IsCacheablePDF)
                {
                    extension = ".pdf";
                }
                else if (field.IsImage || field.IsCacheableImage || field.IsSignature)
                {
                    extension = ".jpg";
                }
                else if (field.IsExcel || field.IsCacheableExcel)
                {
                    extension = ".xls";

                    #region Xlsx kiterjesztés ellenőrzés

                    // A given base64Result decides on its own: a prefix match gives .xlsx,
                    // otherwise .xls stays and the file is not read.
                    bool xlsxCheckFinished = false;
                    // NAS webservice esetén base64-ben jön a függvény eredménye
                    if (base64Result != null)
                    {
                        if (base64Result.StartsWith(PKZIP_IDENTIFIER_BASE64))
                        {

                            extension = ".xlsx";
                        }
                        xlsxCheckFinished = true;
                    }

                    #region check the first until byte to point it is an xls file
                    if (!xlsxCheckFinished && filePath != null)
                    {
                        try
                        {
                            using (Stream file = MNPlatform.Inst.SystemFileHelper.OpenFile(filePath))
                            {
                                var identifierByteArray = new byte[PKZIP_IDENTIFIER_ARRAY.Length];
                                // Reading fewer than two bytes keeps .xls, and an open or read
                                // failure is logged and also keeps .xls.
                                if (file.Read(identifierByteArray, 0, identifierByteArray.Length) == identifierByteArray.Length)
                                {
                                    if (
                                        identifierByteArray[0] == PKZIP_IDENTIFIER_ARRAY[0] && identifierByteArray[1] == PKZIP_IDENTIFIER_ARRAY[1])
                                    {
                                        extension = ".xlsx";
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Trace.LogError(exc);
                        }
                    }
                    #endregion
                    #endregion

                }
                else if (field.IsFile || field.IsCacheableFile)
                {
                    // Generic file fields get no extension, so the name stays as given or becomes
                    // the bare field name.
                    extension = string.Empty;
                }
            }
            if (appendNameWithDefaultTypeExtension)
            {
                name = field.Name + extension;
            }
            else if (appendNameWithUndefinedExtension)
            {
                name = name + extension;
            }

            char[] invalidFileNameChars = MNPlatform.Inst.SystemFileHelper.GetInvalidFileNameChars();
            // Each character the platform reports as invalid in file names becomes '_'.
            name = StringHelper.ReplaceCharacters(name, invalidFileNameChars, '_');

            return Path.Combine(tempFilePath, name);
        }
        #endregion
    }
}
