using System;

namespace AldeLin.Utils
{
    /// <summary>
    /// Helper class for common binary operations.
    /// All functions are static.
    /// </summary>
    internal abstract class BinaryHelper
    {
#if WindowsCE
        public static ulong BigEndianToUInt64(byte[] bigEndianBinary)
        {
            if (BitConverter.IsLittleEndian)
            {
                //convert from big endian to little endian
                return (ulong)bigEndianBinary[0] << 56
                     | (ulong)bigEndianBinary[1] << 48
                     | (ulong)bigEndianBinary[2] << 40
                     | (ulong)bigEndianBinary[3] << 32
                     | (ulong)bigEndianBinary[4] << 24
                     | (ulong)bigEndianBinary[5] << 16
                     | (ulong)bigEndianBinary[6] << 8
                     | bigEndianBinary[7];
            }
            else
            {
                //default value: current platform machine is big endian
                return BitConverter.ToUInt64(bigEndianBinary, 0);
            }
        }

        public static byte[] UInt64ToBigEndian(ulong value)
        {
            byte[] bigEndianValue = BitConverter.GetBytes(value);
            if (BitConverter.IsLittleEndian)
            {
                //convert from little endian to big endian
                Array.Reverse(bigEndianValue);
            }
            return bigEndianValue;
        }

        protected BinaryHelper()
        {
        }
#endif
    }
}
