// Stand-in for jcifs.ntlmssp.Type3Message (JCIFS): the NTLM AUTHENTICATE_MESSAGE of [MS-NLMP] 2.2.1.3 answering a
// Type 2 challenge. The responses follow [MS-NLMP] 3.3: NTLMv2 (LMv2 + NTLMv2) when the server sent target information,
// else the NTLM2 session response when extended session security is negotiated, else NTLM (LM + NTLM); with key
// exchange negotiated, a random session key is sent RC4-encrypted with the key exchange key.
using System;
using System.Linq;

namespace Jcifs.Ntlmssp
{
    public class Type3Message : NtlmMessage
    {
        const ushort MsvAvTimestamp = 7;

        readonly byte[] lmResponse;
        readonly byte[] ntResponse;
        readonly byte[] domain;
        readonly byte[] user;
        readonly byte[] workstation;
        readonly byte[] encryptedSessionKey;

        public Type3Message(Type2Message type2, string password, string domain, string user, string workstation, int flags)
        {
            Flags = flags;
            bool unicode = (flags & NegotiateUnicode) != 0;
            this.domain = unicode ? Ntlm.Unicode(domain) : Oem(domain);
            this.user = unicode ? Ntlm.Unicode(user) : Oem(user);
            this.workstation = unicode ? Ntlm.Unicode(workstation) : Oem(workstation);

            byte[] challenge = type2.Challenge;
            byte[] keyExchangeKey;
            if (string.IsNullOrEmpty(user) && string.IsNullOrEmpty(password))
            {
                lmResponse = new byte[1];
                ntResponse = Array.Empty<byte>();
                keyExchangeKey = new byte[16];
            }
            else if (type2.TargetInformation != null && type2.TargetInformation.Length > 0)
            {
                // NTLMv2 is chosen here by the server's target information alone. JCIFS picks the
                // response family from jcifs.smb.lmCompatibility, whatever the challenge holds: LM
                // with NTLM, or the NTLM2 session response, at levels 0 to 1; the NTLM response in
                // both fields at 2; LMv2 with NTLMv2 at 3 to 5.
                byte[] clientChallenge = Ntlm.Random(8);
                byte[] responseKey = Ntlm.NTOWFv2(domain, user, password);
                long? serverTime = Timestamp(type2.TargetInformation);
                ntResponse = Ntlm.NTLMv2Response(responseKey, challenge, clientChallenge, serverTime ?? DateTime.UtcNow.ToFileTimeUtc(), type2.TargetInformation);
                lmResponse = serverTime.HasValue ? new byte[24] : Ntlm.LMv2Response(responseKey, challenge, clientChallenge);
                keyExchangeKey = Ntlm.HmacMd5(responseKey, ntResponse.Take(16).ToArray());
            }
            else if ((flags & NegotiateExtendedSessionSecurity) != 0)
            {
                byte[] clientChallenge = Ntlm.Random(8);
                byte[] ntowf = Ntlm.NTOWFv1(password);
                ntResponse = Ntlm.Ntlm2SessionResponse(ntowf, challenge, clientChallenge);
                lmResponse = Ntlm.Concat(clientChallenge, new byte[16]);
                keyExchangeKey = Ntlm.HmacMd5(Ntlm.Md4(ntowf), challenge, clientChallenge);
            }
            else
            {
                byte[] ntowf = Ntlm.NTOWFv1(password);
                ntResponse = Ntlm.NtlmResponse(ntowf, challenge);
                lmResponse = Ntlm.NtlmResponse(Ntlm.LMOWFv1(password), challenge);
                keyExchangeKey = Ntlm.Md4(ntowf);
            }
            if ((flags & NegotiateKeyExchange) != 0)
            {
                SessionKey = Ntlm.Random(16);
                encryptedSessionKey = Ntlm.Rc4(keyExchangeKey, SessionKey);
            }
            else
                SessionKey = keyExchangeKey;
        }

        /// <summary>The session key both sides hold after this message.</summary>
        public byte[] SessionKey { get; }

        public override byte[] ToByteArray()
        {
            return Build(3, 64, (header, field) =>
            {
                field(lmResponse, 12);
                field(ntResponse, 20);
                field(domain, 28);
                field(user, 36);
                field(workstation, 44);
                field(encryptedSessionKey, 52);
                WriteInt(header, 60, Flags);
            });
        }

        /// <summary>The MsvAvTimestamp pair of the server's target information ([MS-NLMP] 2.2.2.1), if any.</summary>
        static long? Timestamp(byte[] targetInfo)
        {
            for (int at = 0; at + 4 <= targetInfo.Length;)
            {
                ushort id = BitConverter.ToUInt16(targetInfo, at);
                ushort length = BitConverter.ToUInt16(targetInfo, at + 2);
                if (id == 0)
                    break;
                if (id == MsvAvTimestamp && length == 8 && at + 12 <= targetInfo.Length)
                    return BitConverter.ToInt64(targetInfo, at + 4);
                at += 4 + length;
            }
            return null;
        }
    }
}
