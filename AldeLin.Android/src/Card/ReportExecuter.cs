/*
 * Runs a server report for a page. When a file is expected, it moves the returned file to a
 * temporary path, naming it from the result and the detected format. Filters are converted to
 * server form first, and the page's offline flag decides how. Without a retrieve value, the
 * server's plain return value is passed back instead of a path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using AldeLin.Card.Exceptions;
using AldeLin.List;
using AldeLin.Model;
using AldeLin.Model.Configuration;
using AldeLin.Utils;

namespace AldeLin.Card
{
    public class ReportExecuter
    {
        public static string ExecuteReport(Page listPage,
           string fieldName,
           string reportName,
           bool isPdf,
           Card card,
           bool hasRetrieveValue)
        {
            // Takes the card's report filters and delegates to the overload below.
            return ExecuteReport(listPage, fieldName, reportName, isPdf, card.GetFiltersForReport(), hasRetrieveValue);
        }

        public static string ExecuteReport(AldeLin.Model.Configuration.Page listPage,
           string fieldName,
           string reportName,
           bool isPdf,
           IList<AldeLin.Model.FilterCriteria> filters, bool hasRetrieveValue)
        {
            bool isOnline = !listPage.IsOffline;
            IList<FilterCriteriaCommon> commonFilters = new List<FilterCriteriaCommon>();
            foreach (FilterCriteria c in filters)
            {
                // Each filter becomes a pair of field name and server filter; the online flag is
                // the inverse of the page's offline flag.
                commonFilters.Add(new FilterCriteriaCommon(c.Field.Name, DataDownloader.GetServerFilter(listPage, c, isOnline, false)));
            }

            FunctionResult result;
            try
            {
                result = SessionManager.Instance.ServerCaller.ExecuteReport(reportName, listPage.Name, fieldName, commonFilters, hasRetrieveValue);
            }
            catch (NoFunctionResultException)
            {
                // A missing function result reaches the caller as null rather than as an
                // exception.
                return null;
            }

            if (!hasRetrieveValue)
            {
                return result.ReturnValue;
            }

            string extension;
            string name = null;

            if (isPdf)
            {
                extension = "pdf";
            }
            else
            {
                extension = "xls";

                try
                {
                    using (Stream fileStream = MNPlatform.Inst.SystemFileHelper.OpenFile(result.FilePath))
                    {
                        byte[] zipIdentifier = new byte[FunctionExecuter.PKZIP_IDENTIFIER_ARRAY.Length];
                        // Non-PDF output defaults to xls. It becomes xlsx only when a full
                        // identifier-length read succeeds and the first two bytes match the PKZIP
                        // identifier; only those two bytes are compared.
                        if (fileStream.Read(zipIdentifier, 0, zipIdentifier.Length) == zipIdentifier.Length && zipIdentifier[0] == FunctionExecuter.PKZIP_IDENTIFIER_ARRAY[0] && zipIdentifier[1] == FunctionExecuter.PKZIP_IDENTIFIER_ARRAY[1])
                        {
                            extension = "xlsx";
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failed read is only logged, and the xls extension is kept.
                    Trace.LogError(e);
                }

            }
            name = "report." + extension;

            // A server-supplied file name replaces the report.pdf or report.xls default, including
            // its extension.
            if (!string.IsNullOrEmpty(result.FileName))
            {
                name = result.FileName;
            }

            string generatedFilePath = SessionManager.Instance.FileHelper.GetTempFilePathWithFileName(name);

            try
            {
                MNPlatform.Inst.SystemFileHelper.MoveFile(result.FilePath, generatedFilePath);
            }
            catch (System.IO.IOException e)
            {
                Trace.LogError(e);
                // When the move fails with an IOException, an underscore and a new GUID are put
                // before the extension, so report.pdf becomes report_<guid>.pdf. The move is then
                // retried once, and a second failure propagates.
                extension = MNPlatform.Inst.SystemFileHelper.GetFileExtension(generatedFilePath);
                string newName;

                if (string.IsNullOrEmpty(extension))
                {
                    newName = name + '_' + System.Guid.NewGuid();
                }
                else
                {
                    newName = name.Substring(0, name.Length - extension.Length - 1) + '_' + System.Guid.NewGuid() + '.' + extension;
                }

                generatedFilePath = SessionManager.Instance.FileHelper.GetTempFilePathWithFileName(newName);
                MNPlatform.Inst.SystemFileHelper.MoveFile(result.FilePath, generatedFilePath);
            }

            return generatedFilePath;
        }

        public static bool IsPdfReport(string fileName)
        {
            // Case-sensitive suffix check on the name.
            return fileName.EndsWith("pdf");
        }
    }
}
