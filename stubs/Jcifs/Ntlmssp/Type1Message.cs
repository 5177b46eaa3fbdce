// Stand-in for jcifs.ntlmssp.Type1Message (JCIFS): the NTLM NEGOTIATE_MESSAGE of [MS-NLMP] 2.2.1.1, with the supplied
// domain and workstation in the OEM character set.
namespace Jcifs.Ntlmssp
{
    public class Type1Message : NtlmMessage
    {
        readonly string suppliedDomain;
        readonly string suppliedWorkstation;

        public Type1Message(int flags, string suppliedDomain, string suppliedWorkstation)
        {
            this.suppliedDomain = suppliedDomain;
            this.suppliedWorkstation = suppliedWorkstation;
            if (!string.IsNullOrEmpty(suppliedDomain))
                flags |= NegotiateOemDomainSupplied;
            if (!string.IsNullOrEmpty(suppliedWorkstation))
                flags |= NegotiateOemWorkstationSupplied;
            Flags = flags;
        }

        public override byte[] ToByteArray()
        {
            return Build(1, 32, (header, field) =>
            {
                WriteInt(header, 12, Flags);
                field(Oem(suppliedDomain), 16);
                field(Oem(suppliedWorkstation), 24);
            });
        }
    }
}
