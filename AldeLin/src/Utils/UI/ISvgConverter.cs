/*
 * Renders an SVG input stream as PNG to an output stream per a descriptor.
 */
namespace AldeLin.Utils.UI
{
    using System.IO;

    public interface ISvgConverter
    {
        void CreatePNG(Stream inStream, Stream outStream, IconConversionDescriptor descriptor);
    }
}
