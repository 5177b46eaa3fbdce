/*
 * Stores and reads byte arrays as files through the platform file helper, using each id directly
 * as the file name for loading, writing, existence checks and deletion.
 */
using System.IO;
using AldeLin;

namespace AldeLin.Utils
{
    public class FileLoadSaveHandler : ILoadSaveHandler
    {
        public byte[] Load(string id)
        {
            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(id))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The file is copied in 256-byte chunks until Read returns 0, so a file of any
                // size ends up in one array; an empty file gives an empty array.
                byte[] buffer = new byte[256];
                int count;

                while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    memoryStream.Write(buffer, 0, count);

                return memoryStream.ToArray();
            }
        }


        public void Save(string id, byte[] data)
        {
            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(id, MNFileAccess.WriteNew))
            {
                stream.Write(data, 0, data.Length);
            }
        }

        public bool IsSaved(string id)
        {
            return MNPlatform.Inst.SystemFileHelper.IsFileExists(id);
        }

        public void DeleteSaved(string id)
        {
            MNPlatform.Inst.SystemFileHelper.DeleteFile(id);
        }
    }
}
