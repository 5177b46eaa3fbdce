/*
 * Stores and retrieves byte arrays under string ids. Every operation goes to the platform's
 * SystemFileHelper, and the id is passed through unchanged as the file identifier.
 */
using System.IO;
using System.Linq;
using AldeLin.Common.Interfaces.Utils;

namespace AldeLin.Utils
{
    public class FileLoadSaveHandler : ILoadSaveHandler
    {
        #region Load/Save

        public byte[] Load(string id)
        {
            using (Stream stream = MNPlatform.Inst.SystemFileHelper.OpenFile(id))
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    // Reads up to 256 bytes at a time into a growing memory stream, so the file
                    // length need not be known in advance; a 600-byte file might arrive as reads
                    // of 256, 256 and 88 bytes before Read returns 0.
                    byte[] buffer = new byte[256];
                    int num;
                    while ((num = stream.Read(buffer, 0, buffer.Length)) > 0) { ms.Write(buffer, 0, num); }
                    return ms.ToArray();
                }
            }
        }

        public void Save(string id, byte[] data)
        {
            using (Stream destination = MNPlatform.Inst.SystemFileHelper.OpenFile(id, MNFileAccess.WriteNew))
            {
                destination.Write(data, 0, data.Length);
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

        #endregion Load/Save

    }
}
