// Stand-in for ExifLib (EXIF reader for the .NET Compact Framework): ExifReader.ReadJpeg reads the EXIF
// orientation tag (0x0112) of a JPEG stream. The orientation names tell where the picture's top-left
// corner is: TopRight needs a quarter turn clockwise, BottomRight a half turn, BottomLeft three quarters.
using System;
using System.IO;

namespace ExifLib
{
    public enum ExifOrientation
    {
        Undefined = 0,
        TopLeft = 1,
        MirroredTopLeft = 2,
        BottomRight = 3,
        MirroredBottomRight = 4,
        MirroredTopRight = 5,
        TopRight = 6,
        MirroredBottomLeft = 7,
        BottomLeft = 8
    }

    public class JpegInfo
    {
        public ExifOrientation Orientation { get; internal set; }
    }

    public static class ExifReader
    {
        private const int OrientationTag = 0x0112;

        /// <summary>Reads the EXIF data of the JPEG picture that the stream holds from its current position; no EXIF gives Undefined.</summary>
        public static JpegInfo ReadJpeg(Stream stream)
        {
            JpegInfo info = new JpegInfo();
            BinaryReader r = new BinaryReader(stream);
            if (r.ReadByte() != 0xFF || r.ReadByte() != 0xD8)
                return info;
            while (stream.Position + 4 <= stream.Length)
            {
                if (r.ReadByte() != 0xFF)
                    return info;
                int marker = r.ReadByte();
                if (marker == 0xD9 || marker == 0xDA)
                    return info;
                int length = (r.ReadByte() << 8) | r.ReadByte();
                long next = stream.Position + length - 2;
                if (marker == 0xE1 && length >= 8)
                {
                    byte[] segment = r.ReadBytes(length - 2);
                    if (segment.Length >= 14 && segment[0] == 'E' && segment[1] == 'x' && segment[2] == 'i' && segment[3] == 'f')
                    {
                        info.Orientation = ReadOrientation(segment, 6);
                        return info;
                    }
                }
                stream.Position = next;
            }
            return info;
        }

        private static ExifOrientation ReadOrientation(byte[] d, int tiff)
        {
            bool little = d[tiff] == 'I';
            Func<int, int> u16 = p => little ? d[p] | (d[p + 1] << 8) : (d[p] << 8) | d[p + 1];
            Func<int, int> u32 = p => little ? d[p] | (d[p + 1] << 8) | (d[p + 2] << 16) | (d[p + 3] << 24) : (d[p] << 24) | (d[p + 1] << 16) | (d[p + 2] << 8) | d[p + 3];
            int ifd = tiff + u32(tiff + 4);
            if (ifd + 2 > d.Length)
                return ExifOrientation.Undefined;
            int count = u16(ifd);
            for (int i = 0; i < count; i++)
            {
                int entry = ifd + 2 + i * 12;
                if (entry + 12 > d.Length)
                    break;
                if (u16(entry) == OrientationTag)
                    return (ExifOrientation)u16(entry + 8);
            }
            return ExifOrientation.Undefined;
        }
    }
}
