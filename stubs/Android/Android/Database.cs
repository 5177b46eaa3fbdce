// Stand-in for Android.Database (part of Mono.Android): ICursor over rows that the host's ContentResolver holds.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;

namespace Android.Database
{
    public interface ICursor : IJavaObject
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        int GetInt(int columnIndex);
        long GetLong(int columnIndex);
        byte[] GetBlob(int columnIndex);
        void Close();
    }

    public class ListCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<ContentValues> rows;
        int position = -1;

        public ListCursor(string[] projection, List<ContentValues> rows)
        {
            this.rows = rows;
            columns = projection ?? rows.SelectMany(r => r.KeySet()).Distinct().ToArray();
        }

        public int Count => rows.Count;
        public bool MoveToFirst() { position = 0; return position < rows.Count; }
        public bool MoveToNext() { position++; return position < rows.Count; }
        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
        public int GetColumnIndexOrThrow(string columnName)
        {
            int i = GetColumnIndex(columnName);
            if (i < 0)
                throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
            return i;
        }
        object Value(int i) => rows[position].Get(columns[i]);
        public string GetString(int columnIndex) => Value(columnIndex)?.ToString();
        public int GetInt(int columnIndex) => Convert.ToInt32(Value(columnIndex) ?? 0);
        public long GetLong(int columnIndex) => Convert.ToInt64(Value(columnIndex) ?? 0L);
        public byte[] GetBlob(int columnIndex) => Value(columnIndex) as byte[];
        /// <summary>
        /// Close does nothing, so the cursor can still be read afterwards, while an Android cursor
        /// throws once it is closed.
        /// </summary>
        public void Close() { }
    }
}
