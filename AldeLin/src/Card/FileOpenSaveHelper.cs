/*
 * Checks that a file path's extension is one of those allowed for an open-file type. GetExtensions
 * gives the allowed list for each type, and CheckExtension throws an exception carrying the
 * caller's message when the path's extension is not in that list.
 */
using System;
using AldeLin.Utils;

namespace AldeLin.Card
{
    public static class FileOpenSaveHelper
    {
        public static String[] GetExtensions(OpenFileType fileType)
        {
            switch (fileType)
            {
                case OpenFileType.PDF:
                    return new String[] { "pdf" };
                case OpenFileType.Excel:
                    return Constants.FILE_EXTENSIONS_EXCEL;
                case OpenFileType.MNLC_Xml:
                    return new String[] { "mnlc", "xml" };
                case OpenFileType.Xml:
                    return new String[] { "xml" };
                // Any other type yields an empty array, and CheckExtension then accepts every
                // path.
                default:
                    return new String[0];
            }
        }

        public static void CheckExtension(String filePath, OpenFileType fileType, String errorMessage)
        {
            String[] steamableExtensions = GetExtensions(fileType);
            if (steamableExtensions == null || steamableExtensions.Length == 0)
                return;

            // A missing extension becomes an empty string, so the comparison fails instead of
            // throwing; both sides are lowercased, so "PDF" matches "pdf".
            String extension = (MNPlatform.Inst.SystemFileHelper.GetFileExtension(filePath) ?? String.Empty).ToLower();
            bool extensionIsCorrect = false;
            foreach (String steamableExtension in steamableExtensions)
            {
                if (extension == steamableExtension.ToLower())
                {
                    extensionIsCorrect = true;
                    break;
                }
            }

            if (!extensionIsCorrect)
                throw new Exception(errorMessage);
        }
    }
}
