// Stand-in for jcifs.ntlmssp.Type2Message (JCIFS): reads the NTLM CHALLENGE_MESSAGE of [MS-NLMP] 2.2.1.2 (target name,
// flags, server challenge, target information); a message that is not one throws an IOException.
using System;
using System.Linq;

namespace Jcifs.Ntlmssp
{
    public class Type2Message : NtlmMessage
    {
        public Type2Message(byte[] material)
        {
            if (material == null || material.Length < 32 || !material.Take(8).SequenceEqual(Signature))
                throw new Java.IO.IOException("Not an NTLMSSP message.");
            if (ReadInt(material, 8) != 2)
                throw new Java.IO.IOException("Not a Type 2 message.");
            TargetName = ReadField(material, 12);
            Flags = ReadInt(material, 20);
            Challenge = new byte[8];
            Array.Copy(material, 24, Challenge, 0, 8);
            // Read only under this flag. JCIFS reads the field whenever the header reaches it, and
            // it also keeps the context bytes at 32.
            if ((Flags & NegotiateTargetInfo) != 0 && material.Length >= 48)
                TargetInformation = ReadField(material, 40);
        }

        public byte[] Challenge { get; }
        public byte[] TargetName { get; }
        public byte[] TargetInformation { get; }

        public override byte[] ToByteArray()
        {
            return Build(2, 48, (header, field) =>
            {
                field(TargetName, 12);
                WriteInt(header, 20, Flags);
                Array.Copy(Challenge, 0, header, 24, 8);
                field(TargetInformation, 40);
            });
        }
    }
}
