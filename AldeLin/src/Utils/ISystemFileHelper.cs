using System;
using System.Collections.Generic;
using System.IO;

namespace AldeLin.Utils
{
    /// <summary>
    /// Wraps file-system work: listing, reading as Base64, UTF-8 text, memory stream or reader,
    /// writing, existence checks, and creating, renaming, moving, copying and deleting files and
    /// directories, plus path helpers, resource files, file size and time. Many methods have an
    /// overload taking useExternalStorage, and UseExternalStorageForCacheableFiles and
    /// GetSDCardFolder belong to that external location.
    /// </summary>
    public interface ISystemFileHelper
    {
        List<string> GetFiles(string dir, string pattern);
        List<string> GetFiles(string dir, string pattern, bool useExternalStorage);
        List<string> GetDirectories(string dir, string patern);
        List<string> GetDirectories(string pattern);
        string ReadFileContentInBase64(string fileName);
        string ReadFileContentInBase64(string fileName, bool isCacheable);
        string ReadFileContentInUTF8(string filePath);
        MemoryStream ReadFileContentToMemStream(string fileName);
        StreamReader GetFileUTF8StreamReader(string filePath);
        string WriteBase64ResultToFile(string fileName, string base64Result);
        bool IsFileExists(string fileName);
        bool IsFileExists(string fileName, bool useExternalStorage);
        bool IsDirecoryExists(string dir);
        void CreateDirectory(string dir);
        void RenameDirectory(string dir, string newDirName);
        void DeleteFile(string filePath);
        void DeleteFile(string filePath, bool useExternalStorage);
        void DeleteFiles(string dir, string pattern);
        void DeleteFiles(string dir, string pattern, bool useExternalStorage);
        void MoveFile(string srcFilePath, string dstFilePath);
        /// <summary>
        /// This overload takes fromExternal beside useExternalStorage, so both flags are passed
        /// separately.
        /// </summary>
        void MoveFile(string srcFilePath, string dstFilePath, bool useExternalStorage, bool fromExternal);

        void CopyFile(string srcFilePath, string dstFilePath);
        void CopyFile(string srcFilePath, string dstFilePath, bool useExternalStorage);

        void DeleteAllFiles(string dir);
        /// <summary>
        /// DeleteAllFiles overloads add ignoreErrors, then useExternalStorage.
        /// </summary>
        void DeleteAllFiles(string dir, bool ignoreErrors);
        void DeleteAllFiles(string dir, bool ignoreErrors, bool useExternalStorage);
        void Write(string filePath, byte[] bytes);
        Stream OpenFile(string fileName);
        /// <summary>
        /// The MNFileAccess argument is Read, WriteNew or WriteAppend.
        /// </summary>
        Stream OpenFile(string fileName, MNFileAccess access);
        void MoveDirectory(string srcDir, string dstDir);
        void CopyDirectory(string scrDir, string dstDir);
        void DeleteDirectory(string dir);
        string CombinePath(string part1, string part2);
        string GetFileName(string path);
        string GetFullPath(string fileName);
        string GetDirectory(string path);
        Stream OpenResourceFile(string filePath);
        IDictionary<string, string> GetImageResourceFilePathes();
        char[] GetInvalidFileNameChars();
        /// <summary>
        /// Sizes are unsigned 64-bit values, so they can never be negative.
        /// </summary>
        ulong GetFileSize(string filePath);
        ulong GetFileSize(string filePath, bool useExternalStorage);
        DateTime GetFileTime(string filePath);
        string GetFileExtension(string path);
        string RemoveExtension(string fileName, string ext);
        bool UseExternalStorageForCacheableFiles { get; set; }
        string GetSDCardFolder();
        /// <summary>
        /// DirectorySeparator is a string rather than a char.
        /// </summary>
        string DirectorySeparator { get; }
    }
}
