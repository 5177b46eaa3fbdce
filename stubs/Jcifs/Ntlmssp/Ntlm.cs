// Stand-in for the NTLM computations inside JCIFS (jcifs.smb.NtlmPasswordAuthentication, jcifs.ntlmssp), written from
// the public NTLM specification [MS-NLMP] 3.3: the one-way functions and the LM/NTLM, NTLM2 session and LMv2/NTLMv2
// responses. MD4, DES and RC4 come from BouncyCastle.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace Jcifs.Ntlmssp
{
    internal static class Ntlm
    {
        static readonly byte[] LmMagic = Encoding.ASCII.GetBytes("KGS!@#$%");

        public static byte[] Md4(byte[] data)
        {
            var md4 = new MD4Digest();
            md4.BlockUpdate(data, 0, data.Length);
            var hash = new byte[md4.GetDigestSize()];
            md4.DoFinal(hash, 0);
            return hash;
        }

        public static byte[] HmacMd5(byte[] key, params byte[][] data)
        {
            using (var hmac = new HMACMD5(key))
                return hmac.ComputeHash(Concat(data));
        }

        public static byte[] Md5(params byte[][] data) => MD5.HashData(Concat(data));

        public static byte[] Concat(params byte[][] parts) => parts.SelectMany(p => p ?? Array.Empty<byte>()).ToArray();

        public static byte[] Unicode(string text) => Encoding.Unicode.GetBytes(text ?? "");

        /// <summary>DES of one 8-byte block with a 56-bit key given as 7 bytes.</summary>
        public static byte[] Des(byte[] key7, int offset, byte[] block)
        {
            var key = new byte[8];
            ulong bits = 0;
            for (int i = 0; i < 7; i++)
                bits = (bits << 8) | key7[offset + i];
            for (int i = 0; i < 8; i++)
                key[i] = (byte)(((bits >> (49 - 7 * i)) & 0x7F) << 1);
            var des = new DesEngine();
            des.Init(true, new KeyParameter(key));
            var result = new byte[8];
            des.ProcessBlock(block, 0, result, 0);
            return result;
        }

        /// <summary>DESL: the 16-byte key (padded to 21) split in three DES keys over the same 8 bytes.</summary>
        public static byte[] Desl(byte[] key16, byte[] data8)
        {
            var key = new byte[21];
            Array.Copy(key16, key, 16);
            return Concat(Des(key, 0, data8), Des(key, 7, data8), Des(key, 14, data8));
        }

        public static byte[] Rc4(byte[] key, byte[] data)
        {
            var rc4 = new RC4Engine();
            rc4.Init(true, new KeyParameter(key));
            var result = new byte[data.Length];
            rc4.ProcessBytes(data, 0, data.Length, result, 0);
            return result;
        }

        public static byte[] NTOWFv1(string password) => Md4(Unicode(password));

        public static byte[] LMOWFv1(string password)
        {
            var key = new byte[14];
            // ASCII is used here, so any non-ASCII character becomes '?' before hashing. JCIFS
            // encodes the upper-cased password in its OEM code page, so such passwords give a
            // different LM hash here.
            byte[] oem = Encoding.ASCII.GetBytes((password ?? "").ToUpperInvariant());
            Array.Copy(oem, key, Math.Min(14, oem.Length));
            return Concat(Des(key, 0, LmMagic), Des(key, 7, LmMagic));
        }

        public static byte[] NTOWFv2(string domain, string user, string password) =>
            HmacMd5(NTOWFv1(password), Unicode((user ?? "").ToUpperInvariant() + domain));

        public static byte[] NtlmResponse(byte[] ntowf, byte[] serverChallenge) => Desl(ntowf, serverChallenge);

        public static byte[] Ntlm2SessionResponse(byte[] ntowf, byte[] serverChallenge, byte[] clientChallenge) =>
            Desl(ntowf, Md5(serverChallenge, clientChallenge).Take(8).ToArray());

        public static byte[] LMv2Response(byte[] responseKeyLM, byte[] serverChallenge, byte[] clientChallenge) =>
            Concat(HmacMd5(responseKeyLM, serverChallenge, clientChallenge), clientChallenge);

        /// <summary>NTProofStr followed by the client blob (version 1, timestamp in 100 ns since 1601, client challenge,
        /// the server's target information).</summary>
        public static byte[] NTLMv2Response(byte[] responseKeyNT, byte[] serverChallenge, byte[] clientChallenge, long time1601, byte[] targetInfo)
        {
            byte[] blob = Concat(new byte[] { 1, 1, 0, 0, 0, 0, 0, 0 }, BitConverter.GetBytes(time1601), clientChallenge, new byte[4], targetInfo, new byte[4]);
            return Concat(HmacMd5(responseKeyNT, serverChallenge, blob), blob);
        }

        public static byte[] Random(int length) => RandomNumberGenerator.GetBytes(length);
    }
}
