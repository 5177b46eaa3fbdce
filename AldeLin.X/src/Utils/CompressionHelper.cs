using System;
using System.IO;
using System.IO.Compression;

namespace AldeLin.Utils
{
    /// <summary>
    /// Unpacks the server's GZip and Zip payloads and packs a folder into a zip (the app data
    /// export). Paths go through the platform's file helper, as every other file access does.
    /// </summary>
    public class CompressionHelper : ICompressionHelper
    {
        private readonly ISystemFileHelper _SystemFileHelper;

        public CompressionHelper(ISystemFileHelper systemFileHelper)
        {
            _SystemFileHelper = systemFileHelper;
        }

        /// <summary>
        /// A zip is unpacked entry after entry into the one output stream.
        /// </summary>
        public void Decompress(Stream inputStream, Stream outputStream, CompressionMethod method)
        {
            if (method == CompressionMethod.GZip)
            {
                using (var gZipStream = new GZipStream(inputStream, CompressionMode.Decompress))
                {
                    gZipStream.CopyTo(outputStream);
                }
            }
            else if (method == CompressionMethod.Zip)
            {
                using (var zipArchive = new ZipArchive(inputStream, ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry entry in zipArchive.Entries)
                    {
                        using (Stream entryStream = entry.Open())
                        {
                            entryStream.CopyTo(outputStream);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// An existing zip of the same name is replaced. Entries keep their paths relative to the
        /// source folder.
        /// </summary>
        public void Compress(string srcFolderPath, string dstFolderPath, string zipFileName)
        {
            string zipPath = _SystemFileHelper.CombinePath(dstFolderPath, zipFileName);
            _SystemFileHelper.DeleteFile(zipPath);

            string rootFolder = _SystemFileHelper.GetFullPath(srcFolderPath);
            using (var zipArchive = new ZipArchive(File.Create(_SystemFileHelper.GetFullPath(zipPath)), ZipArchiveMode.Create))
            {
                foreach (string file in Directory.GetFiles(rootFolder, "*", SearchOption.AllDirectories))
                {
                    string entryName = file.Substring(rootFolder.Length).TrimStart(Path.DirectorySeparatorChar).Replace(Path.DirectorySeparatorChar, '/');
                    ZipArchiveEntry entry = zipArchive.CreateEntry(entryName);
                    entry.LastWriteTime = DateTime.Now;
                    using (Stream entryStream = entry.Open())
                    using (FileStream fileStream = File.OpenRead(file))
                    {
                        fileStream.CopyTo(entryStream);
                    }
                }
            }
        }
    }
}
