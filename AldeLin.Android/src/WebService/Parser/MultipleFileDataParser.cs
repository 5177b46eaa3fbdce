/*
 * Writes files carried inside one XML reply into the current login's configuration directory.
 * SaveOptimizedFiles streams the reply with XmlReader and, after reaching the files element,
 * handles each File element in turn. Its FileName is mapped through getFileName and checked by
 * IsRelativeFileName, and its Compressed and CompressionMethod attributes choose how the file is
 * written. Its Content child is read with FunctionResultParser.ReadBlob into the target file,
 * going through CompressionHelper when compressed, and one 1024-byte buffer is shared by all
 * files.
 */
using System;
using System.IO;
using System.Linq;
using AldeLin.Utils;
using System.Xml;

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
            SaveOptimizedFiles(stream, (fileName) => fileName);
        }

        public static void SaveOptimizedFiles(StreamReader stream, Func<string, string> getFileName)
        {
            byte[] bytes = new byte[1024];

            using (var reader = XmlReader.Create(stream))
            {
                if (reader.ReadToFollowing(FILES_NODE))
                {
                    bool positioned = false;
                    // The loop runs until Read returns false at the end of the stream, not at the
                    // close of the files element.
                    while (positioned || reader.Read())
                    {
                        positioned = false;
                        if (reader.NodeType == XmlNodeType.Element &&
                            reader.Name == FILE_NODE)
                        {
                            string fileName = getFileName(reader[FILENAME_ATTRIBUTE_NAME]);

                            // Rooted names, names containing a colon and names with a .. segment
                            // are skipped without anything being written.
                            if (fileName != null && !IsRelativeFileName(fileName))
                            {
                                continue;
                            }

                            // bool.Parse accepts true or false in any case. A missing attribute or
                            // a value such as 1 throws, which ends the whole call.
                            bool compressed = bool.Parse(reader[COMPRESSED_ATTRIBUTE_NAME]);
                            string compressionMethod = reader[COMPRESSION_METHOD_ATTRIBUTE_NAME];
                            CompressionMethod method = CompressionMethod.GZip;

                            if (compressed)
                            {
                                method = ParseCompressionMethod(compressionMethod);
                            }

                            // Moves to the node straight after the File start tag, and something
                            // is written only if that node is Content.
                            reader.Read();

                            if (reader.Name == CONTENT_NODE)
                            {
                                // A backslash splits the name into a directory and a file part.
                                // For img\logo.png, directory img is created under the login
                                // config dir if it is missing, and the path is rebuilt with the
                                // platform separator.
                                if (fileName.Contains("\\"))
                                {
                                    var parts = StringHelper.Split(fileName, @"\", true);
                                    var dir = SessionManager.Instance.FileHelper.GetPathInCurrentLoginConfigDir(parts[0]);

                                    if(!MNPlatform.Inst.SystemFileHelper.IsDirecoryExists(dir))
                                    {
                                        MNPlatform.Inst.SystemFileHelper.CreateDirectory(dir);
                                    }

                                    fileName = MNPlatform.Inst.SystemFileHelper.CombinePath(parts[0], parts[1]);
                                }

                                var path = SessionManager.Instance.FileHelper.GetPathInCurrentLoginConfigDir(fileName);

                                using (System.IO.Stream targetStream = MNPlatform.Inst.SystemFileHelper.OpenFile(path, MNFileAccess.WriteNew))
                                {
                                    if (compressed)
                                    {
                                        using (var compressedStream = new MemoryStream())
                                        {
                                            FunctionResultParser.ReadBlob(compressedStream, bytes, reader);
                                            // Rewinds the buffered data so that Decompress reads
                                            // it from the start instead of from the end where
                                            // writing left it.
                                            compressedStream.Seek(0, 0);

                                            MNPlatform.Inst.CompressionHelper.Decompress(compressedStream,
                                                targetStream, method);
                                        }
                                    }
                                    else
                                    {
                                        FunctionResultParser.ReadBlob(targetStream, bytes, reader);
                                    }
                                }


                            }
                            else
                            {
                                // A File with no Content child, such as an empty File element
                                // directly followed by another File, leaves the reader on that
                                // next element. Setting positioned makes the loop test that
                                // element instead of reading past it.
                                positioned = reader.NodeType == XmlNodeType.Element;
                            }
                        }
                    }
                }
            }
        }

        private static bool IsRelativeFileName(string fileName)
        {
            if (Path.IsPathRooted(fileName) || fileName.IndexOf(':') >= 0)
            {
                return false;
            }

            // Splits on both separators and rejects any segment that is .. after trimming, so
            // img/../x fails while img\logo.png passes.
            return fileName.Split('\\', '/').All(part => part.Trim() != "..");
        }

        private static CompressionMethod ParseCompressionMethod(string compressionMethod)
        {
            if (String.IsNullOrEmpty(compressionMethod))
            {
                return CompressionMethod.GZip;
            }

            // Names are matched ignoring case, so gzip gives GZip, and an unknown name throws
            // ArgumentException.
            return (AldeLin.Utils.CompressionMethod)Enum.Parse(typeof(AldeLin.Utils.CompressionMethod), compressionMethod, true);

        }
    }
}
