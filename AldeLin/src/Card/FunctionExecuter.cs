/*
 * Runs server functions bound to a page or field, and turns their results into local files or
 * change-log upload records. Each server call goes through
 * CardUpdater.CallServerAndHandleCardModified as a delegate that receives the key to send, and the
 * request uses that key rather than the one passed in. File results are moved out of the server
 * caller's temporary path into the temp directory, under a name from GetDownloadedTempFilePath
 * that gets an extension from the field type when it has none. The shorter overloads only set
 * isCancelable to true.
 */
using System;
using System.Collections.Generic;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.WebService.Caller;
using AldeLin.Utils;
using AldeLin.Synchronization;
using AldeLin.Offline;
using AldeLin.GPSTracking;
using System.IO;

namespace AldeLin.Card
{
    public class FunctionExecuter
    {
        public const string NO_FUNCTION_RESULT = "-1";
        /// <summary>
        /// GetDownloadedTempFilePath uses these to choose ".xlsx" over ".xls": the base64 prefix
        /// for content held as text, and the byte array for content already in a file.
        /// </summary>
        public const string PKZIP_IDENTIFIER_BASE64 = "UEs";
        public static readonly byte[] PKZIP_IDENTIFIER_ARRAY = new byte[] { 0x50, 0x4B };

        public FunctionResult Execute(Page page, string fieldName, string functionName, String key, IList<FilterCriteria> keyFilters, GPSTrackingPosition gps)
        {
            return Execute(page, fieldName, functionName, key, keyFilters, gps, true);
        }

        /// <summary>
        /// Page-level call: it sends no parameters and asks for no file, so only the FunctionResult
        /// comes back.
        /// </summary>
        public FunctionResult Execute(Page page, string fieldName, string functionName, String key, IList<FilterCriteria> keyFilters, GPSTrackingPosition gps, bool isCancelable)
        {
            return CardUpdater.CallServerAndHandleCardModified<FunctionResult>(
                delegate(String currentKey)
                {
                    return SessionManager.Instance.ServerCaller.ExecuteFunction(page, fieldName, functionName, currentKey, keyFilters, null, false, DeviceHelper.GetDeviceId(), gps, isCancelable);
                }, page, key);
        }

        public FunctionResult ExecuteOnOpen(Page page, String key, IList<FilterCriteria> keyFilters)
        {
            return ExecuteOnOpen(page, key, keyFilters, true);
        }

        /// <summary>
        /// Passes the literal field name "OnOpen" (or "OnClose" below) with the page's configured
        /// function name and no GPS position.
        /// </summary>
        public FunctionResult ExecuteOnOpen(Page page, String key, IList<FilterCriteria> keyFilters, bool isCancelable)
        {
            return Execute(page, "OnOpen", page.OnOpenFunctionName, key, keyFilters, null, isCancelable);
        }

        public FunctionResult ExecuteOnClose(Page page, String key, IList<FilterCriteria> keyFilters)
        {
            return ExecuteOnClose(page, key, keyFilters, true);
        }

        public FunctionResult ExecuteOnClose(Page page, String key, IList<FilterCriteria> keyFilters, bool isCancelable)
        {
            return Execute(page, "OnClose", page.OnCloseFunctionName, key, keyFilters, null, isCancelable);
        }

        public String Execute(Page page, Field field, String key, IList<FilterCriteria> keyFilters, IList<FieldAndValue> parameters, GPSTrackingPosition gps, out String returnValue)
        {
            return Execute(page, field, key, keyFilters, parameters, gps, true, out returnValue);
        }

        /// <summary>
        /// Returns a local file path for PDF, Excel, image or signature fields and null for others;
        /// for those other fields the server's return value comes back through returnValue instead,
        /// which stays null for file fields.
        /// </summary>
        public String Execute(Page page, Field field, String key, IList<FilterCriteria> keyFilters, IList<FieldAndValue> parameters, GPSTrackingPosition gps, bool isCancelable, out String returnValue)
        {
            returnValue = null;
            // Only these field types ask the server for content, and the flag also decides which
            // of the two outputs gets filled.
            bool hasRetrieveValue = (field.IsPDF || field.IsExcel || field.IsImageOrSignature);
            FunctionResult functionResult =
                CardUpdater.CallServerAndHandleCardModified<FunctionResult>(
                    delegate(String currentKey)
                    {
                        return SessionManager.Instance.ServerCaller.ExecuteFunction(page, field.Name, field.FunctionName, currentKey, keyFilters, parameters, hasRetrieveValue, DeviceHelper.GetDeviceId(), gps, isCancelable);
                    }, page, key);

            if (!hasRetrieveValue)
            {
                returnValue = functionResult.ReturnValue;
                return null;
            }

            String downloadedPath = null;
            // With no FilePath in the result nothing is moved and the method returns null.
            if (!String.IsNullOrEmpty(functionResult.FilePath))
            {
                downloadedPath = MoveFunctionResultToFile(field, functionResult.FilePath, functionResult.FileName);
            }
            return downloadedPath;
        }

        public FunctionResult ExecuteBlob(Page page, Field field, String key, IList<FilterCriteria> keyFilters, BlobFunctionMode mode, string inputFilePath, string inputFileName, string outputFilePath, GPSTrackingPosition gps)
        {
            return ExecuteBlob(page, field, key, keyFilters, mode, inputFilePath, inputFileName, outputFilePath, gps, true);
        }

        /// <summary>
        /// Only EXP mode asks for content back. If outputFilePath is given, that path goes to the
        /// server caller and the result is returned unchanged. Otherwise a fresh temp path is used,
        /// and the result file is then moved into the temp directory under a derived name, with
        /// functionResult.FilePath updated to the new path.
        /// </summary>
        public FunctionResult ExecuteBlob(Page page, Field field, String key, IList<FilterCriteria> keyFilters, BlobFunctionMode mode, string inputFilePath, string inputFileName, string outputFilePath, GPSTrackingPosition gps, bool isCancelable)
        {
            bool hasRetrieveValue = (mode == BlobFunctionMode.EXP);

            String content = null;
            if (inputFilePath != null)
            {
                // The input file is sent as base64 text, and its name defaults to the file name
                // taken from the path when the caller gives none.
                content = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(inputFilePath);
                if (inputFileName == null)
                    inputFileName = MNPlatform.Inst.SystemFileHelper.GetFileName(inputFilePath);
            }

            String tempPath = null;
            if (hasRetrieveValue)
            {
                tempPath = outputFilePath;
                if (tempPath == null)
                    tempPath = SessionManager.Instance.FileHelper.GetTempFilePath();
            }

            FunctionResult functionResult =
                CardUpdater.CallServerAndHandleCardModified<FunctionResult>(
                    delegate(String currentKey)
                    {
                        return SessionManager.Instance.ServerCaller.ExecuteBlobFunction(page, field.Name, field.FunctionName, currentKey, keyFilters, hasRetrieveValue, mode, content, inputFileName, tempPath, DeviceHelper.GetDeviceId(), gps, isCancelable);
                    }, page, key);

            if (hasRetrieveValue && outputFilePath == null)
                functionResult.FilePath = MoveFunctionResultToFile(field, functionResult.FilePath, functionResult.FileName);
            return functionResult;
        }

        /// <summary>
        /// Copies a change-log item's identity, display lines, error state and GPS position into an
        /// upload record, adding the caller's key, status and modified values.
        /// </summary>
        public WebService.Caller.UploadChangeLogInfo CreateFunctionUploadInfo(ClientInfo clientInfo, VisibleChangeLogItem changeLogItem, String key, CLStatus uploadedState, IList<ChangeLogModifiedValue> modifiedValues)
        {
            return new WebService.Caller.UploadChangeLogInfo
            {
                DeviceId = clientInfo.DeviceId,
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
                ErrorMessage = changeLogItem.ErrorText,
                GPSPosition = changeLogItem.GPSPosition
            };
        }

        /// <summary>
        /// For a deletion no file is read and the single parameter carries only the field name.
        /// Otherwise the file at filePath goes as base64 in NewValue, with fileName as its visible
        /// value. Type is set to BlobDeletion or BlobUpload to match.
        /// </summary>
        public WebService.Caller.UploadChangeLogInfo CreateUploadOrDeleteBlobUploadInfo(ClientInfo clientInfo, VisibleChangeLogItem changeLogItem,
                                    String key, CLStatus uploadedState, Field functionField, bool deletion, String filePath, String fileName)
        {
            String newContent = null;
            if (!deletion)
                newContent = MNPlatform.Inst.SystemFileHelper.ReadFileContentInBase64(filePath);
            return new WebService.Caller.UploadChangeLogInfo
            {
                DeviceId = clientInfo.DeviceId,
                QueryId = clientInfo.QueryId,
                ChangeLogId = changeLogItem.Id,
                CreationTime = changeLogItem.CreationTime,
                PageName = changeLogItem.PageName,
                Id = changeLogItem.CardId,
                Key = key,
                Type = deletion ? CLType.BlobDeletion : CLType.BlobUpload,
                Status = uploadedState,
                Parameters = deletion ? new[] { new ChangeLogModifiedValue { FieldName = functionField.Name } } :
                                        new[] { new ChangeLogModifiedValue
                                                { 
                                                    FieldName = functionField.Name, 
                                                    NewValue = newContent, 
                                                    NewVisibleValue = fileName
                                                } },
                FirstLine = changeLogItem.FirstLine,
                SecondLine = changeLogItem.SecondLine,
                ErrorType = changeLogItem.ErrorType,
                ErrorMessage = changeLogItem.ErrorText,
                GPSPosition = changeLogItem.GPSPosition
            };
        }

        /// <summary>
        /// Passes filePath so that an Excel result can be checked for its format, creates the
        /// target directory when it is missing, then moves the file and returns its new path.
        /// </summary>
        private static String MoveFunctionResultToFile(Field field, String filePath, String fileName)
        {
            String downloadedPath = GetDownloadedTempFilePath(field, fileName, null, filePath);
            String dir = MNPlatform.Inst.SystemFileHelper.GetDirectory(downloadedPath);
            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(dir))
                MNPlatform.Inst.SystemFileHelper.CreateDirectory(dir);

            MNPlatform.Inst.SystemFileHelper.MoveFile(filePath, downloadedPath);
            return downloadedPath;
        }

        /// <summary>
        /// Keeps a name that has an extension, adds one from the field type when it has none, and
        /// uses the field name when it is empty. Examples: a PDF field "Invoice" with no name gives
        /// "Invoice.pdf"; the name "report" on an Excel field whose content starts with the
        /// identifier gives "report.xlsx"; the name "a.txt" is kept as it is.
        /// </summary>
        public static String GetDownloadedTempFilePath(Field field, String name, String base64Result, String filePath)
        {
            String downloadDir = SessionManager.Instance.FileHelper.GetTempFilePath();

            bool nameIsEmpty = String.IsNullOrEmpty(name);
            bool extensionNeeded = !nameIsEmpty && String.IsNullOrEmpty(MNPlatform.Inst.SystemFileHelper.GetFileExtension(name));
            String dotContentType = null;
            if (nameIsEmpty || extensionNeeded)
            {
                // The first matching type wins. A field of none of these types leaves
                // dotContentType null, so an empty name becomes just the field name.
                if (field.IsPDF || field.IsCacheablePDF)
                    dotContentType = ".pdf";
                else if (field.IsImage || field.IsCacheableImage || field.IsSignature)
                    dotContentType = ".jpg";
                else if (field.IsExcel || field.IsCacheableExcel)
                {
                    dotContentType = ".xls";
                    // Content passed as text is checked before the file, and with neither of them
                    // the default ".xls" stays.
                    if (base64Result != null)
                    {
                        if (base64Result.StartsWith(PKZIP_IDENTIFIER_BASE64))
                            dotContentType = ".xlsx";
                    }
                    else if (filePath != null)
                    {
                        // A failure while reading is only logged, and the name keeps ".xls", as it
                        // also does when the file is shorter than the identifier.
                        try
                        {
                            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(filePath))
                            {
                                byte[] startBytes = new byte[PKZIP_IDENTIFIER_ARRAY.Length];
                                if (stream.Read(startBytes, 0, startBytes.Length) == startBytes.Length)
                                    if (startBytes[0] == PKZIP_IDENTIFIER_ARRAY[0] && startBytes[1] == PKZIP_IDENTIFIER_ARRAY[1])
                                        dotContentType = ".xlsx";
                            }
                        }
                        catch (Exception ex)
                        {
                            Trace.LogError(ex);
                        }
                    }
                }
                else if (field.IsFile || field.IsCacheableFile)
                    dotContentType = String.Empty;
            }

            if (nameIsEmpty)
                name = field.Name + dotContentType;
            else if (extensionNeeded)
                name = name + dotContentType;

            // Characters the platform reports as invalid in file names become '_' before the name
            // is joined to the directory.
            char[] invalidNameChars = MNPlatform.Inst.SystemFileHelper.GetInvalidFileNameChars();
            name = StringHelper.ReplaceCharacters(name, invalidNameChars, '_');
            return Path.Combine(downloadDir, name);
        }

        /// <summary>
        /// Only EXP makes ExecuteBlob ask for content and move a result file; IMP and DEL send at
        /// most an input file.
        /// </summary>
        public enum BlobFunctionMode { EXP, IMP, DEL }
    }
}
