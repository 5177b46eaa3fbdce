using System;
#if !ANDROID
using System.IO;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace AldeLin.Utils
{
    public class CompressionHelper : ICompressionHelper
    {
        public void Decompress(Stream inputStream, Stream outputStream, CompressionMethod method)
        {
            if (method == CompressionMethod.GZip)
            {
                using (var gZipStream = new GZipStream(inputStream, CompressionMode.Decompress))
                {
                    CopyStream(gZipStream, outputStream);
                }
            }
            else if (method == CompressionMethod.Zip)
            {
                using (var zipStream = new ZipInputStream(inputStream))
                {
                    while (zipStream.GetNextEntry() != null)
                    {
                        int size = 2048;
                        var data = new byte[2048];
                        while (true)
                        {
                            size = zipStream.Read(data, 0, data.Length);
                            if (size > 0)
                            {
                                outputStream.Write(data, 0, size);
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        private static void CopyStream(Stream source, Stream target)
        {
            var buffer = new byte[1024];
            int size;
            while ((size = source.Read(buffer, 0, 1024)) > 0)
            {
                target.Write(buffer, 0, size);
            }
        }

        public void Compress(string srcFolderPath, string dstFolderPath, string zipFileName)
        {
            var fileHelper = new SystemFileHelper();
            string zipPath = fileHelper.CombinePath(dstFolderPath, zipFileName);
            fileHelper.DeleteFile(zipPath);

            using (var zipStream = new ZipOutputStream(File.Create(fileHelper.GetFullPath(zipPath))))
            {
                CompressFolder(fileHelper.GetFullPath(srcFolderPath), fileHelper.GetFullPath(srcFolderPath), zipStream);
                zipStream.Finish();
                zipStream.Close();
            }
        }

        private void CompressFolder(string rootFolder, string currentFolder, ZipOutputStream zip)
        {
            string[] subFolders = Directory.GetDirectories(currentFolder);
            foreach (string folder in subFolders)
                CompressFolder(rootFolder, folder, zip);

            string relativePath = currentFolder.Substring(rootFolder == currentFolder
                ? rootFolder.Length
                : rootFolder.Length + 1) + "/";
            if (rootFolder != currentFolder && relativePath.Length > 1)
            {
                var dirEntry = new ZipEntry(relativePath);
                dirEntry.DateTime = DateTime.Now;
            }

            foreach (string file in Directory.GetFiles(currentFolder))
                AddFileToZip(zip, relativePath, file);
        }

        private void AddFileToZip(ZipOutputStream zStream, string relativePath, string file)
        {
            var buffer = new byte[4096];
            string fileRelativePath = (relativePath.Length > 1 ? relativePath : string.Empty) + Path.GetFileName(file);

            var entry = new ZipEntry(fileRelativePath);
            entry.DateTime = DateTime.Now;
            zStream.PutNextEntry(entry);

            using (FileStream fs = File.OpenRead(file))
            {
                int sourceBytes;
                do
                {
                    sourceBytes = fs.Read(buffer, 0, buffer.Length);
                    zStream.Write(buffer, 0, sourceBytes);
                } while (sourceBytes > 0);
            }
        }
    }
}
#endif
