// Stand-in for jcifs.ntlmssp.NtlmMessage (JCIFS): what the three NTLMSSP messages share, per [MS-NLMP] 2.2: the
// signature, the negotiate flags and the (length, maximum length, offset) fields that point into the payload.
using System;
using System.Text;

namespace Jcifs.Ntlmssp
{
    public abstract class NtlmMessage
    {
        internal const int NegotiateUnicode = 0x00000001;
        internal const int NegotiateOem = 0x00000002;
        internal const int NegotiateOemDomainSupplied = 0x00001000;
        internal const int NegotiateOemWorkstationSupplied = 0x00002000;
        internal const int NegotiateExtendedSessionSecurity = 0x00080000;
        internal const int NegotiateTargetInfo = 0x00800000;
        internal const int NegotiateKeyExchange = 0x40000000;

        internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("NTLMSSP\0");

        public int Flags { get; protected set; }

        public abstract byte[] ToByteArray();

        internal static byte[] Oem(string text) => Encoding.ASCII.GetBytes(text ?? "");

        /// <summary>Writes a message: the fixed header (signature, type, then header) with each field's
        /// (length, maximum length, offset) at its place and the payloads after the header.</summary>
        internal static byte[] Build(int type, int headerLength, Action<byte[], Func<byte[], int, int>> writeHeader)
        {
            var payload = new System.IO.MemoryStream();
            var header = new byte[headerLength];
            Array.Copy(Signature, header, 8);
            WriteInt(header, 8, type);
            writeHeader(header, (data, at) =>
            {
                data = data ?? Array.Empty<byte>();
                WriteShort(header, at, data.Length);
                WriteShort(header, at + 2, data.Length);
                WriteInt(header, at + 4, headerLength + (int)payload.Length);
                payload.Write(data, 0, data.Length);
                return at;
            });
            return Ntlm.Concat(header, payload.ToArray());
        }

        internal static void WriteInt(byte[] buffer, int at, int value) => BitConverter.TryWriteBytes(new Span<byte>(buffer, at, 4), value);

        static void WriteShort(byte[] buffer, int at, int value) => BitConverter.TryWriteBytes(new Span<byte>(buffer, at, 2), (ushort)value);

        internal static int ReadInt(byte[] buffer, int at) => BitConverter.ToInt32(buffer, at);

        /// <summary>The payload a field at the given header place points to.</summary>
        internal static byte[] ReadField(byte[] message, int at)
        {
            int length = BitConverter.ToUInt16(message, at);
            int offset = ReadInt(message, at + 4);
            if (offset < 0 || offset + length > message.Length)
                throw new Java.IO.IOException("NTLMSSP field out of the message");
            var data = new byte[length];
            Array.Copy(message, offset, data, 0, length);
            return data;
        }
    }
}
