/*
 * Decompresses stream to stream in a chosen format; Compress takes source folder, destination
 * folder and zip file name.
 */
using System.IO;

namespace AldeLin.Utils
{
    public interface ICompressionHelper
    {
        void Decompress(Stream inputStream, Stream outputStream, CompressionMethod method);
        void Compress(string srcFolderPath, string dstFolderPath, string zipFileName);
    }
}
