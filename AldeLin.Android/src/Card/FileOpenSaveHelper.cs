/*
 * Maps a file-type choice to a list of allowed extensions and checks a path against that list.
 * CheckExtension throws an exception carrying the caller's message when the path's extension is
 * not in the list.
 */
using System;
using AldeLin.Utils;

namespace AldeLin.Card
{
    public static class FileOpenSaveHelper
    {
        /// <summary>
        /// Unrecognised types get an empty array, and CheckExtension treats an empty list as
        /// "accept any file". MNLC_Xml accepts either of two extensions.
        /// </summary>
        public static string[] GetExtensions(OpenFileType fileType)
        {
            switch (fileType)
            {
                case OpenFileType.PDF:
                    return new string[] { "pdf" };
                
                case OpenFileType.Excel:
                    return Constants.FILE_EXTENSIONS_EXCEL;

                case OpenFileType.MNLC_Xml:
                    return new string[] { "mnlc", "xml" };

                case OpenFileType.Xml:
                    return new string[] { "xml" };
            }
            return new string[0];
        }

        public static void CheckExtension(string filePath, OpenFileType fileType, string errorMessage)
        {
            string[] extensions = GetExtensions(fileType);
            if (extensions == null || extensions.Length == 0)
                return;

            // A null extension becomes an empty string. Both sides are lowercased before
            // comparing, so "PDF" matches "pdf".
            string ext = (MNPlatform.Inst.SystemFileHelper.GetFileExtension(filePath) ?? "").ToLower();
            bool contains = false;
            foreach (var item in extensions)
            {
                if (ext == item.ToLower())
                {
                    contains = true;
                    break;
                }
            }
            if (!contains)
                throw new Exception(errorMessage);
        }

    }
}
