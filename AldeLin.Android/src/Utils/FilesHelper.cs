using System;
using Android.App;
using Android.Provider;

namespace AldeLin.Card
{
    /// <summary>
    /// Turns the Uri a picker returns into a file path: a file Uri is its path; a content Uri is looked up in its
    /// provider's _data column (MediaStore's file path column).
    /// </summary>
    public static class FilesHelper
    {
        private const string DataColumn = "_data";

        public static string GetActualPathForFile(Android.Net.Uri uri, Activity activity)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }
            if (uri.Scheme == "file")
            {
                return uri.Path;
            }
            using (var cursor = activity.ContentResolver.Query(uri, new[] { DataColumn }, null, null, null))
            {
                if (cursor == null || !cursor.MoveToFirst())
                {
                    throw new Java.IO.FileNotFoundException("No file for " + uri);
                }
                return cursor.GetString(cursor.GetColumnIndexOrThrow(DataColumn));
            }
        }
    }
}
