/*
 * Selects GZip or Zip format for ICompressionHelper.Decompress.
 */
namespace AldeLin.Utils
{
    public enum CompressionMethod
    {
        GZip,
        Zip
    }
}
