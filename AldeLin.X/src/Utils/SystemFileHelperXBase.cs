/*
 * Implements file and directory operations relative to a local folder that a subclass supplies
 * through GetLocalFolder, read once in the constructor. Most methods take relative paths and
 * resolve them through the private GetFullPath. It switches to the GetSDCardFolder folder only
 * when both the call's flag and UseExternalStorageForCacheableFiles are true. Reads return raw
 * bytes, Base64, UTF-8 text or streams. Writes either overwrite or pick a numbered free name, and
 * file copy and move delete an existing target first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using AldeLin.Resources;

namespace AldeLin.Utils
{
    public abstract class SystemFileHelperXBase : SystemFileHelperBase
    {
        #region Variables
        /// <summary>
        /// Cached from GetLocalFolder at construction; GetFullPath and the directory listings
        /// combine relative paths with it.
        /// </summary>
        protected string _LocalFolder;
        public bool UseExternalStorageForCacheableFiles { get; set; }

        #endregion

        #region Abstract methods

        /// <summary>
        /// It is called from the base constructor, so an override runs before the subclass's
        /// constructor body and cannot rely on state set there.
        /// </summary>
        protected abstract string GetLocalFolder();
        #endregion

        #region Constructor
        public SystemFileHelperXBase()
        {
            _LocalFolder = GetLocalFolder();
        }
        #endregion

        #region Public Methods

        public virtual string GetSDCardFolder()
        {
            // By default external storage is the same local folder, so the external flags change
            // nothing unless a subclass overrides this.
            return GetLocalFolder();
        }

        protected override string GetDirectorySeparator()
        {
            return Path.DirectorySeparatorChar.ToString();
        }

        public List<string> GetFiles(string dir, string pattern)
        {
            return GetFiles(dir, pattern, false);
        }

        public List<string> GetFiles(string dir, string pattern, bool useExternalStorage)
        {
            // A null directory becomes empty, which lists the root folder itself. Only file names
            // are returned, not paths.
            dir = dir ?? string.Empty;
            return new DirectoryInfo(GetFullPath(dir, useExternalStorage)).GetFiles(pattern).Select(f => f.Name).ToList();
        }

        public List<string> GetDirectories(string dir, string pattern)
        {
            // The directory listings always use the local folder and join with the separator
            // directly instead of going through GetFullPath.
            return new DirectoryInfo(_LocalFolder + GetDirectorySeparator() + dir).GetDirectories(pattern).Select(f => f.Name).ToList();
        }

        public List<string> GetDirectories(string pattern)
        {
            return new DirectoryInfo(_LocalFolder).GetDirectories(pattern).Select(f => f.Name).ToList();
        }

        public MemoryStream ReadFileContentToMemStream(string fileName)
        {
            return new MemoryStream(ReadFileContent(fileName, false));
        }

        private byte[] ReadFileContent(string fileName, bool isCacheable)
        {
            var file = GetFullPath(fileName, isCacheable);
            // A missing file returns null instead of throwing.
            if (fileName == null || !File.Exists(file)) return null;
            byte[] bytes;
            using (var fs = File.OpenRead(file))
            {
                bytes = new byte[fs.Length];
                // The array is sized to the file's length and filled by a single Read call;
                // Convert.ToInt32 throws for lengths beyond int range.
                fs.Read(bytes, 0, Convert.ToInt32(fs.Length));
                fs.Close();
            }
            return bytes;
        }

        public string ReadFileContentInBase64(string fileName)
        {
            return ReadFileContentInBase64(fileName, false);
        }

        public string ReadFileContentInBase64(string fileName, bool isCacheable)
        {
            var bytes = ReadFileContent(fileName, isCacheable);
            // A missing file gives null, not an empty string.
            if (bytes == null)
                return null;
            else
                return Convert.ToBase64String(bytes);
        }

        public string ReadFileContentInUTF8(string filePath)
        {
            using (var sr = new StreamReader(GetFullPath(filePath), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        public StreamReader GetFileUTF8StreamReader(string filePath)
        {
            return new StreamReader(GetFullPath(filePath), Encoding.UTF8);
        }

        public string WriteBase64ResultToFile(string fileName, string base64Result)
        {
            // Existing files are never overwritten. The Base64 text is decoded before any file is
            // touched, so bad input throws first. The loop below then tries numbered names until
            // one is free, and the chosen full path is returned.
            var fullFilePath = GetFullPath(fileName);
            var cnt = 0;
            var bytes = Convert.FromBase64String(base64Result);
            var fi = new FileInfo(fullFilePath);
            // The counter goes before the first dot of the file name, or at the end when there is
            // none. For example, "a.pdf" becomes "a0.pdf", then "a1.pdf", and at cnt 10 "a10.pdf".
            var name = Path.GetFileName(fullFilePath);
            // pos indexes the full path. For "dir/a.pdf" it is 9 - 5 + 1 = 5, the position of the
            // dot. A name like ".log" starts with its dot, so it becomes "0.log".
            var pos = name.IndexOf(".") < 0 ? fullFilePath.Length : fullFilePath.Length - name.Length + name.IndexOf(".");

            while (fi.Exists)
            {
                // The prefix and the extension are both cut at that position in the full path.
                var newFileName = fullFilePath.Substring(0, pos) + (cnt++).ToString() + fullFilePath.Substring(pos);
                fi = new FileInfo(newFileName);
            }
            // fi names a file that did not exist when it was checked, so OpenWrite starts a new
            // file there.
            using (var fs = fi.OpenWrite())
            {
                fs.Write(bytes, 0, bytes.Length);
            }
            return fi.FullName;
        }

        public bool IsFileExists(string fileName)
        {
            return IsFileExists(fileName, false);
        }
        public bool IsFileExists(string fileName, bool useExternalStorage)
        {
            return File.Exists(GetFullPath(fileName, useExternalStorage));
        }

        public bool IsDirecoryExists(string dir)
        {
            return Directory.Exists(GetFullPath(dir));
        }

        public void CreateDirectory(string dir)
        {
            Directory.CreateDirectory(GetFullPath(dir));
        }
        public void DeleteFile(string filePath)
        {
            DeleteFile(filePath, false);
        }

        public void DeleteFile(string filePath, bool useExternalStorage)
        {
            File.Delete(GetFullPath(filePath, useExternalStorage));
        }

        public void DeleteFiles(string dir, string pattern)
        {
            DeleteFiles(dir, pattern, false);
        }
        
        public void DeleteFiles(string dir, string pattern, bool useExternalStorage)
        {
            foreach (var fileName in GetFiles(dir, pattern, useExternalStorage))
                DeleteFile(CombinePath(dir, fileName), useExternalStorage);
        }

        public void MoveFile(string srcFilePath, string dstFilePath)
        {
            MoveFile(srcFilePath, dstFilePath, false, false);
        }

        public void MoveFile(string srcFilePath, string dstFilePath, bool useExternalStorage, bool fromExternal)
        {
            // useExternalStorage decides whether external storage is used at all, and fromExternal
            // decides which side uses it. true/true moves external to local, true/false moves
            // local to external, and with false both sides are local.
            var src = GetFullPath(srcFilePath, useExternalStorage & fromExternal);
            var dst = GetFullPath(dstFilePath, useExternalStorage && !fromExternal);

            // src and dst are already full paths. Passing them back through IsFileExists and
            // DeleteFile keeps them unchanged when they are rooted, since Path.Combine then
            // returns the second path.
            if (!IsFileExists(src, useExternalStorage & fromExternal))
                return;

            DeleteFile(dst, useExternalStorage && !fromExternal);
            File.Move(src, dst);
        }

        public void CopyFile(string srcFilePath, string dstFilePath)
        {
            CopyFile(srcFilePath, dstFilePath, false);
        }

        public void CopyFile(string srcFilePath, string dstFilePath, bool useExternalStorage)
        { 
            // Only the destination honours useExternalStorage; the source always resolves in the
            // local folder.
            if (IsFileExists(dstFilePath, useExternalStorage))
            {
                DeleteFile(dstFilePath, useExternalStorage);
            }
            File.Copy(GetFullPath(srcFilePath), GetFullPath(dstFilePath, useExternalStorage));
        }

        public void DeleteAllFiles(string dir)
        {
            // dir is resolved here and again in the three-argument overload; with a rooted local
            // folder the second Path.Combine keeps it unchanged.
            DeleteAllFiles(GetFullPath(dir), false);
        }

        public void DeleteAllFiles(string dir, bool ignoreErrors)
        {
            DeleteAllFiles(dir, ignoreErrors, false);
        }

        public void DeleteAllFiles(string dir, bool ignoreErrors, bool useExternalStorage)
        {
            var directiory = new DirectoryInfo(GetFullPath(dir, useExternalStorage));
            if (!directiory.Exists)
                return;

            // Subdirectories are deleted recursively before the top-level files, and the directory
            // itself stays. With ignoreErrors, a failing entry is skipped and the rest are still
            // tried; otherwise the first failure stops the loop.
            foreach (var subDir in directiory.GetDirectories())
            {
                try
                {
                    subDir.Delete(true);
                }
                catch (Exception ex)
                {
                    if (!ignoreErrors)
                        throw ex;
                }
            }
            foreach (var file in directiory.GetFiles())
            {
                try
                {
                    file.Delete();
                }
                catch (Exception ex)
                {
                    if (!ignoreErrors)
                        throw ex;
                }

            }

        }

        /// <summary>
        /// Create empties an existing file first, so the file holds exactly the bytes written.
        /// </summary>
        public void Write(string filePath, byte[] bytes)
        {
            var fi = new FileInfo(GetFullPath(filePath));
            using (var fs = fi.Create())
            {
                fs.Write(bytes, 0, bytes.Length);
            }
        }

        public Stream OpenFile(string fileName)
        {
            // FileMode.Open with the default access opens read-write and throws if the file is
            // missing.
            return new FileStream(GetFullPath(fileName), FileMode.Open);
        }

        /// <summary>
        /// WriteNew replaces any existing content. WriteAppend creates the file if it is missing
        /// and writes at its end. Read fails when the file is absent.
        /// </summary>
        public Stream OpenFile(string fileName, MNFileAccess access)
        {
            var fullPath = GetFullPath(fileName);
            switch (access)
            {
                case MNFileAccess.Read:
                    return new FileStream(fullPath, FileMode.Open, FileAccess.Read);
                case MNFileAccess.WriteNew:
                    return new FileStream(fullPath, FileMode.Create);
                case MNFileAccess.WriteAppend:
                    return new FileStream(fullPath, FileMode.Append);
                default:
                    //should never reach here
                    throw new InvalidOperationException("Invalid MNFileAccess enum value!");
            }
        }

        public void MoveDirectory(string srcDir, string dstDir)
        {
            Directory.Move(GetFullPath(srcDir), GetFullPath(dstDir));
        }

        public void CopyDirectory(string srcDir, string dstDir)
        {
            if (!Directory.Exists(GetFullPath(dstDir)))
                Directory.CreateDirectory(GetFullPath(dstDir));

            foreach (string file in Directory.GetFiles(GetFullPath(srcDir)))
            {
                FileInfo fi = new FileInfo(file);
                // Resetting the attributes to Normal clears flags such as read-only on the source
                // file before copying.
                fi.Attributes = FileAttributes.Normal;
                var dstFilePath = CombinePath(GetFullPath(dstDir), fi.Name);
                if (IsFileExists(dstFilePath))
                    DeleteFile(dstFilePath);
                CopyFile(file, dstFilePath);
            }

            foreach (string directory in Directory.GetDirectories(GetFullPath(srcDir)))
            {
                var index = new DirectoryInfo(directory).Name;
                // The recursion passes a full source path and a relative destination; GetFullPath
                // keeps the rooted source unchanged.
                CopyDirectory(directory, CombinePath(dstDir, index));
            }
        }
        
        public void DeleteDirectory(string dir)
        {
            if (!IsDirecoryExists(dir))
                return;

            // The deletion is recursive and removes all contents.
            Directory.Delete(GetFullPath(dir), true);
        }

        public void RenameDirectory(string dir, string newDirName)
        {
            // With '/' as separator, "a/b/old" gives "a/b/" from RemoveLastDir, so the directory
            // moves to "a/b/new" under the same parent.
            this.MoveDirectory(dir, RemoveLastDir(dir) + newDirName);
        }

        static string RemoveLastDir(string dir)
        {
            var indexOfLastDir = dir.LastIndexOf(Path.DirectorySeparatorChar);
            // A trailing separator is dropped first, so "a/b/" yields "a/". With no separator, the
            // index is -1 and the whole string is removed, leaving an empty prefix.
            if (indexOfLastDir == dir.Length - 1)
            {
                dir = dir.Remove(dir.Length - 1, 1);
                indexOfLastDir = dir.LastIndexOf(Path.DirectorySeparatorChar);
            }
            return dir.Remove(indexOfLastDir + 1, dir.Length - indexOfLastDir - 1);
        }

        public string CombinePath(string part1, string part2)
        {
            return Path.Combine(part1, part2);
        }

        public string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        public string GetDirectory(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public string GetFullPath(string fileName)
        {
            return GetFullPath(fileName, false);
        }

        /// <summary>
        /// Control characters 0 to 31 plus the nine characters below, 41 in all. The array is built
        /// on each call, and subclasses may override this.
        /// </summary>
        public virtual char[] GetInvalidFileNameChars()
        {
            var chars = new List<char>();
            for (int i = 0; i < 32; i++)
            {
                chars.Add((char)i);
            }
            chars.Add('"');
            chars.Add('*');
            chars.Add('/');
            chars.Add(':');
            chars.Add('<');
            chars.Add('>');
            chars.Add('?');
            chars.Add('\\');
            chars.Add('|');
            return chars.ToArray();
        }

        public ulong GetFileSize(string filePath)
        {
            return GetFileSize(filePath, false);
        }

        public ulong GetFileSize(string filePath, bool useExternalStorage)
        {
            var fileInfo = new FileInfo(GetFullPath(filePath, useExternalStorage));
            // FileInfo.Length throws FileNotFoundException when the file is missing.
            return (ulong)fileInfo.Length;
        }

        public DateTime GetFileTime(string filePath)
        {
            var fileInfo = new FileInfo(GetFullPath(filePath));
            return fileInfo.LastWriteTime;
        }

        #endregion

        private string GetFullPath(string filePath, bool useExternalStorage)
        {
            // Path.Combine returns filePath unchanged when it is rooted, so full paths passed back
            // in still resolve to themselves.
            return CombinePath(useExternalStorage && UseExternalStorageForCacheableFiles ? GetSDCardFolder() : _LocalFolder , filePath);
        }
    }
}
