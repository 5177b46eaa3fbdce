/*
 * Copies an OData JSON reply to a temp file and turns it into SchemaItems<T>. The path overload
 * deserializes the file and hands SchemaItems a JsonSaver holding that temp path, whose Save moves
 * the file to its final place. The stream overload gives the saver no path.
 */
using AldeLin.Model.AldeLinConfiguration;
using AldeLin.Utils;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace AldeLin.WebService.Parser
{
    public class ODataConfigItemParserHelper
    {
        public static string SaveStream(StreamReader reader)
        {
            // Each call gets a new GUID-named file in the temp directory.
            string path = MNPlatform.Inst.SystemFileHelper.CombinePath(SessionManager.Instance.FileHelper.GetTempDirectory(), Guid.NewGuid().ToString() + ".json");

            using (var stream = MNPlatform.Inst.SystemFileHelper.OpenFile(path, MNFileAccess.WriteNew))
            {
                char[] buffer = new char[1024];
                int numOfCharRead;
                do
                {
                    // Text is copied in 1024-character chunks and re-encoded as UTF-8; the last
                    // pass reads 0 characters and writes nothing.
                    numOfCharRead = reader.Read(buffer, 0, buffer.Length);
                    var bytes = Encoding.UTF8.GetBytes(buffer, 0, numOfCharRead);
                    stream.Write(bytes, 0, bytes.Length);
                }
                while (numOfCharRead > 0);
            }

            return path;
        }

        public static SchemaItems<T> Parse<T>(string path)
        {
            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(path))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    // The source path travels with the reader so the saver can later move this
                    // same file.
                    return Parse<T>(reader, path);
                }
            }
        }

        public static SchemaItems<T> Parse<T>(StreamReader reader)
        {
            return Parse<T>(reader, null);
        }

        /// <summary>
        /// The whole reply is deserialized as AldeLinConfigItemOData&lt;T&gt;; only its Values
        /// are kept.
        /// </summary>
        private static SchemaItems<T> Parse<T>(StreamReader reader, string path)
        {
            JsonSerializer serializer = new JsonSerializer();
            try
            {
                return new SchemaItems<T>(
                        ((AldeLinConfigItemOData<T>)serializer.Deserialize(
                            reader, typeof (AldeLinConfigItemOData<T>))).Values, new JsonSaver<T>(path));
            }
            catch (Exception)
            {
                throw;
            }
        }
    }

    public class JsonSaver<T> : ISchemaItemSave
    {
        public string TempPath { get; private set; }

        public JsonSaver(string tempPath)
        {
            TempPath = tempPath;
        }      
    
        void ISchemaItemSave.Save(string path)
        {
            // A move, not a copy, so the temp file becomes the stored file and no longer exists at
            // TempPath.
            MNPlatform.Inst.SystemFileHelper.MoveFile(TempPath,path);
        }
    }
}
