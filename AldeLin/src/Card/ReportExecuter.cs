using AldeLin.Model.Configuration;
using AldeLin.Card.Exceptions;
using AldeLin.List.Filter;
using AldeLin.Utils;
using System;
using System.Collections.Generic;
using AldeLin.GPSTracking;
using System.IO;

namespace AldeLin.Card
{
    public class ReportExecuter
    {
        /// <summary>
        /// Executes a report. The report's name can be stored in the page or the field.
        /// </summary>
        /// <param name="listPage">Page which contains the report functions.</param>
        /// <param name="fieldName">If the report name stored in a field, its name.</param>
        /// <param name="reportName">Name of the report (if it is different from the one on the page).</param>
        /// <param name="isPdf">Open as a PDF or as a file (if the result is a file)</param>
        /// <param name="filters">List of filters.</param>
        /// <param name="hasRetrieveValue">True if a report's result is a file.</param>
        /// <param name="gps">Keeps track of gps position that belongs to report function executing. Report function can implicitly overwrite it on server then.</param>
        /// <param name="force">Whether if force needed or not</param>
        /// <returns>The uploaded file's path.</returns>
        public static string ExecuteReport(Page listPage, string fieldName, string reportName, bool isPdf, Card card, bool hasRetrieveValue, GPSTrackingPosition gps, bool force)
        {
            return ExecuteReport(listPage, fieldName, reportName, isPdf, card.GetFiltersForReport(), hasRetrieveValue, gps, force);
        }

        public static string ExecuteReport(Page listPage, string fieldName, string reportName, bool isPdf, IList<Model.FilterCriteria> filters, bool hasRetrieveValue, GPSTrackingPosition gps, bool force)
        {
            FunctionResult result;
            try
            {
                // An empty report service name falls back to the default service.
                result = SessionManager.Instance.ServerCaller.ExecuteReport(GetReportServiceName(listPage.ReportServiceName), reportName, listPage, fieldName, new Filters(null, filters),
                                                    hasRetrieveValue, DeviceHelper.GetDeviceId(), gps, force);
            }
            catch (NoFunctionResultException)
            {
                // When the server gives no function result, null is returned instead of a path.
                return null;
            }

            if (!hasRetrieveValue)
            {
                //if the report does not have a return value (file), returns with the result
                return result.ReturnValue;
            }

            string fileName = null;

            string fileExtension;
            if (isPdf)
            {
                fileExtension = "pdf";
            }
            else
            {
                fileExtension = "xls";

                try
                {
                    using (Stream fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(result.FilePath))
                    {
                        // Only the first two bytes are compared with the PKZIP signature; a zip
                        // container means the newer xlsx format, otherwise the file is kept as
                        // xls. Read errors are logged, and the xls default is used.
                        byte[] order = new byte[FunctionExecuter.PKZIP_IDENTIFIER_ARRAY.Length];
                        if (fileStream.Read(order, 0, order.Length) == FunctionExecuter.PKZIP_IDENTIFIER_ARRAY.Length)
                            if (order[0] == FunctionExecuter.PKZIP_IDENTIFIER_ARRAY[0] &&
                                order[1] == FunctionExecuter.PKZIP_IDENTIFIER_ARRAY[1])
                                fileExtension = "xlsx";
                    }
                }
                catch (System.Exception exception)
                {
                    Trace.LogError(exception);
                }
            }

            fileName = "report." + fileExtension;
            // A file name sent by the server takes priority over the generated "report.<ext>".
            if (!string.IsNullOrEmpty(result.FileName))
                fileName = result.FileName;

            string destFilePath = SessionManager.Instance.FileHelper.GetTempFilePathWithFileName(fileName);

            try
            {
                //We move the result to screen files, so it will be deleted by GarbageManager - TFS ID: 142874
                MNPlatform.Inst.SystemFileHelper.MoveFile(result.FilePath, destFilePath);
            }
            catch (IOException exception)
            {
                Trace.LogError(exception);
                fileExtension = MNPlatform.Inst.SystemFileHelper.GetFileExtension(destFilePath);
                // If the target name is already taken, a GUID is added before the extension, e.g.
                // "report_<guid>.pdf", and the move is tried once more; a second failure is not
                // caught here.
                string newFileName = string.IsNullOrEmpty(fileExtension) ? fileName + "_" + Guid.NewGuid().ToString() : fileName.Substring(0, fileName.Length - fileExtension.Length - 1) + "_" + Guid.NewGuid().ToString() + "." + fileExtension;
                destFilePath = SessionManager.Instance.FileHelper.GetTempFilePathWithFileName(newFileName);
                MNPlatform.Inst.SystemFileHelper.MoveFile(result.FilePath, destFilePath);
            }
            return destFilePath;
        }

        /// <summary>
        /// Checks whether the report or function's result has to be PDF or not.
        /// </summary>
        /// <param name="fileName">Name of the report or the function</param>
        /// <returns>If the report or the function's result should be a PDF.</returns>
        public static bool IsPdfReport(string fileName)
        {
            // The check only looks at the ending and is case sensitive, so "x.PDF" is not treated
            // as a PDF.
            return fileName.EndsWith("pdf");
        }

        private static string GetReportServiceName(string reportServiceName)
        {
            return string.IsNullOrEmpty(reportServiceName) ? "AldeLinReport" : reportServiceName;
        }

    }

}
