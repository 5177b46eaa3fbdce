/*
 * Unpacks a files document into files under the current login's config folder. Each File element
 * carries FileName, Compressed and CompressionMethod attributes and a base64 Content child. Each
 * file is decoded with FunctionResultParser.ReadBlob, either straight to disk or through a memory
 * buffer and the platform decompressor. The path overloads read such a document from a file and
 * delete it afterwards, and SaveOptimizedFilesJsonXmlToTempFile produces such a file from a JSON
 * reply.
 */
using AldeLin.WebService.Exceptions;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml;
using AldeLin.Utils;

namespace AldeLin.WebService.Parser
{
    class MultipleFileDataParser
    {
        private const string FILES_NODE = "files";
        private const string FILE_NODE = "File";
        private const string CONTENT_NODE = "Content";
        private const string FILENAME_ATTRIBUTE_NAME = "FileName";
        private const string COMPRESSED_ATTRIBUTE_NAME = "Compressed";
        private const string COMPRESSION_METHOD_ATTRIBUTE_NAME = "CompressionMethod";

        public static void SaveOptimizedFiles(StreamReader stream)
        {
            // Without a mapping the server's file name is used as is.
            SaveOptimizedFiles(stream, fileName => fileName);
        }

        public static void SaveOptimizedFiles(StreamReader stream, Func<string, string> getFileName)
        {
            byte[] buffer = new byte[1024];
            using (XmlReader reader = XmlReader.Create(stream))
            {
                // A reply without a files element writes nothing.
                if (!reader.ReadToFollowing(FILES_NODE))
                    return;
                
                // Set when the node after a File start is already the next element, so the loop
                // tests it instead of reading past it.
                bool positioned = false;
                while (positioned || reader.Read())
                {
                    positioned = false;
                    if (reader.NodeType != XmlNodeType.Element || reader.Name != FILE_NODE)
                        continue;

                    string serverFileName = reader[FILENAME_ATTRIBUTE_NAME];
                    // The check runs before any file is opened. The exception ends the whole
                    // parse, and files written earlier stay on disk.
                    if (!IsRelativeFileName(serverFileName))
                        throw new InvalidSOAPException("invalid file name: " + serverFileName);
                    // The mapped name is not checked again.
                    string filename = getFileName(serverFileName);
                    // The attribute is required: a missing one, or text other than True or False
                    // in any case, throws.
                    bool isCompressed = bool.Parse(reader[COMPRESSED_ATTRIBUTE_NAME]);
                    string compressionMethod = reader[COMPRESSION_METHOD_ATTRIBUTE_NAME];
                    CompressionMethod method = CompressionMethod.GZip;
                    if (isCompressed)
                    {
                        method = ParseCompressionMethod(compressionMethod);
                    }

                    // Skips whitespace to reach the first node inside File.
                    do
                    {
                        reader.Read();
                    }
                    while (reader.NodeType == XmlNodeType.Whitespace);
                    // Now there should be a <Content>, make sure
                    if (reader.Name == CONTENT_NODE)
                    {
                        // update: the filename might contain directory path
                        if (filename.Contains("\\"))
                        {
                            //check if the sub folder exists in work folder.
                            var parts = StringHelper.Split(filename, "\\", true);  // only handle the case that contains only one sub folder
                            string subFolderPath = SessionManager.Instance.FileHelper.GetPathInCurrentLoginConfigDir(parts[0]);
                            if (!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(subFolderPath))
                            {
                                MNPlatform.Inst.SystemFileHelper.CreateDirectory(subFolderPath);
                            }
                            // E.g. "Images\logo.png" creates Images in the config folder if needed
                            // and is recombined through CombinePath; forward slashes are not
                            // treated as folders here.
                            filename = MNPlatform.Inst.SystemFileHelper.CombinePath(parts[0], parts[1]);
                        }

                        string outputPath = SessionManager.Instance.FileHelper.GetPathInCurrentLoginConfigDir(filename);

                        using (Stream output = MNPlatform.Inst.SystemFileHelper.OpenFile(outputPath, MNFileAccess.WriteNew))
                        {
                            if (isCompressed)
                            {
                                // The compressed bytes are held in memory in full and rewound,
                                // because ReadBlob leaves the position at the end.
                                using (MemoryStream compressedStream = new MemoryStream())
                                {
                                    FunctionResultParser.ReadBlob(compressedStream, buffer, reader);
                                    compressedStream.Seek(0, SeekOrigin.Begin);
                                    MNPlatform.Inst.CompressionHelper.Decompress(compressedStream, output, method);
                                }
                            }
                            else
                            {
                                FunctionResultParser.ReadBlob(output, buffer, reader);
                            }
                        }
                    }
                    else
                    {
                        // Without Content the reader already sits on the following node, and if
                        // that is an element the next pass reuses it.
                        positioned = reader.NodeType == XmlNodeType.Element;
                    }
                }
            }
        }

        private static bool IsRelativeFileName(string fileName)
        {
            // A null or rooted name fails. So does any segment equal to ".." after trimming, with
            // both slash kinds as separators: "a/../b" fails while "a\b.txt" and "..txt" pass.
            if (fileName == null || Path.IsPathRooted(fileName))
                return false;
            return !fileName.Split('\\', '/').Any(part => part.Trim() == "..");
        }

        public static CompressionMethod ParseCompressionMethod(string compressionMethod)
        {
            if (string.IsNullOrEmpty(compressionMethod))
            {
                // A missing or empty method name means GZip. Otherwise the name is matched
                // case-insensitively, and an unknown one throws ArgumentException.
                return CompressionMethod.GZip;
            }
            return (CompressionMethod)Enum.Parse(typeof(CompressionMethod), compressionMethod, true);
        }

        public static void SaveOptimizedFiles(string filePath)
        {
            // A null mapping selects the identity overload.
            SaveOptimizedFiles(filePath, null);
        }

        public static void SaveOptimizedFiles(string filePath, Func<string, string> getFileName)
        {
            try
            {
                using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(filePath, MNFileAccess.Read))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        if (getFileName == null)
                        {
                            SaveOptimizedFiles(reader);
                        }
                        else
                        {
                            SaveOptimizedFiles(reader, getFileName);
                        }
                    }
                }
            }
            finally
            {
                // The input file is deleted whether or not parsing succeeded.
                MNPlatform.Inst.SystemFileHelper.DeleteFile(filePath);
            }
        }

        public static string SaveOptimizedFilesJsonXmlToTempFile(StreamReader reader)
        {
            string xml = FunctionResultParser.ParseJsonValue(reader);
            // A GUID name gives each call its own temp file. The caller gets the path, and
            // SaveOptimizedFiles(string) deletes that file after use.
            string path = MNPlatform.Inst.SystemFileHelper.CombinePath(SessionManager.Instance.FileHelper.GetTempDirectory(), Guid.NewGuid().ToString() + ".xml");
            using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(path, MNFileAccess.WriteNew))
            {
                using (var xmlWriter = new StreamWriter(stream))
                {
                    xmlWriter.Write(xml);
                }
            }
            return path;
        }
    }
}
